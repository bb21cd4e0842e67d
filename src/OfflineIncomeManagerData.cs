/// <summary>
/// Plain data: a public unsigned income total and an int count of seconds, with no logic.
/// </summary>
public class OfflineIncomeManagerData
{
    public ulong notCollectedIncome;

    public int secondOfflineForNotCollectedIncome;
}
