/*
 * Handles taps on the parking progress bar and shows its percentage. A tap is handled only while
 * the static canTap is true. It spawns smoke that lives for 2 s and flashes the pressed sprites
 * for 0.125 s. It then speeds up CarSeller, hides the CarParked tutorial, counts a Tap
 * achievement, raises the combo, and adds tap bonus income based on the price of the car being
 * sold.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ParkingProgressbar : MonoBehaviour
{
    public Image fillImage;
    public Image buttonImage;
    public TextMeshProUGUI percentText;

    public Sprite fillSpriteNormal;
    public Sprite fillSpritePressed;
    public Sprite buttonSpriteNormal;
    public Sprite buttonSpritePressed;

    public GameObject animationsContainer;

    /// <summary>
    /// The field is static, so it enables or blocks taps on every instance at once.
    /// </summary>
    public static bool canTap = true;

    void OnMouseDown()
    {
        if (canTap)
        {
            SmokeAnimation();
            UpdateButtonSprites();
            CarSeller.Instance.SpeedUp();

            Tutorial.Instance.TryToHide(TutorialStep.CarParked);
            Achievements.Instance.AddAmountToAchievement(1, AchievementType.Tap);
            Combo.Instance.AddPercent();

            EarningsAnimatorManager.Instance.AddTapBonusIncome(CarSeller.Instance.CarToSell.price);
        }
    }

    void SmokeAnimation()
    {
        GameObject smokeAnimation = (GameObject)Instantiate(Resources.Load("Animations/Smoke"), animationsContainer.transform);
        float timeBeforeDestroy = 2;
        Destroy(smokeAnimation, timeBeforeDestroy);
    }

    void UpdateButtonSprites()
    {
        float delay = 0.125f;
        fillImage.sprite = fillSpritePressed;
        buttonImage.sprite = buttonSpritePressed;
        StartCoroutine(ChangeSprites(delay));
    }

    IEnumerator ChangeSprites(float delay)
    {
        yield return new WaitForSeconds(delay);

        fillImage.sprite = fillSpriteNormal;
        buttonImage.sprite = buttonSpriteNormal;
    }

    public void SetValue(float value)
    {
        // The value is a percentage, for example 57.6 gives a fill of 0.576 and the text "58%".
        // Only the text is capped: 104.2 shows "100%".
        fillImage.fillAmount = value / 100;
        percentText.text = Mathf.Min(100, Mathf.RoundToInt(value)) + "%";
    }
}
