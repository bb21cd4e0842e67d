/// <summary>
/// In the order of Achievements' default list. Where the game counts progress under another name
/// than the list holds, both names are the same value, so the progress reaches the achievement.
/// Saves store the number, so values are only ever added at the end.
/// </summary>
public enum AchievementType
{
    PlayerClickWorker,
    Tap = PlayerClickWorker,
    Money,
    AmountOfFansZebrane,
    Crystals,
    Achievements,
    Prestige,
    DailyReward,
    DailyLogin = DailyReward,
    PlayerCompleteTask,
    Task = PlayerCompleteTask,
    PlayerSellCar,
    SellCar = PlayerSellCar,
    PlayerClickPowerUp,
    PowerUp = PlayerClickPowerUp,
    JoinCompany,
    Chat,
    CaptainLevel,
    PlayerMakeCarInAssemblyLine,
    Fire,
    WorkersTotal,
    CompleteAssemblyLine,
    ProductionLine = CompleteAssemblyLine,
    CarsBuilt,
    BuildCar = CarsBuilt,
    StorageLevel,
    Storehouse = StorageLevel,
    MarketingLevel,
    Stand = MarketingLevel,
    ParkingLevel,
    Parking = ParkingLevel,
    PlayerTakePartInCompanyTask,
    BoostTrainings,
    DaysPlayed,
    Days = DaysPlayed,
    MoneySpentOnCosts,
    // No longer offered; Achievements removes them from old saves.
    Fans,
    CompanyTask,
    IdealCar
}
