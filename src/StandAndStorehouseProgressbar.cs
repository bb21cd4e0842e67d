/*
 * Drives a progress bar that has a button. SetValue sets the fill and the percent label.
 * StartAnimation switches both images to pressed sprites and spawns smoke, then a coroutine
 * restores the normal sprites.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class StandAndStorehouseProgressbar : MonoBehaviour
{
    public Image fillImage;
    public Image buttonImage;
    public TMPro.TextMeshProUGUI percentText;
    public Sprite fillSpriteNormal;
    public Sprite fillSpritePressed;
    public Sprite buttonSpriteNormal;
    public Sprite buttonSpritePressed;
    public GameObject animationsContainer;


    public void StartAnimation()
    {
        GameObject smoke = Instantiate(Resources.Load("Animations/Smoke"), animationsContainer.transform) as GameObject;

        float animationTime = 2;
        float changeSpriteCallTime = .125f;

        fillImage.sprite = fillSpritePressed;
        buttonImage.sprite = buttonSpritePressed;
        // The pressed sprites revert after 0.125 s, while the smoke lives 2 s before Destroy
        // removes it.
        StartCoroutine(ChangeSprites(changeSpriteCallTime));


        Destroy(smoke, animationTime);
    }


    private IEnumerator ChangeSprites(float delay)
    {
        yield return new WaitForSeconds(delay);

        NormalSprites();
    }


    public void NormalSprites()
    {
        fillImage.sprite = fillSpriteNormal;
        buttonImage.sprite = buttonSpriteNormal;
    }


    public void SetValue(float value, bool showOneDecimalPlace = false)
    {
        // Values are expected in percent, so 45 gives a fillAmount of 0.45.
        fillImage.fillAmount = value / 100f;
        // Without decimals the label is rounded and capped, so 99.6 shows "100%" and 130 also
        // shows "100%". With one decimal place the value is not capped, so 130 shows "130.0%".
        percentText.text = showOneDecimalPlace ? value.ToString("0.0") + "%" : Mathf.Min(100, Mathf.RoundToInt(value)) + "%";
    }
}
