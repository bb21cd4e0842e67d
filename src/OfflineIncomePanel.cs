/*
 * Shows the returning-player panel for offline earnings: it scrambles the time away into six digit
 * slots, fills storage boxes by hours away, and keeps the collect buttons disabled until the
 * income arrives. ShowPanel must run first, because offlineIncomePanelUI is assigned only in the
 * panel-created callback it passes, and SetIncomeAndWorkerWages later reads that field. The shared
 * stopAllAnimations flag ends every digit coroutine. The take, double and animation paths share
 * income, so doubling before Take pays out the doubled sum. With zero income the collect buttons
 * are hidden and the close button, hidden at show time, comes back.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class OfflineIncomePanel : Singleton<OfflineIncomePanel>
{
    private GameObject timeContainer;
    private int secondsOffline;

    private ulong income;
    private ulong workerWages;

    private int amountId;
    /// <summary>
    /// Once true, every AnimateDigit loop exits and restores its starting digit; nothing here sets
    /// it back to false.
    /// </summary>
    private bool stopAllAnimations = false;
    private bool animationsOfAmountsWillBeStoppedAtOnce = false;
    private const float pulseScale = 1.25f;

    /// <summary>
    /// Seconds between random digit changes in AnimateDigit, and also the amount taken off each
    /// digit's remaining time per step.
    /// </summary>
    private float digitAnimationFrequency = 0.05f;
    private List<Button> closeButtons = new List<Button>();
    private OfflineIncomePanelUI offlineIncomePanelUI;
    private Dictionary<string, char> animatedDigits = new Dictionary<string, char>();

    public void ShowPanel(int secondsOffline)
    {
        this.secondsOffline = secondsOffline;

        // The callback gets the created panel and sets the UI reference first, since the three
        // calls after it all read that reference; the last callback fires the closed-or-not-shown
        // event.
        Singleton<PanelManager>.Instance.ShowPanel(gameObject, "Witaj ponownie!", Background.Large, Panel.OfflineIncome, false, null, panel => 
        {
            offlineIncomePanelUI = panel.GetComponent<OfflineIncomePanelUI>();
            SetOfflineTime(panel);
            UpdateButtons();
            UpdateBoxes();
        }, null, null, null, () => EventManager.TriggerEvent("offlineIncomePanelWasClosedOrNotShown"), false, false, false, true);

        // The close button starts hidden so the player leaves through a take button; OnNoIncome
        // shows it again when there is no income.
        var closeButton = Singleton<PanelManager>.Instance.GetCloseButton(Panel.OfflineIncome);
        closeButton.gameObject.SetActive(false);
        closeButtons.Add(closeButton);
    }

    private void UpdateBoxes()
    {
        // Time at or over the cap fills boxes by the stored material state instead of by hours.
        bool offlineTimeExceededMaxTime = secondsOffline >= Singleton<RawMaterials>.Instance.GetMaxOfflineTime();

        if(offlineTimeExceededMaxTime)
        {
            ShowFullBoxes(Singleton<RawMaterials>.Instance.GetState());
        }
        else
        {
            // One box per hour away, e.g. 9000 seconds gives 2.5.
            ShowBoxes(secondsOffline / 3600f);
        }
    }

    private void ShowFullBoxes(RawMaterialBoxes rawMaterialBoxes)
    {
        // One adds no box here, Two fills the box at index 1, and All fills every box.
        switch(rawMaterialBoxes)
        {
            case RawMaterialBoxes.One:
                break;
            case RawMaterialBoxes.Two:
                offlineIncomePanelUI.boxes[1].Show(1f);
                break;
            case RawMaterialBoxes.All:
                ShowAllBoxes();
                break;
        }
    }

    private void ShowBoxes(float boxes)
    {
        // Example: 2.5 hours gives fullBoxes 2, so boxes 0 and 1 show 1f and box 2 shows 0.5;
        // exactly 2.0 hours shows box 2 at 0.
        int fullBoxes = Convert.ToInt32(Mathf.Floor(boxes));

        for(int i = 0; i < fullBoxes + 1; i++)
        {
            offlineIncomePanelUI.boxes[i].Show(i < fullBoxes ? 1f : boxes - fullBoxes);
        }
    }

    private void ShowAllBoxes()
    {
        for(int i = 0; i < offlineIncomePanelUI.boxes.Count; i++)
        {
            offlineIncomePanelUI.boxes[i].Show(1f);
        }
    }

    public void SetIncomeAndWorkerWages(ulong income, ulong workerWages, int scientistsPoints)
    {
        // income is unsigned, so this only matches zero; the wages are zeroed with it and the
        // no-income layout appears after one second.
        if(income <= 0)
        {
            income = 0UL;
            workerWages = 0UL;

            StartCoroutine(OnNoIncome(1f));
        }

        this.income = income;
        this.workerWages = workerWages;

        offlineIncomePanelUI.money.text = DisplayedAmount.GetDisplayedAmount(income) + " " + Sprites.moneySprite;
        offlineIncomePanelUI.points.text = DisplayedAmount.GetDisplayedAmount(scientistsPoints) + " " + Sprites.navyBlueBottleSprite;

        // Stops the time scramble as soon as the amounts are known, then enables the buttons if
        // there is anything to take.
        stopAllAnimations = true;
        OnAnimationsOfDigitsAreFinished();
    }

    private void SetOfflineTime(GameObject panel)
    {
        var timeSpan = TimeSpan.FromSeconds(secondsOffline);
        timeContainer = offlineIncomePanelUI.time;

        // Days are folded into the hour pair, e.g. 90061 seconds is 1 day 1 h 1 m 1 s, which gives
        // "250101".
        if (timeSpan.TotalHours < 100)
        {
            var hours = (timeSpan.Hours + 24 * timeSpan.Days).ToString("D2");
            var minutes = timeSpan.Minutes.ToString("D2");
            var seconds = timeSpan.Seconds.ToString("D2");

            UpdateTimeContainer(hours + minutes + seconds);
        }
        else if (timeSpan.TotalDays < 100)
        {
            // From 100 hours up to 100 days the slots show days, hours and minutes, and the HH, MM
            // and SS labels are renamed to match.
            var days = timeSpan.Days.ToString("D2");
            var hours = timeSpan.Hours.ToString("D2");
            var minutes = timeSpan.Minutes.ToString("D2");

            UpdateTimeContainer(days + hours + minutes);
            timeContainer.transform.Find("HH").GetComponent<TextMeshProUGUI>().text = "D";
            timeContainer.transform.Find("MM").GetComponent<TextMeshProUGUI>().text = "H";
            timeContainer.transform.Find("SS").GetComponent<TextMeshProUGUI>().text = "M";
        }
        else
        {
            // Beyond 100 days, 30-day months are taken off while more than 30 days remain, e.g.
            // 150 days gives 4 months with 30 days left, shown as "04" "30" "00".
            int months = 0;
            int moths_days = 30;
            while(timeSpan.TotalDays > moths_days)
            {
                months++;
                timeSpan = timeSpan.Subtract(TimeSpan.FromHours(moths_days * 24));
            }

            if (months < 100)
            {
                var monthsString = months.ToString("D2");
                var days = timeSpan.Days.ToString("D2");
                var hours = timeSpan.Hours.ToString("D2");

                UpdateTimeContainer(monthsString + days + hours);
                timeContainer.transform.Find("HH").GetComponent<TextMeshProUGUI>().text = "M";
                timeContainer.transform.Find("MM").GetComponent<TextMeshProUGUI>().text = "D";
                timeContainer.transform.Find("SS").GetComponent<TextMeshProUGUI>().text = "H";
            }
            else
            {
                // At 100 months or more the time display is hidden.
                offlineIncomePanelUI.time.SetActive(false);
            }
        }

        float animationDelay = 0.25f;

        // Children with their own text are the unit labels and are skipped. In child order, each
        // digit slot gets a start delay 0.25 s longer than the one before it.
        foreach (Transform container in timeContainer.transform)
        {
            var text = container.GetComponent<TextMeshProUGUI>();

            if (text != null) continue;

            var textUI = container.transform.Find("Text").GetComponent<TextMeshProUGUI>();
            StartCoroutine(AnimateDigit(textUI, animationDelay, true));
            animationDelay += 0.25f;
        }
    }

    /// <summary>
    /// Expects at least six characters and maps them in pairs to the Hour, Minute and Second slots,
    /// whatever units the labels show.
    /// </summary>
    private void UpdateTimeContainer(string timeSpan)
    {
        timeContainer.transform.Find("Hour 1/Text").GetComponent<TextMeshProUGUI>().text = timeSpan[0].ToString();
        timeContainer.transform.Find("Hour 2/Text").GetComponent<TextMeshProUGUI>().text = timeSpan[1].ToString();
        timeContainer.transform.Find("Minute 1/Text").GetComponent<TextMeshProUGUI>().text = timeSpan[2].ToString();
        timeContainer.transform.Find("Minute 2/Text").GetComponent<TextMeshProUGUI>().text = timeSpan[3].ToString();
        timeContainer.transform.Find("Second 1/Text").GetComponent<TextMeshProUGUI>().text = timeSpan[4].ToString();
        timeContainer.transform.Find("Second 2/Text").GetComponent<TextMeshProUGUI>().text = timeSpan[5].ToString();
    }

    /// <summary>
    /// Changes the digit every digitAnimationFrequency seconds until its time runs out or
    /// stopAllAnimations is set, then restores the starting digit; e.g. time 0.25 gives about five
    /// changes.
    /// </summary>
    private IEnumerator AnimateDigit(TextMeshProUGUI digitText, float time, bool isSecondsOffline)
    {
        var startDigit = digitText.text;
        while (!stopAllAnimations && ((time > 0) || (!isSecondsOffline && animatedDigits.Count == 0)))
        {
            int draw = 0;
            string lastDigit;

            lastDigit = digitText.text;
            // Draws up to six times to avoid showing the same digit twice in a row; a repeat can
            // still remain after the sixth draw.
            do
            {
                digitText.text = UnityEngine.Random.Range(0, 10).ToString();
                draw++;
            } while (lastDigit == digitText.text && draw <= 5);

            time -= digitAnimationFrequency;

            if(!isSecondsOffline && !animationsOfAmountsWillBeStoppedAtOnce && time <= 0f)
            {
                animationsOfAmountsWillBeStoppedAtOnce = true;
            }

            yield return new WaitForSeconds(digitAnimationFrequency);
        }

        digitText.text = startDigit;
    }

    private void UpdateButtons()
    {
        // Both buttons stay disabled until OnAnimationsOfDigitsAreFinished sees a positive income.
        offlineIncomePanelUI.take.onClick.AddListener(Take);
        offlineIncomePanelUI.take.interactable = false;

        offlineIncomePanelUI.takeX2.onClick.AddListener(OnAdButtonWasPressed);
        offlineIncomePanelUI.takeX2.interactable = false;
    }

    private void OnAnimationsOfDigitsAreFinished()
    {
        if (income > 0)
        {
            offlineIncomePanelUI.take.interactable = true;
            offlineIncomePanelUI.takeX2.interactable = true;
            offlineIncomePanelUI.takeX2.gameObject.AddComponent<AdButton>();
        }
    }

    private IEnumerator OnNoIncome(float delay)
    {
        // After the delay the panel offers only closing: the scramble stops, both take buttons are
        // hidden and every recorded close button is shown.
        yield return new WaitForSeconds(delay);

        stopAllAnimations = true;
        offlineIncomePanelUI.take.gameObject.SetActive(false);
        offlineIncomePanelUI.takeX2.gameObject.SetActive(false);
        foreach(var button in closeButtons)
        {
            button.gameObject.SetActive(true);
        }
    }

    private void Take()
    {
        // Pays income, which is already doubled if the ad completed, then closes the panel, plays
        // the coin effect from the pointer position and notifies the offline income manager.
        Player.AddMoney(income, 0f);
        Singleton<PanelManager>.Instance.TryToClosePanel(Panel.OfflineIncome);
        Singleton<EarningsAnimatorManager>.Instance.PlayCurrencyEarnAnimation((long)income, PositionsConverter.GetMousePosition(), CurrencyAnimType.Money, CanvasType.AboveUI);
        Singleton<OfflineIncomeManager>.Instance.OnIncomePanelWasClosed();
    }

    private void OnAdButtonWasPressed()
    {
        // Only the ad's completion callback doubles income; the payout still waits for Take.
        Singleton<Ads>.Instance.ShowAd(() =>
        {
            income *= 2;
            StartCoroutine(TakeX2Animation());
            AnalyticsEvents.EventsManagerMethods.OnAdWasWatched("Offline income - Odbierz x2");
        }, true);
    }

    private IEnumerator TakeX2Animation()
    {
        // Hides the x2 button so the income cannot be doubled a second time.
        offlineIncomePanelUI.takeX2.gameObject.SetActive(false);

        var pulseTime = 0.5f;
        // Two Yoyo loops of 0.5 s scale up to 1.25 and back, so the text changes after the first
        // loop, at the largest scale.
        offlineIncomePanelUI.money.transform.DOScale(new Vector3(pulseScale, pulseScale), pulseTime).SetLoops(2, LoopType.Yoyo).SetEase(Ease.Linear);

        yield return new WaitForSeconds(pulseTime);

        offlineIncomePanelUI.money.text = DisplayedAmount.GetDisplayedAmount(income) + " " + Sprites.moneySprite;
    }
}
