using System;
using UnityEngine;

/// <summary>
/// A point on the parking's roads. Routes name waypoints by id: "init", "waypoint07",
/// "parkingSpot07", "underground", "away" and so on.
/// </summary>
public class Waypoint : MonoBehaviour
{
    private const string awayWaypointId = "away";
    private const string parkingSpotIdPrefix = "parkingSpot";

    public string id;
    public bool isParkingSpot;
    public bool isUndergroundParkingSpot;
    /// <summary>
    /// Added to the sorting order of a car heading to or standing at this waypoint.
    /// </summary>
    public int sortingIndex;
    public DateTime lastDateTimeCarWasHere;

    public bool IsAwayWaypoint()
    {
        return id == awayWaypointId;
    }

    /// <summary>
    /// The number in a parking spot's id, e.g. 7 for "parkingSpot07"; every underground spot
    /// shares Parking.undergroundParkingSpotNumber. Any other waypoint gives -1.
    /// </summary>
    public int GetParkingSpotNumber()
    {
        if (isUndergroundParkingSpot)
        {
            return Parking.undergroundParkingSpotNumber;
        }

        int number;
        if (isParkingSpot && id.StartsWith(parkingSpotIdPrefix) && int.TryParse(id.Substring(parkingSpotIdPrefix.Length), out number))
        {
            return number;
        }
        return -1;
    }

    /// <summary>
    /// A car may arrive only once the previous one has been gone for a moment.
    /// </summary>
    public bool CanCarArriveHere()
    {
        return (DateTime.UtcNow - lastDateTimeCarWasHere).TotalSeconds >= ParkingDriver.waitingTimeWhenNextCarCanArrive;
    }
}
