/*
 * Shows a quit-confirmation panel when Escape is pressed and that panel isn't already visible. Its
 * Yes button pauses music, runs the sound quit handler, sets gameWasClosed and quits the
 * application, while No just closes the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class LeavingGame : MonoBehaviour
{
    public static bool gameWasClosed = false;

    void Update()
    {
        if(Input.GetKeyDown(KeyCode.Escape) && !PanelManager.Instance.IsPanelVisible(Panel.LeavingGame))
        {
            ShowPanel();
        }
    }

    public void ShowPanel()
    {
        PanelManager.Instance.ShowPanel(gameObject, string.Empty, Background.VerySmall, Panel.LeavingGame, true, Direction.Right, panel => {
            panel.transform.Find("Yes").GetComponent<Button>().onClick.AddListener(() => {
                ANAMusic.OnApplicationPause(true);
                Sounds.Instance.OnApplicationQuit();
                gameWasClosed = true;
                Application.Quit();
            });
            panel.transform.Find("No").GetComponent<Button>().onClick.AddListener(() => {
                PanelManager.Instance.TryToClosePanel(Panel.LeavingGame);
            });
        });
    }
}
