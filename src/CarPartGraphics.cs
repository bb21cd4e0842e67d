/*
 * Base for part visuals: ChangeSprite sets the renderer's sprite, then raises OnSpriteChanged with
 * it.
 */
using System;
using UnityEngine;

public abstract class CarPartGraphics : MonoBehaviour
{
    public SpriteRenderer spriteRenderer;

    public event Action<Sprite> OnSpriteChanged;
    protected void ChangeSprite(Sprite sprite)
    {
        spriteRenderer.sprite = sprite;
        OnSpriteChanged?.Invoke(sprite);
    }
}
