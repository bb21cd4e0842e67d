/*
 * Scales and places this object from the pixel size of carPartGraphics' sprite. It recomputes at
 * Start and on every OnSpriteChanged event.
 */
using UnityEngine;

public class SuperCarParticles : MonoBehaviour
{
    private const float SCALE_MODIFIER = 0.0006f;

    [SerializeField]
    private CarPartGraphics carPartGraphics;
    private Vector3 scaleVector = Vector3.one;
    private Vector3 posVector = Vector3.zero;

    private void Start()
    {
        carPartGraphics.OnSpriteChanged += RefreshScale;
        RefreshScale(carPartGraphics.spriteRenderer.sprite);
    }


    private void RefreshScale(Sprite sprite)
    {
        // For a 500×200 pixel sprite, the scale becomes (0.3, 1, 0.12) and the local position
        // becomes (0.3, -0.12, 0).
        scaleVector.x = posVector.x = sprite.rect.size.x * SCALE_MODIFIER;
        scaleVector.z = sprite.rect.size.y * SCALE_MODIFIER;
        posVector.y = -scaleVector.z;

        transform.localScale = scaleVector;
        transform.localPosition = posVector;
    }
}
