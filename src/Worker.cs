/*
 * Holds one worker's saved state and builds new candidates: a constructor gives each a fresh id, a
 * random name, a perk, training count and wages from HumanResources, then sets the caps for the
 * characteristics from the perk. Wages scales the base pay by the product of the characteristics,
 * each plus one, and CanTrain and IsIdeal compare current values with the caps.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

public partial class Worker
{   
    /// <summary>
    /// Cap for a characteristic; perks give either this or half of it, which is 10.
    /// </summary>
    static int maxCharacteristics = 20;
    static int lastWorkerId;

    public int id;
    public string name;
    public int availableTraining;
    public int wages;
    public Perks perk;
    public WorkInformation workInformation;
    public Characteristics characteristics;
    public Training trainingInformation;
    public Dates dates;
    public bool trains;
    public bool hiredByPayingCrystals;

    public Worker() { }

    public Worker(string standName, bool hiredByPaying) {
        workInformation.standName = standName;
        // The counter is static and not saved, so each session it first goes past the saved ids.
        lastWorkerId = Math.Max(lastWorkerId, HumanResources.data.employedWorkers.Concat(HumanResources.data.notEmployedWorkers).Select(worker => worker.id)
            .Concat(HumanResources.data.workersForWhomFlashAnimationWasShown).DefaultIfEmpty(-1).Max() + 1);
        id = lastWorkerId++;
        name = Singleton<HumanResources>.Instance.GetRandomName();
        // The perk is set before SetMaxCharacteristics, which reads it.
        Perk = Singleton<HumanResources>.Instance.GetPerk(hiredByPaying);
        availableTraining = Singleton<HumanResources>.Instance.GetAvailableTraining(hiredByPaying);
        wages = Singleton<HumanResources>.Instance.GetWages();
        SetMaxCharacteristics();
        hiredByPayingCrystals = hiredByPaying;
    }

    /// <summary>
    /// Excluded from JSON so only the raw perk field is saved.
    /// </summary>
    [JsonIgnore]
    public Perks Perk {
        get {
            return perk;
        }
        set {
            perk = value;
        }
    }

    /// <summary>
    /// Retiree gives 10, 10 and 0; Loyalty gives 10 for each; a single-stat perk raises that stat
    /// to 20; Outstanding gives 20 for each. Other perk values leave the caps unchanged.
    /// </summary>
    public void SetMaxCharacteristics() {
        if (Perk == Perks.Retiree) {
            characteristics.maxAccuracy = maxCharacteristics / 2;
            characteristics.maxSpeed = maxCharacteristics / 2;
            characteristics.maxStrength = 0;
        } else if (Perk == Perks.Loyalty) {
            characteristics.maxAccuracy = maxCharacteristics / 2;
            characteristics.maxSpeed = maxCharacteristics / 2;
            characteristics.maxStrength = maxCharacteristics / 2;
        } else if (Perk == Perks.Accuracy) {
            characteristics.maxAccuracy = maxCharacteristics;
            characteristics.maxSpeed = maxCharacteristics / 2;
            characteristics.maxStrength = maxCharacteristics / 2;
        } else if (Perk == Perks.Speed) {
            characteristics.maxAccuracy = maxCharacteristics / 2;
            characteristics.maxSpeed = maxCharacteristics;
            characteristics.maxStrength = maxCharacteristics / 2;
        } else if (Perk == Perks.Strength) {
            characteristics.maxAccuracy = maxCharacteristics / 2;
            characteristics.maxSpeed = maxCharacteristics / 2;
            characteristics.maxStrength = maxCharacteristics;
        } else if (Perk == Perks.Outstanding) {
            characteristics.maxAccuracy = maxCharacteristics;
            characteristics.maxSpeed = maxCharacteristics;
            characteristics.maxStrength = maxCharacteristics;
        }
    }

    /// <summary>
    /// For example, base wages 100 with accuracy 1, speed 2 and strength 0 give a product of 2 * 3
    /// * 1 = 6, and 100 * 6 * 0.056 = 33.6, which rounds to 34, so the result is 134. Loyalty, or
    /// all characteristics at zero, keeps the base pay.
    /// </summary>
    public int Wages() {
        int summaryCharacteristics = characteristics.accuracy + characteristics.speed + characteristics.strength;
        int characteristicsAndOneProduct = (characteristics.accuracy + 1) * (characteristics.speed + 1) * (characteristics.strength + 1);
        float percentageWagesIncreaseFromCharacteristicsAndOne = 0.056f;
        return Perk == Perks.Loyalty || summaryCharacteristics == 0 ? wages : wages + Convert.ToInt32(wages * characteristicsAndOneProduct * percentageWagesIncreaseFromCharacteristicsAndOne);
    }

    /// <summary>
    /// True while any characteristic is below its cap.
    /// </summary>
    public bool CanTrain() {
        return characteristics.accuracy < characteristics.maxAccuracy || characteristics.speed < characteristics.maxSpeed || characteristics.strength < characteristics.maxStrength;
    }

    /// <summary>
    /// Uses the same "Konserwator" stand name that the recruitment panel checks for its title.
    /// </summary>
    public bool IsMaintenancePerson() {
        return workInformation.standName == "Konserwator";
    }

    /// <summary>
    /// Compares with the fixed cap of 20, not the worker's own caps, so a perk with a lower cap can
    /// never be ideal.
    /// </summary>
    public bool IsIdeal() {
        return characteristics.accuracy == maxCharacteristics && characteristics.speed == maxCharacteristics && characteristics.strength == maxCharacteristics;
    }
}
