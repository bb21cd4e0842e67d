/// <summary>
/// Currency whose icons fly to the top bar after it is earned.
/// </summary>
public enum CurrencyAnimType
{
    Crystals,
    Money
}
