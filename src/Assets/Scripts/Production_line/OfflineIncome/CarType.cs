namespace Assets.Scripts.Production_line.OfflineIncome
{
    /// <summary>
    /// Car types from the cheapest to the most expensive, in the order of Car.CarTable; a car's id
    /// is its position there.
    /// </summary>
    public enum CarType
    {
        Compact,
        Sedan,
        Hatchback,
        Minivan,
        Coupe,
        Combi,
        Cabriolet,
        Suv,
        Limousine,
        Offroad,
        Van,
        Lcv,
        Truck,
        Pickup,
        LargeCoupe,
        Dumper
    }
}
