/*
 * Inspector-linked price labels, box count, old price and purchase button that GreatOfferPanel
 * fills and listens to.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class GreatOfferPanelUI : MonoBehaviour
{
    public Text priceCrystals;
    public Text priceBoxes;
    public TextMeshProUGUI amountOfBoxes;
    public TextMeshProUGUI oldPrice;
    public IAPButton buy;
}
