/*
 * Describes one purchasable bonus: its fixed definition, plus the level and end date it reads from
 * Player while being constructed, so Player must already be available when a Bonus is built. Its
 * price depends on priceType: a fixed price, a price that grows by a constant per level, or a
 * price multiplied per level. The improvement it grants is feature times level. Its description
 * text decides whether the improvement label gets a plus sign, a percent sign, or both.
 */
using UnityEngine;
using System;

public class Bonus
{
    public readonly string title;
    public readonly string description;
    public readonly BonusType type;
    public readonly BonusPriceType priceType;
    public readonly int price;
    public int level;
    public readonly int? maxLevel;
    public bool hasMaxLevel;
    public DateTime endDate;
    public long moneyPrice;
    public readonly float feature;
    public readonly bool isPermanent;
    private readonly bool plusInDescription;
    private readonly bool percentInDescription;
    private float multiplierOrAddend;

    public Bonus(string title, string description, BonusType type, BonusPriceType priceType, int price, int? maxLevel, float feature, float multiplierOrAddend = 0f)
    {
        this.title = title;
        this.description = description;
        this.type = type;
        this.priceType = priceType;
        this.price = price;
        level = Singleton<Player>.Instance.GetBonusLevel(this);
        this.maxLevel = maxLevel;
        hasMaxLevel = maxLevel != null;
        endDate = Singleton<Player>.Instance.GetBonusEndDate(this);
        this.feature = feature;
        // A "/1/" placeholder implies both signs. For example, feature 5 at level 3 gives a label
        // of "+15%".
        plusInDescription = description.Contains("+") || description.Contains("/1/");
        percentInDescription = description.Contains("%") || description.Contains("/1/") || description.Contains("czas przygotowania produktu");
        // Only titles containing "permanentnie" keep their level through
        // Bonuses.ResetNonPermanentBonuses.
        isPermanent = title.Contains("permanentnie");
        this.multiplierOrAddend = multiplierOrAddend;
    }

    /// <summary> Returns price in crystals, if price is 0 bonus should be watched ad </summary>
    public int GetPrice()
    {

        if (priceType == BonusPriceType.EachSubsequentAmountOfCrystalsIsMultiplied)
        {
            return GetPrice(multiplierOrAddend);
        }
        else if(priceType == BonusPriceType.EachSubsequentAmountOfCrystalsIsAdded)
        {
            // Linear growth, rounded to nearest with ties to even: price 1, level 3 and addend 2.5
            // give 8.5, which becomes 8.
            return Convert.ToInt32(price + level* multiplierOrAddend);
        }
        else
        {
            return price;
        }
    }

    private int GetPrice(float multiplier)
    {
        if (MaxLevel())
        {
            return 1;
        }
        // Geometric growth: base 15, multiplier 1.5 and level 2 give 33.75, which rounds to 34.
        return Convert.ToInt32(price * Math.Pow(multiplier, level));
    }

    public bool ShouldDisplayRemainingTime()
    {
        // Stays true until this bonus's own endDate passes, which keeps the panel's countdown
        // running.
        return type == BonusType.BonusToEarnings && endDate >= DateTime.UtcNow;
    }

    public bool ShouldDisplayDescriptionOfAddedImprovement()
    {
        return (type == BonusType.Integer || type == BonusType.Percent) && level > 0;
    }

    public string GetDescriptionOfAddedImprovement(bool totalImprovement = true)
    {
        string result = string.Empty;
        result += plusInDescription ? "+" : string.Empty;
        // A totalImprovement of false gives the single-level label. Feature -5 with a description
        // holding neither "+" nor "/1/" gives "-5%", and at level 3 the total reads "-15%".
        result += feature * (totalImprovement ? level : 1);
        result += percentInDescription ? "%" : string.Empty;
        return result;
    }

    public bool MaxLevel()
    {
        // Only Integer and Percent bonuses can report max level. BonusToEarnings entries with
        // maxLevel 1 never do, and CanBuy gates them by end date instead.
        return hasMaxLevel && 
            (type == BonusType.Integer || type == BonusType.Percent) && 
            maxLevel != null && level >= maxLevel;
    }

    public float GetImprovement()
    {
        return feature * level;
    }
}
