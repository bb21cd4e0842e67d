using System.Collections.Generic;

public class AchievementsData
{
    /// <summary>
    /// Null means no saved progress: Achievements then builds the default list.
    /// </summary>
    public List<Achievement> achievements;
}
