using UnityEngine;
using TMPro;

public class BuyingCrystalsPanelUI : MonoBehaviour
{
    public GameObject freeTextContainer;
    public CrystalsOfferUI adOffer;
    /// <summary>
    /// Text shown in place of the ad offer's buy button while the cooldown runs.
    /// </summary>
    public TextMeshProUGUI adOfferWaitTime;
}
