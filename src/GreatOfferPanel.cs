/*
 * Opens the great offer panel and fills it from the store price labels. The crossed-out old price
 * is the sum of the crystal price and the box price. On a completed purchase, it calls
 * GreatOffer.Buy and closes the panel on the next frame.
 */
using System.Collections;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class GreatOfferPanel : MonoBehaviour
{
    /// <summary>
    /// Used instead of the store label when running in the Windows editor.
    /// </summary>
    private const string examplePrice = "10,00 zł";

    public void ShowPanel()
    {
        Singleton<PanelManager>.Instance.ShowPanel(container: gameObject, title: "Super oferta",
            backgroundType: Background.MediumWithLines, panelType: Panel.GreatOffer, showAnimation: true, direction: Direction.Left,
            panelContent: (panel) =>
            {
                GreatOfferPanelUI panelUI = panel.GetComponent<GreatOfferPanelUI>();
                panelUI.oldPrice.text = DisplayedAmount.Get(GetPrice(panelUI.priceCrystals.text) + GetPrice(panelUI.priceBoxes.text));
                // One box owned gets 9 boxes; every other state gets 8.
                panelUI.amountOfBoxes.text = (9 - (Singleton<RawMaterials>.Instance.GetState() == RawMaterialBoxes.One ? 0 : 1)).ToString();

                panelUI.buy.onPurchaseComplete.AddListener((product) =>
                {
                    Singleton<GreatOffer>.Instance.Buy(product);
                    StartCoroutine(Close());
                });
            });
    }

    /// <summary>
    /// Strips a price label down to digits and punctuation and parses it with a decimal point. In
    /// the editor, "10,00 zł" becomes "10,00", then "10.00", then 10.
    /// </summary>
    private float GetPrice(string price)
    {
        string toBeChanged = Application.platform == RuntimePlatform.WindowsEditor ? examplePrice : price;

        toBeChanged = toBeChanged.Trim();

        for (int i = 0; i < toBeChanged.Length; i++)
        {
            if (!IsCharPartOfPrice(toBeChanged[i]))
            {
                toBeChanged = toBeChanged.Remove(i, 1);
                // After a removal the next character slides into index i, so stepping back one
                // makes sure it is checked too.
                i--;
            }
        }

        return float.Parse(toBeChanged.Replace(",", "."), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Keeps separators such as ',' and '.'. Letters, spaces and currency symbols are dropped.
    /// </summary>
    private bool IsCharPartOfPrice(char c)
    {
        return char.IsDigit(c) || char.IsPunctuation(c);
    }

    /// <summary>
    /// Closing waits one frame so the purchase callback can finish first.
    /// </summary>
    private IEnumerator Close()
    {
        yield return null;
        Singleton<PanelManager>.Instance.TryToClosePanel(Panel.GreatOffer);
    }
}
