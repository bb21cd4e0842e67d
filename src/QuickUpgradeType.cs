/// <summary>
/// What a quick upgrade improves. Several catalogue entries may share a type; their effects are
/// summed.
/// </summary>
public enum QuickUpgradeType
{
    IncomeMultiplier,
    PlayersTapingPower,
    ProductionLine,
    RawMaterialPrices,
    SellTime,
    FinalStandControlTime,
    SuperPlaneMoney,
    ComboTime,
    StorehouseUpgradeTime,
    ParkingUpgradeTime,
    CarDevelopmentTime,
    PrestigeMoney,
    ComboMultiplier,
    CarDevelopmentPrice,
    StandUpgradeTime,
    StorehouseWorkTime,
    SuperPlaneChances,
    StorehouseCapacity,
    Gnome,
    SellMultipleCarsAtOnce
}
