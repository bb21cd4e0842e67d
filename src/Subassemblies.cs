/*
 * Spawns and restores subassemblies on the production line, and runs the storehouse's timed
 * raw-material preparation that creates new ones. On Start it reloads saved subassembly data from
 * Player, settles entries that skipped stands or were fully built, and recreates the rest at their
 * saved waypoints. A positive saved timeLeft resumes preparation. The data object is shared with
 * the Subassembly instances, which move themselves and remove their own entries. Each spawned
 * object is keyed by data.id in subassembliesGameObjects so that RemoveSubassembly can destroy it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Subassemblies : Singleton<Subassemblies>
{
    public Dictionary<int, GameObject> subassembliesGameObjects = new Dictionary<int, GameObject>();
    public SubassembliesData data;
    public GameObject subassemblyPrefab;
    public Transform subassembliesContainer;
    [HideInInspector]
    public bool upgradingIsInProgress;
    public const float startTimeOfPreparingRawMaterial = 5f;

    void Start()
    {
        data = Player.Instance.subassembliesData;

        for (int i = 0; i < Player.Instance.subassembliesData.subassemblies.Count; i++)
        {
            SubassemblyData subassemblyData = data.subassemblies[i];
            // Replaces the deserialized CarInformation with Production's live instance, so the
            // subassembly uses the car's current levels and prices.
            subassemblyData.carInformation =  Production.Instance.GetCarInformation(subassemblyData.carInformation.id);

            if (subassemblyData.skipRestOfStands)
            {
                // A skipped subassembly that was not paid before saving gets GetPrice (twice the
                // material cost) added with no animation, and is then dropped.
                if (!subassemblyData.wasPaid)
                {
                    PaymentAnimation.Instance.DoNotShowNextAnimation();
                    Player.AddMoney(subassemblyData.GetPrice());
                }
                
                // Decrementing i after RemoveAt keeps the element that shifted into slot i from
                // being skipped.
                data.subassemblies.RemoveAt(i);
                i--;
                continue;
            }

            // Level 5 means fully built, so it goes straight to parking and is not shown on the
            // line.
            if (subassemblyData.WasBuilt())
            {
                Parking.Instance.CreateParkingCar(subassemblyData, false);
                
                data.subassemblies.RemoveAt(i);
                i--;
                continue;
            }

            CreateSubassembly(subassemblyData);
        }

        // A positive timeLeft means preparation was interrupted; it resumes after half a second.
        if (data.timeLeft > 0)
        {
            StartCoroutine(CreateNewSubassembly(0.5f));
        }
    }

    public IEnumerator CreateNewSubassembly(float delay = 0f)
    {
        // An active storehouse progress bar is taken to mean a preparation is already running, so
        // a second one is not started.
        bool creatingNewSubassemblyIsInProgress = Storehouse.Instance.appearance.storehouseProgressbar.gameObject.activeInHierarchy;
        
        if (creatingNewSubassemblyIsInProgress)
        {
            yield break;
        }

        if (Storehouse.Instance.upgradingInProgress)
        {
            // Records that a preparation was requested during a storehouse upgrade; it is cleared
            // once a preparation actually starts.
            upgradingIsInProgress = true;
            yield break;
        }

        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }

        upgradingIsInProgress = false;
        ProductionController.Instance.stands[0].ChangeState(StandState.Production);
        Storehouse.Instance.appearance.CreateNewSubassemblyStarted();

        float updateFequency = 0.05f;
        // The loop below scales each tick by timeScale, which shortens the preparation.
        float timeOfPreparingRawMaterial = GetTimeOfPreparingRawMaterial() * Bonuses.Instance.GetReduceTimeOfProductPreparationInStorehouse() * QuickUpgrades.Instance.GetUpgrade(QuickUpgradeType.StorehouseWorkTime);

        // Only a finished or fresh countdown is reset, so a resumed one keeps its saved value,
        // while percentPassed uses the current full duration as its base.
        if (data.timeLeft <= 0f)
        {
            data.timeLeft = timeOfPreparingRawMaterial;
        }

        // The loop exits once timeLeft goes negative, so the next call sees a non-positive value
        // and starts a new countdown.
        while (data.timeLeft >= 0f)
        {
            data.timeLeft -= updateFequency * OfflineIncomeManager.timeScale;
            float percentPassed = (timeOfPreparingRawMaterial - data.timeLeft) / timeOfPreparingRawMaterial * 100;
            Storehouse.Instance.appearance.storehouseProgressbar.SetValue(percentPassed);

            // Saves on every tick so that quitting mid-preparation resumes with the remaining
            // time.
            Player.Instance.SaveSubassemblies(data);
            yield return new WaitForSeconds(updateFequency);
        }

        Storehouse.Instance.appearance.CreateNewSubassemblyFinished();
        CreateSubassembly();
    }

    public float GetTimeOfPreparingRawMaterial()
    {
        float timeOfPreparingRawMaterial = startTimeOfPreparingRawMaterial;

        // The time is compounded once per storehouse level: level 2 gives 5 × multiplier ×
        // multiplier.
        for (int i = 0; i < Storehouse.Instance.level; i++)
        {
            timeOfPreparingRawMaterial *= Storehouse.levelWorkTimeMultiplier;
        }

        return timeOfPreparingRawMaterial;
    }

    private void CreateSubassembly()
    {
        GameObject newSubassembly = Instantiate(subassemblyPrefab, subassemblyPrefab.transform.position, Quaternion.identity);
        newSubassembly.transform.SetParent(subassembliesContainer);
        Subassembly subassembly = newSubassembly.GetComponent<Subassembly>();
        subassembly.data.carInformation = Production.Instance.GetCurrentlyManufacturedCar();

        if (!Production.Instance.WasCarDeveloped(subassembly.data.carInformation.id))
        {
            subassembly.circleParticleSystem.SetActive(true);
        }

        subassembly.MoveToNextWaypoint(false);

        // Ids come from a saved running counter, so they stay unique across sessions and can serve
        // as dictionary keys.
        subassembly.data.id = data.numberOfCreatedSubassemblies;
        data.numberOfCreatedSubassemblies++;

        data.subassemblies.Add(subassembly.data);
        Player.Instance.SaveSubassemblies(data);

        subassembliesGameObjects.Add(subassembly.data.id, newSubassembly);
    }

    private void CreateSubassembly(SubassemblyData subassemblyData)
    {
        GameObject newSubassembly = Instantiate(subassemblyPrefab, subassemblyPrefab.transform.position, Quaternion.identity);
        newSubassembly.transform.SetParent(subassembliesContainer);
        Subassembly subassembly = newSubassembly.GetComponent<Subassembly>();
        // MoveToNextWaypoint increments targetWaypoint, so decrementing first lets the restored
        // object reappear at its saved waypoint, placed immediately.
        subassemblyData.targetWaypoint--;

        subassembly.data = subassemblyData;
        subassembly.data.carInformation = Production.Instance.GetCarInformation(subassembly.data.carInformation.id);

        if (!Production.Instance.WasCarDeveloped(subassembly.data.carInformation.id))
        {
            subassembly.circleParticleSystem.SetActive(true);
        }

        subassembly.MoveToNextWaypoint(true);
        subassembly.UpdateSavedAppearanceFullUpgrade();

        subassembliesGameObjects.Add(subassemblyData.id, newSubassembly);
    }


    public void RemoveSubassembly(int subassemblyId)
    {
        // An unknown id throws KeyNotFoundException.
        Destroy(subassembliesGameObjects[subassemblyId]);
        subassembliesGameObjects.Remove(subassemblyId);
    }

    public void Save()
    {
        Player.Instance.SaveSubassemblies(data);
    }
}

/// <summary>
/// Saved state of one subassembly. Subassembly reads it through properties and persists it as part
/// of Subassemblies.data.
/// </summary>
[Serializable]
public class SubassemblyData
{
    public int id;
    public SubassemblyState state;
    public int upgradeLevel;
    public CarInformation carInformation;
    public int idealPoints;
    public int targetWaypoint;
    public bool skipRestOfStands;
    public bool wasPaid;
    public long priceOfMaterials;
    public bool materialsWereSubtracted;
    public int howManyTimesMaterialsWereSubtracted;

    public bool WasBuilt()
    {
        // Level 5 counts as fully built; Subassemblies.Start sends such entries to parking.
        return upgradeLevel == 5;
    }

    public long GetPrice()
    {
        // Used as the refund for an unused or unpaid subassembly, and, times 10 and adjusted by
        // CarSeller, as the payout for a skipped one.
        return priceOfMaterials * 2;
    }

    public void OnMaterialsWereSubtracted()
    {
        materialsWereSubtracted = true;
        howManyTimesMaterialsWereSubtracted++;
    }
}
