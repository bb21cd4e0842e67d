/*
 * Runs the car-selling cycle on the parking lot, one car at a time. Start loads the saved seller
 * state, then either resumes the car that was being sold or picks a random one. A coroutine counts
 * the sale down in 0.1 s ticks. Taps via SpeedUp take time off, and the countdown pauses during
 * parking upgrades or while the merchant panel is open. When a sale ends, it sells the car plus
 * any bonus cars, starts the next sale and saves both parking and seller state.
 * GetCarOrSubassemblyPrice multiplies a price by every active income bonus.
 */
using System.Linq;
using UnityEngine;
using System.Collections;

public class CarSeller : Singleton<CarSeller>
{
    /// <summary>
    /// The car the running coroutine is counting down; set when each sale starts or resumes.
    /// </summary>
    public ParkingCar CarToSell { get; private set; }

    [HideInInspector]
        public bool isCurrentlySellingCar
    {
        get { return data.isCurrentlySellingCar; }
    }

    private float timeLeft
    {
        get { return data.timeLeft; }
    }

    /// <summary>
    /// Car found by its saved id or picked at random; SellCarsWithDelay passes it to GetRandomCar.
    /// </summary>
    private ParkingCar nextCar;
    /// <summary>
    /// Taps gathered by SpeedUp between ticks; the next unpaused tick turns them into time and
    /// resets this to 0.
    /// </summary>
    private int speedupTaps;
    private ParkingAppearance parkingAppearance;

    /// <summary>
    /// Replaced in Start by the object held by Player, which each SaveCarSeller call stores.
    /// </summary>
    private CarSellerData data = new CarSellerData();



    public void Start()
    {
        parkingAppearance = Singleton<Parking>.Instance.appearance;
        data = Singleton<Player>.Instance.carSellerData;

        StartOrContinueSelling();
    }

    /// <summary>
    /// Resumes only if a sale was in progress and its car is still parked, so the saved timeLeft is
    /// kept. Otherwise it starts a fresh sale whenever any car is parked.
    /// </summary>
    private void StartOrContinueSelling()
    {
        nextCar = Singleton<Parking>.Instance.parkingCars.FirstOrDefault(car => car.data.id == data.nextCarId);

        if (data.isCurrentlySellingCar && nextCar != null)
        {
            StartCoroutine(StartOrContinueSelling(nextCar, false));
        }
        else if (Singleton<Parking>.Instance.parkingCars.Count > 0)
        {
            StartSellingNextCar();
        }
    }

    public void OnOfflineIncomeWasCalculated()
    {
        StartOrContinueSelling();
    }

    public void StartSellingNextCar()
    {
        // Skips while a sale is running on a car that still exists, so a second coroutine is not
        // started for the same sale.
        if (isCurrentlySellingCar && Singleton<Parking>.Instance.parkingCars.Any(car => car.data.id == data.nextCarId))
        {
            return;
        }

        nextCar = Singleton<Parking>.Instance.GetRandomCar();

        if (nextCar != null)
        {
            data.nextCarId = nextCar.id;
            // A new sale: the new car's selling time is still to be reduced.
            data.sellingTimeWasReduced = false;

            StartCoroutine(StartOrContinueSelling(nextCar, true));
        }
    }

