/*
 * Inspector holder for the express line panel's ad button.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExpressLinePanelUI : MonoBehaviour
{
    public Button watchAd;
}
