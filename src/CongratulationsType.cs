/// <summary>
/// Reason for the congratulations panel, which sets its text.
/// </summary>
public enum CongratulationsType
{
    WholeProductionLine,
    CompanyWasEstablished,
    ReceivedMoneyAndCrystals,
    ReceivedCrystals
}
