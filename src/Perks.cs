/// <summary>
/// A worker's perk.
/// </summary>
public enum Perks
{
    Accuracy,
    Loyalty,
    Outstanding,
    Retiree,
    Speed,
    SpeedAtOneShift,
    Strength
}
