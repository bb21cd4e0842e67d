/// <summary>
/// How a bonus works: a timed boost to earnings, a level-based integer or percent improvement,
/// or money.
/// </summary>
public enum BonusType
{
    BonusToEarnings,
    Integer,
    Percent,
    Money
}
