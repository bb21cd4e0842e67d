/*
 * Holds the scene references that RawMaterials reads to show boxes, the offline cap text, the
 * arrows and the two buy buttons.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class RawMaterialsPanelUI : MonoBehaviour
{
    public List<BoxUI> boxes;
    public TextMeshProUGUI maxAwayTime;
    public GameObject arrows;
    public Button buySecondBoxButton;
    public IAPButton buyAllBoxesButton;
}
