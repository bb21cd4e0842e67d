/*
 * Builds, saves and queries the player's list of quick upgrades. On Start the saved list is
 * rebuilt from a fixed 56-entry table, ordered by era, whenever its length differs. AddUpgrade
 * carries each saved level into the rebuilt entry. After that, a one-time crystal-counter
 * conversion runs, the data is saved and quickUpgradesLoadingCompleted is raised. The era is
 * worked out by comparing the summed levels of money-paid upgrades with eraRequiredLevels.
 * BuyLevel raises a level, adds to the piggy-bank crystal counter, saves, and refreshes the panel
 * either at once or after a flying-crystal tween. GetUpgrade turns every level of one type into a
 * gameplay value.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class QuickUpgrades : Singleton<QuickUpgrades> 
{
    public List<UpgradeSprite> upgradeSprites;
    /// <summary>
    /// Highest era. GetEra returns it once the money-level sum exceeds every threshold, and the
    /// panel builds this many era containers.
    /// </summary>
    public const int maxEra = 10;
    /// <summary>
    /// The player's saved quick-upgrade state, taken from Player in Start. Members that read it
    /// must not run before Start.
    /// </summary>
    QuickUpgradesData data;
    /// <summary>
    /// Ascending thresholds on GetSumOfUpgrades. The era rises by one for each entry strictly below
    /// the sum, so nine entries give eras 1 to 10.
    /// </summary>
    readonly List<int> eraRequiredLevels = new List<int> { 35, 115, 215, 335, 440, 520, 540, 630, 745 };
    /// <summary>
    /// Refreshed only as a side effect of GetEra, so GetEra must be called before this is read.
    /// </summary>
    public int missingUpgradesForNextEra { get; private set; }

    /// <summary>
    /// Pooled prefab and sprite for the crystal icon that flies to the safe after a money purchase.
    /// </summary>
    [SerializeField] CurrencyAnimationImage _currencyAnimationImagePrefab;
    [SerializeField] Sprite _crystalsCurrencySprite;

    /// <summary>
    /// Speed argument passed to CurvedPathAnimation.Animate for the crystal flight.
    /// </summary>
    float _animSpeed = 1;
    /// <summary>
    /// Length of the built-in table in Start: six entries in each of eras 1 to 6 and five in each
    /// of eras 7 to 10. A saved list of any other length triggers a rebuild.
    /// </summary>
    const int numberOfUpgrades = 7 * 8;

    /// <summary>
    /// Tweens started by AddCrystalsToPiggyBankAnim, kept so that KillAllAnims can finish them.
    /// </summary>
    readonly List<Tween> _currentAnimationsList = new List<Tween>();
    /// <summary>
    /// Collects AddUpgrade results during a rebuild. data.upgrades is replaced only afterwards, so
    /// matching during the rebuild still sees the old saved list.
    /// </summary>
    List<QuickUpgradeData> newUpgrades = new List<QuickUpgradeData>();

    void Start ()
    {
        data = Singleton<Player>.Instance.quickUpgradesData;

        // A rebuild happens only when the count differs. Each entry takes its saved level from the
        // entry matched on era, pay type and upgrade type, so progress survives added or reordered
        // rows. Entries with no match keep whatever level their constructor gives them.
        if (data.upgrades.Count != numberOfUpgrades)
        {
            // In each era, the Crystals row shares the IncomeMultiplier type and era with any
            // Money IncomeMultiplier row, so pay type alone keeps their saved levels apart.
            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.IncomeMultiplier, 1, "Zwiększ zarobek o: /1/", "+1%", 25, 500, 1.2f, PayButtonType.Money));
            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.PlayersTapingPower, 1, "Zwiększ siłę kliknięć o: /1/", "0.1", maxEra, 550, 1.5f, PayButtonType.Money));
            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.ProductionLine, 1, "Szybsza linia produkcyjna o: /1/", "-1%", maxEra, 500, 1.5f, PayButtonType.Money));
            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.RawMaterialPrices, 1, "Niższe ceny surowców o: /1/", "-2%", 15, 700, 1.25f, PayButtonType.Money));
            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.SellTime, 1, "Szybsza sprzedaż o: /1/", "-1%", 15, 500, 1.3f, PayButtonType.Money));
            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.IncomeMultiplier, 1, "Zwiększ zarobek o: /1/", "+1%", 20, 1, 1, PayButtonType.Crystals));

            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.IncomeMultiplier, 2, "Zwiększ zarobek o: /1/", "+2%", 25, 3000, 1.2f, PayButtonType.Money));
            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.FinalStandControlTime, 2, "Przyspiesz czas oceny auta o: /1/", "-2%", maxEra, 1000, 1.7f, PayButtonType.Money));
            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.SuperPlaneMoney, 2, "Zwiększ zarobek z super samolotu o: /1/", "+2%", 20, 800, 1.3f, PayButtonType.Money));
            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.ComboTime, 2, "Zwiększ czas trwania combo o: /1/", "+1s", maxEra, 1500, 1.5f, PayButtonType.Money));
            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.StorehouseUpgradeTime, 2, "Skróć czas rozbudowy magazynu", "-1%", 20, 600, 1.25f, PayButtonType.Money));
            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.IncomeMultiplier, 2, "Zwiększ zarobek o: /1/", "+2%", 20, 1, 1, PayButtonType.Crystals));

            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.IncomeMultiplier, 3, "Zwiększ zarobek o: /1/", "+3%", 25, 4000, 1.25f, PayButtonType.Money));
            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.ParkingUpgradeTime, 3, "Skróć czas rozbudowy parkingu", "-2%", 20, 3000, 1.25f, PayButtonType.Money));
            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.CarDevelopmentTime, 3, "Skróć wynalezienie nowego auta o: /1/", "-2%", maxEra, 15000, 1.4f, PayButtonType.Money));
            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.ProductionLine, 3, "Szybsza linia produkcyjna o: /1/", "-1%", 30, 4600, 1.15f, PayButtonType.Money));
            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.PrestigeMoney, 3, "Ilość $ na start po prestiżu", "+5000", 15, 15000, 1.2f, PayButtonType.Money));
            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.IncomeMultiplier, 3, "Zwiększ zarobek o: /1/", "+1%", 20, 1, 1, PayButtonType.Crystals));
            
            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.ComboMultiplier, 4, "Zwiększ maksymalny mnożnik w combo o: /1/", "+2%", 50, 8500, 1.15f, PayButtonType.Money));
            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.IncomeMultiplier, 4, "Zwiększ zarobek o: /1/", "+2%", 50, 2000, 1.15f, PayButtonType.Money));
            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.CarDevelopmentPrice, 4, "Zmniejsz koszt wynalezienia auta o: /1/", "-1.5%", 15, 18000, 1.3f, PayButtonType.Money));
            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.StandUpgradeTime, 4, "Skróć czas rozbudowy stanowisk", "-2%", 15, 13000, 1.4f, PayButtonType.Money));
            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.PlayersTapingPower, 4, "Zwiększ siłę kliknięć o: /1/", "0.1", maxEra, 17000, 1.5f, PayButtonType.Money));
            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.IncomeMultiplier, 4, "Zwiększ zarobek o: /1/", "+3%", 20, 1, 1, PayButtonType.Crystals));

            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.IncomeMultiplier, 5, "Zwiększ zarobek o: /1/", "+5%", 25, 300000, 1.15f, PayButtonType.Money));
            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.CarDevelopmentPrice, 5, "Zmniejsz koszt wynalezienia auta o: /1/", "-2%", 15, 100000, 1.3f, PayButtonType.Money));
            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.FinalStandControlTime, 5, "Przyspiesz czas oceny auta o: /1/", "-3%", 15, 200000, 1.25f, PayButtonType.Money));
            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.SellTime, 5, "Szybsza sprzedaż o: /1/", "-2%", 20, 150000, 1.15f, PayButtonType.Money));
            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.ProductionLine, 5, "Szybsza linia produkcyjna o: /1/", "-1.5%", 30, 120000, 1.1f, PayButtonType.Money));
            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.IncomeMultiplier, 5, "Zwiększ zarobek o: /1/", "+4%", 20, 1, 1, PayButtonType.Crystals));

            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.IncomeMultiplier, 6, "Zwiększ zarobek o: /1/", "+5%", 30, 800000, 1.15f, PayButtonType.Money));
            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.StorehouseWorkTime, 6, "Skróć czas przygotowywania surowca z magazynu o: /1/", "-1%", 20, 1000000, 1.15f, PayButtonType.Money));
            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.SuperPlaneChances, 6, "Zwiększ szansę na super samolot o: /1/", "+1%", 20, 1000000, 1.1f, PayButtonType.Money));
            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.StorehouseCapacity, 6, "Zwiększ pojemność magazynu o: /1/", "+20", 50, 300000, 1.05f, PayButtonType.Money));
            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.Gnome, 6, "Zwiększ szansę na pojawienie się skrzata o: /1/", "+1%", 15, 1500000, 1.2f, PayButtonType.Money));
            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.IncomeMultiplier, 6, "Zwiększ zarobek o: /1/", "+5%", 20, 1, 1, PayButtonType.Crystals));

            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.PlayersTapingPower, 7, "Zwiększ siłę kliknięć o: /1/", "0.1", maxEra, 50000000, 1.2f, PayButtonType.Money));
            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.RawMaterialPrices, 7, "Niższe ceny surowców o: /1/", "-1%", 20, 5000000, 1.2f, PayButtonType.Money));
            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.SellMultipleCarsAtOnce, 7, "Sprzedaż auta + 1 slot", "1", 1, 2000000000, 1, PayButtonType.Money));
            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.FinalStandControlTime, 7, "Przyspiesz czas oceny auta o: /1/", "-1%", 20, 25000000, 1.15f, PayButtonType.Money));
            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.IncomeMultiplier, 7, "Zwiększ zarobek o: /1/", "+6%", 20, 1, 1, PayButtonType.Crystals));

            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.CarDevelopmentPrice, 8, "Zmniejsz koszt wynalezienia auta o: /1/", "-1%", 25, 250000000, 1.15f, PayButtonType.Money));
            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.SellTime, 8, "Szybsza sprzedaż o: /1/", "-1%", 25, 150000000, 1.2f, PayButtonType.Money));
            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.SuperPlaneMoney, 8, "Zwiększ zarobek z super samolotu o: /1/", "+2%", 20, 200000000, 1.25f, PayButtonType.Money));
            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.ComboTime, 8, "Zwiększ czas trwania combo o: /1/", "+1s", 20, 80000000, 1.3f, PayButtonType.Money));
            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.IncomeMultiplier, 8, "Zwiększ zarobek o: /1/", "+7%", 20, 1, 1, PayButtonType.Crystals));

            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.IncomeMultiplier, 9, "Zwiększ zarobek o: /1/", "+5%", 35, 800000000, 1.15f, PayButtonType.Money));
            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.ParkingUpgradeTime, 9, "Skróć czas rozbudowy parkingu", "-1%", 30, 1000000000, 1.15f, PayButtonType.Money));
            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.StorehouseWorkTime, 9, "Skróć czas przygotowywania surowca z magazynu o: /1/", "-1%", 20, 1300000000, 1.3f, PayButtonType.Money));
            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.SuperPlaneChances, 9, "Zwiększ szansę na super samolot o: /1/", "+1%", 30, 750000000, 1.2f, PayButtonType.Money));
            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.IncomeMultiplier, 9, "Zwiększ zarobek o: /1/", "+3%", 20, 1, 1, PayButtonType.Crystals));

            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.StandUpgradeTime, 10, "Skróć czas rozbudowy stanowisk", "-1%", 25, 35000000000, 1.2f, PayButtonType.Money));
            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.ComboMultiplier, 10, "Zwiększ maksymalny mnożnik w combo o: /1/", "+2%", 50, 15000000000, 1.1f, PayButtonType.Money));
            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.SellMultipleCarsAtOnce, 10, "Sprzedaż auta + 1 slot", "1", 1, 12000000000000, 1, PayButtonType.Money));
            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.CarDevelopmentTime, 10, "Skróć wynalezienie nowego auta o: /1/", "-1%", 25, 27000000000, 1.25f, PayButtonType.Money));
            AddUpgrade(new QuickUpgradeData(QuickUpgradeType.IncomeMultiplier, 10, "Zwiększ zarobek o: /1/", "+4%", 20, 1, 1, PayButtonType.Crystals));

            // The rebuilt list is swapped in only after every entry has been matched against the
            // old one.
            data.upgrades = newUpgrades;
        }

        // Runs after the rebuild so that the one-time conversion sums the final levels. Save then
        // persists both the rebuild and the conversion.
        TryConvertDataToNewCrystalsCountingLogic();
        Save();

        EventManager.TriggerEvent("quickUpgradesLoadingCompleted");
    }

    void TryConvertDataToNewCrystalsCountingLogic()
    {
        // One-time migration guarded by isInited. The piggy-bank counter becomes the money-level
        // sum minus collectedReward. Example: levels summing to 40 with 25 already collected leave
        // 15 crystals, and later runs skip this block.
        if (!data.isInited)
        {
            var sum = GetSumOfUpgrades();
            var quickUpgradesReward = sum - data.collectedReward;

            data.collectedCrystals = quickUpgradesReward;
            data.isInited = true;
        }
    }

    /// <summary>
    /// Keeps the saved level by matching on era, pay type and upgrade type.
    /// </summary>
    void AddUpgrade(QuickUpgradeData quickUpgradeData)
    {
        // Any and First use the same predicate. If several saved entries match, the first one's
        // level is used.
        bool upgradeExists = data.upgrades.Any(upgrade => upgrade.era == quickUpgradeData.era && upgrade.payButtonType == quickUpgradeData.payButtonType && upgrade.type == quickUpgradeData.type);

        if (upgradeExists)
        {
            QuickUpgradeData existingUpgrade = data.upgrades.First(upgrade => upgrade.era == quickUpgradeData.era && upgrade.payButtonType == quickUpgradeData.payButtonType && upgrade.type == quickUpgradeData.type);
            quickUpgradeData.level = existingUpgrade.level;
        }

        // The entry is appended whether or not a match was found, which keeps the table order.
        newUpgrades.Add(quickUpgradeData);
    }

    /// <summary>
    /// Indexes the full list in table order, including the types the panel skips. An index past the
    /// end throws.
    /// </summary>
    public QuickUpgradeData GetUpgradeData(int index) => data.upgrades[index];

    /// <summary>
    /// Counts the entries of an era that the panel displays. The three excluded types must match
    /// the skip loop in QuickUpgradesPanel.ShowPanel, or tiles and data fall out of step. Era 1,
    /// for example, yields 5 of its 6 entries.
    /// </summary>
    public int UpgradesInEra(int era) => data.upgrades.Where(upgrade => upgrade.era == era &&
        upgrade.type != QuickUpgradeType.RawMaterialPrices &&
        upgrade.type != QuickUpgradeType.StorehouseCapacity &&
        upgrade.type != QuickUpgradeType.FinalStandControlTime).Count();

    public int GetEra()
    {
        int sum = GetSumOfUpgrades();

        int era = 0;
        // Example: a sum of 100 passes 35, stops at 115 with 16 missing, and returns 2. A sum of 0
        // returns 1 with 36 missing. A sum of 746 passes all nine thresholds, returns maxEra and
        // leaves 0 missing.
        for(int i = 0; i < eraRequiredLevels.Count; i++)
        {
            // Written before the break, so it holds the gap to the first threshold not yet
            // exceeded. One is added because the sum must be strictly greater than the threshold.
            missingUpgradesForNextEra = eraRequiredLevels[i] - sum + 1;

            if(eraRequiredLevels[i] >= sum)
            {
                break;
            }

            era++;
        }

        // maxEra
        return era + 1;
    }

    /// <summary>
    /// Does not charge the player; the caller pays. Every purchase, whether paid in money or
    /// crystals, adds one crystal to the piggy-bank counter and is saved at once.
    /// </summary>
    public void BuyLevel(QuickUpgradeData upgradeData)
    {
        upgradeData.level++;

        data.collectedCrystals++;
        Save();

        // For money purchases, the counter refreshes when the flying crystal lands. For crystal
        // purchases, it refreshes immediately.
        if (upgradeData.payButtonType == PayButtonType.Money)
        {
            AddCrystalsToPiggyBankAnim();
        }
        else
        {
            QuickUpgradesPanel.Instance.UpdateSumOfUpgrades();
        }
        
        // Combo is refreshed explicitly whenever a ComboMultiplier level changes.
        if (upgradeData.type == QuickUpgradeType.ComboMultiplier)
        {
            Combo.Instance.UpdatePercent();
        }

        AnalyticsEvents.EventsManagerMethods.OnQuickUpgradeWasBought(GetUpgradeEventTitle(upgradeData) + " era " + upgradeData.era);
        AnalyticsEvents.EventsManagerMethods.ResearchCompleted(upgradeData.featureType.ToString());
    }

    string GetUpgradeEventTitle(QuickUpgradeData quickUpgradeData)
    {
        // IncomeMultiplier rows share their title across pay types, so the pay type is appended to
        // tell them apart in analytics.
        if(quickUpgradeData.type != QuickUpgradeType.IncomeMultiplier)
        {
            return quickUpgradeData.title;
        }

        return quickUpgradeData.title + " " + quickUpgradeData.payButtonType;
    }

    void AddCrystalsToPiggyBankAnim()
    {
        // The icon starts at the pointer and flies to the panel's safe. GetSafeTransform needs the
        // panel to have been set up.
        var currencyIcon = GetCurrencyAnimationImageFromPool();

        _currentAnimationsList.Add(CurvedPathAnimation.Animate(currencyIcon.transform, QuickUpgradesPanel.Instance.GetSafeTransform(), _animSpeed, () =>
        {
            FinishCrystalsAnim(currencyIcon);
        }, 0.2f, Ease.InOutCubic));
    }

    CurrencyAnimationImage GetCurrencyAnimationImageFromPool()
    {
        // Taken from the pool on the AboveUI canvas, then placed at the pointer with the crystal
        // sprite.
        var currencyIcon = _currencyAnimationImagePrefab.GetPooledInstance<CurrencyAnimationImage>(CanvasType.AboveUI);
        currencyIcon.transform.position = PositionsConverter.GetMousePosition();
        currencyIcon.SetSprite(_crystalsCurrencySprite);
        return currencyIcon;
    }

    void FinishCrystalsAnim(CurrencyAnimationImage currencyIcon)
    {
        // The icon goes back to the pool before the counter is updated and the safe pulses.
        currencyIcon.ReturnToPool();

        QuickUpgradesPanel.Instance.UpdateSumOfUpgrades();
        QuickUpgradesPanel.Instance.PulseSafe();
    }

    public void KillAllAnims()
    {
        // Kill(true) makes DOTween complete each tween before killing it. The list is then cleared
        // so finished tweens are not killed again.
        for(int i = 0; i < _currentAnimationsList.Count; i++)
        {
            _currentAnimationsList[i].Kill(true);
        }

        _currentAnimationsList.Clear();
    }

    /// <summary>
    /// Sums levels of Money-paid entries only. This sum drives GetEra and the one-time crystal
    /// migration.
    /// </summary>
    public int GetSumOfUpgrades() => data.upgrades.Where(upgrade => upgrade.payButtonType != PayButtonType.Crystals).Sum(upgrade => upgrade.level);

    public float GetUpgrade(QuickUpgradeType type, bool abs = false, bool oppositeSign = false) 
    {
        // Sums GetCurrentFeature at the current level over every entry of the type, including
        // Crystals entries. abs is applied before oppositeSign, so passing both gives a
        // non-positive sum. Percent types other than ComboMultiplier and SuperPlaneChances become
        // a multiplier: a sum of 12 returns 1.12, and a sum of -3 with abs returns 1.03.
        bool percentUpgrade = data.upgrades.Any(upgrade => upgrade.type == type && upgrade.featureType == QuickUpgradeFeatureType.Percent) &&
            type != QuickUpgradeType.ComboMultiplier &&
            type != QuickUpgradeType.SuperPlaneChances;

        float sum = data.upgrades.Where(upgrade => upgrade.type == type).Sum(upgrade => upgrade.GetCurrentFeature(upgrade.level));

        if (abs) sum = Mathf.Abs(sum);
        if (oppositeSign) sum *= -1;

        if (percentUpgrade) return 1 + (sum / 100);

        return sum;
    }

    public int GetCrystalsReward()
    {
        // Crystals waiting in the piggy bank, increased by one on each BuyLevel.
        return data.collectedCrystals;
    }

    public void ResetPiggyBankCollectedCrystals()
    {
        // Zeroes the counter and persists the change straight away.
        data.collectedCrystals = 0;
        Save();
    }

    /// <summary>
    /// Every change to data is persisted through Player here.
    /// </summary>
    void Save() => Player.Instance.SaveQuickUpgrades(data);
}
