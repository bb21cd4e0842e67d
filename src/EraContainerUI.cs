/*
 * Inspector references: an era text label and a list of quick upgrade UI entries.
 */
using TMPro;
using System.Collections.Generic;
using UnityEngine;

public class EraContainerUI : MonoBehaviour
{
    public TextMeshProUGUI era;
    public List<QuickUpgradeUI> upgrades;
}
