/// <summary>
/// Unit of a quick upgrade's value, which sets how it is displayed.
/// </summary>
public enum QuickUpgradeFeatureType
{
    Integer,
    NumberWithAFraction,
    Percent,
    Seconds
}