    /// <summary>
    /// Shared by new and resumed sales; startNewSale decides whether timeLeft restarts from the
    /// full selling time.
    /// </summary>
    private IEnumerator StartOrContinueSelling(ParkingCar carToSell, bool startNewSale)
    {
        CarToSell = carToSell;
        data.isCurrentlySellingCar = true;

        parkingAppearance.ShowProgressbar();
        yield return null;

        // The flag is saved, so a resumed sale does not shrink the selling time a second time. For
        // example, factors 0.9 × 0.8 × 1 × 1 turn 100 s into 72 s.
        if (!data.sellingTimeWasReduced)
        {
            CarToSell.data.sellingTime *= Singleton<Bonuses>.Instance.GetSpeedingUpCarSales() *
                                          Singleton<PowerupsController>.Instance.GetFasterCarsSellingFactor() *
                                          Singleton<QuickUpgrades>.Instance.GetUpgrade(QuickUpgradeType.SellTime) * 
                                          Singleton<Production>.Instance.GetUpgradeOfSellTime(carToSell.typeId);

            data.sellingTimeWasReduced = true;

            Singleton<Player>.Instance.SaveParking(Singleton<Parking>.Instance.data);
        }

        // A resumed sale keeps the saved timeLeft, capped below so it never exceeds the selling
        // time.
        if (startNewSale)
        {
            data.timeLeft = CarToSell.sellingTime;
        }

        var updateFequency = 0.1f;
        var percentOfSpeedup = 3;
        // Each tap unit takes 3% of the selling time, e.g. 1.5 s off a 50 s sale.
        var speedUpTime = CarToSell.sellingTime / 100 * percentOfSpeedup;

        if (timeLeft > CarToSell.sellingTime)
        {
            data.timeLeft = CarToSell.sellingTime;
        }

        // Stops only once timeLeft drops below 0; each tick saves, so progress survives a restart.
        while (timeLeft >= 0)
        {
            // While paused, speedupTaps keeps piling up and is applied on the first tick after the
            // pause.
            if (!Singleton<Parking>.Instance.upgradingInProgress && !Singleton<MerchantPanel>.Instance.isVisible)
            {
                data.timeLeft -= updateFequency * OfflineIncomeManager.timeScale;
                data.timeLeft -= speedUpTime * speedupTaps;
                speedupTaps = 0;

                // Progress is the elapsed share, e.g. 20 s left of 50 s gives 60%.
                var percentOfProgressbar = (CarToSell.sellingTime - timeLeft) / CarToSell.sellingTime * 100;
                parkingAppearance.SetProgressbarValue(percentOfProgressbar);
            }

            Singleton<Player>.Instance.SaveCarSeller(data);

            yield return new WaitForSeconds(updateFequency);
        }

        data.isCurrentlySellingCar = false;
        data.sellingTimeWasReduced = false;

        parkingAppearance.HideProgressbar();
        // Bonus cars sold together with this one, from the upgrade (rounded to int) plus the bonus
        // count; a null pick is skipped.
        var extraSoldCars = System.Convert.ToInt32(Singleton<QuickUpgrades>.Instance.GetUpgrade(QuickUpgradeType.SellMultipleCarsAtOnce)) +
                              Singleton<Bonuses>.Instance.GetExtraCar();
        for (int i = 0; i < extraSoldCars; i++)
        {
            var car = Singleton<Parking>.Instance.GetRandomCar(carToSell);

            if (car != null)
            {
                SellCar(car);
            }
        }

        SellCar(CarToSell);
        // The sale flag is already false here, so StartSellingNextCar's guard lets the next sale
        // begin.
        Singleton<CarSeller>.Instance.StartSellingNextCar();
        Singleton<Player>.Instance.SaveParking(Singleton<Parking>.Instance.data);
        Singleton<Player>.Instance.SaveCarSeller(data);
    }

    public void SellCar(ParkingCar carToSell)
    {
        // Marks the car to leave and lets Parking drive sold cars away, then records the
        // achievement and plays the sound.
        carToSell.data.state = ParkingCarState.WaitingToLeave;
        Singleton<Parking>.Instance.MoveSoldCarsAway();

        Singleton<Achievements>.Instance.AddAmountToAchievement(1, AchievementType.SellCar);

        Singleton<Sounds>.Instance.PlaySound(SoundName.CarSold);
    }

    public void SellCars(float percentOfCars)
    {
        StartCoroutine(SellCarsWithDelay(percentOfCars));
    }

    private IEnumerator SellCarsWithDelay(float percentOfCars)
    {
        // Convert.ToInt32 rounds half to even, e.g. 0.25 of 10 cars = 2.5 becomes 2.
        var numberOfCars = System.Convert.ToInt32(percentOfCars * Singleton<Parking>.Instance.parkingCars.Count);

        float delay = 1;

        for (int carNumber = 0; carNumber < numberOfCars; carNumber++)
        {
            // Stops early when no car can be picked; otherwise waits 1 s between sales.
            var car = Singleton<Parking>.Instance.GetRandomCar(nextCar);

            if (car != null)
            {
                SellCar(car);
                yield return new WaitForSeconds(delay);
            }
            else
            {
                break;
            }
        }
    }

    public void SpeedUp()
    {
        speedupTaps++;
        // One tap plus the powerup and upgrade tap power, each rounded to an int.
        speedupTaps += System.Convert.ToInt32(Singleton<PowerupsController>.Instance.GetHigherTapPowerFactor());
        speedupTaps += System.Convert.ToInt32(Singleton<QuickUpgrades>.Instance.GetUpgrade(QuickUpgradeType.PlayersTapingPower));
    }

    public bool IsCurrentlySellingCar(ParkingCar car)
    {
        // Compares only against the saved id, regardless of whether a sale is running.
        return car.id == data.nextCarId;
    }

    public long GetCarOrSubassemblyPrice(long startPrice)
    {
        // Convert.ToInt64 throws when the product is out of the long range, so an overflowing
        // price returns long.MaxValue.
        try
        {
            return System.Convert.ToInt64(Singleton<Bonuses>.Instance.GetBonusToEarningsPrice(startPrice) *
                                          Singleton<Bonuses>.Instance.GetBonusToEarnings() *
                                          Singleton<PowerupsController>.Instance.GetMoreExpensiveCarsFactor() *
                                          Singleton<Combo>.Instance.GetMultiplier() *
                                          Singleton<QuickUpgrades>.Instance.GetUpgrade(QuickUpgradeType.IncomeMultiplier));
        }
        catch
        {
            return long.MaxValue;
        }
    }
}
