/*
 * Picks and launches each car's next hop between waypoints. MoveParkingCar gets a route from
 * RoutesTracer: from the start to the car's spot, or from the spot to the away waypoint when the
 * car is leaving. It takes the route entry after the car's current waypoint, checks that no other
 * car holds or targets it, and then starts the car's tween. Every successful move retries all the
 * other cars in priority order. When a waypoint refuses arrival, a single coroutine keeps retrying
 * every 0.2 s until 60 s after the latest refusal, using the deadline and on-flag fields.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;

public class ParkingDriver : Singleton<ParkingDriver>
{
    public Waypoint awayWaypoint;
    public Waypoint undergroundParkingSpot;
    public List<Waypoint> parkingSpots;
    public List<Waypoint> waypoints;

    public const double waitingTimeWhenNextCarCanArrive = 0.1;
    const float howLongTryToMoveWaitingCarsInNearFuture = 60;
    DateTime untilWhenTryToMoveWaitingCars;
    bool isTryToMoveWaitingCarsCoroutineOn;

    public void MoveParkingCar(ParkingCar car, bool moveOtherCars = true)
    {
        // A car that is Moving or Parked is ignored. This also stops the recursion below, because
        // a car that has just started is now Moving.
        if (!car.IsReadyToMove()) return;

        Waypoint sourceWaypoint = car.sourceWaypoint;
        Waypoint nextWaypoint = GetNextWaypointToParkingSpot(car.parkingSpot, sourceWaypoint, !car.isMovingAway);

        if (!CarCanMoveToWaypoint(car, nextWaypoint)) return;

        car.SetNextWaypoint(nextWaypoint);
        car.Move();

        // MoveWaitingCars calls back here with moveOtherCars left true, so every car that moves
        // triggers another pass over all cars.
        if (moveOtherCars)
        {
            MoveWaitingCars();
        }
    }

    void MoveWaitingCars()
    {
        // Cars are sorted by priority first, then by spot number: higher first for cars already in
        // the lot, lower first for new cars. For example, Ready cars at spots 2 and 5 go as 5 then
        // 2, while JustCreated cars for spots 2 and 5 give -2 and -5, so spot 2 goes first.
        var cars = Parking.Instance.parkingCars
                    .OrderByDescending(c => c.MovingPriority())
                    .ThenByDescending(c => c.GetParkingSpotNumber() * (c.state == ParkingCarState.JustCreated ? -1 : 1));

        foreach (var car in cars)
        {
            MoveParkingCar(car);
        }
    }

    IEnumerator TryToMoveWaitingCars()
    {
        isTryToMoveWaitingCarsCoroutineOn = true;

        // The deadline is re-read on every pass, so a refusal during the loop extends it. Each
        // pass waits 0.1 + 0.1 = 0.2 s.
        while (DateTime.UtcNow < untilWhenTryToMoveWaitingCars)
        {
            MoveWaitingCars();
            float additionalDelay = 0.1f;
            yield return new WaitForSeconds((float)waitingTimeWhenNextCarCanArrive + additionalDelay);
        }

        isTryToMoveWaitingCarsCoroutineOn = false;
    }

    private void TryToMoveWaitingCarsInNearFuture()
    {
        untilWhenTryToMoveWaitingCars = DateTime.UtcNow.AddSeconds(howLongTryToMoveWaitingCarsInNearFuture);

        // The flag keeps the deadline extension from starting a second coroutine.
        if (!isTryToMoveWaitingCarsCoroutineOn)
        {
            StartCoroutine(TryToMoveWaitingCars());
        }
    }

    bool CarCanMoveToWaypoint(ParkingCar car, Waypoint targetWaypoint)
    {
        // The away waypoint and the underground spot accept any number of cars, so occupancy is
        // not checked for them.
        if(targetWaypoint.IsAwayWaypoint() || targetWaypoint.GetParkingSpotNumber() == Parking.undergroundParkingSpotNumber)
        {
            return true;
        }

        if (!targetWaypoint.CanCarArriveHere())
        {
            TryToMoveWaitingCarsInNearFuture();
            return false;
        }

        foreach (ParkingCar otherCar in Parking.Instance.parkingCars)
        {
            if (otherCar.id == car.id) continue;

            // This flag is true for a Moving car, so a car that has already left the waypoint does
            // not block it. A car that stands there in any other state does block it.
            bool otherIsNotWaiting = otherCar.state == ParkingCarState.Moving;
            bool otherCurrentlyNearTarget = targetWaypoint == otherCar.sourceWaypoint && !otherIsNotWaiting;
            bool targetIsInAnotherCarDestination = otherCar.targetWaypoint == targetWaypoint;
            if (otherCurrentlyNearTarget || targetIsInAnotherCarDestination)
            {
                return false;
            }
        }

        return true;
    }

    Waypoint GetNextWaypointToParkingSpot(Waypoint parkingSpot, Waypoint sourceWaypoint, bool toParkingSpot)
    {
        List<string> route = new List<string>();
        if (toParkingSpot)
        {
            route = RoutesTracer.Instance.GetRouteFromInitToParkingSpot(parkingSpot);
        }
        else
        {
            route = RoutesTracer.Instance.GetRouteFromParkingSpotToAwayWaypoint(parkingSpot);
        }

        return GetNextWaypoint(route, sourceWaypoint);
    }

    internal Waypoint GetParkingSpotByNumber(int parkingSpotNumber)
    {
        if(parkingSpotNumber == Parking.undergroundParkingSpotNumber)
        {
            return undergroundParkingSpot;
        }

        // Builds a two-digit id, for example 7 gives "parkingSpot07" and 12 gives "parkingSpot12".
        var id = "parkingSpot" + parkingSpotNumber.ToString().PadLeft(2, '0');
        return GetWaypointInList(parkingSpots, id);
    }

    Waypoint GetNextWaypoint(List<string> route, Waypoint currentWaypoint)
    {
        // For route [a, b, c] with the car at b this returns c. If the current id is not in the
        // route, FindIndex gives -1, so the first entry is taken.
        int currentWaypointIndex = route.FindIndex(id => id == currentWaypoint.id);
        int nextWaypointIndex = currentWaypointIndex + 1;
        string nextWaypointID = route[nextWaypointIndex];

        return GetWaypointByID(nextWaypointID);
    }

    Waypoint GetWaypointByID(string nextWaypointID)
    {
        // "away" is resolved first, then ordinary waypoints, then parking spots. Null is returned
        // if nothing matches.
        if(nextWaypointID == "away")
        {
            return awayWaypoint;
        }

        Waypoint waypoint = GetWaypointInList(waypoints, nextWaypointID);
        if(waypoint != null)
        {
            return waypoint;
        }

        waypoint = GetWaypointInList(parkingSpots, nextWaypointID);
        return waypoint;
    }

    Waypoint GetWaypointInList(List<Waypoint> waypoints, string waypointId)
    {
        foreach (Waypoint wp in waypoints)
        {
            // Inactive waypoints are skipped, and the first active match wins.
            if (wp.gameObject.activeInHierarchy && wp.id == waypointId)
            {
                return wp;
            }
        }

        return null;
    }
}
