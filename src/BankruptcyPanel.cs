/*
 * Opens the bankruptcy panel through PanelManager with the title "Upadłość" and a large
 * background. Its setup callback wires New game to the restart coroutine and Close to closing the
 * panel.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class BankruptcyPanel : Singleton<BankruptcyPanel>
{
    public void Show()
    {
        Singleton<PanelManager>.Instance.ShowPanel(
            gameObject,
            "Upadłość",
            Background.Large,
            Panel.Bankruptcy,
            true,
            Direction.Left,
            delegate (GameObject panel)
            {
                // The buttons are found by child name, so renaming them in the panel breaks these
                // lookups.
                panel.transform.Find("New game").GetComponent<Button>().onClick.AddListener(() =>
                {
                    StartCoroutine(Singleton<Bankruptcy>.Instance.NewGame());
                });
                panel.transform.Find("Close").GetComponent<Button>().onClick.AddListener(() =>
                {
                    Singleton<PanelManager>.Instance.TryToClosePanel(Panel.Bankruptcy);
                });
            },
            null,
            null,
            null,
            null,
            false,
            false,
            false,
            true
        );
    }
}
