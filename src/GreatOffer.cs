/*
 * Shows a limited-time offer button once the player has played at least five minutes and has not
 * yet bought all boxes. The first moment the button is actually visible is saved, and from then on
 * a two-hour countdown runs. When the countdown ends or all boxes are owned, the loop stops and
 * the button hides. Buying grants crystals, all boxes and a four-hour earnings bonus.
 */
using System;
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

[Serializable]
public class GreatOfferData
{
    public bool offerWasShownBefore = false;
    /// <summary>
    /// Player time at which the button first became visible. The offer expires two hours after it.
    /// </summary>
    public DateTime offerWasAvailable;
}
public class GreatOffer : Singleton<GreatOffer>
{
    [SerializeField] private Button panelButton;
    [SerializeField] private GameObject percent;
    [SerializeField] private TextMeshProUGUI duration;

    private const float delayAfterRegistrationInMinutes = 5;
    private const float OfferVisibiliyTimeInHours = 2;
    private double timePlayedInMinutes;

    private const long crystalsReward = 12000;

    private double doubleIncomeBonusTimeInHours = 4;

    private const float pulseScale = 1.25f;
    private const float pulseDuration = 1;
    private GreatOfferData data;
    private readonly WaitForSeconds updateFrequency = new WaitForSeconds(1);

    private void Start()
    {
        data = Singleton<Player>.Instance.greatOfferData;
        StartCoroutine(UpdateButton());

        // A -1 loop count makes the percent badge pulse for as long as the object exists.
        percent.transform.DOScale(new Vector3(pulseScale, pulseScale), pulseDuration).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.Linear);
    }

    private IEnumerator UpdateButton()
    {
        timePlayedInMinutes = SaveGame.GetTimePlayed().TotalMinutes;

        while (!OfferWasShownForTooLongTime() && !Singleton<RawMaterials>.Instance.AllBoxesWereBought())
        {
            panelButton.gameObject.SetActive(CanShowButton());

            // activeInHierarchy, not activeSelf, is checked, so the start time is only recorded
            // once the button is really visible on screen.
            if (panelButton.gameObject.activeInHierarchy && !data.offerWasShownBefore)
            {
                data.offerWasShownBefore = true;
                data.offerWasAvailable = Player.DateTimeUtcNow();
                Save();
            }

            if (data.offerWasShownBefore)
            {
                // Shows the remaining time until the two-hour deadline. If the offer first
                // appeared at time T, the label counts down to T + 2 h.
                duration.text = DisplayedLeftTime.WithoutSquareBrackets(
                    (float) (data.offerWasAvailable.AddHours(OfferVisibiliyTimeInHours) - Player.DateTimeUtcNow()).TotalSeconds);
            }

            yield return updateFrequency;
        }

        panelButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Rechecks play time each pass. A player at 4.9 minutes gets a hidden button, and one at 5
    /// minutes gets a shown button.
    /// </summary>
    private bool CanShowButton()
    {
        timePlayedInMinutes = SaveGame.GetTimePlayed().TotalMinutes;
        return !Singleton<RawMaterials>.Instance.AllBoxesWereBought() &&
            timePlayedInMinutes >= delayAfterRegistrationInMinutes && !OfferWasShownForTooLongTime();
    }

    private bool OfferWasShownForTooLongTime()
    {
        return data.offerWasShownBefore && Player.DateTimeUtcNow()
        >= data.offerWasAvailable.AddHours(OfferVisibiliyTimeInHours);
    }

    /// <summary>
    /// Grants 12000 crystals with an earn animation, buys all boxes for the product, adds 4 hours
    /// of earnings bonus and hides the button.
    /// </summary>
    public void Buy(Product product)
    {
        Player.AddCrystals(crystalsReward, AnalyticsEvents.SourceOfCrystalEarnings.GreatOffer);

        Singleton<EarningsAnimatorManager>.Instance.PlayCurrencyEarnAnimation(crystalsReward,
                                PositionsConverter.GetMousePosition(),
                                CurrencyAnimType.Crystals,
                                CanvasType.AboveUI);

        Singleton<RawMaterials>.Instance.BuyAllBoxes(product);
        Singleton<Bonuses>.Instance.AddBonusToEarningsTime(doubleIncomeBonusTimeInHours);

        panelButton.gameObject.SetActive(false);
    }

    private void Save()
    {
        Singleton<Player>.Instance.SaveGreatOffer(data);
    }
}
