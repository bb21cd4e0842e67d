/// <summary>
/// A worker's perk. SpeedAtOneShift must stay the sixth value (5): Worker reads it by number.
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
