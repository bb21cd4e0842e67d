/*
 * Tracks progress toward the next location and runs the sale that moves the player there. Start
 * caches the saved message data and the current money threshold, then re-checks on every
 * moneyAmountChanged event. Once earnings reach the threshold, the sheikh walks in and the
 * new-area message appears. ShowStatePanel builds one row per city, marked unlocked, in progress
 * or locked. Its sell button starts a coroutine that grants rewards, raises prestige and reloads
 * the active scene, while canShowStatePanel blocks the panel from then on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class Prestige : Singleton<Prestige>
{
    /// <summary>
    /// Threshold for the current prestige. Start and each ShowStatePanel call refresh it, and
    /// CanSellFactory compares earnings against it.
    /// </summary>
    private ulong moneyRequired;

    private PrestigeInformationData data;

    /// <summary>
    /// Cleared when a sale starts and never set back to true in this class.
    /// </summary>
    private bool canShowStatePanel = true;
    /// <summary>
    /// The list index matches the prestige level, so prestige 0 is the first entry; the nine
    /// entries set how many rows the state panel draws.
    /// </summary>
    private readonly List<string> cities =
        new List<string> {"Forest", "Small village", "Small city", "Warsaw", "Paris", "Berlin", "London", "New York", "Tokio"};

    private void Start()
    {
        data = Player.Instance.prestigeInformationData;
        moneyRequired = GetMoneyRequired(Player.Instance.prestige);

        // Subscribing before the direct call means both the current amount and later changes get
        // checked.
        EventManager.AddListener("moneyAmountChanged", UpdateSheikhAndPanels);
        UpdateSheikhAndPanels();
    }

    private void UpdateSheikhAndPanels()
    {
        // The visibility check keeps repeated money events from restarting the walk; the panel
        // refresh runs on every event.
        if (CanSellFactory() && !Sheikh.Instance.IsVisible())
        {
            Sheikh.Instance.Walk();
            TryToShowNewAreaIsAvailableMessage();
        }
        
        PanelManager.Instance.TryToRefreshPanel(Panel.PrestigeState);
    }

    public void ShowStatePanel(bool showAnimation)
    {
        if (!canShowStatePanel)
        {
            return;
        }

        moneyRequired = GetMoneyRequired(Player.Instance.prestige);
        PanelManager.Instance.ShowPanel(gameObject, "Lokalizacja fabryki", Background.MediumWithDollars, Panel.PrestigeState, showAnimation,
            Direction.Right, panel =>
            {
                InformationInStatePanel(panel);
            }, panel =>
            {
                // This second callback rebuilds the panel by closing it and showing it again
                // without animation, so the figures are read afresh.
                PanelManager.Instance.TryToClosePanel(Panel.PrestigeState);
                ShowStatePanel(false);
            }, null, null, null, false, false, false, showAnimation);
        // Showing the panel counts as reading the new-area message, once it is available, so it
        // is hidden and marked closed.
        if (CanSellFactory()) CloseNewAreaIsAvailableMessage();
    }

    private void InformationInStatePanel(GameObject panel)
    {
        PrestigeStatePanelUI panelUI = panel.GetComponent<PrestigeStatePanelUI>();
        
        for (int i = 0; i < cities.Count; ++i)
        {
            // With prestige 1, rows 0 and 1 are unlocked, row 2 is being unlocked and rows 3 to 8
            // are locked.
            bool isUnlocked = i <= Player.Instance.prestige;
            bool isUnlocking = Player.Instance.prestige == i - 1;
            
            if (isUnlocked)
            {
                var unlockedCityUI = Instantiate(panelUI.unlockedCityUIPrefab.gameObject, panelUI.unlockedCityUIPrefab.transform.parent).GetComponent<UnlockedCityUI>();
                unlockedCityUI.cityName.text = cities[i];

            }
            else if (isUnlocking)
            {
                var unlockingCityUI = Instantiate(panelUI.unlockingCityUIPrefab.gameObject, panelUI.unlockingCityUIPrefab.transform.parent).GetComponent<UnlockingCityUI>();
                
                unlockingCityUI.cityName.text = cities[i];

                // The fill is earned money over the threshold: 20,000,000 earned against
                // 40,000,000 gives 0.5.
                unlockingCityUI.progress.value =
                    (float) (Big_Integer.ConvertToDecimal(Player.Instance.earnedMoneyCurrentPrestige) / Big_Integer.ConvertToDecimal(moneyRequired));
                
                // Disabling the Slider component leaves the fill drawn but stops the player from
                // dragging it.
                unlockingCityUI.progress.enabled = false;

                unlockingCityUI.progressText.text = DisplayedAmount.GetDisplayedAmount(Player.Instance.earnedMoneyCurrentPrestige) + " / "
                                                                                                                                                       + DisplayedAmount
                                                                                                                                                           .GetDisplayedAmount(moneyRequired);

                unlockingCityUI.crystals.text = $"+{DisplayedAmount.GetDisplayedAmount(GetCrystalsReward())} {Sprites.crystalsSprite}";

                // Shows the current car-price bonus plus the next level's value; at prestige 1 the
                // added part reads 100%.
                unlockingCityUI.bonusSellingCars.text =
                    (Player.Instance.percentOfIncreasePriceOfCars.ToString("0") + "% + <color="+ SharedData.lightGreen + ">" + GetPercentOfIncreasePriceOfCars(Player.Instance.GetPrestige() + 1).ToString("0") + "% " + Sprites.moneySprite + "</color>");

                unlockingCityUI.bonusDevelopingCars.text =  
                    Scientists.Instance.GetTotalPercentIncreaseOfPoints().ToString() + "%" + " + <color=" + SharedData.lightGreen + ">" 
                                                             + Scientists.Instance.GetPercentIncreaseOfPoints(Player.Instance.prestige).ToString() + "% " + Sprites.navyBlueBottleSprite + "</color>";

            
                // The button is always drawn but is clickable only once earnings reach the
                // threshold.
                unlockingCityUI.sellFactory.interactable = CanSellFactory();
                unlockingCityUI.sellFactory.onClick.AddListener(() =>
                {
                    PanelManager.Instance.TryToClosePanel(Panel.PrestigeState);
                    // Set before the coroutine starts so that ShowStatePanel returns early and
                    // can't reopen the panel during the nine-second wait.
                    canShowStatePanel = false;
                    StartCoroutine(SellFactory());
                    Sounds.Instance.PlaySound(SoundName.PrestigeAccepted);
                });

            }
            else
            {
                var lockedCityUI = Instantiate(panelUI.lockedCityUIPrefab.gameObject, panelUI.lockedCityUIPrefab.transform.parent).GetComponent<LockedCityUI>();
                
                lockedCityUI.cityName.text = cities[i];
                // Locked rows show the threshold of the level before, which unlocks them, for
                // example index 3 gives 10,000,000 * 4^2 = 160,000,000.
                lockedCityUI.moneyRequired.text = DisplayedAmount.GetDisplayedAmount(GetMoneyRequired(i - 1));
            }
        }

        panelUI.DisablePrefabs();
    }

    private ulong GetMoneyReward()
    {
        // At prestige 2 this is 310,000 plus the PrestigeMoney quick-upgrade amount.
        return Convert.ToUInt64(110000 + Player.Instance.GetPrestige() * 100000 + QuickUpgrades.Instance.GetUpgrade(QuickUpgradeType.PrestigeMoney, false, false));
    }
    
    private ulong GetCrystalsReward()
    {
        // 50 crystals at prestige 0 plus 25 per level, so prestige 2 gives 100.
        return Convert.ToUInt64(50 + Player.Instance.GetPrestige() * 25);
    }

    private IEnumerator SellFactory()
    {
        // The animation is given 9 - 0.25 seconds, against a wait of 9 seconds.
        RainOfMoneyAnimation.Instance.Play(9 - 0.25f);
        yield return new WaitForSeconds(9);
        // Rewards and the next level's price bonus are granted while prestige still holds the old
        // value, so the analytics call after AddPrestige names the city just reached.
        Player.Instance.OnPrestigeAdded(GetMoneyReward(), Convert.ToInt64(GetCrystalsReward()), GetPercentOfIncreasePriceOfCars(Player.Instance.GetPrestige() + 1));
        Player.AddPrestige();
        AnalyticsEvents.EventsManagerMethods.LocationUnlocked(cities[Player.Instance.GetPrestige()]);
        // Clears Loading.showPanelInStartFunction, then reloads player data and the active scene;
        // unused assets are released last.
        Loading.showPanelInStartFunction = false;
        Player.Instance.Load();
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        GC.Collect();
        Resources.UnloadUnusedAssets();
    }

    private bool CanSellFactory()
    {
        return Player.Instance.earnedMoneyCurrentPrestige >= moneyRequired;
    }

    private float GetPercentOfIncreasePriceOfCars(int prestige)
    {
        // Linear at 50% per prestige level, so level 3 gives 150.
        return 50 * prestige;
    }

    private ulong GetMoneyRequired(int prestige)
    {
        ulong requiredMoneyForFirstLocation = 10000000;
            
        // Grows fourfold per level: prestige 0, 1 and 2 need 10,000,000, 40,000,000 and
        // 160,000,000. Math.Pow works in double, and the result is converted back to ulong.
        return prestige == 0
            ? requiredMoneyForFirstLocation
            : Convert.ToUInt64(requiredMoneyForFirstLocation * Math.Pow(4, prestige));
    }

    public string GetCity()
    {
        // Past the last entry the final city is returned, so prestige 9 still yields the ninth
        // name.
        if (Player.Instance.prestige + 1 > cities.Count)
        {
            return cities.Last();
        }

        return cities[Player.Instance.prestige];
    }

    public void TryToShowNewAreaIsAvailableMessage()
    {
        // Once the message has been closed, the saved flag keeps it from showing again.
        if (data.newAreaIsAvailableMessageWasClosed)
        {
            return;
        }
        TopBar.Instance.newAreaIsAvailable.gameObject.SetActive(true);
    }

    public void CloseNewAreaIsAvailableMessage()
    {
        TopBar.Instance.newAreaIsAvailable.gameObject.SetActive(false);

        data.newAreaIsAvailableMessageWasClosed = true;
        Player.Instance.SavePrestigeInformationData(data);
        // ShowStatePanel calls this method after showing the panel. This check ends that exchange,
        // as long as the panel counts as visible by then.
        if (!PanelManager.Instance.IsPanelVisible(Panel.PrestigeState))
        {
            ShowStatePanel(true);
        }
    }
}
