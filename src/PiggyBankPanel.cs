/*
 * Opens the piggy bank panel through PanelManager. It fills in the crystal reward and enables
 * buying only once BuyingCrystalsPanel is initialized. When a purchase completes, the player gets
 * the crystals with an animation, the collected amount is reset, the panel closes, the upgrade sum
 * refreshes and analytics are told.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using TMPro;
using UnityEngine.Events;

public class PiggyBankPanel : Singleton<PiggyBankPanel>
{
    public void ShowPanel()
    {
        PanelManager.Instance.ShowPanel(gameObject, string.Empty, Background.SmallMoreRectangular, Panel.PiggyBank, true, Direction.Right, panel =>
        {
            var ui = panel.GetComponent<PiggyBankPanelUI>();

            int crystals = QuickUpgrades.Instance.GetCrystalsReward();
            ui.amountOfCrystals.text = crystals.ToString() + " " + Sprites.crystalsSprite;

            var interactable = BuyingCrystalsPanel.Instance.IsInitialized();
            ui.buy.GetComponent<UnityEngine.UI.Button>().interactable = interactable;

            ui.buy.onPurchaseComplete.AddListener(GetPiggyBankCrystals);
        }, null, null, null, null, false, false, false, true);
    }

    void GetPiggyBankCrystals(Product product)
    {
        // The reward is read before ResetPiggyBankCollectedCrystals runs below, so the amount
        // granted is the one that was collected.
        int crystals = QuickUpgrades.Instance.GetCrystalsReward();
        Player.AddCrystals(crystals, AnalyticsEvents.SourceOfCrystalEarnings.Bought);

        EarningsAnimatorManager.Instance.PlayCurrencyEarnAnimation(
            crystals,
            PositionsConverter.GetMousePosition(),
            CurrencyAnimType.Crystals,
            CanvasType.AboveUI);

        QuickUpgrades.Instance.ResetPiggyBankCollectedCrystals();
        PanelManager.Instance.TryToClosePanel(Panel.PiggyBank);

        QuickUpgradesPanel.Instance.UpdateSumOfUpgrades();

        AnalyticsEvents.EventsManagerMethods.OnPiggyBankCrystalsWereBought(crystals);
    }
}
