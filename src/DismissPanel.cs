/*
 * Shows a confirmation panel for dismissing one worker, where the player confirms either by paying
 * money or by watching an ad. ShowPanel must run first because it stores the worker that the
 * button handlers and the ad callback later dismiss. Both paths end in Dismiss, which closes the
 * panel, removes the worker, refreshes the all-workers panel and charges money only on the paid
 * path.
 */
using AnalyticsEvents;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DismissPanel : Singleton<DismissPanel> {

    private Worker selectedWorker;

    public void ShowPanel(Worker worker) {

        selectedWorker = worker;

        Singleton<PanelManager>.Instance.ShowPanel(gameObject, string.Empty, Background.Small, Panel.Dismiss, false, null, panel => {

            // The fee is three times the worker's wages, so wages of 40 give a fee of 120, which
            // the pay listener captures.
            int fee = selectedWorker.Wages() * 3;

            Button payButton = panel.transform.Find("Pay/Button").GetComponent<Button>();
            payButton.onClick.AddListener(() => Pay(fee));
            payButton.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = fee + " " + Sprites.moneySprite;
            PayButton payButtonPrice = payButton.gameObject.AddComponent<PayButton>();
            payButtonPrice.SetTypeAndPrice(PayButtonType.Money, fee);

            panel.transform.Find("Advertisement/Button").GetComponent<Button>().onClick.AddListener(Advertisement);
        }, null, null, null, null, false, false, false, true);
    }

    /// <summary>
    /// A fee of zero, the default for the ad path, leaves the money untouched.
    /// </summary>
    private void Dismiss(int fee = 0) {
        Singleton<PanelManager>.Instance.TryToClosePanel(Panel.Dismiss);
        Singleton<HumanResources>.Instance.DismissWorker(selectedWorker);
        Singleton<PanelManager>.Instance.TryToRefreshPanel(Panel.AllWorkers);
        if (fee > 0) {
            Player.SubtractMoney(fee);
        }
    }

    private void Pay(int fee) {
        Dismiss(fee);
    }

    private void Advertisement() {
        Singleton<Ads>.Instance.ShowAd(() => {
            Dismiss();
            EventsManagerMethods.OnAdWasWatched("Zakładka pracownicy - Zwolnij");
        }, true);
    }
}
