/*
 * Runs one station of a production line. On Start it loads its saved StandData, registers with
 * ProductionController, resumes any building or upgrade timer and later reconciles its state with
 * the storehouse. Player taps (Tap) and the assigned worker's coroutine (WorkOfWorker) both feed
 * OnTapUpdate, which calls ProductionWasCompleted once the taps reach the required count. The
 * finished subassembly is handed on through ContinueWorkOfProductionLine, and NextSubassembly can
 * pull work from the previous stand, so stands call each other in both directions along the line.
 * Level, durability, accuracy, taps and timers live in the shared data object, which is saved
 * through Player.Instance after most changes.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using Assets.Scripts.Production_line.OfflineIncome;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

using AnalyticsEvents;

public class Stand : MonoBehaviour
{
    /// <summary>
    /// IsAtMaxLevel treats level &gt;= maxLevel - 1 as the cap, so with 24 the levels run from 0 to
    /// 23.
    /// </summary>
    [HideInInspector] public int maxLevel = 24;
    /// <summary>
    /// Multiplier used by DurabilityMax. For example, durablityMin 15 gives 15 * 1.3 = 19.5, which
    /// Mathf.RoundToInt turns into 20 units before the stand breaks.
    /// </summary>
    [HideInInspector] public float addedDurability = 1.3f;
    public static readonly int startDurabilityMin = 15;

    public int number;
    public string standName;
    public string description;
    public float buildingTimeInSeconds;
    public int buildingPrice;
    public int durabilityMinAddedAfterUpgrade;
    public int clicksToRepair;
    public int accuracyAddedAfterUpgrade;
    public StandAppearance appearance;

    [HideInInspector] public StandData data;
    [HideInInspector] public Subassembly subassembly;
    [HideInInspector] public int materialsRequiredToBuildSubassembly;
    [HideInInspector] public Worker worker;
    /// <summary>
    /// Set in Start as startDurabilityMin + (maxLevel - 1) * durabilityMinAddedAfterUpgrade. For
    /// example, 15 + 23 * 5 = 130.
    /// </summary>
    [HideInInspector] public int durablityMinMaximumValue;
    [HideInInspector] public int skipCrystalsMaxPrice;
    [HideInInspector] public PayButton payButton;
    [HideInInspector] public long upgradingPrice;
    [HideInInspector] public bool tapByPlayerStarted = false;

    /// <summary>
    /// Seconds a worker needs for one batch of taps in WorkOfWorker. It is refreshed from
    /// HumanResources when a worker is assigned and when a subassembly arrives while a worker is
    /// present.
    /// </summary>
    private float timeOfFinishingSingleWork = defaultTimeOfFinishingSingleWork;
    public const float defaultTimeOfFinishingSingleWork = 3f;
    /// <summary>
    /// Fraction of the worker's current batch that is already shown on the progress bar. It is
    /// included in productionTaps but only reaches data when the batch is committed through Tap.
    /// </summary>
    private float currentWorkerTap = 0f;
    /// <summary>
    /// Handle kept so that TryToStartWorkOfWorker can stop the running worker loop before it starts
    /// another.
    /// </summary>
    private Coroutine workOfWorkerCoroutine;
    private const float tapUpdateTime = 0.05f;
    private int repairClick;
    /// <summary>
    /// These flags limit offline time to one addition per stand instance for building and one for
    /// upgrading.
    /// </summary>
    private bool offlineTimeForBuildingWasAdded;
    private bool offlineTimeForUpgradingWasAdded;
    private const int playersDefaultTapingPower = 1;
    private CarInformation carInformation;

    /// <summary>
    /// Number of units the stand produces before ContinueWorkOfProductionLine marks it Broken.
    /// </summary>
    public int durabilityMax => DurabilityMax(durablityMin);
    public StandState state => data.state;
    [HideInInspector] public int durablityMin => data.durablityMin;
    [HideInInspector] public int accuracy => data.accuracy;
    [HideInInspector] public int productionTapsNeeded => data.productionTapsNeeded;
    [HideInInspector] public int level => data.level;
    /// <summary>
    /// Adds the worker's partial batch, so progress and completion checks see the smoothly growing
    /// value and not only committed taps.
    /// </summary>
    [HideInInspector] public float productionTaps => data.productionTaps + currentWorkerTap;
    [HideInInspector] public float buildingTimePassed => data.buildingTimePassed;
    [HideInInspector] public bool buildingInProgress => data.buildingInProgress;
    [HideInInspector] public bool upgradingInProgress => data.upgradingInProgress;
    [HideInInspector] public float finalBuildingTimeInSeconds => data.finalBuildingTimeInSeconds;
    [HideInInspector] public float upgradingTimePassed => data.upgradingTimePassed;
    [HideInInspector] public float upgradingTimeInSeconds => data.upgradingTimeInSeconds;
    [HideInInspector] public int unitsProduced => data.unitsProduced;

    /// <summary>
    /// Data is loaded first because every property below reads it. Resuming timers and checking
    /// state happen in delayed coroutines, not directly in Start.
    /// </summary>
    private void Start()
    {
        data = Player.Instance.GetStandData(number);
        ProductionController.Instance.AddStand(this);
        StartCoroutine(StartBuildingOrUpgrade(0.1f));
        durablityMinMaximumValue = startDurabilityMin + (maxLevel - 1) * durabilityMinAddedAfterUpgrade;
        // State is reconciled twice, after 0.25 seconds and again after 4 seconds. Each pass runs
        // the same checks against the storehouse at that moment.
        StartCoroutine(UpdateState(0.25f));
        StartCoroutine(UpdateState(4f));
    }

    /// <summary>
    /// A Production stand with no subassembly, or a Broken stand whose unitsProduced is below
    /// durabilityMax, is reset to Ready or NoMaterials and asked for its next subassembly. A built,
    /// empty NoMaterials stand that now has enough materials becomes Ready. The data is saved at
    /// the end in every case.
    /// </summary>
    public IEnumerator UpdateState(float delay)
    {
        yield return new WaitForSeconds(delay);
        // A Broken stand can fall below durabilityMax again after an upgrade raises durablityMin,
        // and this branch puts it back into service.
        if ((subassembly == null && state == StandState.Production) || (data.state == StandState.Broken
            && unitsProduced < durabilityMax))
        {
            data.state = Storehouse.Instance.IsThereEnoughMaterials(number) ? StandState.Ready : StandState.NoMaterials;
            NextSubassembly();
            appearance.VisualizeState();
        }
        if (subassembly == null)
        {
            appearance.HideProgressbar();
            TryToFinishWorkOfWorker();
        }
        // WasBuilt excludes Hidden, Available and Building, so stands that are not yet built stay
        // out of this recovery.
        if (WasBuilt() && subassembly == null && state == StandState.NoMaterials && Storehouse.Instance.IsThereEnoughMaterials(number))
        {
            data.state = StandState.Ready;
            NextSubassembly();
            appearance.VisualizeState();
        }
        Player.Instance.SaveStand(number, data);
    }

    /// <summary>
    /// Only one timer resumes. If both flags were saved as set, building wins.
    /// </summary>
    private IEnumerator StartBuildingOrUpgrade(float delay)
    {
        yield return new WaitForSeconds(delay);
        if (buildingInProgress)
        {
            ContinueBuilding();
        }
        else if (upgradingInProgress)
        {
            ContinueUpgrading();
        }
    }

    /// <summary>
    /// passedTime is not clamped here, so offline time added in TryToAddOfflineTimeForBuilding can
    /// make the result negative until the next UpdateBuilding tick completes the build.
    /// </summary>
    public float BuildingTimeLeft()
    {
        return finalBuildingTimeInSeconds - buildingTimePassed;
    }

    public float UpgradingTimeLeft()
    {
        return upgradingTimeInSeconds - upgradingTimePassed;
    }

    public void SetFinalBuildingTimeInSeconds()
    {
        // The bonus multiplies the base time. For example, 100 s with a factor of 0.8 gives 80 s.
        data.finalBuildingTimeInSeconds = buildingTimeInSeconds * Bonuses.Instance.GetReduceConstrucionTime();
    }

    public int GetAccuracy()
    {
        return accuracy + Bonuses.Instance.GetAddedWorkStationQuality();
    }

    /// <summary>
    /// Walks stands from number - 1 down to 1 and uses the car of the nearest upstream stand that
    /// holds a subassembly. If there is none, it uses the car currently in production. The stand
    /// number then chooses which resource feature of that car sets the material requirement.
    /// </summary>
    public void SetMaterialsRequiredToBuildSubassembly()
    {
        var currentStandNumber = number;
        var previousStandNumber = number - 1;
        carInformation = null;
        // For stand 4 this checks stands[3], then [2], then [1]. Index 0 is never read.
        while (previousStandNumber > 0)
        {
            if (ProductionController.Instance.stands[previousStandNumber].subassembly != null)
            {
                carInformation = ProductionController.Instance.stands[previousStandNumber].subassembly.carInformation;
                break;
            }
            previousStandNumber --;
        }
        if (carInformation == null)
        {
            carInformation = Production.Instance.GetCurrentlyManufacturedCar();
        }
        if (currentStandNumber == 1)
        {
            materialsRequiredToBuildSubassembly = carInformation.features[CarParams.FirstResource];
        }
        else if (currentStandNumber == 2)
        {
            materialsRequiredToBuildSubassembly = carInformation.features[CarParams.SecondResource];
        }
        else if (currentStandNumber == 3)
        {
            materialsRequiredToBuildSubassembly = carInformation.features[CarParams.ThirdResource];
        }
        else if (currentStandNumber == 4)
        {
            materialsRequiredToBuildSubassembly = carInformation.features[CarParams.FourthResource];
        }
        else
        {
            materialsRequiredToBuildSubassembly = carInformation.features[CarParams.FifthResource];
        }
    }
    
    /// <summary>
    /// Recomputes the requirement for the new car. A full UpdateState runs only when material
    /// availability has changed for this stand; otherwise only the visuals refresh.
    /// </summary>
    public void OnChangeOfCurrentlyManufacturedCar()
    {
        SetMaterialsRequiredToBuildSubassembly();
        // && binds tighter than ||, so there are two separate triggers: an idle NoMaterials stand
        // that now has enough materials, and a Ready stand that no longer has enough.
        if (subassembly == null && state == StandState.NoMaterials && Storehouse.Instance.IsThereEnoughMaterials(number) || 
                                    state == StandState.Ready && !Storehouse.Instance.IsThereEnoughMaterials(number))
        {
            StartCoroutine(UpdateState(0f));
        }
        else
        {
            appearance.VisualizeState();
        }
    }

    /// <summary>
    /// The tap achievement is credited even when Tap ignores the tap because the stand is not
    /// producing.
    /// </summary>
    public void TapByPlayer()
    {
        Tap(false);
        Achievements.Instance.AddAmountToAchievement(1, AchievementType.Tap);
    }

    /// <summary>
    /// Ignored unless the stand is in Production, holds a subassembly and is not yet complete. A
    /// worker call adds workerTaps. A player tap adds 1, plus taping power * (powerup factor + 1),
    /// plus the quick upgrade, plus the factor again. For example, power 2 with factor 1 and no
    /// quick upgrade gives 1 + 4 + 1 = 6. Overshooting the need is allowed.
    /// </summary>
    public void Tap(bool workOfWorker, float workerTaps = 0f)
    {
        if (state != StandState.Production || subassembly == null || productionTaps >= productionTapsNeeded)
        {
            return;
        }
        data.productionTaps += workOfWorker ? workerTaps : playersDefaultTapingPower;
        if (!workOfWorker)
        {
            data.productionTaps += Bonuses.Instance.GetPlayersTapingPower() * (PowerupsController.Instance.GetHigherTapPowerFactor() + 1) + QuickUpgrades.Instance.GetUpgrade(QuickUpgradeType.PlayersTapingPower, false);
            data.productionTaps += PowerupsController.Instance.GetHigherTapPowerFactor();
            appearance.progressbar.StartAnimation();
            Tutorial.Instance.TryToHide(TutorialStep.RawMaterialAtStand);
            Combo.Instance.AddPercent();
            EarningsAnimatorManager.Instance.AddTapBonusIncome(carInformation.MinPrice());
            Tasks.Instance.TapWasDone();
        }
        OnTapUpdate();
        Player.Instance.SaveStand(number, data);
    }

    /// <summary>
    /// Progress is shown as a percentage and as a fraction. For example, 6 of 20 taps gives 30 and
    /// 0.3. Reaching the need triggers completion and clears the fill image.
    /// </summary>
    private void OnTapUpdate()
    {
        appearance.progressbar.SetValue(productionTaps / productionTapsNeeded * 100f);
        appearance.UpdateSubassemblyProgress(productionTaps / productionTapsNeeded);
        if (productionTaps >= productionTapsNeeded)
        {
            ProductionWasCompleted(true);
            appearance.subassemblyProgressImage.fillAmount = 0f;
        }
    }

    /// <summary>
    /// addUnitsProduced is true for a live completion. It is false when a saved subassembly arrives
    /// already complete: then the unit is not counted again and the hand-off waits (numberOfStands
    /// - number) / 10 seconds, for example 0.3 s for stand 2 of 5, so stands further down the line
    /// hand off first.
    /// </summary>
    private void ProductionWasCompleted(bool addUnitsProduced)
    {
        appearance.HideProgressbar();
        if (addUnitsProduced)
        {
            data.unitsProduced++;
        }
        // Marks the subassembly as having passed this stand's step, and its appearance is updated
        // to match.
        subassembly.data.upgradeLevel = number;
        subassembly.UpdateAppearanceFullUpgrade();
        if (addUnitsProduced)
        {
            ContinueWorkOfProductionLine();
        }
        else
        {
            StartCoroutine(ContinueWorkOfProductionLine((ProductionController.Instance.numberOfStands - number) / 10f));
        }
        appearance.SetRepairButtonActive();
        // Maintenance is called once unitsProduced reaches durablityMin, which comes before the
        // break at durabilityMax (durablityMin * 1.3).
        if (StandWillSoonRequireMaintenance())
        {
            MaintenancePerson.Instance.TryToMoveToStand(this);
        }
        TryToFinishWorkOfWorker();
        Player.Instance.SaveSubassemblies(Subassemblies.Instance.data);
        StartCoroutine(TryToShowTutorial());
    }

    private IEnumerator ContinueWorkOfProductionLine(float delay)
    {
        yield return new WaitForSeconds(delay);
        ContinueWorkOfProductionLine();
    }

    /// <summary>
    /// Waits one frame before checking whether the tutorial may be shown.
    /// </summary>
    private IEnumerator TryToShowTutorial()
    {
        yield return null;
        if (ProductionController.Instance.canShowTutorial)
        {
            Tutorial.Instance.TryToShow(TutorialStep.StandFinishedProduction);
            if (IsFinalStand())
            {
                Tutorial.Instance.TryToShow(TutorialStep.CarWasProduced, () =>
                {
                    Tutorial.Instance.ShowParkingFlashAnimation();
                }, 5f);
            }
        }
    }

    /// <summary>
    /// Clearing buildingInProgress first ends the UpdateBuilding loop after the current tick. The
    /// stand becomes Ready and receives raw materials, and then the previous stand is asked to hand
    /// off, since this stand can now accept a subassembly.
    /// </summary>
    public void BuildingCompleted()
    {
        data.buildingInProgress = false;
        StartCoroutine(appearance.DestroyTimerContainer());
        Destroy(appearance.buildingAndUpgradingAnimationContainer);
        appearance.buildingAndUpgradingAnimationContainer = null;
        ChangeState(StandState.Ready);
        ProductionController.Instance.StandWasBuilt();
        PanelManager.Instance.TryToRefreshPanel(Panel.RawMaterials);
        PaymentAnimation.Instance.DoNotShowNextAnimation();
        Storehouse.Instance.AddRawMaterialsToStand(number, 1, 0);
        var previousStand = ProductionController.Instance.GetPreviousStand(number);
        if (previousStand != null)
        {
            previousStand.ContinueWorkOfProductionLine();
        }
        Achievements.Instance.AddAmountToAchievement(1, AchievementType.ProductionLine);
        Sounds.Instance.PlaySound(SoundName.BuildingOrUpgradingFinished);
        AnalyticsEvents.EventsManagerMethods.BuildingConstructed(standName);
        HumanResources.Instance.EmployWorkerOnStand(number, IsFinalStand());
    }

    /// <summary>
    /// Raises accuracy, durablityMin and level. The stand returns to Production if a subassembly
    /// waited during the upgrade; otherwise it becomes Ready and asks for the next subassembly. In
    /// the Production case the progress bar and the worker animation are restored.
    /// </summary>
    public void UpgradingCompleted()
    {
        data.accuracy += accuracyAddedAfterUpgrade;
        data.durablityMin += durabilityMinAddedAfterUpgrade;
        data.upgradingInProgress = false;
        StartCoroutine(appearance.DestroyTimerContainer());
        Destroy(appearance.buildingAndUpgradingAnimationContainer);
        appearance.buildingAndUpgradingAnimationContainer = null;
        data.level ++;
        ChangeState(subassembly == null ? StandState.Ready : StandState.Production);
        Era.Instance.TryToAddEra();
        appearance.UpdateAppearance();
        if (state != StandState.Production)
        {
            NextSubassembly();
        }
        else
        {
            appearance.ShowProgressbar();
            OnTapUpdate();
            if (worker != null && !worker.trains)
            {
                appearance.workerAnimation.StartWorkingAnimation();
            }
        }
        // The achievement gets the highest level across all stands plus one. For example, levels
        // 0, 3 and 2 give 4.
        Achievements.Instance.SetAmountForAchievement(ProductionController.Instance.stands.Max(stand => stand.level) + 1, AchievementType.Stand);
        AnalyticsEvents.EventsManagerMethods.BuildingUpgraded(standName);
        Sounds.Instance.PlaySound(SoundName.BuildingOrUpgradingFinished);
        Tasks.Instance.BuidlingWasUpgraded();
    }

    /// <summary>
    /// Maps stand numbers 1 to 4 to their own entries; every other number maps to Stand5.
    /// </summary>
    private Building GetBuilding()
    {
        if (number == 1)
        {
            return Building.Stand1;
        }
        if (number == 2)
        {
            return Building.Stand2;
        }
        if (number == 3)
        {
            return Building.Stand3;
        }
        if (number == 4)
        {
            return Building.Stand4;
        }
        return Building.Stand5;
    }

    public bool IsAtMaxLevel()
    {
        return level >= maxLevel - 1;
    }

    /// <summary>
    /// Sets passed time to the full duration, so the next tick of the running timer coroutine
    /// completes the build or upgrade. The payButton price in crystals is then subtracted.
    /// </summary>
    public void SkipUpgradeTime()
    {
        if (buildingInProgress)
        {
            data.buildingTimePassed = finalBuildingTimeInSeconds;
            appearance.UpdateBuildingTimeLeft();
        }
        else if (upgradingInProgress)
        {
            data.upgradingTimePassed = upgradingTimeInSeconds;
            appearance.UpdateUpgradingTimeLeft();
        }
        Player.SubtractCrystals(payButton.price);
        AnalyticsEvents.EventsManagerMethods.BuildingOrUpgradingTimeWasSkippedByPayingCrystals();
    }

    /// <summary>
    /// Adds 45% of the total duration, clamped at the end. For example, a 100 s timer with 70 s
    /// passed would reach 115 and is clamped to 100.
    /// </summary>
    public void ReduceUpgradeTime()
    {
        float percentOfTimeToSkip = 0.45f;
        if (buildingInProgress)
        {
            data.buildingTimePassed += percentOfTimeToSkip * finalBuildingTimeInSeconds;
            if (data.buildingTimePassed > finalBuildingTimeInSeconds)
            {
                data.buildingTimePassed = finalBuildingTimeInSeconds;
            }
            appearance.UpdateBuildingTimeLeft();
        }
        else if (upgradingInProgress)
        {
            data.upgradingTimePassed += percentOfTimeToSkip * upgradingTimeInSeconds;
            if (data.upgradingTimePassed > upgradingTimeInSeconds)
            {
                data.upgradingTimePassed = upgradingTimeInSeconds;
            }
            appearance.UpdateUpgradingTimeLeft();
        }
    }

    /// <summary>
    /// Continues work of production line. Call this method, when subassemble at this stand is finished.
    /// </summary>
    public void ContinueWorkOfProductionLine()
    {
        // Stops if there is nothing to hand over, or if a next stand exists and is busy (not
        // Ready, Available or NoMaterials). The final stand has no next stand, so it always passes
        // this check.
        var nextStand = ProductionController.Instance.GetNextStand(number);
        if (subassembly == null || nextStand != null && nextStand.state != StandState.Ready &&
            nextStand.state != StandState.Available && nextStand.state != StandState.NoMaterials)
        {
            return;
        }
        // Random.Range with ints returns 0 to 99. Accuracy 40 plus a worker's 20 gives 60, which
        // succeeds on 61 of the 100 rolls; a total of 99 or more always succeeds.
        var workerPoints = worker == null ? 0 : worker.characteristics.accuracy;
        var isUpgradeCompletedWithoutImperfection = GetAccuracy() + workerPoints >= UnityEngine.Random.Range(0, 100);
        var priceForBuyingMaterials =
            Storehouse.Instance.GetPriceForBuyingMaterials(number, materialsRequiredToBuildSubassembly, false);
        // The subassembly decides whether it may move on. If not, this stand keeps it and the
        // hand-off ends here, after the perfect-quality animation if that roll succeeded.
        var subassemblyCanMovedForward = subassembly.UpgradeCompleted(isUpgradeCompletedWithoutImperfection, priceForBuyingMaterials);
        if (isUpgradeCompletedWithoutImperfection)                        
        {
            StartCoroutine(appearance.PlayPerfectSubassemblyAnimation());
        }
        if (!subassemblyCanMovedForward)
        {
            return;
        }
        // The requirement is recomputed and the materials flag is reset before the reference is
        // dropped, so the next subassembly to arrive is charged afresh.
        SetMaterialsRequiredToBuildSubassembly();
        subassembly.data.materialsWereSubtracted = false;
        subassembly = null;
        ChangeState(StandState.Ready);
        // After the unit that reaches durabilityMax the stand becomes Broken and does not ask for
        // more work until it is repaired.
        if (unitsProduced >= durabilityMax)
        {
            ChangeState(StandState.Broken);
        }
        else
        {
            NextSubassembly();
        }
        // After the guard, the next stand can only be Ready, Available or NoMaterials, so only a
        // Ready next stand is switched to Production.
        if (nextStand != null && nextStand.state != StandState.Available && nextStand.state != StandState.NoMaterials)
        {
            nextStand.ChangeState(StandState.Production);
        }
    }

    /// <summary>
    /// The first stand spawns a new subassembly when it is empty and first materials exist. Any
    /// stand short of materials becomes NoMaterials. Otherwise a non-first stand pulls the finished
    /// subassembly from its predecessor when ProductionController allows it.
    /// </summary>
    private void NextSubassembly()
    {
        if (IsFirstStand() && Storehouse.Instance.FirstMaterialsAreAvailable() && subassembly == null)
        {
            StartCoroutine(Subassemblies.Instance.CreateNewSubassembly(0f));
        }
        if (!Storehouse.Instance.IsThereEnoughMaterials(number))
        {
            ChangeState(StandState.NoMaterials);
        }
        else
        {
            var previousStand = ProductionController.Instance.GetPreviousStand(number);
            if (!IsFirstStand() && previousStand != null && ProductionController.Instance.SubassemblyCanBeMoved(previousStand))
            {
                previousStand.ContinueWorkOfProductionLine();
            }
        }
    }

    public bool SubassemblyCanBeMoved()
    {
        return subassembly != null && productionTaps >= productionTapsNeeded;
    }

    public bool IsFirstStand()
    {
        return number == 1;
    }

    bool IsFinalStand()
    {
        return number == ProductionController.Instance.numberOfStands;
    }

    /// <summary>
    /// savedSubassembly separates restoring from a save and live arrival. A fresh or still-moving
    /// subassembly starts from zero taps. A restored one keeps its saved taps, and if those already
    /// meet the saved need it completes without counting a unit. The need is then reset from the
    /// subassembly, and materials are subtracted only once per subassembly through its flag.
    /// </summary>
    public void SubassemblyArrived(Subassembly arrivedSubassembly, bool savedSubassembly)
    {
        if (worker != null)
        {
            SetTimeOfFinishingSingleWork();
        }
        bool finishedProductionLine = false;
        subassembly = arrivedSubassembly;
        if (!savedSubassembly || arrivedSubassembly.state == SubassemblyState.Moving)
        {
            data.productionTaps = 0;
        }
        else
        {
            appearance.progressbar.SetValue(productionTaps / productionTapsNeeded * 100f, false);
            // The > 0 check stops a saved state with zero taps and a zero need from counting as
            // finished.
            finishedProductionLine = (productionTaps >= productionTapsNeeded && productionTaps > 0);
            if (finishedProductionLine)
            {
                ProductionWasCompleted(false);
            }
        }
        // Set after the completion check above, so that check uses the saved need, not the new
        // one.
        data.productionTapsNeeded = arrivedSubassembly.GetTapsNeeded();
        if (Testing.Instance != null && Testing.Instance.singleTap)
        {
            data.productionTapsNeeded = 1;
        }
        if (!finishedProductionLine)
        {
            appearance.ShowProgressbar();
            ChangeState(StandState.Production);
        }
        if (!arrivedSubassembly.data.materialsWereSubtracted)
        {
            Storehouse.Instance.SubstractRawMaterialsFromStand(number, materialsRequiredToBuildSubassembly);
            arrivedSubassembly.data.OnMaterialsWereSubtracted();
        }
        TryToStartWorkOfWorker();
        if (!savedSubassembly)
        {
            Tutorial.Instance.TryToShow(TutorialStep.RawMaterialAtStand, () => StartCoroutine(Tutorial.Instance.ShowStandWorkAnimation(appearance)));
        }
        if (IsFinalStand())
        {
            appearance.subassemblyProgressImage.sprite = arrivedSubassembly.GetCarSprite();
        }
    }

    public bool IsSubassemblyAtStand()
    {
        return subassembly != null;
    }

    /// <summary>
    /// Every state change is shown and saved at once.
    /// </summary>
    public void ChangeState(StandState newState)
    {
        data.state = newState;
        appearance.VisualizeState(true);
        Player.Instance.SaveStand(number, data);
    }

    public void StartBuilding()
    {
        ChangeState(StandState.Building);
        data.buildingInProgress = true;
        StartCoroutine(appearance.UpdateBuildingUI());
        StartCoroutine(UpdateBuilding());
        Player.SubtractMoney(buildingPrice);
        Sounds.Instance.PlaySound(SoundName.BuildingOrUpgradingStarted);
    }

    public void StartUpgrading()
    {
        ChangeState(StandState.Upgrading);
        data.upgradingTimePassed = 0f;
        // The upgrade time is looked up for the level being reached, not the current one.
        data.upgradingTimeInSeconds = UpgradeTimeAndPrice.Instance.GetStandUpgradeTime(level + 1);
        data.upgradingInProgress = true;
        StartCoroutine(UpdateUpgrading());
        StartCoroutine(appearance.UpdateUpgradingUI());
        Player.SubtractMoney(upgradingPrice);
        Sounds.Instance.PlaySound(SoundName.BuildingOrUpgradingStarted);
    }

    public void ContinueBuilding()
    {
        StartCoroutine(appearance.UpdateBuildingUI());
        StartCoroutine(UpdateBuilding());
    }

    public void ContinueUpgrading()
    {
        ChangeState(StandState.Upgrading);
        StartCoroutine(UpdateUpgrading());
        StartCoroutine(appearance.UpdateUpgradingUI());
    }

    /// <summary>
    /// Each tick adds upgradeAndBuildFrequency seconds and then waits that long. For example, with
    /// a frequency of 1 and 80 s to build, the 80th tick completes the build. The loop ends once
    /// BuildingCompleted clears the flag.
    /// </summary>
    private IEnumerator UpdateBuilding()
    {
        while (buildingInProgress)
        {
            data.buildingTimePassed += ProductionController.Instance.upgradeAndBuildFrequency;
            if (buildingTimePassed >= finalBuildingTimeInSeconds)
            {
                BuildingCompleted();
            }
            Player.Instance.SaveStand(number, data);
            yield return new WaitForSeconds(ProductionController.Instance.upgradeAndBuildFrequency);
        }
    }

    /// <summary>
    /// Works the same way as UpdateBuilding, but for the upgrade timer, with UpgradingCompleted
    /// ending the loop.
    /// </summary>
    private IEnumerator UpdateUpgrading()
    {
        while (upgradingInProgress)
        {
            data.upgradingTimePassed += ProductionController.Instance.upgradeAndBuildFrequency;
            if (upgradingTimePassed >= upgradingTimeInSeconds)
            {
                UpgradingCompleted();
            }
            Player.Instance.SaveStand(number, data);
            yield return new WaitForSeconds(ProductionController.Instance.upgradeAndBuildFrequency);
        }
    }

    /// <summary>
    /// Completion checks for equality, so only the click that reaches exactly clicksToRepair
    /// finishes the repair.
    /// </summary>
    public void Repair()
    {
        repairClick++;
        if (repairClick == clicksToRepair)
        {
            RepairCompleted();
        }
        Tutorial.Instance.TryToHide(TutorialStep.RepairOfStand);
    }

    /// <summary>
    /// Resets the durability count and the click counter. A stand that still holds a subassembly
    /// goes straight back to Production; otherwise it becomes Ready or NoMaterials and asks for its
    /// next subassembly.
    /// </summary>
    public void RepairCompleted()
    {
        data.unitsProduced = 0;
        repairClick = 0;
        appearance.repairButton.SetActive(false);
        data.state = Storehouse.Instance.IsThereEnoughMaterials(number) ? StandState.Ready : StandState.NoMaterials;
        if (subassembly != null)
        {
            data.state = StandState.Production;
        }
        Player.Instance.SaveStand(number, data);
        if (state != StandState.Production)
        {
            NextSubassembly();
        }
    }
    
    public int RepairClicksRequired()
    {
        return clicksToRepair - repairClick;
    }

    public int DurabilityMax(int durability)
    {
        return Mathf.RoundToInt(durability * addedDurability);
    }

    /// <summary>
    /// The timing is set before the loop starts, so the first batch uses this worker's speed.
    /// </summary>
    public void AssignWorker(Worker assignedWorker)
    {
        worker = assignedWorker;
        appearance.workerAnimation.ShowWorker();
        SetTimeOfFinishingSingleWork();
        TryToStartWorkOfWorker();
    }

    public void SetTimeOfFinishingSingleWork()
    {
        timeOfFinishingSingleWork = HumanResources.Instance.GetTimeOfFinishingSingleWork(worker);
    }

    public void NoWorker()
    {
        worker = null;
        appearance.workerAnimation.HideWorker();
    }

    public void TryToAssignWorker()
    {
        var bestWorker = HumanResources.Instance.GetWorker(this);
        if (bestWorker != null)
        {
            AssignWorker(bestWorker);
        }
    }

    /// <summary>
    /// Clears the current worker, lets HumanResources pick another and restarts the loop. A worker
    /// who is in training gets the learning animation instead of work.
    /// </summary>
    public void TryToReplaceWorker()
    {
        NoWorker();
        TryToAssignWorker();
        TryToStartWorkOfWorker();
        if (worker != null && worker.trains)
        {
            StartCoroutine(appearance.workerAnimation.StartLearningAnimation());
        }
    }
    
    public void TryToStartWorkOfWorker()
    {
        if (worker != null && !worker.trains && IsSubassemblyAtStand())
        {
            appearance.workerAnimation.StartWorkingAnimation();
            // One worker loop at a time: a replaced worker's loop would otherwise go on beside
            // the new one.
            if (workOfWorkerCoroutine != null)
            {
                StopCoroutine(workOfWorkerCoroutine);
            }
            workOfWorkerCoroutine = StartCoroutine(WorkOfWorker());
        }
    }

    /// <summary>
    /// Each outer pass is one batch: GetStrongerWorkersMultiplier taps spread over
    /// timeOfFinishingSingleWork seconds, then committed through Tap(true). For example, with 3 s
    /// and 2 taps the bar shows +1 at 1.5 s. The loop ends when taps are complete, the worker
    /// leaves or trains, the subassembly is gone or the stand leaves Production.
    /// </summary>
    private IEnumerator WorkOfWorker()
    {
        while (productionTaps < productionTapsNeeded && worker != null && !worker.trains && subassembly != null && state == StandState.Production)
        {
            var time = timeOfFinishingSingleWork;
            float tapsAdded = Bonuses.Instance.GetStrongerWorkersMultiplier();
            while (time >= 0f && subassembly != null && productionTaps < productionTapsNeeded && worker != null && !worker.trains)
            {
                // Offline time scaling speeds up the worker loop by the same factor as offline
                // income, and the roe's faster production shortens the work by its factor.
                time -= Time.deltaTime * OfflineIncomeManager.timeScale / PowerupsController.Instance.GetFasterCarsProductionFactor();
                currentWorkerTap = Mathf.Lerp(0f, tapsAdded, 1f - time / timeOfFinishingSingleWork);
                OnTapUpdate();
                yield return null;
                // Holds the batch while the stand is upgrading, until UpgradingCompleted changes
                // the state.
                while (state == StandState.Upgrading)
                {
                    yield return null;
                }
            }
            // Cleared before committing, so productionTaps does not count the batch twice when Tap
            // adds it to data.
            currentWorkerTap = 0f;
            if (worker != null && !worker.trains && subassembly != null)
            {
                Tap(true, tapsAdded);
            }
        }
        TryToFinishWorkOfWorker();
    }

    private void TryToFinishWorkOfWorker()
    {
        if (worker != null && !worker.trains)
        {
            appearance.workerAnimation.StopWorkingAnimation();
        }
    }

    public bool WasBuilt()
    {
        return state != StandState.Hidden && state != StandState.Available && state != StandState.Building;
    }

    /// <summary>
    /// True from durablityMin units onward, which is below durabilityMax.
    /// </summary>
    public bool StandWillSoonRequireMaintenance()
    {
        return unitsProduced >= durablityMin;
    }

    /// <summary>
    /// Adds the offline seconds once. The total may pass the final time; the next UpdateBuilding
    /// tick then completes the build.
    /// </summary>
    public IEnumerator TryToAddOfflineTimeForBuilding(float delay, int offlineTimeInSeconds)
    {
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }
        if (buildingInProgress && !offlineTimeForBuildingWasAdded)
        {
            data.buildingTimePassed += offlineTimeInSeconds;
            offlineTimeForBuildingWasAdded = true;
        }
    }

    /// <summary>
    /// Same as the building variant, but for the upgrade timer and its own flag.
    /// </summary>
    public IEnumerator TryToAddOfflineTimeForUpgrading(float delay, int offlineTimeInSeconds)
    {
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }
        if (upgradingInProgress && !offlineTimeForUpgradingWasAdded)
        {
            data.upgradingTimePassed += offlineTimeInSeconds;
            offlineTimeForUpgradingWasAdded = true;
        }
    }

    /// <summary>
    /// Records whether a player tap press is currently held, as reported by the caller.
    /// </summary>
    public void OnTap(bool start)
    {
        tapByPlayerStarted = start;
    }
}
