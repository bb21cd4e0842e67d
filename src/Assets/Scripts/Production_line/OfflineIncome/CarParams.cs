namespace Assets.Scripts.Production_line.OfflineIncome
{
    /// <summary>
    /// Keys of a car's features: taps per stand, the five resources it is built from, and money.
    /// </summary>
    public enum CarParams
    {
        Taps,
        FirstResource,
        SecondResource,
        ThirdResource,
        FourthResource,
        FifthResource,
        Money
    }
}
