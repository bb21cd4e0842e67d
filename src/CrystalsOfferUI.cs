using System;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// One crystals offer in the buying crystals panel: its amount and its buy button.
/// </summary>
[Serializable]
public class CrystalsOfferUI
{
    public TextMeshProUGUI amountOfCrystals;
    public Button buy;
}
