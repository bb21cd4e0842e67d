using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using I2.Loc;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// One achievement and its levels: thresholds[level] is the amount the next reward needs and
/// rewards[level] the crystals it pays. An achievement that counts events starts counting again
/// after each collected reward; one that follows a level (stand, storehouse, parking) keeps its
/// amount.
/// </summary>
public class Achievement
{
    public AchievementType type;
    /// <summary>
    /// Translation key; "x" in it stands for the current threshold.
    /// </summary>
    public string target;
    public List<long> thresholds;
    public List<int> rewards;
    public bool amountIsResetAfterCollectingReward;
    public long amount;
    public int level;
    public bool rewardCanBeCollected;
    /// <summary>
    /// The row in the achievements panel while it is open.
    /// </summary>
    [JsonIgnore]
    public GameObject container;

    public Achievement(AchievementType type, string target, List<long> thresholds, List<int> rewards, bool amountIsResetAfterCollectingReward, int amount)
    {
        this.type = type;
        this.target = target;
        this.thresholds = thresholds;
        this.rewards = rewards;
        this.amountIsResetAfterCollectingReward = amountIsResetAfterCollectingReward;
        this.amount = amount;
    }

    public void AddOrSetAmount(long amount, bool add)
    {
        this.amount = add ? this.amount + amount : amount;

        bool rewardCouldBeCollected = rewardCanBeCollected;
        UpdateRewardCanBeCollected();
        if (!rewardCouldBeCollected && rewardCanBeCollected)
        {
            AnalyticsEvents.EventsManagerMethods.AchievementUnlocked(target);
        }
    }

    /// <summary>
    /// Pays the crystals of the current level and moves to the next one. Each collected reward
    /// counts for the "Achievements" achievement. Saved at once, past the rate limit of
    /// Achievements.Save, so a reward can't be collected twice.
    /// </summary>
    public void CollectReward()
    {
        UpdateRewardCanBeCollected();
        if (!rewardCanBeCollected)
        {
            return;
        }

        Player.AddCrystals(GetReward(), AnalyticsEvents.SourceOfCrystalEarnings.Achievements);

        if (amountIsResetAfterCollectingReward)
        {
            // What was counted past the threshold goes to the next level.
            amount = Math.Max(0, amount - thresholds[level]);
        }
        if (type == AchievementType.DaysPlayed)
        {
            // Days are counted from the in-game date of the last collection.
            Singleton<Player>.Instance.startOrCollectedOfDaysAchievementDateTime = Singleton<Player>.Instance.dateTime;
            Singleton<Player>.Instance.SaveStartOrCollectedOfDaysAchievementDateTime();
            amount = 0;
        }
        level++;
        UpdateRewardCanBeCollected();

        Singleton<Achievements>.Instance.AddAmountToAchievement(1, AchievementType.Achievements);
        Singleton<Player>.Instance.SaveAchievements(Singleton<Achievements>.Instance.data);
    }

    /// <summary>
    /// For example "150/200"; the amount shown stops at the threshold.
    /// </summary>
    public string GetDescriptionOfProgress()
    {
        long threshold = GetThreshold();
        return DisplayedAmount.GetDisplayedAmount(Math.Min(amount, threshold)) + "/" + DisplayedAmount.GetDisplayedAmount(threshold);
    }

    /// <summary>
    /// From 0 to 1, the part of the current threshold reached.
    /// </summary>
    public float GetProgress()
    {
        return Mathf.Clamp01((float)amount / GetThreshold());
    }

    public int GetReward()
    {
        return rewards[Math.Min(level, rewards.Count - 1)];
    }

    public string GetTarget()
    {
        return Regex.Replace(LocalizationManager.GetTextTranslation(target), @"\bx\b", DisplayedAmount.GetDisplayedAmount(GetThreshold()));
    }

    public bool NoMoreLevels()
    {
        return level >= thresholds.Count;
    }

    public void UpdateRewardCanBeCollected()
    {
        rewardCanBeCollected = !NoMoreLevels() && amount >= thresholds[level];
    }

    /// <summary>
    /// After the last level, the last threshold.
    /// </summary>
    long GetThreshold()
    {
        return thresholds[Math.Min(level, thresholds.Count - 1)];
    }
}
