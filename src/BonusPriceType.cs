/// <summary>
/// How a bonus is paid for and how its price grows with each level.
/// </summary>
public enum BonusPriceType
{
    Advertisement,
    FixedNumberOfCrystals,
    EachSubsequentAmountOfCrystalsIsAdded,
    EachSubsequentAmountOfCrystalsIsMultiplied
}
