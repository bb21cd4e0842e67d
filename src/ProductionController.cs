/*
 * Keeps the production line's stands in number order and answers lookups on them. Stands register
 * through AddStand; when all of them have arrived, the list is sorted by number and each stand
 * computes the materials it needs. GetNextStand and GetPreviousStand then assume stand n sits at
 * index n-1. Start loads the saved data, works out whether every stand is built, and repairs saves
 * that would leave nothing buildable. StandWasBuilt unhides the next hidden stand, or after the
 * last one shows quality control, advances the era and saves.
 */
using Assets.Scripts.Production_line.OfflineIncome;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;

/// <summary>
/// Saved production line state, with each stand's data stored under an int key.
/// </summary>
public class ProductionControllerData
{
    public bool allStandsWereBuilt;
    public Dictionary<int, StandData> stands = new Dictionary<int, StandData>() { };
}

public class ProductionController : Singleton<ProductionController>
{
    public ProductionControllerData data;
    public GameObject qualityControl;
    [HideInInspector] public List<Stand> stands = new List<Stand>();
    [HideInInspector] public int normalAccelerationOfGameTime = 4;
    [HideInInspector] public int numberOfStands = 5;
    [HideInInspector] public bool canShowTutorial;
    public float upgradeAndBuildFrequency { get; private set; }

    void Start()
    {
        data = Player.Instance.productionControllerData;

        // An empty dictionary counts as not built, and any Available or Hidden stand also makes
        // the flag false.
        data.allStandsWereBuilt = data.stands.Count > 0 && !data.stands.Any(stand => stand.Value.state == StandState.Available || stand.Value.state == StandState.Hidden);

        if(data.allStandsWereBuilt)
        {
            ShowQualityControlStand();
        }

        upgradeAndBuildFrequency = 1 / 10f;
        Parking.Instance.OnStart();
        // Tutorials are allowed one second after Start.
        StartCoroutine(UpdateCanShowTutorial(1));
        CheckForErrorInBuildingOfProductionLine();
    }

    /// <summary>
    /// Repairs a save where stands remain hidden but none is available or being built, which would
    /// otherwise leave nothing buildable.
    /// </summary>
    private void CheckForErrorInBuildingOfProductionLine()
    {
        if (data.stands.Any(stand => stand.Value.state == StandState.Hidden))
        {
            if (!data.stands.Any(stand => stand.Value.state == StandState.Available || stand.Value.state == StandState.Building))
            {
                // Only the first hidden stand in the dictionary's enumeration order becomes
                // available.
                data.stands.First(stand => stand.Value.state == StandState.Hidden).Value.state = StandState.Available;
            }
        }
    }

    private IEnumerator UpdateCanShowTutorial(float delay)
    {
        yield return new WaitForSeconds(delay);

        canShowTutorial = true;
    }

    public void AddStand(Stand stand)
    {
        stands.Add(stand);
            
        // Sorting and material setup run only at the moment the count reaches numberOfStands, 5 by
        // default.
        if(stands.Count == numberOfStands)
        {
            stands = stands.OrderBy(s => s.number).ToList();

            foreach (Stand sta in stands)
            {
                sta.SetMaterialsRequiredToBuildSubassembly();
            }
        }
    }

    /// <summary>
    /// Scans in line order: the first hidden stand becomes Available and the method returns early,
    /// so only one stand unlocks per call. The quality control, congratulations, era and save steps
    /// run only when no stand is hidden.
    /// </summary>
    public void StandWasBuilt()
    {
        data.allStandsWereBuilt = true;

        for (int i = 0; i < stands.Count; i++)
        {
            if (stands[i].state == StandState.Hidden)
            {
                data.allStandsWereBuilt = false;
                stands[i].ChangeState(StandState.Available);
                return;
            }
        }

        if (data.allStandsWereBuilt)
        {
            ShowQualityControlStand();
            Congratulations.Instance.ShowPanel(CongratulationsType.WholeProductionLine, () => { Tutorial.Instance.TryToShow(TutorialStep.WholeProductionLineWasBuilt); });
            Era.Instance.AddEra();
            Player.Instance.SaveProductionController(data);
        }
    }

    private void ShowQualityControlStand()
    {
        foreach (Transform child in qualityControl.transform)
        {
            child.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// With stands at index n-1, index standNumber is the following stand; stand 5 of 5 gives null.
    /// </summary>
    public Stand GetNextStand(int standNumber) //can return null
    {
        if(standNumber < stands.Count)
        {
            return stands[standNumber];
        }

        return null;
    }

    /// <summary>
    /// Stand 1 gives null, and stand 3 gives index 1, which is stand 2.
    /// </summary>
    public Stand GetPreviousStand(int standNumber) //can return null
    {
        if(standNumber - 2 >= 0)
        {
            return stands[standNumber - 2];
        }

        return null;
    }

    public int NumberOfMaterialsRequiredToStartProduction()
    {
        // Expects at least one registered stand.
        return stands[0].materialsRequiredToBuildSubassembly;
    }

    public Stand GetStand(string standName)
    {
        foreach (var stand in stands)
        {
            if (stand.standName == standName)
            {
                return stand;
            }
        }

        return null;
    }

    public Stand GetStand(int standNumber)
    {
        foreach (var stand in stands)
        {
            if(stand.number == standNumber)
            {
                return stand;
            }
        }

        return null;
    }

    public Stand GetStandWhichRequiresRepair()
    {
        // Returns the first match in line order.
        for (int i = 0; i < stands.Count; i++)
        {
            if (stands[i].StandWillSoonRequireMaintenance())
            {
                return stands[i];
            }
        }

        return null;
    }

    public void UpdateQuickButtonsForAllStands()
    {
        foreach (var stand in stands)
        {
            stand.appearance.UpdateQuickButtons();
        }
    }

    public StandState GetDefaultStandState(int standNumber)
    {
        // Only stand 1 starts out buildable; every other stand starts hidden.
        return standNumber == 1 ? StandState.Available : StandState.Hidden;
    }

    public bool SubassemblyCanBeMoved(Stand stand)
    {
        // A subassembly can move on once the stand holds one and its taps have reached the number
        // needed.
        return stand.subassembly != null && stand.productionTaps >= stand.productionTapsNeeded;
    }

    public int GetStandNumber(string standName)
    {
        // Returns 0 when no stand has the name.
        if (!stands.Any(stand => stand.standName == standName))
        {
            return 0;
        }
        else
        {
            return stands.First(stand => stand.standName == standName).number;
        }
    }

    public bool BuildingsCantBeUpgraded()
    {
        // True only when every stand, the storehouse and the parking are all at max level.
        return stands.All(stand => stand.IsAtMaxLevel()) && Storehouse.Instance.IsAtMaxLevel() && Parking.Instance.IsAtMaxLevel();
    }

    public bool IsPlayerTapping()
    {
        return stands.Any(stand => stand.tapByPlayerStarted);
    }
}
