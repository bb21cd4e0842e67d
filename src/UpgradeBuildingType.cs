/// <summary>
/// Buildings upgraded through the parking or storehouse panel.
/// </summary>
public enum UpgradeBuildingType
{
    Parking,
    Storehouse
}
