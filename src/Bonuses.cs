/*
 * Holds the catalogue of bonuses built in Start and turns their levels into gameplay multipliers.
 * Purchases come from the panel through GetUnityActionForBuyButton, whose closures change a
 * bonus's level or end date and then persist it with SaveBonus into the BonusesData object shared
 * with Player. A separate shared timer, timeWhenBonusToEarningsWillFinish, decides whether doubled
 * earnings are on, and every timed purchase extends it. The getters sum feature times level over
 * every bonus whose title contains a given phrase, so variants with the same phrase, such as a
 * prestige and a permanent one, add together.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class Bonuses : Singleton<Bonuses>
{
    /// <summary>
    /// List order matters: each index matches the child with the same index in the panel's content,
    /// and the indices queued for the pulse animation.
    /// </summary>
    [HideInInspector]
    public List<Bonus> bonuses;

	/// <summary> It is saved as a part of Playerdata. </summary>
	private BonusesData data;

    /// <summary>
    /// Reads straight from data, so it only works after Start has assigned data.
    /// </summary>
    [HideInInspector]
    public DateTime timeWhenBonusToEarningsWillFinish
    {
        get
        {
            return data.timeWhenBonusToEarningsWillFinish;
        }
    }

    // Titles of bonuses.
    public const string bonusToEarnings = "Bonus do zarobków";
    private const string bonusToEarningsFor1h = "Bonus do zarobków na 1h";
    private const string bonusToEarningsFor4h = "Bonus do zarobków na 4h";
    private const string bonusToEarningsFor8h = "Bonus do zarobków na 8h";
    private const string incomeFor1h = "Zarobek za 1h";
    private const string incomeFor3h = "Zarobek za 3h";
    private const string incomeFor6h = "Zarobek za 6h";
    private const string storehouseUpgrade = "Ulepszenie magazynu";
    public const string FASTER_CAR_SELLING_BONUS_KEY = "Szybsza sprzedaż samochodów - permanentnie";
    public const string FASTER_WORKERS_BONUS_KEY = "Szybsi pracownicy - permanentnie";

    [HideInInspector]
    public int bonusToEarningsMultiplier = 2;

    // IMPORTANT! 
    // Only for testing purposes!
    // Bonus time is divided by this number when testing is enabled
    private double testingDivider = 1000;

    void Start()
    {
        // This same object is written by every save, so it must be assigned before any purchase or
        // timer call.
        data = Singleton<Player>.Instance.bonusesData;
        // SaveBonus stores progress keyed by title, so each title here must stay unique and
        // unchanged.
        bonuses = new List<Bonus>() {
            new Bonus(bonusToEarnings, "Zwiększ zarobki o 100% przez 4 godziny (maks. 8h)", BonusType.BonusToEarnings, BonusPriceType.Advertisement, 0, 1, 100),
            new Bonus("Bonus do zarobków - permanentnie", "Zwiększ zarobki o: /1/", BonusType.Percent, BonusPriceType.EachSubsequentAmountOfCrystalsIsAdded, 1, null, 5, 2.5f),
            new Bonus("Szybsza linia produkcyjna - permanentnie", "Przyspieszenie linii produkcyjnej o: /1/", BonusType.Percent, BonusPriceType.EachSubsequentAmountOfCrystalsIsAdded, 1, null, 5, 2f),
            new Bonus("Czas przygotowania magazynu - permanentnie", "Kupno zmniejsza czas przygotowania produktu", BonusType.Percent, BonusPriceType.EachSubsequentAmountOfCrystalsIsAdded, 1, null, -5, 2f),
            new Bonus(FASTER_CAR_SELLING_BONUS_KEY, "Przyspieszenie sprzedaży o: /1/", BonusType.Percent, BonusPriceType.EachSubsequentAmountOfCrystalsIsAdded, 1, null, 5, 2.2f),
            new Bonus(FASTER_WORKERS_BONUS_KEY, "Przyspieszenie pracowników o: /1/", BonusType.Percent, BonusPriceType.EachSubsequentAmountOfCrystalsIsAdded, 1, null, 5, 2.4f),
            new Bonus("Efektywniejsi pracownicy - permanentnie", "Zwiększenie efektywności pracowników o: /1/", BonusType.Percent, BonusPriceType.EachSubsequentAmountOfCrystalsIsAdded, 1, null, 15, 3f),
            new Bonus("Mnożnik combo zostanie zwiększony - permanentnie", "Zwiększenie mnożnika combo o: /1/", BonusType.Percent, BonusPriceType.EachSubsequentAmountOfCrystalsIsAdded, 1, null, 2, 2.8f),
            new Bonus("Podwójna sprzedaż samochodów - permanentnie", "Sprzedawaj dwa samochody na raz", BonusType.Percent, BonusPriceType.EachSubsequentAmountOfCrystalsIsAdded, 4000, 1, 1),
            new Bonus("Szybsza budowa budynków - permanentnie", "Buduj budynki szybciej o: /1/", BonusType.Percent, BonusPriceType.EachSubsequentAmountOfCrystalsIsAdded, 1, null, 5, 2.6f),
            new Bonus("Siła kliknięć gracza - do prestiżu", "Kupno zwiększa bonus o: +0.5 kliknięcie", BonusType.Integer, BonusPriceType.EachSubsequentAmountOfCrystalsIsMultiplied, 15, 10, 0.5f, 1.5f),
            new Bonus("Siła kliknięć gracza - permanentnie", "Kupno zwiększa bonus o: +0.5 kliknięcie", BonusType.Integer, BonusPriceType.EachSubsequentAmountOfCrystalsIsMultiplied, 60, 10, 0.5f, 1.5f),
            new Bonus("Zwiększenie jakości stanowisk - do prestiżu", "Kupno zwiększa bonus o: +5%", BonusType.Percent, BonusPriceType.EachSubsequentAmountOfCrystalsIsMultiplied, 10, 20, 5f, 1.3f),
            new Bonus("Zwiększenie jakości stanowisk - permanentnie", "Kupno zwiększa bonus o: +5%", BonusType.Percent, BonusPriceType.EachSubsequentAmountOfCrystalsIsMultiplied, 40, 20, 5f, 1.3f),
            new Bonus(bonusToEarningsFor1h, "Zwiększ zarobki o 100% przez 1 godzinę", BonusType.BonusToEarnings, BonusPriceType.FixedNumberOfCrystals, 10, 1, 1),
            new Bonus(bonusToEarningsFor4h, "Zwiększ zarobki o 100% przez 4 godziny", BonusType.BonusToEarnings, BonusPriceType.FixedNumberOfCrystals, 50, 1, 4),
            new Bonus(bonusToEarningsFor8h, "Zwiększ zarobki o 100% przez 8 godzin", BonusType.BonusToEarnings, BonusPriceType.FixedNumberOfCrystals, 110, 1, 8)
        };
    }

    public bool CanBuy(Bonus bonus)
    {
        switch(bonus.title)
        {
            case bonusToEarnings:
            case bonusToEarningsFor1h:
            case bonusToEarningsFor4h:
            case bonusToEarningsFor8h:
                // Timed bonuses can be bought again only after their own end date passes,
                // regardless of the shared timer.
                return bonus.endDate < DateTime.UtcNow;
            case incomeFor1h:
            case incomeFor3h:
            case incomeFor6h:
                return true;
            default:
                // A null maxLevel leaves hasMaxLevel false, so uncapped bonuses are always
                // buyable; capped ones are buyable until their level reaches the cap.
                return (bonus.maxLevel != null && bonus.level < bonus.maxLevel) || !bonus.hasMaxLevel;
        }
    }

    /// <summary>
    /// Returns only the purchase effect as a closure; the panel subtracts crystals or shows the ad
    /// before running it.
    /// </summary>
    public UnityEngine.Events.UnityAction GetUnityActionForBuyButton(Bonus bonus)
    {
        switch (bonus.title)
        {
            case bonusToEarnings:
                return () => 
                {
                    double hours = 4.0;
                    if (Singleton<Testing>.Instance != null && Singleton<Testing>.Instance.shorterTime)
                    {
                        // With testing on, 4 hours divided by 1000 becomes 14.4 seconds.
                        hours /= testingDivider;
                    }
                    AddBonusToEarningsTime(hours);

                    // Stacks onto any time left, so 1 hour remaining plus this purchase leaves 5
                    // hours. An end date already in the past restarts from now.
                    if (bonus.endDate < DateTime.UtcNow)
                    {
                        bonus.endDate = DateTime.UtcNow;
                    }
                    bonus.endDate = bonus.endDate.AddHours(hours);
                    AnalyticsEvents.EventsManagerMethods.OnBonusWasBought(bonusToEarnings);
                    AnalyticsEvents.EventsManagerMethods.OnAdWasWatched("Zakładka bonusy - Bonus do zarobków");
                    Singleton<BonusesPanel>.Instance.OnBonusToEarningsAdWasShown();
                    SaveBonus(bonus);
				};
			case bonusToEarningsFor1h:
			case bonusToEarningsFor4h:
			case bonusToEarningsFor8h:
				return () =>
                {
                    // For these three entries, feature holds the duration in hours: 1, 4 or 8.
                    double hours = bonus.feature;
                    if (Singleton<Testing>.Instance != null && Singleton<Testing>.Instance.shorterTime)
                    {
                        hours /= testingDivider;
                    }
                    AddBonusToEarningsTime(hours);
                    // Unlike the ad bonus, this bonus's own end date restarts from now instead of
                    // stacking, while the shared timer still stacks.
                    bonus.endDate = DateTime.UtcNow.AddHours(hours);
					SaveBonus(bonus);
				};
			case incomeFor1h:
			case incomeFor3h:
			case incomeFor6h:
				return () =>
				{
					// The panel recomputes moneyPrice on each redraw, so the amount added is the
					// estimate last shown.
					StartCoroutine(Player.AddMoney(0.7f, bonus.moneyPrice));
				};
			default:
				return () =>
				{
                    if (bonus.title.Contains(storehouseUpgrade))
                    {
                        Singleton<ProductionController>.Instance.UpdateQuickButtonsForAllStands();
                    }
					// The level is raised before saving so the stored value is the new one. The
					// list index then queues the matching card to pulse on the next redraw.
					bonus.level++;
					SaveBonus(bonus);
					Singleton<BonusesPanel>.Instance.AddBonusToAnimate(bonuses.IndexOf(bonus));
				};
		}
    }

    private void SaveBonus(Bonus bonus)
    {
		// Integer and Percent bonuses persist their level and BonusToEarnings ones their end date,
		// both keyed by title. Other types store nothing, but the whole data object is still
		// saved.
		if (bonus.type == BonusType.Integer ||
			bonus.type == BonusType.Percent)
		{
			if (!data.bonusesWithLevels.ContainsKey(bonus.title))
			{
				data.bonusesWithLevels.Add(bonus.title, bonus.level);
			}
			else
			{
				data.bonusesWithLevels[bonus.title] = bonus.level;
			}
		}
		else if (bonus.type == BonusType.BonusToEarnings)
		{
			if (!data.bonusesWithEndDate.ContainsKey(bonus.title))
			{
				data.bonusesWithEndDate.Add(bonus.title, bonus.endDate);
			}
			else
			{
				data.bonusesWithEndDate[bonus.title] = bonus.endDate;
			}
		}
		Singleton<Player>.Instance.SaveBonuses(data);
	}

    public void AddBonusToEarningsTime(double hours)
    {
        // An expired timer restarts from now instead of adding hours to a moment already past.
        if (timeWhenBonusToEarningsWillFinish < DateTime.UtcNow)
        {
            data.timeWhenBonusToEarningsWillFinish = DateTime.UtcNow;
        }
        data.timeWhenBonusToEarningsWillFinish = timeWhenBonusToEarningsWillFinish.AddHours(hours);

        // This is checked after the extension, so for any positive hours it holds and a countdown
        // coroutine starts on this component.
        if (Singleton<BonusesPanel>.Instance.ShouldShowBonusToEarningsTimeLeft())
        {
            StartCoroutine(Singleton<BonusesPanel>.Instance.UpdateBonusToEarningsTimeLeft());
        }
        Singleton<Player>.Instance.SaveBonuses(data);
    }

    public bool BonusToEarningsIsOn()
    {
        return timeWhenBonusToEarningsWillFinish >= DateTime.UtcNow;
    }

    public long GetBonusToEarningsPrice(long price)
    {
        // Doubles a price while the shared timer runs; for example, 500 becomes 1000.
        return price * (BonusToEarningsIsOn() ? bonusToEarningsMultiplier : 1);
    }

    public long GetIncome(int hours)
    {
        CarInformation car = Singleton<Production>.Instance.GetMostExpensiveCar();
        float secondsInHour = 3600;
        // Treats the construction time as seconds. One hour at 40 seconds per car gives 90 cars,
        // rounded to nearest.
        long numberOfCars = Convert.ToInt64(hours * secondsInHour / car.GetCarConstructionTime());
        return car.MinPrice() * numberOfCars * (BonusToEarningsIsOn() ? bonusToEarningsMultiplier : 1);
    }

    public float GetPlayersTapingPower()
    {
        return GetBonusesImprovement(GetBonusesByTitle("Siła kliknięć gracza"));
    }

    public int GetAddedWorkStationQuality()
    {
        // The cast truncates, so 12.5 becomes 12.
        return (int)GetBonusesImprovement(GetBonusesByTitle("Zwiększenie jakości stanowisk"));
    }

    public float GetSpeedingUpCarSales()
    {
        return GetImprovement(GetBonusesImprovement(GetBonusesByTitle("Szybsza sprzedaż samochodów")));
    }

    public float GetReduceConstrucionTime()
    {
        return GetImprovement(GetBonusesImprovement(GetBonusesByTitle("Szybsza budowa budynków")));
    }

    public float GetReduceTimeOfProductPreparationInStorehouse()
    {
        // The bonus's feature is negative (a shorter time), so its sum is turned into a reduction.
        return GetImprovement(-GetBonusesImprovement(GetBonusesByTitle("Czas przygotowania magazynu")));
    }

    public float GetBonusToEarnings()
    {
        // Turns a percent into a factor: a total of 25 gives 1.25. This phrase also matches every
        // title that begins with it, so the timed earnings bonuses' levels are summed here too.
        return (100 + GetBonusesImprovement(GetBonusesByTitle(bonusToEarnings))) / 100;
    }

    public float GetProductionLineSpeed()
    {
        // A 30% total gives a curve value of 0.85 and so a speed of 1.15; a total of zero gives 1.
        return 1 + (1 - GetImprovement(GetBonusesImprovement(GetBonusesByTitle("Szybsza linia produkcyjna"))));
    }

    public float GetFasterWorkersMultiplier()
    {
        return GetImprovement(GetBonusesImprovement(GetBonusesByTitle("Szybsi pracownicy")));
    }

    public float GetStrongerWorkersMultiplier()
    {
        return (100 + GetBonusesImprovement(GetBonusesByTitle("Efektywniejsi pracownicy"))) / 100;
    }

    public int GetComboMultiplier()
    {
        // Rounds to nearest, with ties going to the even number.
        return Convert.ToInt32(GetBonusesImprovement(GetBonusesByTitle("Mnożnik combo zostanie zwiększony")));
    }

    public int GetExtraCar()
    {
        return Convert.ToInt32(GetBonusesImprovement(GetBonusesByTitle("Podwójna sprzedaż samochodów")));
    }

    private float GetBonusesImprovement(List<Bonus> selectedBonuses)
    {
        // An empty selection sums to 0, which GetImprovement maps to 1.
        float improvement = 0;
        for (int i = 0; i < selectedBonuses.Count; i++)
        {
            improvement += selectedBonuses[i].GetImprovement();
        }
        return improvement;
    }

    /// <summary>
    /// Gives diminishing returns: each full 100 halves the starting height, then the remainder
    /// interpolates toward half of that height. 30 gives Lerp(1, 0.5, 0.3) = 0.85, and 150 gives
    /// Lerp(0.5, 0.25, 0.5) = 0.375. Mathf.Lerp clamps its fraction, so a negative input returns 1.
    /// </summary>
    public static float GetImprovement(float percent)
    {
        int timesHalfed = 0;
        float height = 1;
        while (percent >= 100)
        {
            timesHalfed++;
            percent -= 100;
            height /= 2;
        }
        return Mathf.Lerp(height, height / 2, percent / 100);
    }

    /// <summary>
    /// Every bonus whose title contains the given text.
    /// </summary>
    private List<Bonus> GetBonusesByTitle(string title)
    {
        return bonuses.Where(bonus => bonus.title.Contains(title)).ToList();
    }

    public void ResetNonPermanentBonuses()
    {
        foreach (Bonus bonus in bonuses)
        {
            // A bonus whose level is reset here does not also have its end date checked in the
            // same pass.
            if (bonus.level != 0 && !bonus.isPermanent)
            {
                bonus.level = 0;
                SaveBonus(bonus);
            }
            else if (bonus.endDate > DateTime.UtcNow)
            {
                bonus.endDate = default(DateTime);
                SaveBonus(bonus);
            }
        }

        // Clearing the shared timer ends doubled earnings at once.
        data.timeWhenBonusToEarningsWillFinish = default(DateTime);
        Singleton<Player>.Instance.SaveBonuses(data);
    }

    public int GetBonusIndex(string bonusKey)
    {
        // Matches the title exactly, unlike GetBonusesByTitle, and returns -1 when nothing
        // matches.
        return bonuses.FindIndex(b => b.title == bonusKey);
    }
}
