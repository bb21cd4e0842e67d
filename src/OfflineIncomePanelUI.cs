/*
 * Holds the scene references that OfflineIncomePanel fills: time digits, amount texts, take
 * buttons and boxes.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class OfflineIncomePanelUI : MonoBehaviour
{
    public GameObject time;
    public TextMeshProUGUI money;
    public TextMeshProUGUI points;
    public Button take;
    public Button takeX2;
    public List<BoxUI> boxes;
}
