/// <summary>
/// Local notifications the game schedules when the player leaves.
/// </summary>
public enum NotificationType
{
    DailyLogin,
    FreeCrystals,
    LackOfBoxes,
    LackOfRawMaterials,
    PlayerHasNotLoggedForDays
}
