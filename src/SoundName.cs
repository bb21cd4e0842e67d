/// <summary>
/// Game sounds; each name is also the file name, "Sounds/" + name + ".mp3".
/// </summary>
public enum SoundName
{
    Bankrupt,
    BuildingOrUpgradingFinished,
    BuildingOrUpgradingStarted,
    ButtonPressed,
    CarSold,
    CarUpgradeBought,
    CloseButtonPressed,
    CongratulationsAndAchievement,
    DisabledButtonPressed,
    GnomePowerup,
    MaterialSold,
    Merchant,
    NewMail,
    OfflineIncomeCounting,
    PanelClosed,
    PlanePowerUp,
    PowerUp,
    PrestigeAccepted,
    TaskCompleted,
    TaskFailed
}
