/*
 * Keeps the state of every car on the production line and moves it through being developable, in
 * development and developed. Start builds one CarInformation per Car.CarTable entry, takes upgrade
 * levels from the saved ProductionData, and swaps the saved entries for these live objects. It
 * then restores the manufactured car and resumes pending development timers. Upgrade adders change
 * selectedCar, and a development runs from StartDevelopment through a coroutine to EndDevelopment,
 * which also makes the finished car the manufactured one. Most changes end in Save, which hands
 * the shared ProductionData to Player.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Assets.Scripts.Production_line.OfflineIncome;
using I2.Loc;
using UnityEngine;
using Random = UnityEngine.Random;

public class Production : Singleton<Production>
{
    [HideInInspector]
    public CarInformation currentlyManufacturedCar;
    [HideInInspector]
    public CarInformation selectedCar;
    [HideInInspector]
    public List<CarInformation> cars;
    [HideInInspector]
    public const float upgradePriceMultiplier = 1.1f;

    [HideInInspector] public int maxUpgradeOfCarLevel = 5;
    [HideInInspector]public List<int> prestigeRequired = new List<int> { 0, 0, 0, 1, 1, 2, 2, 3, 3, 4, 5, 6, 7, 8, 9, 10 };
    [HideInInspector]public List<float> timeOfDevelopment = new List<float> { 0f, 0.5f, 2f, 3.5f, 5f, 8f, 11f, 14f, 17f, 20f, 24f, 28f, 32f, 36f, 40f, 48f };
    [HideInInspector]public List<float> priceOfDevelopment = new List<float> { 0.075f, 0.3f, 1.2f, 4.5f, 19.2f, 48.4f, 76.8f, 153.6f, 307.2f, 614f, 922f, 1382f, 2074f, 3110f, 4666f, 6998f };
    [HideInInspector]public List<int> carsThatDoNotNeedToBeDiscovered = new List<int> { 0 };
    [HideInInspector]
    public Dictionary<int, DateTime> endOfDevelopment => data.endOfDevelopment;
    private List<int> developedCars => data.developedCars;
    public const int priceMultiplier = 10;
    private const float million = 1000000;

    private ProductionData data = new ProductionData();

    private const bool translateCarTypes = true;

    private void Start()
    {

        cars = new List<CarInformation>();
        // The endOfDevelopment and developedCars properties read through data, so it must be
        // replaced before SetCarStatus runs in the loop below.
        data = Player.Instance.productionData;

        foreach (var car in Car.CarTable)
        {
            // Ids are 0-based positions in Car.CarTable enumeration order, so cars[i].id == i; the
            // index lookups on the manufactured car and priceOfDevelopment depend on this.
            var carId = cars.Count;
            var carInformation = new CarInformation(car.Key, CarStatus.Developed, car.Value, carId, setCarPrice: true);
            // A car still pending in endOfDevelopment at load stays in development until its end.
            SetCarStatus(carInformation);
            carInformation.TryToSetCarPrice();

            // Only upgrade levels are copied from the saved entry; status comes from SetCarStatus.
            // The saved object is then replaced by the live one, so data.cars and cars hold the
            // same instances.
            var savedCar = data.cars.FirstOrDefault(saved => saved.id == carId);
            if (savedCar != null)
            {
                carInformation.carValueLevel = savedCar.carValueLevel;
                carInformation.projectDevelopmentLevel = savedCar.projectDevelopmentLevel;
                carInformation.carConstructionTimeLevel = savedCar.carConstructionTimeLevel;
                carInformation.carConstructionTimePaidWithCrystalsLevel = savedCar.carConstructionTimePaidWithCrystalsLevel;
                carInformation.sellPriceLevel = savedCar.sellPriceLevel;
                carInformation.sellTimeLevel = savedCar.sellTimeLevel;
                data.cars.Remove(savedCar);
            }

            data.cars.Add(carInformation);
            cars.Add(carInformation);
        }

        data.currentlyManufacturedCarId = Player.Instance.productionData.currentlyManufacturedCarId;
        // Indexing by id works only because id equals list position.
        currentlyManufacturedCar = cars[data.currentlyManufacturedCarId];
        
        // Developments still pending are resumed here.
        foreach (var car in endOfDevelopment)
        {
            ContinueDevelopment(car.Key, car.Value);
        }

        Save();
    }

    #region Upgrades

    public float GetUpgradeOfCarPercentForLevel(bool isUpgradeCarContructionTimeCrystals = false)
    {
        // Crystal-paid construction time gains 10 percent per level, every other upgrade 5
        // percent.
        return isUpgradeCarContructionTimeCrystals ? 10f : 5f;
    }
    public long GetPriceOfMoneyUpgrade(CarInformation selectedCar, int upgradeLevel)
    {
        // Price grows linearly with level; for car id 2 (1.2): level 0 is 1.2 × 1,000,000 × 1 / 10
        // = 120,000, level 1 is 240,000.
        return Convert.ToInt64(priceOfDevelopment[selectedCar.id] * million * (upgradeLevel + 1) / priceMultiplier);
    }

    public long GetPriceOfCarConstructionTimeCrystalsUpgrade(int upgradeLevel)
    {
        if (upgradeLevel == 0)
        {
            return 5;
        }

        // Each level is 1.5 times the previous, rounded at every step by Convert.ToInt64 (to even
        // on halves): 5, 8, 12, 18, 27.
        return Convert.ToInt64(GetPriceOfCarConstructionTimeCrystalsUpgrade(upgradeLevel - 1) * 1.5);
    }

    public long GetPriceOfSellPriceUpgrade(int upgradeLevel)
    {
        // Level 0 costs 5, level 1 costs 10, level 2 costs 15.
        return (upgradeLevel + 1) * 5;
    }

    public long GetPriceOfSellTimeUpgrade(int upgradeLevel)
    {
        // Level 0 costs 4, level 1 costs 8.
        return (upgradeLevel + 1) * 4;
    }

    public CarInformation GetCarInformation(int id)
    {
        // Returns null when no car has the id.
        return cars.FirstOrDefault(car => car.id == id);
    }

    public void AddCarValueLevel()
    {
        // All adders act on selectedCar, which must be set first; with it null they throw
        // NullReferenceException.
        selectedCar.carValueLevel++;
        Save();
    }

    public void AddProjectDevelopmentLevel()
    {
        selectedCar.projectDevelopmentLevel++;
        Save();
    }

    public void AddCarConstructionTimeLevel()
    {
        selectedCar.carConstructionTimeLevel++;
        Save();
    }

    public void AddCarConstructionTimePaidWithCrystalsLevel()
    {
        selectedCar.carConstructionTimePaidWithCrystalsLevel++;
        Save();
    }

    public void AddSellPriceLevel()
    {
        selectedCar.sellPriceLevel++;
        Save();
    }

    public void AddSellTimeLevel()
    {
        selectedCar.sellTimeLevel++;
        Save();
    }

    /// <summary>
    /// Sets the status from developedCars and the pending developments, and saves.
    /// </summary>
    public void SetCarStatus(CarInformation carInformation)
    {
        // Developed wins over a pending entry, so a car in both sets counts as developed.
        if (developedCars.Contains(carInformation.id))
        {
            carInformation.carStatus = CarStatus.Developed;
        }
        else if (endOfDevelopment.ContainsKey(carInformation.id))
        {
            carInformation.carStatus = CarStatus.DevelopmentInProgress;
        }
        else
        {
            carInformation.carStatus = CarStatus.CanBeDeveloped;
        }
        Save();
    }
    #endregion

    public void Save()
    {
        Player.Instance.SaveProduction(data);
    }


    public void SetCurrentlyManufacturedCar(CarInformation carInformation)
    {
        currentlyManufacturedCar = carInformation;
        data.currentlyManufacturedCarId = currentlyManufacturedCar.id;
        Save();
        // Stands are told only after the new id has been saved.
        foreach (var stand in ProductionController.Instance.stands)
        {
            stand.OnChangeOfCurrentlyManufacturedCar();
        }
    }

    #region Development methods

    public void StartDevelopment(int carId, float time, long price)
    {
        // The end time is stored as a UTC moment so that it can be resumed after a restart.
        var endTime = Player.DateTimeUtcNow().AddSeconds(time);

        
        // Dictionary.Add throws ArgumentException if this car already has a pending development.
        data.endOfDevelopment.Add(carId, endTime);
        Save();

        StartCoroutine(EndDevelopmentCoroutine(carId, time));

        // Money is subtracted after the timer starts; this method does not check that the player
        // can pay.
        Player.SubtractMoney(price);
        PanelManager.Instance.TryToRefreshPanel(Panel.AllCars);
    }

    private void ContinueDevelopment(int carId, DateTime endTime)
    {
        var timeSpan = endTime - Player.DateTimeUtcNow();
        // When the end passed while the game was closed, secondsLeft is zero or negative.
        var secondsLeft = (float)timeSpan.TotalSeconds;
        
        StartCoroutine(EndDevelopmentCoroutine(carId, secondsLeft));
    }
    
    public IEnumerator EndDevelopmentCoroutine(int carId, float delay)
    {
        yield return new WaitForSeconds(delay);
        EndDevelopment(carId);
    }
    
    public void EndDevelopment(int carId)
    {
        // Removed first, so the car no longer reads as in progress after this call.
        data.endOfDevelopment.Remove(carId);

        // The check keeps developedCars free of duplicates when a development ends twice.
        if (!developedCars.Contains(carId))
        {
            data.developedCars.Add(carId);

            var carInformation = cars.First(car => car.id == carId);
            carInformation.carStatus = CarStatus.Developed;
            // The analytics name is the translated type with all spaces removed.
            AnalyticsEvents.EventsManagerMethods.CarUnlocked(GetHumanizedCarType(carInformation).Replace(" ", string.Empty));
        }
        Save();
        
        // A finished car always becomes the manufactured car, which saves again.
        SetCurrentlyManufacturedCar(cars.First(car => car.id == carId));
    }
    #endregion

    public string GetHumanizedCarType(CarInformation carInformation)
    {
        var carInfoString = carInformation.carType.ToString();
        // Puts a space before each capital except the first, so a value like SportsCar becomes the
        // key "Sports Car".
        var translationKey = Regex.Replace(carInfoString, "(?!^)([A-Z])", " $1");

        return LocalizationManager.GetTextTranslation(translationKey);
    }

    
    public CarInformation GetMostExpensiveCar()
    {
        // Picks the developed car furthest along the list; Last throws InvalidOperationException
        // when none is developed.
        return cars.Where(car => car.carStatus == CarStatus.Developed).Last();
    }

    public CarInformation GetNotDevelopedCar()
    {
        // Ordering by fresh Guids shuffles the candidates; First throws when no car can be
        // developed.
        return cars.Where(car => car.carStatus == CarStatus.CanBeDeveloped).OrderBy(car => System.Guid.NewGuid()).Take(1).First();
    }

    public Sprite GetCarSprite(int carId)
    {
        // Takes every second sprite starting at index 1 of the loaded order, so car 3 uses sprite
        // 7.
        return Resources.LoadAll<Sprite>("Sprites/Cars")[carId * 2 + 1];
    }

    public long GetPriceOfDevelopmentOfMostExpensiveDevelopedCar()
    {
        // Scans from the end of the list and uses the position i as the index into
        // priceOfDevelopment; returns 0 when nothing is developed.
        for (int i = cars.Count - 1; i >= 0; i--)
        {
            if (cars[i].carStatus == CarStatus.Developed)
            {
                return Convert.ToInt64(priceOfDevelopment[i] * million);
            }
        }
        return 0;
    }

    public long GetCarMaxPrice(int typeId)
    {
        return cars.First(car => car.id == typeId).MaxPrice();
    }

    public void UpdateCarPrices()
    {
        foreach (var car in cars)
        {
            car.SetCarPrice();
        }
    }

    public float GetUpgradeOfSellTime(int carTypeId)
    {
        return cars.First(car => car.id == carTypeId).GetUpgradeOfSellTime();

    }
    
    public bool CanDevelopAnyCar()
    {
        // Reads data.cars, which after Start holds the same objects as cars.
        return data.cars.Any(car => car.carStatus == CarStatus.CanBeDeveloped);
    }
    
    public bool WereAllCarsDeveloped()
    {
        return !cars.Any(car => car.carStatus == CarStatus.CanBeDeveloped);
    }
    
    public  CarInformation GetCurrentlyManufacturedCar()
    {
        // A selected task for a not-yet-produced car overrides the car actually being
        // manufactured.
        if (Tasks.Instance.WasTaskSelectedToDevelopNotProducedCar())
        {
            return cars.First(car => car.id == Tasks.Instance.GetNotDevelopedCarIdFromTask());
        }
        else
        {
            return currentlyManufacturedCar;
        }
    }

    public bool WasCarDeveloped(int carId)
    {
        return cars.First(car => car.id == carId).carStatus == CarStatus.Developed;
    }
}
