/*
 * Describes one quick upgrade, with its pricing and display text, plus a container that holds all
 * upgrades and collected counters. The constructor parses the feature text into a number and a
 * display unit. GetPrice compounds the start price once per owned level, and GetTitle and
 * GetProgressDescription turn feature × level into localized text. QuickUpgradesData keeps the
 * list, and Init sets its isInited flag.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

public class QuickUpgradeData
{
    public QuickUpgradeType type;
    public int era;
    public string title;
    public string description;
    public float feature;
    public QuickUpgradeFeatureType featureType;
    public int level;
    public int maxLevel;
    public long startPrice;
    public float priceMultiplierOrAddend;
    /// <summary>
    /// True only for money-priced upgrades, where each level multiplies the price; for any other
    /// currency each level adds priceMultiplierOrAddend.
    /// </summary>
    public bool multipliyPrice;
    public PayButtonType payButtonType;

    public QuickUpgradeData(QuickUpgradeType type, int era, string title, string feature, int maxLevel, long startPrice, float priceMultiplierOrAddend, PayButtonType payButtonType)
    {
        this.type = type;
        this.era = era;
        this.title = title;
        description = title;
        // The unit comes from the text: "%" means Percent and "s" means Seconds. Otherwise
        // PlayersTapingPower shows one fraction digit and every other type is an integer.
        // The texts are parsed with the invariant culture, as they are written with a dot.
        if (feature.Contains("%"))
        {
            featureType = QuickUpgradeFeatureType.Percent;
            this.feature = float.Parse(feature.Replace("%", string.Empty), CultureInfo.InvariantCulture);
        }
        else if (feature.Contains("s"))
        {
            featureType = QuickUpgradeFeatureType.Seconds;
            this.feature = float.Parse(feature.Replace("s", string.Empty), CultureInfo.InvariantCulture);
        }
        else if (type == QuickUpgradeType.PlayersTapingPower)
        {
            featureType = QuickUpgradeFeatureType.NumberWithAFraction;
            this.feature = float.Parse(feature, CultureInfo.InvariantCulture);
        }
        else
        {
            featureType = QuickUpgradeFeatureType.Integer;
            this.feature = float.Parse(feature, CultureInfo.InvariantCulture);
        }

        this.maxLevel = maxLevel;
        this.startPrice = startPrice;
        this.priceMultiplierOrAddend = priceMultiplierOrAddend;
        this.payButtonType = payButtonType;
        multipliyPrice = payButtonType == PayButtonType.Money;
    }

    public QuickUpgradeData()
    {

    }

    /// <summary>
    /// Buying is allowed while level is below maxLevel.
    /// </summary>
    public bool CanBuyLevel()
    {
        return level < maxLevel;
    }

    public long GetPrice()
    {
        long price = startPrice;

        // Applied once per owned level. With start 100 and multiplier 1.5, level 2 gives 100, 150,
        // 225; with an addend of 10 it gives 120. Convert.ToInt64 rounds each step to the nearest
        // integer with ties to even, so multiplying by 1.25 gives 125, then 156.25 becomes 156.
        for (int i = 0; i < level; i++)
        {
            price = Convert.ToInt64(multipliyPrice ? price * priceMultiplierOrAddend : price + priceMultiplierOrAddend);
        }

        return price;
    }

    /// <summary>
    /// Fraction of levels owned: 3 of 10 gives 0.3.
    /// </summary>
    public float GetProgress()
    {
        return level / (float)maxLevel;
    }

    public string GetTitle()
    {
        // Reward for one level, in blue. It goes where the localized title has /1/, or after a
        // colon at the end otherwise. A "$" in the title becomes the money sprite.
        string blue = "<color=#0552FF>" + GetUpgradeReward() + "</color>";
        string title = I2.Loc.LocalizationManager.GetTextTranslation(this.title);

        title = title.Replace("$", Sprites.moneySprite);
        return title.Contains("/1/") ? title.Replace("/1/", blue) : (title + ": " + blue);
    }

    public string GetUpgradeReward()
    {
        return GetProgressDescription(1);
    }

    public string GetProgressDescription()
    {
        // Empty at level 0; otherwise the total bonus at the current level.
        return level == 0 ? string.Empty : GetProgressDescription(level);
    }

    string GetProgressDescription(int level)
    {
        string suffix = string.Empty;
        if (featureType == QuickUpgradeFeatureType.Percent)
        {
            suffix = "%";
        }
        else if (featureType == QuickUpgradeFeatureType.Seconds)
        {
            suffix = "s";
        }

        float currentFeature = GetCurrentFeature(level);

        if (featureType == QuickUpgradeFeatureType.NumberWithAFraction)
        {
            // "+" is added only when the per-level feature is positive: a feature of 0.5 at level
            // 3 gives "+1.5".
            return (feature > 0 ? "+" : string.Empty) + currentFeature.ToString("0.0#");
        }


        // Percent 2 at level 4 gives "+8%". Integer values are formatted by DisplayedAmount after
        // conversion to an unsigned 64-bit value.
        return (feature > 0 ? "+" : string.Empty) + (featureType == QuickUpgradeFeatureType.Integer ? DisplayedAmount.GetDisplayedAmount(Convert.ToUInt64(currentFeature)) : currentFeature.ToString()) + suffix;
    }

    public float GetCurrentFeature(int level)
    {
        return feature * level;
    }
}




public class QuickUpgradesData
{
    public List<QuickUpgradeData> upgrades = new List<QuickUpgradeData>();
    public int collectedReward;
    public int collectedCrystals;
    public bool isInited;

    public QuickUpgradesData()
    {

    }

    /// <summary>
    /// Stores the starting crystal count and marks the data as set up.
    /// </summary>
    public void Init(int collectedCrystals)
    {
        this.collectedCrystals = collectedCrystals;
        isInited = true;
    }
}
