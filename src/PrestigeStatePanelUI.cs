/*
 * Holds the three city-row templates that Prestige clones and hides all three once the cloning is
 * done.
 */
using UnityEngine;

public class PrestigeStatePanelUI : MonoBehaviour
{
    public UnlockedCityUI unlockedCityUIPrefab;
    public UnlockingCityUI unlockingCityUIPrefab;
    public LockedCityUI lockedCityUIPrefab;
    
    public void DisablePrefabs()
    {
        unlockedCityUIPrefab.gameObject.SetActive(false);
        unlockingCityUIPrefab.gameObject.SetActive(false);
        lockedCityUIPrefab.gameObject.SetActive(false);
    }
}
