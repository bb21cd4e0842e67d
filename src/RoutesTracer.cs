/*
 * Builds the ordered lists of waypoint names a car follows from the entrance to a parking spot and
 * from that spot to the exit. Underground spots get fixed routes. Other spots get routes assembled
 * from their number, cached per number in two dictionaries created in Start, so repeat calls
 * return the same list object. Spots 1–10 are the first line and 11–18 the second. Spots 19–26 and
 * 27 onward share lane waypoints 11–18. GetPreParkingSpotWaypoint maps each spot to the lane
 * waypoint in front of it.
 */
using Kamgam.WaypointMover;
using System;
using System.Collections.Generic;
using UnityEngine;

public class RoutesTracer : Singleton<RoutesTracer>
{
    private Dictionary<int, List<string>> routesToParkingSpots;
    private Dictionary<int, List<string>> routesFromParkingSpots;

    /// <summary>
    /// These counts set the line boundaries at 10 and 10 + 8 = 18.
    /// </summary>
    private int spotsInFirstLine = 10;
    private int spotsInSecondOrThirdLine = 8;

    private void Start()
    {
        routesToParkingSpots = new Dictionary<int, List<string>>();
        routesFromParkingSpots = new Dictionary<int, List<string>>();
    }

    public List<string> GetRouteFromInitToParkingSpot(Waypoint parkingSpot)
    {
        if (parkingSpot.isUndergroundParkingSpot)
        {
            return new List<string>() { "init", "underground_turn_1", "underground_turn_2", "underground_turn_2_0", "underground_turn_2_1", "underground_turn_2_2", "underground_turn_3", "underground" };
        }
        else
        {
            List<string> route;
            int parkingSpotNumber = parkingSpot.GetParkingSpotNumber();
            // A cached route is returned as is, so callers share the list, and any change to it
            // would alter later results.
            routesToParkingSpots.TryGetValue(parkingSpotNumber, out route);

            if (route != null)
            {
                return route;
            }

            route = new List<string>() { "init" };

            // An id of "underground" adds the first underground turn. Spots flagged
            // isUndergroundParkingSpot have already returned above.
            if (parkingSpot.id.Equals("underground"))
            {
                route.Add("underground_turn_1");
            }

            route.AddRange(new List<string>() { "pass", "entrance", "waypoint00" });

            // Spots 1–18 pass waypoints 19 and 20 before walking back along the lane; higher spots
            // skip them.
            bool line1and2 = parkingSpotNumber <= spotsInFirstLine + spotsInSecondOrThirdLine;

            if (line1and2)
            {
                route.AddRange(new List<string>() { "waypoint19", "waypoint20" });
            }

            // Spot 14 maps to pre-waypoint 5 and walks waypoint01..05. Spot 22 starts at 11 and
            // walks waypoint11..14.
            int backFrom = 1;

            if (!line1and2)
            {
                backFrom += spotsInFirstLine;
            }

            int backTo = GetPreParkingSpotWaypoint(parkingSpotNumber);

            for (int waypoint = backFrom; waypoint <= backTo; waypoint++)
            {
                route.Add("waypoint" + waypoint.ToString("00"));
            }

            route.Add("parkingSpot" + parkingSpotNumber.ToString("00"));

            // Add throws on a duplicate key, but numbers already cached have returned above.
            routesToParkingSpots.Add(parkingSpotNumber, route);

            return route;
        }
    }

    public List<string> GetRouteFromParkingSpotToAwayWaypoint(Waypoint parkingSpot)
    {
        if (parkingSpot.isUndergroundParkingSpot)
        {
            return new List<string>() { "underground", "underground_turn_3", "underground_turn_4", "underground_turn_5", "underground_turn_5_1", "underground_turn_6", "underground_turn_7", "away" };
        }
        else
        {
            List<string> route;
            int parkingSpotNumber = parkingSpot.GetParkingSpotNumber();
            routesFromParkingSpots.TryGetValue(parkingSpotNumber, out route);

            if (route != null)
            {
                return route;
            }

            // Exit routes also begin with init, and the optional underground turn, before the spot
            // itself.
            route = new List<string>() { "init" };

            if (parkingSpot.id.Equals("underground"))
            {
                route.Add("underground_turn_1");
            }

            route.Add("parkingSpot" + parkingSpotNumber.ToString("00"));

            bool line1and2 = parkingSpotNumber <= spotsInFirstLine + spotsInSecondOrThirdLine;
            int preParkingSpotWaypoint = GetPreParkingSpotWaypoint(parkingSpotNumber);

            // Walks forward from the spot's pre-waypoint to the end of its lane: 10 for spots
            // 1–18, 18 otherwise. Spot 14 goes 05..10 and then 21 and 22. Spot 22 goes 14..18 and
            // then straight to 23.
            int backTo = line1and2 ? spotsInFirstLine : spotsInFirstLine + spotsInSecondOrThirdLine;

            for (int waypoint = preParkingSpotWaypoint; waypoint <= backTo; waypoint++)
            {
                route.Add("waypoint" + waypoint.ToString("00"));
            }

            if (line1and2)
            {
                route.AddRange(new string[2] { "waypoint21", "waypoint22" });
            }

            route.AddRange(new string[4] { "waypoint23", "exit", "halfway_exit", "away" });

            routesFromParkingSpots.Add(parkingSpotNumber, route);

            return route;
        }
    }

    /// <summary>
    /// Spots 1–10 map to themselves. Spots 11–18 subtract 9 (14 → 5), spots 19–26 subtract 8 (22 →
    /// 14), and spots 27 and above subtract 16 (30 → 14).
    /// </summary>
    private int GetPreParkingSpotWaypoint(int parkingSpotNumber)
    {
        bool line1and2 = parkingSpotNumber <= spotsInFirstLine + spotsInSecondOrThirdLine;

        if (line1and2)
        {
            return parkingSpotNumber - (parkingSpotNumber > spotsInFirstLine ? spotsInFirstLine - 1 : 0);
        }
        else
        {
            return parkingSpotNumber - (parkingSpotNumber > spotsInFirstLine + (spotsInSecondOrThirdLine * 2) ? (spotsInSecondOrThirdLine * 2) : spotsInSecondOrThirdLine);
        }
    }
}
