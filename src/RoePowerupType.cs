/// <summary>
/// Effect of a roe power-up.
/// </summary>
public enum RoePowerupType
{
    FasterCarsProduction,
    FasterCarsSelling,
    MoreExpensiveCars,
    InstantSellCars
}
