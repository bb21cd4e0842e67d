/*
 * Controls the loading overlays. On Start it shows the scene-loading panel with the rails object
 * hidden, then one frame later closes that panel and reactivates the rails. It also shows a
 * waiting-for-server panel tied to one request URL and closes it only when that same URL is
 * reported finished.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class Loading : Singleton<Loading>
{
    public GameObject rails;
    [HideInInspector] public string waitingForServerResponseUrl;

    public static bool showPanelInStartFunction = true;    

    void Start()
    {
        if(showPanelInStartFunction)
        {
            rails.SetActive(false);
            ShowSceneLoadingPanel();
            StartCoroutine(HidePanelAndShowRailsInNextFrame());
        }

        // The flag is reset after every Start, so setting showPanelInStartFunction to false skips
        // the loading panel for just the next Start.
        showPanelInStartFunction = true;
    }

    IEnumerator HidePanelAndShowRailsInNextFrame()
    {
        yield return null; // let the panel be shown

        PanelManager.Instance.TryToClosePanel(Panel.SceneLoading);
        rails.SetActive(true);
    }

    public void ShowWaitingForServerResponsePanel(string url)
    {
        waitingForServerResponseUrl = url;

        PanelManager.Instance.ShowPanel(gameObject, string.Empty, Background.SmallToMediumWithLines, Panel.WaitingForServerResponse, false, null, panel => {
            panel.transform.Find("Loading").GetComponent<Animator>().SetBool("Slow pulse", true);
        }, null, null, null, null, false, true, false, true);
    }

    public void TryToHideWaitingForServerResponsePanel(string url)
    {
        // A finished request with a different URL leaves the panel open; string.Equals also
        // handles a null stored URL.
        if(string.Equals(waitingForServerResponseUrl, url))
        {
            PanelManager.Instance.TryToClosePanel(Panel.WaitingForServerResponse);
            waitingForServerResponseUrl = string.Empty;
        }
    }

    public void ShowSceneLoadingPanel()
    {
        PanelManager.Instance.ShowPanel(gameObject, string.Empty, Background.LargeRectangular, Panel.SceneLoading, false, null, null, null, null, null, null, false, true, false, true);
    }
}
