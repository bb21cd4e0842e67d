/// <summary>
/// Shows the outcome of a problem report. success turns on the thank-you text and hides the error
/// text, and false does the reverse. The Close button closes this result panel. Another callback
/// passed to ShowPanel also closes the report panel when success is true.
/// </summary>
public class ReportProblemResultPanel : Singleton<ReportProblemResultPanel>
{
    public void ShowPanel(bool success)
    {
        PanelManager.Instance.ShowPanel(gameObject, string.Empty, Background.MediumOrange, Panel.ReportProblemResult, false, Direction.Unspecified,
            delegate (UnityEngine.GameObject panel)
            {
                panel.transform.Find("Thank you information").gameObject.SetActive(success);
                panel.transform.Find("Something went wrong information").gameObject.SetActive(!success);

                panel.transform.Find("Close").GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => { PanelManager.Instance.TryToClosePanel(Panel.ReportProblemResult); });
            },
            null, null, null, delegate { if (success) { PanelManager.Instance.TryToClosePanel(Panel.ReportProblem); } },
            false, false, false, true);
    }
}
