/*
 * Opens the express line panel and wires its ad button so that ExpressLine's speed-up starts from
 * the ad callback.
 */
using UnityEngine.Events;
using UnityEngine;

public class ExpressLinePanel : MonoBehaviour
{
    public void ShowPanel()
    {
        Singleton<PanelManager>.Instance.ShowPanel(gameObject, "Ekspresowa Linia", Background.VerySmallNavyBlue, Panel.ExpressLine, 
            true, Direction.Right, (panel) =>
        {
            var panelUI = panel.GetComponent<ExpressLinePanelUI>();
            panelUI.watchAd.onClick.AddListener(() =>
            {
                // The close and the analytics call follow ShowAd directly; Accelerate itself runs
                // only from the ad callback.
                Singleton<Ads>.Instance.ShowAd(Singleton<ExpressLine>.Instance.Accelerate, true);
                Singleton<PanelManager>.Instance.TryToClosePanel(Panel.ExpressLine);
                AnalyticsEvents.EventsManagerMethods.OnAdWasWatched("Zakładka ekspresowa Linia");
            });
        });
    }
}
