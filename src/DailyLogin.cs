/*
 * Runs a six-reward daily login ladder that is saved through Player. Each reward unlocks one step
 * after the previous one, starting from an evening time, and moves from WillCollect to CanCollect
 * once due. If more than one reward is due at once, a day was missed and the ladder restarts.
 * Collecting the last reward builds a new ladder and keeps every tick shown until the day after
 * the old final reward. The nearest unlock time drives a delayed DailyLoginPanel refresh.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DailyLogin : Singleton<DailyLogin>
{
    [HideInInspector]
    public DailyLoginReward[] rewards { get { return data.rewards; } }

    [HideInInspector]
    public DateTime nearestTimeWhenPlayerCanCollectReward;

    private DailyLoginData data;

    private int numberOfRewards = 6;
    private double timeInDaysWhenPlayerCanCollectReward;
    private readonly WaitForSeconds closePanelDelay = new WaitForSeconds(3.5f);

    private void Start()
    {
        // With no saved data, the first reward waits for the evening time. Saved data whose last
        // reward is a day or more past is rebuilt with the first reward due at once.
        if (Singleton<Player>.Instance.dailyLoginData == null)
        {
            AddNewDataToRewardsTable(false);
        }
        else
        {
            data = Singleton<Player>.Instance.dailyLoginData;

            if ((Player.DateTimeUtcNow() - (data.rewards.Last().nearestTimeWhenPlayerCanCollectReward)).TotalDays >= 1)
            {
                AddNewDataToRewardsTable(true);
            }
        }

        UpdateNearestTimeAfterPlayerCanAcceptReward();
    }

    public void AddNewDataToRewardsTable(bool firstRewardCanBeCollectedRightAway, DateTime showAllTicks = new DateTime())
    {
        // Step between rewards in days; the testing option makes it 0.00075 days, about 65 s.
        timeInDaysWhenPlayerCanCollectReward = 1;

        if (Singleton<Testing>.Instance != null && Singleton<Testing>.Instance.dailyLoginShorterTime)
        {
            timeInDaysWhenPlayerCanCollectReward = 0.00075;
        }

        // rewards reads data.rewards, so data must be replaced before the loop fills it. The
        // default showAllTicks is DateTime's minimum, so no all-ticks period runs.
        data = new DailyLoginData()
        {
            rewards = new DailyLoginReward[numberOfRewards],
            timeWhenToShowAllTicks = showAllTicks
        };

        for (int i = 0; i < numberOfRewards; i++)
        {
            rewards[i] = new DailyLoginReward();

            if (i == 0)
            {
                rewards[i].nearestTimeWhenPlayerCanCollectReward = PeriodOfTime.GetEveningDateTime();

                if (firstRewardCanBeCollectedRightAway)
                {
                    // Moving the first time back one step makes it already due.
                    rewards[i].nearestTimeWhenPlayerCanCollectReward = rewards[i].nearestTimeWhenPlayerCanCollectReward.AddDays(- timeInDaysWhenPlayerCanCollectReward);
                }
            }
            else
            {
                rewards[i].nearestTimeWhenPlayerCanCollectReward = rewards[i - 1].nearestTimeWhenPlayerCanCollectReward.AddDays(timeInDaysWhenPlayerCanCollectReward);
            }
        }

        SetPrices(rewards);
        Singleton<Player>.Instance.SaveDailyLogin(data);
    }

    /// <summary>
    /// Needs at least six rewards. Indexes 0, 1, 3 and 4 pay money ×1, ×2, ×3 and ×4; indexes 2 and
    /// 5 pay 25 and 100 crystals.
    /// </summary>
    public static void SetPrices(DailyLoginReward[] rewards)
    {
        rewards[0].moneyPrizeMultiplier = 1;
        rewards[1].moneyPrizeMultiplier = 2;

        rewards[2].crystalsPrize = 25;

        rewards[3].moneyPrizeMultiplier = 3;

        rewards[4].moneyPrizeMultiplier = 4;

        rewards[5].crystalsPrize = 100;
    }

    public void UpdateDataInRewardsTable()
    {
        for (int i = 0; i < numberOfRewards; i++)
        {
            if (rewards[i].CanCollect())
            {
                rewards[i].SetState(RewardState.CanCollect);
            }
        }

        // Two due rewards mean one was skipped. For example, collect on day 1, skip day 2, return
        // on day 3: rewards 1 and 2 are both due, so the ladder restarts with reward 0
        // collectable.
        if (RewardWasNotCollectedInTime())
        {
            AddNewDataToRewardsTable(true);
            rewards[0].SetState(RewardState.CanCollect);
        }

        Singleton<Player>.Instance.SaveDailyLogin(data);
    }

    private bool RewardWasNotCollectedInTime()
    {
        return rewards.Count(reward => reward.state == RewardState.CanCollect) > 1;
    }

    public bool CanRewardBeCollected()
    {
        return rewards.Any(reward => reward.state == RewardState.CanCollect);
    }

    /// <summary>
    /// Picks the first future reward, else the first collectable one, else reward 0. A time already
    /// past moves one day ahead, e.g. due 18:00 with now at 20:00 gives tomorrow 18:00.
    /// </summary>
    public void UpdateNearestTimeAfterPlayerCanAcceptReward(bool startRefreshCoroutine = true)
    {
        var reward = rewards[0];

        if (rewards.Any(candidate => candidate.WillCanCollect()) == false)
        {
            if (rewards.Any(candidate => candidate.state == RewardState.CanCollect))
            {
                reward = rewards.First(candidate => candidate.state == RewardState.CanCollect);
            }
        }
        else
        {
            reward = rewards.First(candidate => candidate.WillCanCollect());
        }

        nearestTimeWhenPlayerCanCollectReward = reward.nearestTimeWhenPlayerCanCollectReward;

        if (nearestTimeWhenPlayerCanCollectReward < Player.DateTimeUtcNow())
        {
            nearestTimeWhenPlayerCanCollectReward = nearestTimeWhenPlayerCanCollectReward.AddDays(1);
        }

        if (startRefreshCoroutine)
        {
            StartCoroutine(Singleton<DailyLoginPanel>.Instance.Refresh((float)(nearestTimeWhenPlayerCanCollectReward - Player.DateTimeUtcNow()).TotalSeconds));
        }
    }

    public double GetTimeInSecondsWhenPlayerCanCollectReward()
    {
        // Recomputes the time without scheduling another panel refresh.
        UpdateNearestTimeAfterPlayerCanAcceptReward(startRefreshCoroutine: false);
        return (nearestTimeWhenPlayerCanCollectReward - Player.DateTimeUtcNow()).TotalSeconds;
    }

    public bool FinalRewardWasCollected()
    {
        return rewards[rewards.Length - 1].state == RewardState.Collected;
    }

    public void CollectReward()
    {
        // Collects only the earliest collectable reward and closes the panel after 3.5 s.
        for (int i = 0; i < rewards.Length; i++)
        {
            if (rewards[i].state == RewardState.CanCollect)
            {
                rewards[i].Collect();
                StartCoroutine(ClosePanel());
                break;
            }
        }

        if (FinalRewardWasCollected())
        {
            // The argument is read from the old table before it is replaced, so ticks stay shown
            // until a day after the old final reward.
            AddNewDataToRewardsTable(false, rewards.Last().nearestTimeWhenPlayerCanCollectReward.AddDays(1));
        }

        UpdateDataInRewardsTable();
        Singleton<PanelManager>.Instance.TryToRefreshPanel(Panel.DailyLogin);
    }

    private IEnumerator ClosePanel()
    {
        yield return closePanelDelay;

        Singleton<PanelManager>.Instance.TryToClosePanel(Panel.DailyLogin);
    }

    public bool AllRewardsWereCollected()
    {
        // True until the all-ticks time set when the final reward was collected.
        return data.timeWhenToShowAllTicks > Player.DateTimeUtcNow();
    }
}
