/*
 * Computes upgrade durations, prices and crystal skip costs for stands, parking and the
 * storehouse. Times and prices grow geometrically by recursion: level 1 is a base value, and each
 * higher level multiplies the previous one by a factor that shrinks in later level bands. Base
 * times are scaled by the Bonuses and QuickUpgrades factors, and prices are scaled afterwards by
 * PowerupsController's cheaper-buildings factor. Level must be at least 1, or the recursion never
 * reaches its base case.
 */
using System;
using UnityEngine;

public class UpgradeTimeAndPrice : Singleton<UpgradeTimeAndPrice>
{
    public float GetStandUpgradeTime(int level)
    {
        if (level == 1)
        {
            return 180 * Bonuses.Instance.GetReduceConstrucionTime() * QuickUpgrades.Instance.GetUpgrade(QuickUpgradeType.StandUpgradeTime);
        }
        else if (level >= 2 && level <= 4)
        {
            // With factors of 1, level 2 is 180 × 2.8 = 504 s and level 3 is 1411.2 s.
            return GetStandUpgradeTime(level - 1) * 2.8f;
        }
        else if (level >= 5 && level <= 9)
        {
            return GetStandUpgradeTime(level - 1) * 1.4f;
        }
        else if (level >= 10 && level <= 14)
        {
            return GetStandUpgradeTime(level - 1) * 1.2f;
        }
        else
        {
            return GetStandUpgradeTime(level - 1) * 1.1f;
        }
    }

    public long GetStandUpgradePrice(int level)
    {
        // The double is cut to a long before the factor is applied, and Convert.ToInt64 then
        // rounds the product. Example: level 4 is 27000, so level 5 is 62100.
        return Convert.ToInt64((long)StandUpgradePrice(level) * PowerupsController.Instance.GetCheaperBuildingsUpgradeFactor());
    }

    private double StandUpgradePrice(int level)
    {
        if (level == 1)
        {
            return 1000;
        }
        else if (level >= 2 && level <= 4)
        {
            return StandUpgradePrice(level - 1) * 3;
        }
        else if (level >= 5 && level <= 9)
        {
            return StandUpgradePrice(level - 1) * 2.3;
        }
        else if (level >= 10 && level <= 14)
        {
            return StandUpgradePrice(level - 1) * 2;
        }
        else if (level >= 15 && level <= 19)
        {
            return StandUpgradePrice(level - 1) * 1.6;
        }
        else
        {
            return StandUpgradePrice(level - 1) * 1.3;
        }
    }

    public int AmountOfCrystalsToSkipBuildOfStand(int standNumber)
    {
        // Skipping the build of stand 1 costs 3 crystals; every other stand costs 10.
        return standNumber == 1 ? 3 : 10;
    }

    public int AmountOfCrystalsToSkipUpgradeOfStand(int level)
    {
        if (level <= 14)
        {
            return 10;
        }
        else if (level <= 19)
        {
            return 15;
        }
        else
        {
            return 20;
        }
    }

    public int AmountOfCrystalsToSkipUpgradeOfParkingOrStorehouse(int level)
    {
        if (level <= 30)
        {
            return 10;
        }
        else if (level <= 40)
        {
            return 15;
        }
        else
        {
            return 20;
        }
    }

    public float GetParkingAndStorehouseUpgradeTime(int level, UpgradeBuildingType buildingType)
    {
        if (level == 1)
        {
            // Parking and storehouse share one curve but each uses its own quick-upgrade type.
            return 120 * Bonuses.Instance.GetReduceConstrucionTime() * QuickUpgrades.Instance.GetUpgrade(buildingType == UpgradeBuildingType.Parking ? QuickUpgradeType.ParkingUpgradeTime : QuickUpgradeType.StorehouseUpgradeTime);
        }
        else if (level >= 2 && level <= 9)
        {
            return GetParkingAndStorehouseUpgradeTime(level - 1, buildingType) * 1.7f;
        }
        else if (level >= 10 && level <= 19)
        {
            return GetParkingAndStorehouseUpgradeTime(level - 1, buildingType) * 1.2f;
        }
        else
        {
            return GetParkingAndStorehouseUpgradeTime(level - 1, buildingType) * 1.05f;
        }
    }

    public long GetParkingAndStorehouseUpgradePrice(int level)
    {
        return Convert.ToInt64((long)ParkingAndStorehouseUpgradePrice(level) * PowerupsController.Instance.GetCheaperBuildingsUpgradeFactor());
    }

    public double ParkingAndStorehouseUpgradePrice(int level)
    {
        if (level == 1)
        {
            return 1000;
        }
        else if (level >= 2 && level <= 9)
        {
            // Example: level 2 is 1800 and level 3 is 3240.
            return ParkingAndStorehouseUpgradePrice(level - 1) * 1.8;
        }
        else if (level >= 10 && level <= 19)
        {
            return ParkingAndStorehouseUpgradePrice(level - 1) * 1.5;
        }
        else if (level >= 20 && level <= 29)
        {
            return ParkingAndStorehouseUpgradePrice(level - 1) * 1.3;
        }
        else if (level >= 20 && level <= 39)
        {
            return ParkingAndStorehouseUpgradePrice(level - 1) * 1.2;
        }
        else
        {
            return ParkingAndStorehouseUpgradePrice(level - 1) * 1.15;
        }
    }
}
