/*
 * Holds PiggyBankPanel's crystal amount label and purchase button.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using TMPro;

public class PiggyBankPanelUI : MonoBehaviour
{
    public TextMeshProUGUI amountOfCrystals;
    public IAPButton buy;
}
