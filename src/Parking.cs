/*
 * Manages the parking lot that finished cars drive into. On start it restores saved cars, and
 * afterwards it gives each new car a spot, pays for cars that are waiting to leave and sends them
 * away, and runs the timed upgrade that adds spots. Its state lives in a ParkingData object taken
 * from Player and is written back through SaveParking after most changes. The live parkingCars
 * list holds ParkingCar objects whose data entries mirror data.parkingCars. ParkingDriver moves
 * the cars, ParkingAppearance shows counts, labels and the upgrade timer, and a coroutine advances
 * upgradingTimePassed until UpgradingCompleted raises the level.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.Events;

public class Parking : Singleton<Parking>
{
    public ParkingAppearance appearance;

    public GameObject carPrefab;
    public GameObject carsContainer;

    /// <summary>
    /// Only one of these five objects is meant to be switched on at a time. SelectUndergroundTurns
    /// picks it from appearance.appearanceLevel, not from the parking level.
    /// </summary>
    public GameObject undergroundTurnsLevelSmallerThan9;
    public GameObject undergroundTurnsLevel9;
    public GameObject undergroundTurnsLevel10;
    public GameObject undergroundTurnsLevelSmallerThan18;
    public GameObject undergroundTurnsLevelBiggerThan18;

    /// <summary>
    /// The level is zero-based, so with 49 the last reachable level is 48 (see IsAtMaxLevel), and
    /// GetCapacity(maxLevel) gives the capacity after 48 upgrades.
    /// </summary>
    [HideInInspector]
    public int maxLevel = 49;

    [HideInInspector]
    public ParkingData data;

    [HideInInspector]
    public List<ParkingCar> parkingCars;

    /// <summary>
    /// External spots are numbered 1 to this value. Spots beyond it exist only as the shared
    /// underground spot.
    /// </summary>
    [HideInInspector]
    public int maxNumberOfExternalParkingSpots = 34;

    [HideInInspector]
    public int maxParkingSpots;

    /// <summary>
    /// Holds a leading 0, then the capacities at levels 13, 31 and maxLevel, filled in Start by
    /// GetListOfMaxCapacitiesOnEraChange.
    /// </summary>
    [HideInInspector]
    public List<int> maxCapacitiesOnEraChange;

    /// <summary>
    /// Set from outside this class. StartUpgrading subtracts it from the player's money.
    /// </summary>
    [HideInInspector]
    public long upgradingPrice;

    [HideInInspector]
    public int skipCrystalsMaxPrice;

    /// <summary>
    /// Created by ParkingAppearance.InstantiateTimer. Its price is what SkipUpgradeTime charges in
    /// crystals.
    /// </summary>
    [HideInInspector]
    public PayButton payButton;


    /// <summary>
    /// A pseudo spot number that GetFirstFreeParkingSpot hands to ParkingDriver when all external
    /// spots are taken but capacity remains.
    /// </summary>
    public static int undergroundParkingSpotNumber = 999;
    [HideInInspector]
    public int spotsAddedAfterEachUpgrade = 8;

    [HideInInspector]
    public int level { get { return data.level; } }

    [HideInInspector]
    public float upgradingTimePassed { get { return data.upgradingTimePassed; } }

    [HideInInspector]
    public float upgradingTimeInSeconds { get { return data.upgradingTimeInSeconds; } }

    [HideInInspector]
    public bool upgradingInProgress { get { return data.upgradingInProgress; } }

    [HideInInspector]
    public int parkingSpotsNumber { get { return data.parkingSpotsNumber; } }

    /// <summary>
    /// Read right after each increment to give a new car its id, so the first car created gets id
    /// 1.
    /// </summary>
    int numberOfCreatedCars { get { return data.numberOfCreatedCars; } }

    /// <summary>
    /// Guards TryToAddOfflineTimeForUpgrading so offline time is added to the upgrade at most once
    /// per instance.
    /// </summary>
    bool offlineTimeWasAdded;


    void Start()
    {
        // Everything below reads and writes the shared ParkingData held by Player, so it has to be
        // assigned before any other step.
        data = Singleton<Player>.Instance.parkingData;

        if (data.upgradingInProgress)
        {
            ContinueUpgrading();
        }

        SelectUndergroundTurns();

        // Rebuilds the live cars from saved data. Cars that were still driving in are restarted,
        // parked cars are placed back on their spot, and any others are dropped. The i-- after
        // RemoveAt keeps the loop from skipping the element that moves into the freed index.
        for (int i = 0; i < data.parkingCars.Count; i++)
        {
            ParkingCarData parkingCarData = data.parkingCars[i];

            if (parkingCarData.WasEnteringParking())
            {
                // Resetting to Init makes the restarted car begin its drive from the start.
                // CreateParkingCar(ParkingCarData) does not add it to data.parkingCars again,
                // because the entry is already there.
                parkingCarData.state = ParkingCarState.Init;

                CreateParkingCar(parkingCarData);
            }
            else if (parkingCarData.WasParked())
            {
                CreateSavedParkingCar(parkingCarData);
            }
            else
            {
                // A car that left in an earlier session has not been paid unless isMovingAway is
                // set, because MoveSoldCarsAway sets that flag at the moment it pays. Checking the
                // flag here avoids paying twice.
                if (!parkingCarData.isMovingAway)
                {
                    Singleton<PaymentAnimation>.Instance.DoNotShowNextAnimation();
                    Player.AddMoney(parkingCarData.price);
                }

                data.parkingCars.RemoveAt(i);
                i--;
            }
        }

        appearance.UpdateNumberOfCarsAndParkingCapacity();

        // Saves right away so that cars paid for and removed above do not come back on the next
        // load.
        Singleton<Player>.Instance.SaveParking(data);

        maxParkingSpots = GetCapacity(maxLevel);
        maxCapacitiesOnEraChange = GetListOfMaxCapacitiesOnEraChange();
    }

    public void OnStart()
    {
        appearance.UpdateParkingIsFullLabel();
        appearance.UpdateNumberOfCarsAndParkingCapacity();
    }

    IEnumerator UpdateUpgrading()
    {
        // Each pass adds one upgradeAndBuildFrequency interval to the elapsed time and then waits
        // that same interval. When UpgradingCompleted clears upgradingInProgress, the loop still
        // waits and saves once more before it exits and reports the upgrade to Tasks.
        while (upgradingInProgress)
        {
            data.upgradingTimePassed += Singleton<ProductionController>.Instance.upgradeAndBuildFrequency;

            if (upgradingTimePassed >= upgradingTimeInSeconds)
            {
                UpgradingCompleted();
            }

            yield return new WaitForSeconds(Singleton<ProductionController>.Instance.upgradeAndBuildFrequency);
            Singleton<Player>.Instance.SaveParking(data);
        }

        Singleton<Tasks>.Instance.BuidlingWasUpgraded();
    }

    /// <summary>
    /// The result can be negative when elapsed time has overshot, for example after offline time is
    /// added.
    /// </summary>
    public float UpgradingTimeLeft()
    {
        return upgradingTimeInSeconds - upgradingTimePassed;
    }

    /// <summary>
    /// Removes the car from both the live list and the saved list so the two stay in step. Saving
    /// happens before the GameObject is destroyed.
    /// </summary>
    internal void RemoveCar(ParkingCar parkingCar)
    {
        parkingCars.Remove(parkingCar);
        data.parkingCars.Remove(parkingCar.data);
        Singleton<Player>.Instance.SaveParking(data);
        Destroy(parkingCar.gameObject);
        appearance.UpdateNumberOfCarsAndParkingCapacity();
        appearance.UpdateParkingIsFullLabel();
        Singleton<Merchant>.Instance.OnCarWasRemoved();
        Singleton<Bankruptcy>.Instance.OnMoneyAmountChanged();
    }

    void ContinueUpgrading()
    {
        StartCoroutine(UpdateUpgrading());
        appearance.OnStartUpgrading();
    }

    public void UpgradingCompleted()
    {
        // The level rises by one, and the capacity rises by spotsAddedAfterEachUpgrade (8 by
        // default), so 10 spots become 18.
        data.upgradingInProgress = false;
        data.level++;
        data.parkingSpotsNumber += spotsAddedAfterEachUpgrade;
        Singleton<Player>.Instance.SaveParking(data);
        appearance.OnFinishUpgrading();
        SelectUndergroundTurns();
        Singleton<Sounds>.Instance.PlaySound(SoundName.BuildingOrUpgradingFinished);
        // The stored level is zero-based, so the achievement receives level + 1, the number that
        // is shown to the player.
        Singleton<Achievements>.Instance.SetAmountForAchievement(data.level + 1, AchievementType.Parking);
    }

    public bool IsAtMaxLevel()
    {
        // With maxLevel 49 this returns true from stored level 48 upward.
        return level >= maxLevel - 1;
    }

    /// <summary>
    /// Each branch turns off the objects for lower appearance ranges and turns on its own. For
    /// example, appearanceLevel 12 falls through to the "&lt; 18" branch and activates
    /// undergroundTurnsLevelSmallerThan18. The branches never switch off higher-range objects.
    /// </summary>
    void SelectUndergroundTurns()
    {
        if (appearance.appearanceLevel < 9)
        {
            undergroundTurnsLevelSmallerThan9.SetActive(true);
        }
        else if (appearance.appearanceLevel == 9)
        {
            undergroundTurnsLevelSmallerThan9.SetActive(false);
            undergroundTurnsLevel9.SetActive(true);
        }
        else if (appearance.appearanceLevel == 10)
        {
            undergroundTurnsLevelSmallerThan9.SetActive(false);
            undergroundTurnsLevel9.SetActive(false);
            undergroundTurnsLevel10.SetActive(true);
        }
        else if (appearance.appearanceLevel < 18)
        {
            undergroundTurnsLevelSmallerThan9.SetActive(false);
            undergroundTurnsLevel9.SetActive(false);
            undergroundTurnsLevel10.SetActive(false);
            undergroundTurnsLevelSmallerThan18.SetActive(true);
        }
        else
        {
            undergroundTurnsLevelSmallerThan9.SetActive(false);
            undergroundTurnsLevel9.SetActive(false);
            undergroundTurnsLevel10.SetActive(false);
            undergroundTurnsLevelSmallerThan18.SetActive(false);
            undergroundTurnsLevelBiggerThan18.SetActive(true);
        }
    }

    internal void MoveSoldCarsAway()
    {
        // Cars with the highest spot number come first, so an underground car (999) is handled
        // before any external one.
        List<ParkingCar> carsToMoveAway = FindCarsToMoveAway();
        if (carsToMoveAway.Count == 0)
        {
            return;
        }

        foreach (ParkingCar parkingCar in carsToMoveAway)
        {
            // Pays only for cars that neither a merchant bought nor were already paid for. The
            // price is recomputed through CarSeller and stored in the car's data before it is
            // added to money and shown.
            if (!parkingCar.soldToMerchant && !parkingCar.data.isMovingAway)
            {
                Singleton<PaymentAnimation>.Instance.DoNotShowNextAnimation();
                parkingCar.data.price = Singleton<CarSeller>.Instance.GetCarOrSubassemblyPrice(parkingCar.price);
                Player.AddMoney(parkingCar.price);
                ShowPrice(parkingCar.gameObject, parkingCar.price);
                Singleton<EarningsAnimatorManager>.Instance.PlayCurrencyEarnAnimation(parkingCar.price, parkingCar.transform.position.ConvertCurrentWorldPositionToScreenPosition(), CurrencyAnimType.Money, CanvasType.BelowUI);
            }

            // Set for every car, including merchant sales. This marks them as paid, drops them
            // from GetParkingCarsNumber and frees their spot in FindFreeParkingSpots.
            parkingCar.data.isMovingAway = true;
        }

        for (int i = 0; i < carsToMoveAway.Count; i++)
        {
            ParkingCar parkingCar = carsToMoveAway[i];

            // While the offline income panel is open, cars are removed at once instead of driven
            // out. RemoveAt with i-- keeps the index in step with the shortened list.
            if (Singleton<PanelManager>.Instance.IsPanelVisible(Panel.OfflineIncome))
            {
                RemoveCar(parkingCar);
                carsToMoveAway.RemoveAt(i);
                i--;
            }
            else
            {
                Singleton<ParkingDriver>.Instance.MoveParkingCar(parkingCar, true);
            }
        }

        appearance.UpdateParkingIsFullLabel();
    }

    void ShowPrice(GameObject car, long price)
    {
        // Expects the car prefab to have a child at Canvas/Text that carries a TextMeshProUGUI
        // component.
        car.transform.Find("Canvas/Text").GetComponent<TextMeshProUGUI>().text = DisplayedAmount.GetDisplayedAmount(price);
    }

    private List<ParkingCar> FindCarsToMoveAway()
    {
        return parkingCars.FindAll(c => c.state == ParkingCarState.WaitingToLeave).OrderByDescending(c => c.GetParkingSpotNumber()).ToList();
    }

    public void StartUpgrading()
    {
        data.upgradingTimePassed = 0;
        // The duration is looked up for the level being built (level + 1), not for the current
        // level.
        data.upgradingTimeInSeconds = Singleton<UpgradeTimeAndPrice>.Instance.GetParkingAndStorehouseUpgradeTime(level + 1, UpgradeBuildingType.Parking);
        // Must be true before the coroutine starts, because UpdateUpgrading loops only while this
        // flag is set.
        data.upgradingInProgress = true;

        StartCoroutine(UpdateUpgrading());

        appearance.OnStartUpgrading();

        Player.SubtractMoney(upgradingPrice);

        Singleton<Player>.Instance.SaveParking(data);

        Singleton<Sounds>.Instance.PlaySound(SoundName.BuildingOrUpgradingStarted);
    }

    public void ReduceUpgradeTime()
    {
        if (upgradingInProgress)
        {
            // Moves the elapsed time forward by 45% of the total, capped at the total. For
            // example, with a total of 1000 s and 700 s already passed, 1150 s is clamped to 1000
            // s. The upgrade then finishes on the next tick of UpdateUpgrading.
            float percentOfTimeToReduce = 0.45f;
            data.upgradingTimePassed += percentOfTimeToReduce * upgradingTimeInSeconds;

            if (data.upgradingTimePassed > upgradingTimeInSeconds)
            {
                data.upgradingTimePassed = upgradingTimeInSeconds;
            }

            appearance.UpdateUpgradingTimeLeft();
            Singleton<Player>.Instance.SaveParking(data);
        }
    }

    /// <summary>
    /// Fills the elapsed time so UpdateUpgrading completes on its next tick. The crystals charged
    /// come from payButton.price, which SetSkipCrystalsButtonText lowers as the upgrade progresses.
    /// This method does not save.
    /// </summary>
    public void SkipUpgradeTime()
    {
        if (upgradingInProgress)
        {
            data.upgradingTimePassed = upgradingTimeInSeconds;
            appearance.UpdateUpgradingTimeLeft();
        }

        Player.SubtractCrystals(payButton.price);

        AnalyticsEvents.EventsManagerMethods.BuildingOrUpgradingTimeWasSkippedByPayingCrystals();
    }

    public void CreateParkingCar(Subassembly subassembly)
    {
        // If anything in the setup throws, the car's price is paid to the player directly, without
        // the payment animation, so the sale still counts.
        try
        {
            ParkingCar parkingCar = Instantiate(carPrefab, carsContainer.transform).GetComponent<ParkingCar>();

            StartCoroutine(UpdateCircleParticleSystem(parkingCar, subassembly.data.carInformation.id));

            parkingCar.data.typeId = subassembly.carInformation.id;
            // The selling time is three times the car's Taps feature. For example, Taps 4 gives
            // 12.
            parkingCar.data.sellingTime = subassembly.carInformation.features[Assets.Scripts.Production_line.OfflineIncome.CarParams.Taps] * 3;
            parkingCar.SetParkingSpot(GetFirstFreeParkingSpot());
            // The counter is incremented before it is read, so each new car gets the next id in
            // sequence.
            data.numberOfCreatedCars++;
            parkingCar.data.id = numberOfCreatedCars;
            parkingCar.data.price = GetCarPrice(subassembly);
            parkingCars.Add(parkingCar);
            data.parkingCars.Add(parkingCar.data);
            parkingCar.AdditionalSpeed();
            Singleton<ParkingDriver>.Instance.MoveParkingCar(parkingCar, false);
            appearance.UpdateNumberOfCarsAndParkingCapacity();
            Singleton<Tasks>.Instance.CarWasBuilt(subassembly.carInformation);
            Singleton<Player>.Instance.SaveParking(data);
        }
        catch
        {
            Singleton<PaymentAnimation>.Instance.DoNotShowNextAnimation();
            Player.AddMoney(GetCarPrice(subassembly));
        }
    }

    /// <summary>
    /// Used in Start for cars restored mid-drive. Their data is reused as it is and already sits in
    /// data.parkingCars, so it is not added again and nothing is saved here.
    /// </summary>
    public void CreateParkingCar(ParkingCarData parkingCarData)
    {
        try
        {
            ParkingCar parkingCar = Instantiate(carPrefab, carsContainer.transform).GetComponent<ParkingCar>();

            StartCoroutine(UpdateCircleParticleSystem(parkingCar, parkingCarData.typeId));

            parkingCar.data = parkingCarData;
            parkingCar.SetParkingSpot(GetFirstFreeParkingSpot());
            parkingCars.Add(parkingCar);
            Singleton<ParkingDriver>.Instance.MoveParkingCar(parkingCar, false);
        }
        catch
        {
            Singleton<PaymentAnimation>.Instance.DoNotShowNextAnimation();
            Player.AddMoney(parkingCarData.price);
        }
    }

    /// <summary>
    /// Same flow as the Subassembly overload, but it reads the car's information and idealPoints
    /// from saved subassembly data and stores idealPoints on the car. When carWasBuiltInOfflineTime
    /// is true, the Tasks notification is skipped.
    /// </summary>
    public void CreateParkingCar(SubassemblyData subassemblyData, bool carWasBuiltInOfflineTime = false)
    {
        try
        {
            ParkingCar parkingCar = Instantiate(carPrefab, carsContainer.transform).GetComponent<ParkingCar>();

            StartCoroutine(UpdateCircleParticleSystem(parkingCar, subassemblyData.carInformation.id));

            parkingCar.data.typeId = subassemblyData.carInformation.id;
            parkingCar.data.sellingTime = subassemblyData.carInformation.features[Assets.Scripts.Production_line.OfflineIncome.CarParams.Taps] * 3;
            parkingCar.data.price = GetCarPrice(subassemblyData.carInformation, subassemblyData.idealPoints);
            parkingCar.data.idealPoints = subassemblyData.idealPoints;
            data.numberOfCreatedCars++;
            parkingCar.data.id = numberOfCreatedCars;
            parkingCar.SetParkingSpot(GetFirstFreeParkingSpot());
            parkingCars.Add(parkingCar);
            data.parkingCars.Add(parkingCar.data);
            Singleton<ParkingDriver>.Instance.MoveParkingCar(parkingCar, false);
            appearance.UpdateNumberOfCarsAndParkingCapacity();

            if (!carWasBuiltInOfflineTime)
            {
                Singleton<Tasks>.Instance.CarWasBuilt(subassemblyData.carInformation);
            }

            Singleton<Player>.Instance.SaveParking(data);
        }
        catch
        {
            Singleton<PaymentAnimation>.Instance.DoNotShowNextAnimation();
            Player.AddMoney(GetCarPrice(subassemblyData.carInformation, subassemblyData.idealPoints));
        }
    }

    /// <summary>
    /// Restores a car that was already parked: it keeps its saved sorting order and snaps to its
    /// saved spot without driving. It is not handed to ParkingDriver.
    /// </summary>
    private void CreateSavedParkingCar(ParkingCarData parkingCarData)
    {
        ParkingCar parkingCar = Instantiate(carPrefab, carsContainer.transform).GetComponent<ParkingCar>();

        StartCoroutine(UpdateCircleParticleSystem(parkingCar, parkingCarData.typeId));

        parkingCar.data = parkingCarData;
        parkingCar.spriteRenderer.sortingOrder = parkingCarData.sortingOrder;
        parkingCar.SetSortingOrdersForCircleParticlesAndExtraParticles();

        SetCarPosition(parkingCar);
        parkingCar.UpdateSprite();

        data.numberOfCreatedCars++;

        parkingCars.Add(parkingCar);
    }

    /// <summary>
    /// Waits one frame, then shows the circle effect only when the car's type has not yet been
    /// developed.
    /// </summary>
    IEnumerator UpdateCircleParticleSystem(ParkingCar car, int carId)
    {
        yield return null;

        if (!Singleton<Production>.Instance.WasCarDeveloped(carId))
        {
            car.circleParticleSystem.SetActive(true);
        }
    }

    /// <summary>
    /// Matches the spot by its string id. If no spot matches, the car keeps its default position
    /// and its parkingSpot is left unset.
    /// </summary>
    void SetCarPosition(ParkingCar car)
    {
        foreach (Waypoint parkingSpot in Singleton<ParkingDriver>.Instance.parkingSpots)
        {
            if (parkingSpot.id == car.data.parkingSpotId)
            {
                car.parkingSpot = parkingSpot;
                car.transform.position = parkingSpot.transform.position;
                break;
            }
        }
    }

    long GetCarPrice(Subassembly subassembly)
    {
        // Linear interpolation between the minimum and maximum price by idealPoints /
        // numberOfStands. The cast to double avoids integer division. For example, min 100, max
        // 300, 2 of 4 stands gives 100 + 200 × 0.5 = 200.
        return Convert.ToInt64(subassembly.carInformation.MinPrice() + (subassembly.carInformation.MaxPrice() - subassembly.carInformation.MinPrice()) * (subassembly.idealPoints / (double)Singleton<ProductionController>.Instance.numberOfStands));
    }

    long GetCarPrice(CarInformation carInformation, int idealPoints)
    {
        return Convert.ToInt64(carInformation.MinPrice() + (carInformation.MaxPrice() - carInformation.MinPrice()) * (idealPoints / (double)Singleton<ProductionController>.Instance.numberOfStands));
    }

    /// <summary>
    /// Takes the lowest free external spot number. When none is free, it falls back to the
    /// underground spot number while counted cars minus one stay below parkingSpotsNumber, and to 0
    /// otherwise. For example, with 40 spots and 35 counted cars, 34 &lt; 40, so 999 is used.
    /// </summary>
    Waypoint GetFirstFreeParkingSpot()
    {
        HashSet<int> freeParkingSpots = FindFreeParkingSpots();
        int parkingSpotNumber;

        if (freeParkingSpots.Count > 0)
        {
            parkingSpotNumber = freeParkingSpots.Min();
        }
        else
        {
            int numberOfUsedEXternalSpots = GetParkingCarsNumber() - 1;
            bool takeUnderground = numberOfUsedEXternalSpots < parkingSpotsNumber;
            parkingSpotNumber = takeUnderground ? undergroundParkingSpotNumber : 0;
        }

        return Singleton<ParkingDriver>.Instance.GetParkingSpotByNumber(parkingSpotNumber);
    }

    /// <summary>
    /// Counts only cars that are not moving away, so cars that have already been paid for and are
    /// leaving do not use capacity.
    /// </summary>
    int GetParkingCarsNumber()
    {
        return parkingCars.Count - parkingCars.FindAll(c => c.isMovingAway).Count;
    }

    private HashSet<int> FindFreeParkingSpots()
    {
        // Only external spots are numbered, so the candidate set is 1..min(parkingSpotsNumber,
        // 34). Cars with no assigned spot and leaving cars do not occupy a number.
        int numberOfSpots = Math.Min(parkingSpotsNumber, maxNumberOfExternalParkingSpots);
        HashSet<int> freeParkingSpots = new HashSet<int>(Enumerable.Range(1, numberOfSpots));

        foreach (ParkingCar parkingCar in parkingCars)
        {
            if (!parkingCar.isMovingAway && parkingCar.parkingSpot != null)
            {
                freeParkingSpots.Remove(parkingCar.GetParkingSpotNumber());
            }
        }

        return freeParkingSpots;
    }

    public bool HasFreeParkingSpots()
    {
        return GetParkingCarsNumber() < NumberOfParkingSpots();
    }

    /// <summary>
    /// Below stored level 4 the capacity is capped at the external spots. For example, 40 spots at
    /// level 2 gives 34. From level 4 onward the full count, including underground, is returned.
    /// </summary>
    public int NumberOfParkingSpots()
    {
        int firstLevelWithUndergroundSpots = 4;

        if (level < firstLevelWithUndergroundSpots)
        {
            return Math.Min(maxNumberOfExternalParkingSpots, parkingSpotsNumber);
        }

        return parkingSpotsNumber;
    }

    public ParkingCar GetRandomCar()
    {
        // Only cars in the Parked state are eligible. The method returns null when there is none.
        List<ParkingCar> parkedCars = parkingCars.FindAll(c => c.state == ParkingCarState.Parked);

        if (parkedCars.Count == 0)
        {
            return null;
        }

        return parkedCars[UnityEngine.Random.Range(0, parkedCars.Count)];
    }

    public ParkingCar GetRandomCar(ParkingCar currentlySoldCar)
    {
        // Same as above, but it leaves out the car that is currently being sold.
        List<ParkingCar> parkedCars = parkingCars.FindAll(c => c.state == ParkingCarState.Parked && c != currentlySoldCar);

        if (parkedCars.Count == 0)
        {
            return null;
        }

        return parkedCars[UnityEngine.Random.Range(0, parkedCars.Count)];
    }

    public List<int> GetListOfMaxCapacitiesOnEraChange()
    {
        List<int> capacityList = new List<int>() { 0 };
        // Capacity is computed for levels 13, 31 and maxLevel after the leading 0, so the list
        // always has four entries.
        List<int> levels = new List<int>() { 13, 31, maxLevel };

        foreach (int level in levels)
        {
            capacityList.Add(GetCapacity(level));
        }

        return capacityList;
    }

    /// <summary>
    /// Adds maxLevel - 1 upgrades on top of a new parking's spots. For example, with 10 spots and
    /// maxLevel 13 that is 10 + 12 × 8 = 106.
    /// </summary>
    int GetCapacity(int maxLevel)
    {
        // Starts from the spot count that a freshly constructed ParkingData holds.
        int capacity = new ParkingData().parkingSpotsNumber;

        for (int i = 0; i < maxLevel - 1; i++)
        {
            capacity += spotsAddedAfterEachUpgrade;
        }

        return capacity;
    }

    public List<ParkingCar> GetRandomParkingCars(float percent)
    {
        List<ParkingCar> selectedCars = new List<ParkingCar>();
        // Convert.ToInt32 rounds to the nearest integer, and the count is raised to at least one.
        // For example, 7 cars × 0.25 = 1.75, which picks 2.
        int numberOfSelectedCars = Convert.ToInt32(parkingCars.Count * percent);

        if (numberOfSelectedCars == 0)
        {
            numberOfSelectedCars++;
        }

        // Draws random indices until enough distinct cars are collected, skipping any car that
        // CarSeller is selling at that moment.
        while (selectedCars.Count < numberOfSelectedCars)
        {
            int index = UnityEngine.Random.Range(0, parkingCars.Count);

            if (!selectedCars.Contains(parkingCars[index]) && !Singleton<CarSeller>.Instance.IsCurrentlySellingCar(parkingCars[index]))
            {
                selectedCars.Add(parkingCars[index]);
            }
        }

        return selectedCars;
    }

    public long GetPriceOfCars(List<ParkingCar> cars)
    {
        long priceOfCars = 0;

        foreach (ParkingCar car in cars)
        {
            // Sums each car's maximum type price, not the price stored on the car. The total is
            // then scaled by the combo multiplier and truncated to long.
            priceOfCars += Singleton<Production>.Instance.GetCarMaxPrice(car.typeId);
        }

        return (long)(priceOfCars * Singleton<Combo>.Instance.GetMultiplier());
    }

    /// <summary>
    /// Optionally waits the given delay, then adds the offline seconds to the elapsed upgrade time
    /// once. It does nothing when no upgrade is running.
    /// </summary>
    public IEnumerator TryToAddOfflineTimeForUpgrading(float delay, int offlineTimeInSeconds)
    {
        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }
        
        if (upgradingInProgress && !offlineTimeWasAdded)
        {
            data.upgradingTimePassed += offlineTimeInSeconds;
            offlineTimeWasAdded = true;
        }
    }
}
