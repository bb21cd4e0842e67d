/*
 * Holds the Inspector-assigned widgets of one upgrade tile: icon, title, progress bar, description
 * and buy button.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class QuickUpgradeUI : MonoBehaviour 
{
    public Image image;
    public TextMeshProUGUI title;
    public Slider progress;
    public GameObject progressRightEnd;
    public TextMeshProUGUI progressDescription;
    public Button buy;
    public TextMeshProUGUI buyText;
}
