/*
 * Holds one car model's saved upgrade levels along with its type, status, features and base
 * prices, which are not serialized. From these it derives sell prices, a sell-time factor, a
 * construction-speed factor and build time, using the Production, Bonuses, Storehouse and
 * ProductionController singletons. The constructor sets base prices from material cost unless
 * features is null or setCarPrice is false. TryToSetCarPrice sets them later if both are still
 * zero. Only id and the level fields go through Newtonsoft, so every JsonIgnore field must be
 * rebuilt after loading.
 */
using Assets.Scripts.Production_line.OfflineIncome;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

public class CarInformation
{
    [JsonIgnore]

    public CarType carType;

    [JsonIgnore]
    public CarStatus carStatus;

    [JsonIgnore]
    public Dictionary<CarParams, int> features;

    [JsonIgnore]
    public long startMinPrice;

    [JsonIgnore]
    public long startMaxPrice;

    public int id;

    public int carValueLevel;

    public int projectDevelopmentLevel;

    public int carConstructionTimeLevel;

    public int carConstructionTimePaidWithCrystalsLevel;

    public int sellPriceLevel;

    public int sellTimeLevel;

    public CarInformation(CarType carType, CarStatus carStatus, Dictionary<CarParams, int> features, int id, bool setCarPrice = true)
    {
        this.carType = carType;
        this.carStatus = carStatus;
        this.features = features;
        this.id = id;

        // A null features dictionary is taken to mean Newtonsoft created the object, so pricing is
        // skipped because GetPriceOfMaterials needs features.
        if (!ObjectCreatedInJsonDeserialization(features) && setCarPrice)
        {
            SetCarPrice();
        }
    }

    private bool ObjectCreatedInJsonDeserialization(Dictionary<CarParams, int> features)
    {
        return features == null;
    }

    public void SetCarPrice()
    {
        // Example: materials worth 500 give startMinPrice 1000. With percentOfIncreasePriceOfCars
        // at 20 it becomes 1000 + 200 = 1200, and startMaxPrice is 2400.
        startMinPrice = System.Convert.ToInt64(GetPriceOfMaterials() * 2);
        startMinPrice = startMinPrice + System.Convert.ToInt64(startMinPrice * (Player.Instance.percentOfIncreasePriceOfCars / 100f));
        startMaxPrice = startMinPrice * 2;
    }

    public long MinPrice()
    {
        // Each projectDevelopmentLevel adds the per-level percent of startMinPrice, so level 2 at
        // 5% on 1000 gives 1100 before the sell-price multiplier. MaxPrice does the same with
        // carValueLevel.
        return System.Convert.ToInt64((startMinPrice + projectDevelopmentLevel * Production.Instance.GetUpgradeOfCarPercentForLevel(false) / 100f * startMinPrice) * GetUpgradeOfSellPrice());
    }

    public long MaxPrice()
    {
        return System.Convert.ToInt64((startMaxPrice + carValueLevel * Production.Instance.GetUpgradeOfCarPercentForLevel(false) / 100f * startMaxPrice) * GetUpgradeOfSellPrice());
    }

    private float GetUpgradeOfSellPrice()
    {
        // Turns the improvement factor into a multiplier above one when the factor is below one: a
        // returned 0.9 gives 1.1.
        return 1 + (1 - Bonuses.GetImprovement(sellPriceLevel * Production.Instance.GetUpgradeOfCarPercentForLevel(false)));
    }

    public float GetUpgradeOfSellTime()
    {
        return Bonuses.GetImprovement(sellTimeLevel * Production.Instance.GetUpgradeOfCarPercentForLevel(false));
    }

    public float AccelerationOfConstructionTime()
    {
        int accelerationPercentWithoutPaid = System.Convert.ToInt32(carConstructionTimeLevel * Production.Instance.GetUpgradeOfCarPercentForLevel(false));
        // Crystal-paid levels use the paid per-level percent (argument true) and are added to the
        // free percent before the improvement is applied. The result is rounded to whole percent,
        // so an improvement of 0.873 gives 13 and the method returns 0.87.
        int accelerationPercent = System.Convert.ToInt32((1 - Bonuses.GetImprovement(accelerationPercentWithoutPaid + carConstructionTimePaidWithCrystalsLevel * Production.Instance.GetUpgradeOfCarPercentForLevel(true))) * 100);
        return (1- accelerationPercent / 100f);
    }

    public long GetPriceOfMaterials()
    {
        return Storehouse.Instance.GetPriceOfMaterialsNeededToBuildCar(features) * 10;
    }

    public float GetCarConstructionTime()
    {
        float workTimeOfOneStand = 3f;
        // Example: 5 stands and 4 taps give 5 × 3 × 4 = 60. A features dictionary without Taps
        // throws KeyNotFoundException.
        return ProductionController.Instance.numberOfStands * workTimeOfOneStand * features[CarParams.Taps];
    }

    public void TryToSetCarPrice()
    {
        // Both prices at zero is read as never priced, such as after deserialization.
        if (startMinPrice == 0 && startMaxPrice == 0)
        {
            SetCarPrice();
        }
    }
}
