/// <summary>
/// Research state of a car.
/// </summary>
public enum CarStatus
{
    CanBeDeveloped,
    DevelopmentInProgress,
    Developed,
    Prestige
}
