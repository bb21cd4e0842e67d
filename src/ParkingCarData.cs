/*
 * Saved per-car record that Parking restores on load. The state and isMovingAway decide whether a
 * car is restarted, placed back as parked, or dropped.
 */
using UnityEngine;

public class ParkingCarData
{
    public int id;
    public int typeId;
    public string parkingSpotId;
    public ParkingCarState state;
    public float sellingTime;
    public long price;
    public int idealPoints;
    public int sortingOrder;
    public ParkingCarRotateDirection rotateDirection;
    public bool isMovingAway;

    public bool WasEnteringParking()
    {
        return (state == ParkingCarState.Init || state == ParkingCarState.Ready || state == ParkingCarState.Moving) && !isMovingAway;
    }

    public bool WasParked()
    {
        return state == ParkingCarState.Parked;
    }
}
