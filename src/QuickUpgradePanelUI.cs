/*
 * Holds the scene references for the quick upgrades panel: the piggybank button and its text, the
 * safe, the scroll view, and the parent object for era containers. It also holds one era container
 * prefab for each era size from 3 to 6 upgrades.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class QuickUpgradePanelUI : MonoBehaviour
{
    public Button piggybank;
    public TextMeshProUGUI piggybankText;
    /// <summary>
    /// GetEraContainer picks one of these prefabs by the number of upgrades in an era.
    /// </summary>
    public GameObject eraContainer3UpgradesPrefab, eraContainer4UpgradesPrefab, eraContainer5UpgradesPrefab, eraContainer6UpgradesPrefab, eraContainersParent;
    public ScrollRect scrollRect;
    public GameObject safe;

    
    /// <summary>
    /// Returns the layout prefab for eras of 3 to 6 upgrades and throws for any other count.
    /// </summary>
    public GameObject GetEraContainer(int upgradesInEra)
    {
        switch (upgradesInEra)
        {
            case 3:
                return eraContainer3UpgradesPrefab;
            case 4:
                return eraContainer4UpgradesPrefab;
            case 5:
                return eraContainer5UpgradesPrefab;
            case 6:
                return eraContainer6UpgradesPrefab;
            default:
                throw new System.Exception("Correct era container was not found.");
        }
    }
}
