/*
 * Builds the upgrade panel's era containers and keeps them in step with purchases. ShowPanel gives
 * PanelManager a setup callback that reads the current era and creates one container per era,
 * sized by UpgradesInEra. The callback fills the tiles by walking the shared upgrade list, shows
 * buy buttons only in reached eras, marks the next era as locked with a counter and hides later
 * eras. Each buy listener pays, refreshes its tile and, when the era changes, unlocks the locked
 * container and reveals the next hidden one. QuickUpgrades calls back in to refresh the piggy-bank
 * counter and pulse the safe.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

////////////////////////////////////////////////////////////////////////////////////////////////
// Klasa obsługująca panel z ulepszeniami za pieniądze i kryształy
////////////////////////////////////////////////////////////////////////////////////////////////

public class QuickUpgradesPanel : Singleton<QuickUpgradesPanel>
{
    /// <summary>
    /// One-based era seen at the last check. It is compared after each purchase to detect an era
    /// change.
    /// </summary>
    int era;
    /// <summary>
    /// Assigned in the ShowPanel callback. Methods that use it without a null check assume the
    /// panel has been shown.
    /// </summary>
    QuickUpgradePanelUI quickUpgradePanelUI;

    /// <summary>
    /// Container of the next era to unlock. Its header shows how many upgrades are still missing.
    /// </summary>
    GameObject lockedEra;
    TextMeshProUGUI lockedText;
    /// <summary>
    /// Future-era containers hidden at setup, in ascending era order. The front one is revealed on
    /// each era change.
    /// </summary>
    List<GameObject> hiddenEraContainers = new List<GameObject>();

    public void ShowPanel(bool showAnimation)
    {
        PanelManager.Instance.ShowPanel
        (
            gameObject,
            "Badania",
            Background.Large,
            Panel.QuickUpgrades,
            showAnimation,
            Direction.Left,
            panel =>
            {
                // GetEra is one-based, while the loop below counts eras from zero.
                era = QuickUpgrades.Instance.GetEra();
                quickUpgradePanelUI = panel.GetComponent<QuickUpgradePanelUI>();

                StartCoroutine(PanelManager.Instance.SetScrollRect(Panel.QuickUpgrades, quickUpgradePanelUI.scrollRect, true, false));

                quickUpgradePanelUI.piggybank.onClick.AddListener(PiggyBankPanel.Instance.ShowPanel);

                UpdateSumOfUpgrades();

                // i walks the full upgrade list across all eras. This relies on the list being
                // ordered by era, as the table in QuickUpgrades is.
                int i = 0;
                hiddenEraContainers.Clear();
                // At maxEra every era is reached, so no container is locked or hidden.
                bool isMaxEra = era == QuickUpgrades.maxEra;
                for (int currentEra = 0; currentEra < QuickUpgrades.maxEra; currentEra++)
                {
                    // The zero-based index equal to the one-based era is the era after the current
                    // one. Example: at era 2, indexes 0 and 1 get active buttons, index 2 (shown
                    // as Era 3) is locked, and indexes 3 to 9 are hidden.
                    bool containterForCurrentEra = currentEra == era && !isMaxEra;
                    bool completingTheErasNeedLevelForUnclock = currentEra >= era && !isMaxEra;
                    int upgradesInEra = QuickUpgrades.Instance.UpgradesInEra(currentEra + 1);

                    // The template is chosen by the displayed tile count, so the number of tiles
                    // equals UpgradesInEra.
                    var eraContainer = Instantiate(quickUpgradePanelUI.GetEraContainer(upgradesInEra), quickUpgradePanelUI.eraContainersParent.transform);
                    // Clones are activated explicitly because the templates are deactivated at the
                    // end of this callback.
                    eraContainer.gameObject.SetActive(true);

                    EraContainerUI eraContainerUI = eraContainer.GetComponent<EraContainerUI>();
                    eraContainerUI.era.text =LocalizationManager.GetTextTranslation("Era") + " " + (currentEra + 1);
                                   
                    for (int j = 0; j < eraContainerUI.upgrades.Count; j++)
                    {
                        QuickUpgradeData upgradeData = QuickUpgrades.Instance.GetUpgradeData(i);

                        // Skips the same three types that UpgradesInEra leaves out, keeping tiles
                        // and data aligned.
                        while (upgradeData.type == QuickUpgradeType.RawMaterialPrices ||
                            upgradeData.type == QuickUpgradeType.StorehouseCapacity ||
                            upgradeData.type == QuickUpgradeType.FinalStandControlTime)
                        {
                            i++;
                            upgradeData = QuickUpgrades.Instance.GetUpgradeData(i);
                        }

                        QuickUpgradeUI quickUpgrade = eraContainerUI.upgrades[j];
                        SetDataInQuickUpgradeDataContainer(upgradeData, quickUpgrade);
                        i++;
                    }

                    UpdateButtonsInEraContainer(eraContainerUI, !completingTheErasNeedLevelForUnclock);

                    if (containterForCurrentEra)
                    {
                        lockedEra = eraContainer;
                        lockedText = eraContainerUI.era;
                        lockedText.color = SharedData.GREEN;
                        // Shows the missing count on the locked header right away.
                        UpdateMissingUpgradesForNextEra();
                    }
                    else if(!isMaxEra)
                    {
                        bool futureEra = currentEra > era;
                        if (futureEra)
                        {
                            eraContainer.gameObject.SetActive(false);
                            hiddenEraContainers.Add(eraContainer);
                        }
                    }
                }

                // The templates are hidden so that only the instantiated clones appear.
                quickUpgradePanelUI.eraContainer3UpgradesPrefab.SetActive(false);
                quickUpgradePanelUI.eraContainer4UpgradesPrefab.SetActive(false);
                quickUpgradePanelUI.eraContainer5UpgradesPrefab.SetActive(false);
                quickUpgradePanelUI.eraContainer6UpgradesPrefab.SetActive(false);
            },
            null,
            null,
            null,
            QuickUpgrades.Instance.KillAllAnims,
            false,
            false,
            false,
            true
        );
    }

    void UpdateLockedEraContainer()
    {
        // With nothing locked, as at maxEra, there is nothing to unlock. Otherwise the header
        // turns navy, is relabelled with the new era, and the buy buttons are shown.
        if(lockedEra == null)
        {
            return;
        }

        EraContainerUI eraContainerUI = lockedEra.GetComponent<EraContainerUI>();
        eraContainerUI.era.color = SharedData.NAVY_BLUE;
        eraContainerUI.era.text = LocalizationManager.GetTextTranslation("Era") + " " + QuickUpgrades.Instance.GetEra();

        UpdateButtonsInEraContainer(eraContainerUI, true);
    }

    void UpdateButtonsInEraContainer(EraContainerUI eraContainerUI, bool active)
    {
        for(var i = 0; i < eraContainerUI.upgrades.Count; i++)
        {
            eraContainerUI.upgrades[i].buy.gameObject.SetActive(active);
        }  
    }

    void UpdateMissingUpgradesForNextEra()
    {
        // GetEra also refreshes missingUpgradesForNextEra before it is read below. At maxEra no
        // count is shown.
        if (QuickUpgrades.Instance.GetEra() == QuickUpgrades.maxEra)
        {
            return;
        }

        if(lockedText != null)
        {
            lockedText.text = LocalizationManager.GetTextTranslation("Kup jeszcze /1/ ulepszeń, aby odblokować kolejne").Replace("/1/", QuickUpgrades.Instance.missingUpgradesForNextEra.ToString());
        }
    }

    void ShowHiddenEraContainer()
    {
        // Promotes the nearest hidden era to locked, green and visible. It is then dropped from
        // the hidden list.
        if(hiddenEraContainers.Count > 0)
        {
            lockedEra = hiddenEraContainers[0].gameObject;
            lockedText = lockedEra.GetComponent<EraContainerUI>().era;
            lockedText.color = SharedData.GREEN;

            hiddenEraContainers[0].gameObject.SetActive(true);
            hiddenEraContainers.RemoveAt(0);
        }
    }

    public void UpdateSumOfUpgrades()
    {
        // Guarded because QuickUpgrades calls this even when the panel has not been built. The
        // piggy-bank button is clickable only when at least one crystal is waiting.
        if (quickUpgradePanelUI == null || quickUpgradePanelUI.piggybankText == null)
            return;

        int crystalsUpgradeRewards = QuickUpgrades.Instance.GetCrystalsReward();
        quickUpgradePanelUI.piggybank.interactable = crystalsUpgradeRewards > 0;

        quickUpgradePanelUI.piggybankText.text = crystalsUpgradeRewards + " " + Sprites.crystalsSprite;
    }

    public void PulseSafe()
    {
        if (quickUpgradePanelUI != null)
        {
            // Skipped while the safe is already tweening, so pulses do not stack. Two yoyo loops
            // scale it to 1.2 and back over one second.
            if (!DOTween.IsTweening(quickUpgradePanelUI.safe.transform))
            {
                quickUpgradePanelUI.safe.transform.DOScale(1.2f, 0.5f).SetLoops(2, LoopType.Yoyo);
            }
        }
    }

    /// <summary>
    /// Target of the crystal flight in QuickUpgrades. The ShowPanel callback must have run first.
    /// </summary>
    public Transform GetSafeTransform() => quickUpgradePanelUI.safe.transform;

    void SetDataInQuickUpgradeDataContainer(QuickUpgradeData upgradeData, QuickUpgradeUI container)
    {
        // Fills one tile. While the upgrade can still level, its buy button is rewired, and the
        // listener calls this method again to show the new level and price.
        container.title.text = upgradeData.GetTitle();
        container.image.sprite = QuickUpgrades.Instance.upgradeSprites.First(quickUpgrade => quickUpgrade.upgrade == upgradeData.type).sprite;

        if (upgradeData.CanBuyLevel())
        {
            // The price is read once here and captured by the listener, so the charge is the price
            // shown before BuyLevel raises the level.
            long price = upgradeData.GetPrice();
            bool moneyPrice = upgradeData.payButtonType == PayButtonType.Money;

            container.buyText.text = "UPGRADE\n" + DisplayedAmount.GetDisplayedAmount(price) + " " + (moneyPrice ? Sprites.moneySprite : Sprites.crystalsSprite);
            // Listeners are cleared because this method runs again on the same button after every
            // purchase.
            container.buy.onClick.RemoveAllListeners();
            container.buy.onClick.AddListener(() =>
            {
                QuickUpgrades.Instance.BuyLevel(upgradeData);

                // When the testing flag shorterTime is set, four more levels are added per click.
                // The payment below is still made once, at the captured price.
                if (Testing.Instance.shorterTime)                
                    for (int i = 0; i < 4; i++)                    
                        QuickUpgrades.Instance.BuyLevel(upgradeData);

                PaymentAnimation.Instance.Show(price, moneyPrice ? Sprites.moneySprite : Sprites.crystalsSprite, true, 0f);

                if (moneyPrice)
                {
                    Player.SubtractMoney(price);
                }
                else
                {
                    Player.SubtractCrystals(price);
                }
                
                SetDataInQuickUpgradeDataContainer(upgradeData, container);

                // The era may rise after a purchase. The locked container is then unlocked and,
                // below maxEra, the next hidden one becomes locked.
                int currentEra = QuickUpgrades.Instance.GetEra();
                if(era != currentEra)
                {
                    era = currentEra;
                    UpdateLockedEraContainer();

                    if (currentEra != QuickUpgrades.maxEra)
                    {
                        ShowHiddenEraContainer();
                    }
                }

                UpdateMissingUpgradesForNextEra();

            });

            // The PayButton gets the same pay type and price as the label.
            container.buy.GetComponent<PayButton>().SetTypeAndPrice(moneyPrice ? PayButtonType.Money : PayButtonType.Crystals, price);;

        }
        else
        {
            // At the cap, the button is disabled and labelled MAX, and its PayButton is removed.
            container.buy.interactable = false;
            container.buyText.text = LocalizationManager.GetTextTranslation("MAX");
            Destroy(container.buy.GetComponent<PayButton>());
        }

        container.progress.value = upgradeData.GetProgress();
        // The right end piece of the progress bar is shown only when the upgrade has reached its
        // cap.
        container.progressRightEnd.SetActive(!upgradeData.CanBuyLevel());
        container.progressDescription.text = upgradeData.GetProgressDescription();
    }
}
