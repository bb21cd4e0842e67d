/*
 * Holds the achievement list the game tracks, loads it from the player's saved data or builds the
 * default one, and records progress. Start fills data, or the first progress call does if it comes
 * earlier. Gameplay code then calls AddAmountToAchievement or SetAmountForAchievement, which
 * update one entry, pass its old and new state to AchievementsPanel and request a save. Saves go
 * through Player.SaveAchievements and are rate-limited, so several quick updates end in one write.
 * The same fixed set of types is removed from fresh and loaded lists on every start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class Achievements : Singleton<Achievements>
{
    /// <summary>
    /// Shared with AchievementsPanel, which reads the list to build its rows. It is null until
    /// Start or the first progress call fills it.
    /// </summary>
    [HideInInspector]
    public AchievementsData data;
    /// <summary>
    /// Starts as the default DateTime, so the first Save falls far outside the window and writes.
    /// </summary>
    DateTime lastSave;
    const double minSaveFrequency = 5;

    private void Start()
    {
        // Returning when data is already set lets AddOrSetAmountForAchievement call Start early
        // without Unity's own call repeating the load.
        if (data != null)
        {
            return;
        }

        data = Singleton<Player>.Instance.achievementsData;

        // With no saved object a blank one is made; its null list then sends it down the default
        // path below.
        if (Singleton<Player>.Instance.achievementsData == null)
        {
            data = new AchievementsData();
        }

        // A new default list is trimmed and saved at once. The reward scan after this block runs
        // only for lists loaded from a save.
        if (data.achievements == null)
        {
            data = GetAchievementsData();
            RemoveSomeAchievements();
            Save();
            return;
        }

        // Loaded saves may still hold the removed types, so they are dropped here as well.
        RemoveSomeAchievements();

        // Recomputes each entry's collectable flag. If any reward is waiting, the menu button
        // starts pulsing, so the player sees it before opening the panel.
        foreach (Achievement achievement in data.achievements)
        {
            achievement.UpdateRewardCanBeCollected();
        }

        if (data.achievements.Any(achievement =>
                achievement.rewardCanBeCollected))
        {
            Singleton<AchievementsPanel>.Instance.StartOrStopMenuPulseAnimation(true);
        }
    }

    /// <summary>
    /// Types that are not in the list are skipped by RemoveAchievement. Fans, IdealCar and
    /// CompanyTask are never in the default list, for example.
    /// </summary>
    void RemoveSomeAchievements()
    {
        RemoveAchievement(AchievementType.JoinCompany);
        RemoveAchievement(AchievementType.Chat);
        RemoveAchievement(AchievementType.CompanyTask);
        RemoveAchievement(AchievementType.Fans);
        RemoveAchievement(AchievementType.IdealCar);
    }

    /// <summary>
    /// Takes out only the first entry of the given type; a list holding that type twice keeps the
    /// second copy.
    /// </summary>
    void RemoveAchievement(AchievementType type)
    {
        if (data.achievements.Any(achievement =>
                achievement.type == type))
        {
            data.achievements.Remove(data.achievements.First(achievement =>
                achievement.type == type));
        }
    }

    /// <summary>
    /// In every entry the target list and the reward list have the same length. StorageLevel,
    /// MarketingLevel and ParkingLevel pass false and 1 as the last two arguments; every other
    /// entry passes true and 0. JoinCompany and Chat are built here, but RemoveSomeAchievements
    /// drops them straight after.
    /// </summary>
    public static AchievementsData GetAchievementsData()
    {
        return new AchievementsData()
        {
            achievements = new List<Achievement>()
            {
                new Achievement(AchievementType.PlayerClickWorker, "Tapnij x razy",
                new List<long>()        { 200, 1000, 5000, 25000, 75000, 200000 },
                new List<int>()         { 5, 5, 5, 5, 5, 5 },
                true, 0),

                new Achievement(AchievementType.Money, "Zbierz x pieniędzy",
                new List<long>()        { 100000, 3000000, 30000000, 300000000,  10000000000,   100000000000,  1000000000000  },
                new List<int>()         { 5,      5,       5,        5,          5,             5,             5               },
                true, 0),

                new Achievement(AchievementType.AmountOfFansZebrane, "Zbierz x fanów",
                new List<long>()        { 200, 3000, 20000, 250000,  1500000,   10000000 },
                new List<int>()         { 5, 5,       5,     5,      5,          5 },
                true, 0),

                new Achievement(AchievementType.Crystals, "Zbierz x kryształów",
                new List<long>()        { 100, 500, 2500, 10000,   50000,   250000    },
                new List<int>()         { 5, 5,       5,     5,      5,          5 },
                true, 0),

                new Achievement(AchievementType.Achievements, "Zdobądź x osiągnięć",
                new List<long>()        {   5,  25,  45,    70,      100,    150 },
                new List<int>()         {   5,  5,   5,     5,       5,      5 },
                true, 0),

                new Achievement(AchievementType.Prestige, "Zrób prestiż x razy",
                new List<long>()        {   1,  1,  1, 1,   1,  1,   1,  1, 1,  1 },
                new List<int>()         {   5,  5,  5, 5,   5,  5,   5,  5, 5,  5 },
                true, 0),

                new Achievement(AchievementType.DailyReward, "Odbierz nagrodę dzienną x razy",
                new List<long>()        {   1,  3,  5,   7,   10,   14 },
                new List<int>()         {   5,  5,  5,   5,   5,    5 },
                true, 0),

                new Achievement(AchievementType.PlayerCompleteTask, "Wykonaj x zadań",
                new List<long>()        { 1,    5,  15,  35,  50,  100 },
                new List<int>()         { 5,    5,  5,   5,   5,   5 },
                true, 0),

                new Achievement(AchievementType.PlayerSellCar, "Sprzedaj x samochodów",
                new List<long>()        { 10,   200,  1000,    10000,  50000,  200000 },
                new List<int>()         { 5,    5,    5,       5,      5,      5 },
                true, 0),

                new Achievement(AchievementType.PlayerClickPowerUp, "Kliknij x power upów",
                new List<long>()        { 5,    50,     250,    500,    1000,   5000 },
                new List<int>()         { 5,    5,      5,      5,      5,      5 },
                true, 0),

                new Achievement(AchievementType.JoinCompany, "Dołącz do spółki",
                new List<long>()        { 1 },
                new List<int>()         { 5 },
                true, 0),

                new Achievement(AchievementType.Chat, "Napisz coś na czacie",
                new List<long>()        { 1 },
                new List<int>()         { 1 },
                true, 0),

                new Achievement(AchievementType.CaptainLevel, "Wymaksuj pracownika wybitnego",
                new List<long>()        { 1 },
                new List<int>()         { 15 },
                true, 0),

                new Achievement(AchievementType.PlayerMakeCarInAssemblyLine, "Wyprodukuj idealny samochód",
                new List<long>()        { 1 },
                new List<int>()         { 10 },
                true, 0),

                new Achievement(AchievementType.Fire, "Zwolnij pracownika",
                new List<long>()        { 1 },
                new List<int>()         { 1 },
                true, 0),

                new Achievement(AchievementType.WorkersTotal, "Posiadaj x pracowników",
                new List<long>()        { 15 },
                new List<int>()         { 5 },
                true, 0),

                new Achievement(AchievementType.CompleteAssemblyLine, "Wybuduj całą linię produkcyjną",
                new List<long>()        { 5 },
                new List<int>()         { 5 },
                true, 0),

                new Achievement(AchievementType.CarsBuilt, "Zbuduj x samochodów",
                new List<long>()        { 20, 400, 2000, 20000, 100000, 400000 },
                new List<int>()         { 5, 5, 5, 5, 5, 5 },
                true, 0),

                new Achievement(AchievementType.StorageLevel, "Posiadaj magazyn na x poziomie",
                new List<long>()        { 5, 10, 20, 30, 40, 49 },
                new List<int>()         { 5, 5, 5, 5, 5, 5 },
                false, 1),

                new Achievement(AchievementType.MarketingLevel, "Posiadaj stanowisko na x poziomie",
                new List<long>()        { 2, 6, 10, 15, 20, 24 },
                new List<int>()         { 5, 5, 5, 5, 5, 5 },
                false, 1),

                new Achievement(AchievementType.ParkingLevel, "Posiadaj parking na x poziomie",
                new List<long>()        { 5, 10, 20, 30, 40, 49 },
                new List<int>()         { 5, 5, 5, 5, 5, 5 },
                false, 1),

                new Achievement(AchievementType.PlayerTakePartInCompanyTask, "Weź udział w x zadaniach spółki",
                new List<long>()        { 3, 10, 30, 100, 250, 1000 },
                new List<int>()         { 5, 5, 5, 5, 5, 5 },
                true, 0),

                new Achievement(AchievementType.BoostTrainings, "Przeszkól pracownika x razy",
                new List<long>()        { 5, 15, 20, 25, 35, 40 },
                new List<int>()         { 5, 5, 5, 5, 5, 5 },
                true, 0),

                new Achievement(AchievementType.DaysPlayed, "Graj x dni (czasu w grze)",
                new List<long>()        { 2, 10, 25, 65, 120, 365 },
                new List<int>()         { 5, 5, 5, 5, 5, 5 },
                true, 0),

                new Achievement(AchievementType.MoneySpentOnCosts, "Wydaj na pensję x pieniędzy",
                new List<long>()        { 5000, 50000, 150000, 300000, 500000, 1000000 },
                new List<int>()         { 5, 5, 5, 5, 5, 5 },
                true, 0),
            }
        };
    }

    /// <summary>
    /// Updates one achievement, lets the panel react to the change and then asks for a save, which
    /// may be held back by the rate limit. The type must be in the list; a removed type gives null
    /// here and throws on the next line.
    /// </summary>
    public void AddOrSetAmountForAchievement(long amount, AchievementType type, bool add)
    {
        // A call made before this object's Start has run loads the data here instead of failing on
        // a null list.
        if (data == null)
        {
            Start();
        }

        Achievement selectedAchievement = data.achievements.FirstOrDefault(achievement =>
        achievement.type == type);

        // The values from before the change let the panel tell whether the row changed, ran out of
        // levels or just became collectable. For example, a reward that was not collectable and
        // now is starts the unlock animation while the panel is closed.
        long previousAmount = selectedAchievement.amount;
        long previousLevel = selectedAchievement.level;

        bool rewardCanBeAlreadyCollected = selectedAchievement.rewardCanBeCollected;

        selectedAchievement.AddOrSetAmount(amount, add);

        Singleton<AchievementsPanel>.Instance.OnAddOrSetAmountForAchievement(previousAmount, previousLevel, selectedAchievement, rewardCanBeAlreadyCollected);

        Save();
    }

    /// <summary>
    /// Adds up the amount of every entry; an empty list gives 0.
    /// </summary>
    long GetSumOfAmounts()
    {
        return data.achievements.Sum(achievement => achievement.amount);
    }

    /// <summary>
    /// Passes add as true, so the amount is added on top of the stored one; SetAmountForAchievement
    /// passes false instead.
    /// </summary>
    public void AddAmountToAchievement(long amount, AchievementType type)
    {
        AddOrSetAmountForAchievement(amount, type, true);
    }

    public void SetAmountForAchievement(long amount, AchievementType type)
    {
        AddOrSetAmountForAchievement(amount, type, false);
    }

    /// <summary>
    /// Writes are held back if the last one was less than five seconds ago. A change made inside
    /// that window is stored by a later call outside it (Player sets the Days achievement every
    /// 15 s) or by SaveGame on pause and quit.
    /// </summary>
    public void Save()
    {
        // Example: a write at t = 0 s blocks calls until t = 5 s. A call at t = 3 s returns here,
        // and its change waits for a later write.
        if ((Player.DateTimeUtcNow() - lastSave).TotalSeconds < minSaveFrequency)
        {
            return;
        }

        // The timestamp is taken before writing, so a write that throws still starts a new window.
        lastSave = Player.DateTimeUtcNow();
        Singleton<Player>.Instance.SaveAchievements(data);
    }
}
