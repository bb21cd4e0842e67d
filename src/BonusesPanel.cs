/*
 * Draws the bonus shop and the separate earnings-bonus button. Each redraw walks Bonuses' list by
 * index and writes text, price and state into the content child with the same index. It also
 * rewires the buy button based on CanBuy and on whether the price is 0 (watch an ad) or a crystal
 * amount. A purchase runs the closure from Bonuses.GetUnityActionForBuyButton, then asks
 * PanelManager to refresh, which redraws. Coroutines count down each bonus's end date and the
 * shared earnings timer, refreshing the panel or re-showing the button when time runs out.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using TMPro;
using I2.Loc;
using UnityEngine.Events;

public class BonusesPanel : Singleton<BonusesPanel>
{
    [SerializeField]
    private GameObject bonusToEarningsContainer;
    [SerializeField]
    private GameObject bonusToEarningsButton;

    /// <summary>
    /// Hashed once so that each SetTrigger call skips hashing the string.
    /// </summary>
    private readonly int animationPulseTrigger = Animator.StringToHash("Pulse");

    /// <summary>
    /// Holds indices queued by purchases; each is removed on the next redraw, so its pulse plays
    /// once.
    /// </summary>
    private List<int> bonusesToAnimate;
    /// <summary>
    /// Set by every redraw. It stays null until the panel has been filled once, and
    /// FocusWindowOnBonus checks for that.
    /// </summary>
    private Transform content;
    private float updateFrequency = 1f;

    private void Start()
    {
        // Hidden first, then shown again only when no earnings bonus is running.
        bonusToEarningsButton.gameObject.SetActive(false);
        if (ShouldShowBonusToEarningsTimeLeft())
        {
            StartCoroutine(UpdateBonusToEarningsTimeLeft());
        }
        else
        {
            ShowBonusToEarningsButton();
        }
        bonusesToAnimate = new List<int>();
    }

    public void Show(bool showAnimation)
    {
		// Hands the fill and redraw methods to the panel manager as callbacks; the last callback
		// hides the bonuses tutorial step.
		Singleton<PanelManager>.Instance.ShowPanel(gameObject, "Bonusy", Background.Large, Panel.Bonuses, true, Direction.Right,
            (GameObject panel) =>
            {
                InformationInPanel(panel);
            }, null,
            (GameObject panel) =>
            {
                UpdateInformationInBonusesContainers(panel);
            }, null,
            () => Singleton<Tutorial>.Instance.TryToHide(TutorialStep.Bonuses)
        );
        StartCoroutine(Singleton<Tutorial>.Instance.TryToShowWithDelay(TutorialStep.Bonuses));
    }

    private void InformationInPanel(GameObject panel)
    {
		StartCoroutine(Singleton<PanelManager>.Instance.SetScrollRect(Panel.Bonuses, panel.transform.Find("Mask").GetComponent<ScrollRect>(), true, false));

        GameObject buyCrystalsButton = panel.transform.Find("Buy crystals button").gameObject;
        buyCrystalsButton.GetComponent<Button>().onClick.AddListener(() => Singleton<BuyingCrystalsPanel>.Instance.Show());
        UpdateInformationInBonusesContainers(panel);
    }

    private void UpdateInformationInBonusesContainers(GameObject panel)
    {
        List<Bonus> bonuses = Singleton<Bonuses>.Instance.bonuses;
        content = panel.transform.Find("Mask/Content");

        for (int i = 0; i < bonuses.Count; i++)
        {
            // Titles containing this phrase get no card update but still keep their slot, because
            // later cards use index i.
            if (bonuses[i].title.Contains("fanów"))
                continue;

            GameObject bonusContainer = content.GetChild(i).gameObject;

            bonusContainer.transform.Find("Title").GetComponent<TextMeshProUGUI>().text = LocalizationManager.GetTextTranslation(bonuses[i].title);
            TextMeshProUGUI description = bonusContainer.transform.Find("Description").GetComponent<TextMeshProUGUI>();
            // Fills the "/1/" placeholder in the translated description with the single-level
            // label, not the total.
            description.text = LocalizationManager.GetTextTranslation(bonuses[i].description).Replace("/1/", bonuses[i].GetDescriptionOfAddedImprovement(false));

            if (bonuses[i].type == BonusType.Money)
            {
                // Money bonuses re-estimate income on every redraw, with feature used as the
                // number of hours.
                bonuses[i].moneyPrice = Singleton<Bonuses>.Instance.GetIncome((int)bonuses[i].feature);
                description.text = description.text.Replace("/1/", DisplayedAmount.GetDisplayedAmount(bonuses[i].moneyPrice)) + Sprites.moneySprite;
            }

            Text state = bonusContainer.transform.Find("State/Text").GetComponent<Text>();
            // When both apply, the remaining time is shown instead of the improvement label.
            if (bonuses[i].ShouldDisplayRemainingTime())
            {
                StartCoroutine(UpdateBonusTimeLeft(bonuses[i], state));
            }
            else if (bonuses[i].ShouldDisplayDescriptionOfAddedImprovement())
            {
                state.text = bonuses[i].GetDescriptionOfAddedImprovement();
            }
            // Pulses only a card whose index a purchase queued, then removes that index.
            if (bonusesToAnimate.Contains(i))
            {
                bonusesToAnimate.Remove(i);
                StartCoroutine(Singleton<PanelManager>.Instance.StartPulseNotLoopAnimation(state.GetComponent<Animator>()));
            }

            GameObject buyButton = bonusContainer.transform.Find("Buy").gameObject;
            int priceInCrystals = bonuses[i].GetPrice();
            bool shouldWatchAd = priceInCrystals == 0;
            TextMeshProUGUI price = buyButton.transform.Find("Text").GetComponent<TextMeshProUGUI>();
            price.text = shouldWatchAd ?
                Sprites.advertisementSprite :
                DisplayedAmount.GetDisplayedAmount(priceInCrystals) + " " + Sprites.crystalsSprite;

            // Runs after the price text is set, so "MAX" replaces it.
            if (bonuses[i].MaxLevel())
            {
                price.text = LocalizationManager.GetTextTranslation("MAX");
                Destroy(buyButton.GetComponent<PayButton>());
            }

            Button buy = buyButton.GetComponent<Button>();
            // Redraws happen many times, so old listeners are cleared to keep a purchase from
            // firing twice. The sound listener is registered after the clear so it survives.
            buy.onClick.RemoveAllListeners();
            buy.gameObject.GetComponent<ButtonSound>().AddButtonOnClickListener();
            string bonusTitle = bonuses[i].title;
            if (Singleton<Bonuses>.Instance.CanBuy(bonuses[i]))
            {
                if (shouldWatchAd)
                {
                    // Removed while the bonus could not be bought; back, it follows the ad's
                    // availability again.
                    if (buy.GetComponent<AdButton>() == null)
                    {
                        buy.gameObject.AddComponent<AdButton>();
                    }
                    buy.onClick.AddListener(() =>
                    {
                        Singleton<Ads>.Instance.ShowAd(() =>
                        {
                            // When the ad finishes, this applies the first bonus in the list
                            // priced at 0, not necessarily this card's bonus.
                            Singleton<Bonuses>.Instance.GetUnityActionForBuyButton(bonuses.First(b => b.GetPrice() == 0)).Invoke();
                            Singleton<PanelManager>.Instance.TryToRefreshInformationInPanel(Panel.Bonuses);
                            SendBuyBonusEvent(bonusTitle);
                            AnalyticsEvents.EventsManagerMethods.OnAdWasWatched("Zakładka bonusy - Bonus do zarobków");
                        }, false);
                    });
                }
                else
                {
                    PayButton payButton = buyButton.GetComponent<PayButton>();
                    if (payButton == null)
                    {
                        payButton = buyButton.AddComponent<PayButton>();
                    }
                    payButton.SetTypeAndPrice(PayButtonType.Crystals, priceInCrystals);
                    // Listeners run in this order: pay the price captured at this redraw, apply
                    // the bonus, redraw with the new level and price, then report. bonuses[i] is
                    // evaluated while the listener is added, so the action keeps this card's
                    // bonus.
                    buy.onClick.AddListener(() => Player.SubtractCrystals(priceInCrystals));
                    buy.onClick.AddListener(Singleton<Bonuses>.Instance.GetUnityActionForBuyButton(bonuses[i]));
                    buy.onClick.AddListener(() =>
                    {
                        Singleton<PanelManager>.Instance.TryToRefreshInformationInPanel(Panel.Bonuses);
                    });
                    buy.onClick.AddListener(() => SendBuyBonusEvent(bonusTitle));
                }
            }
            else
            {
                // A disabled ad card also loses its AdButton, which is added back once the bonus
                // can be bought again.
                buy.interactable = false;
                if( shouldWatchAd )
                {
                    Destroy(buy.GetComponent<AdButton>());
                }
			}
        }
    }

	private void SendBuyBonusEvent(string bonusName)
	{
		AnalyticsEvents.EventsManagerMethods.OnBonusWasBought(bonusName);
	}

	private IEnumerator UpdateBonusTimeLeft(Bonus bonus, Text state)
    {
        // Starts at 1 so the loop runs at least once.
        float timeLeft = 1;
        while (state != null && timeLeft >= 0)
        {
            timeLeft = (float)(bonus.endDate - DateTime.UtcNow).TotalSeconds;
            state.text = DisplayedLeftTime.WithoutSquareBracketsAndWithoutZeros(timeLeft);
            // Updates once per second, then every frame during the last second so the end is
            // caught quickly.
            if (timeLeft >= 1)
            {
                yield return new WaitForSeconds(updateFrequency);
            }
            else
            {
                yield return null;
            }
        }
        if (state != null)
        {
            state.text = string.Empty;
        }
        // Redraws the panel so the card shows its expired state.
        Singleton<PanelManager>.Instance.TryToRefreshInformationInPanel(Panel.Bonuses);
    }

    public bool ShouldShowBonusToEarningsTimeLeft()
    {
        return Singleton<Bonuses>.Instance.BonusToEarningsIsOn();
    }

    public void OnBonusToEarningsAdWasShown()
    {
        bonusToEarningsButton.gameObject.SetActive(false);
    }

    private void ShowBonusToEarningsButton()
    {
        bonusToEarningsButton.SetActive(true);
        // The guard stops repeated calls from stacking a second endless tween.
        if (!DOTween.IsTweening(bonusToEarningsButton.transform))
        {
            // Scales to 0.65 over one second and back, looping forever.
            bonusToEarningsButton.transform.DOScale(new Vector3(0.65f, 0.65f), 1).
                SetLoops(-1, LoopType.Yoyo).SetEase(Ease.Linear);
        }
    }

    public IEnumerator UpdateBonusToEarningsTimeLeft()
    {
        TextMeshProUGUI text = bonusToEarningsContainer.transform.Find("Text").GetComponent<TextMeshProUGUI>();
        // Checked every updateFrequency seconds and stops as soon as the shared timer expires.
        while( Singleton<Bonuses>.Instance.BonusToEarningsIsOn() )
        {
            float timeLeft = (float)(Singleton<Bonuses>.Instance.timeWhenBonusToEarningsWillFinish - DateTime.UtcNow).TotalSeconds;
            text.text = DisplayedLeftTime.WithoutSquareBracketsAndWithoutZeros(timeLeft);
            yield return new WaitForSeconds(updateFrequency);
        }
        text.text = string.Empty;
        // Shows the button again without restarting its pulse tween.
        bonusToEarningsButton.SetActive(true);
    }

    public void AddBonusToAnimate(int bonus)
    {
        bonusesToAnimate.Add(bonus);
    }

    public void FocusWindowOnBonus(string bonusKey)
    {
        // Show redraws through the panel manager, and content is set only if that fills the panel.
        Show(true);
        if (content == null)
        {
            Debug.LogError("Content of bonuses scrollrect is null!");
            return;
        }
        int bonusIndex = Singleton<Bonuses>.Instance.GetBonusIndex(bonusKey);
        if (bonusIndex == -1)
        {
            Debug.LogError("There is no bonus with title " + bonusKey);
            return;
        }

        RectTransform bonusContainer = content.GetChild(bonusIndex) as RectTransform;
        // The target position is the card's distance from the top minus half the viewport height.
        // A card at -500 in a viewport 800 high gives 100; the scroll then waits 0.2 s, moves for
        // 0.3 s and pulses the card.
        float viewportHalfHeight = (content.parent as RectTransform).rect.height / 2;

        (content as RectTransform).
            DOAnchorPosY(-bonusContainer.anchoredPosition.y - viewportHalfHeight, 0.3f).
            SetDelay(0.2f).
            OnComplete(() => bonusContainer.GetComponent<Animator>().SetTrigger(animationPulseTrigger));
    }
}
