using System;
using System.Collections.Generic;
/// <summary> It is saved as a part of Playerdata. </summary>
public class BonusesData
{
    /// <summary>
    /// Persisted bonus state; both dictionaries are keyed by title, so renaming a title loses the
    /// saved value.
    /// </summary>
    public DateTime timeWhenBonusToEarningsWillFinish;

    /// <summary>
    /// Key is a title of bonus, value - level of a bonus.
    /// </summary>
    public Dictionary<string, int> bonusesWithLevels = new Dictionary<string, int>();

    /// <summary>
    /// Key is a title of bonus, value - end date of a bonus.
    /// </summary>
    public Dictionary<string, DateTime> bonusesWithEndDate = new Dictionary<string, DateTime>();
}
