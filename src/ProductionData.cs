/*
 * Saved production state: the current car id, the known cars, the developed car ids (starting with
 * 0) and the development end times.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ProductionData
{
    public int currentlyManufacturedCarId;
    public List<CarInformation> cars = new List<CarInformation>();
    public List<int> developedCars = new List<int>() { 0 };
    public Dictionary<int, DateTime> endOfDevelopment = new Dictionary<int, DateTime>();
}
