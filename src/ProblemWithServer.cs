/*
 * Shows at most one server-problem panel at a time, using a date warning when the static flag is
 * set. A request made while the panel is visible does nothing. Closing the panel clears the flag,
 * so later panels use the default text.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class ProblemWithServer : Singleton<ProblemWithServer>
{
    public static bool showWrongDateInformation;

    public void TryToShowPanel()
    {
        if (PanelManager.Instance.IsPanelVisible(Panel.ProblemWithServer))
        {
            return;
        }
        
        PanelManager.Instance.ShowPanel(gameObject, string.Empty, Background.MediumOrange, Panel.ProblemWithServer, true, Direction.Left, panel =>
        {
            if (showWrongDateInformation)
            {
                // Sets the Localize term rather than the text, so the localization component
                // renders the warning.
                panel.transform.Find("Information").GetComponent<Localize>().Term =
                    LocalizationManager.GetTerm("Wystąpił problem z serwerem. Sprawdź czy data na Twoim urządzeniu jest prawidłowa.");
            }
            
            panel.transform.Find("Close").GetComponent<Button>().onClick.AddListener(() =>
            {
                PanelManager.Instance.TryToClosePanel(Panel.ProblemWithServer);
            });
        }, null, null, null, () =>
        {
            showWrongDateInformation = false;
        });
    }
}
