/*
 * Save data for a parking area: spot count, parked cars, level, upgrade timer state and a count of
 * cars created.
 */
using System.Collections.Generic;
using UnityEngine;

public class ParkingData
{
    public int parkingSpotsNumber = 10;
    public List<ParkingCarData> parkingCars = new List<ParkingCarData>();
    public int level;
    public float upgradingTimePassed;
    public float upgradingTimeInSeconds;
    public bool upgradingInProgress;
    public int numberOfCreatedCars;
}
