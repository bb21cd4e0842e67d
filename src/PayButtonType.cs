/// <summary>
/// Currency a pay button charges.
/// </summary>
public enum PayButtonType
{
    Crystals,
    Money
}
