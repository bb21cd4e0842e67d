/*
 * One step of the login ladder: its state, prize and unlock time, plus the panel objects used to
 * draw it. Money grows with the most expensive developed car and with prestige. Collecting grants
 * money or crystals with an animation and records the achievement.
 */
using UnityEngine;
using Newtonsoft.Json;
using System;

public class DailyLoginReward
{
    public RewardState state;
    public int moneyPrizeMultiplier;
    public long crystalsPrize;
    public long fansPrize;
    /// <summary>
    /// Compared with the current time to tell a waiting reward from a due one.
    /// </summary>
    public DateTime nearestTimeWhenPlayerCanCollectReward;

    /// <summary>
    /// Not saved; bound by DailyLoginPanel each time the panel is built, so they must be set before
    /// UpdateAppearance runs.
    /// </summary>
    [JsonIgnore]
    public GameObject frame, tick;

    public long Money()
    {
        int developmentPriceDivisor = 5;
        // Integer math, e.g. a price of 1000 gives 200; prestige 3 adds 3 × 200 / 10 = 60 for 260,
        // and multiplier 2 pays 520.
        var moneyValue = Singleton<Production>.Instance.GetPriceOfDevelopmentOfMostExpensiveDevelopedCar() / developmentPriceDivisor;

        int percentOfMoneyValueForEachPrestige = 10;
        var moneyPrize =  moneyValue + Singleton<Player>.Instance.GetPrestige() * moneyValue / percentOfMoneyValueForEachPrestige;

        return moneyPrize * moneyPrizeMultiplier;
    }

    public void Collect()
    {
        SetState(RewardState.Collected);
        var money = Money();
        var crystals = crystalsPrize;

        // Crystal rewards have multiplier 0, so Money returns 0 and this branch is skipped.
        if (money > 0)
        {
            // Suppresses the next payment animation so only the earn animation plays.
            Singleton<PaymentAnimation>.Instance.DoNotShowNextAnimation();

            Player.AddMoney(money);
            Singleton<EarningsAnimatorManager>.Instance.PlayCurrencyEarnAnimation(money, PositionsConverter.GetMousePosition(), CurrencyAnimType.Money, CanvasType.AboveUI);
        }

        if (crystals > 0)
        {
            Singleton<PaymentAnimation>.Instance.DoNotShowNextAnimation();
            
            Player.AddCrystals(crystals, AnalyticsEvents.SourceOfCrystalEarnings.DailyLogin);
            Singleton<EarningsAnimatorManager>.Instance.PlayCurrencyEarnAnimation(crystals, PositionsConverter.GetMousePosition(), CurrencyAnimType.Crystals, CanvasType.AboveUI);
        }

        UpdateAppearance();
        Singleton<Achievements>.Instance.AddAmountToAchievement(1, AchievementType.DailyLogin);
    }

    public void SetState(RewardState state)
    {
        this.state = state;
    }

    public void UpdateAppearance()
    {
        // A reward shows a tick while collected or during the all-ticks period after the final
        // reward.
        tick.SetActive(state == RewardState.Collected || Singleton<DailyLogin>.Instance.AllRewardsWereCollected());
        frame.SetActive(state == RewardState.CanCollect);
    }

    public bool IsRewardMoney()
    {
        return moneyPrizeMultiplier != 0;
    }

    /// <summary>
    /// Splits WillCollect by time: due now here, still in the future in WillCanCollect.
    /// </summary>
    public bool CanCollect()
    {
        return state == RewardState.WillCollect && nearestTimeWhenPlayerCanCollectReward <= Player.DateTimeUtcNow();
    }

    public bool WillCanCollect()
    {
        return state == RewardState.WillCollect && nearestTimeWhenPlayerCanCollectReward > Player.DateTimeUtcNow();
    }
}
