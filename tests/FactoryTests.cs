/*
 * Plays the factory through the simulated game: building and upgrading stands, the storehouse and
 * the parking, working car bodies with taps, breakdowns and repairs, restocking raw materials,
 * selling parked cars, the kite power-up and the era. Each test starts a new registered player in
 * a fresh data folder through GameSession.StartRegistered. It acts only by Simulation taps on
 * scene paths and runs of simulated seconds, then reads state from the game's singletons. Tests
 * that check saved state quit and start again on the same folder. The crystal assertions count
 * from 45, which is what a new player holds here.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class FactoryTests
{
    /// <summary>
    /// The panels are instantiated from prefabs, so their objects carry Unity's "(Clone)" suffix
    /// under the fixed container paths.
    /// </summary>
    const string BuildPanel = "Canvas/Panels/Build or upgrade stand/Build stand(Clone)";
    const string UpgradePanel = "Canvas/Panels/Build or upgrade stand/Upgrade stand(Clone)";
    const string StorehousePanel = "Canvas/Panels/Upgrade parking or storehouse/Upgrade storehouse(Clone)";
    const string ParkingPanel = "Canvas/Panels/Upgrade parking or storehouse/Upgrade parking(Clone)";

    static void Tap(string path, float thenRun = 1f)
    {
        // The assertion message is the path, so a failing test names the object that could not be
        // tapped. After a tap, simulated time runs one second by default so the UI can react.
        Assert.True(Simulation.Tap(path), path);
        Simulation.Run(thenRun);
    }

    static string Timer(string building, string button)
    {
        // Path of a button on the timer that appears above a building while it is built or
        // upgraded, such as the crystal skip or the 45% ad cut.
        return "Factory/" + building + "/timer/Build or upgrade timer(Clone)/" + button;
    }

    static string Texts(string path)
    {
        // The texts are joined with "|", so a whole group of labels can be compared at once. For
        // example, the three quick buttons read "1|5|15".
        return string.Join("|", Simulation.Texts(path));
    }

    static Stand StandNumber(int number)
    {
        return Simulation.Find("Factory/Stand " + number).GetComponent<Stand>();
    }

    static void BuildWithCrystals(int number)
    {
        // The 0.5 s run after the construct tap gives the timer above the stand time to appear
        // before its skip button is tapped.
        Tap("Factory/Stand " + number + "/createStandButton");
        Tap(BuildPanel + "/Construct button", 0.5f);
        Tap(Timer("Stand " + number, "Skip currency button"));
    }

    static void BuildWholeLine()
    {
        // One million covers the 5K of stand 1 and the prices of the other four stands. The
        // construction time itself is skipped with crystals.
        Player.SetMoney(1000000);
        for (int number = 1; number <= 5; number++)
        {
            BuildWithCrystals(number);
        }
        // Finishing the fifth stand opens the congratulations panel, and its OK button closes it
        // before the caller goes on.
        Assert.Contains("Wybudowałeś całą linię produkcyjną!", Texts("Canvas/Panels/Congratulations"));
        Tap("Canvas/Panels/Congratulations/Congratulations(Clone)/OK button");
    }

    /// <summary>Waits for a body at the stand and taps it until the body is done; returns the taps.</summary>
    static int WorkOneBody(Stand stand)
    {
        // Waits up to 60 simulated seconds for a body to sit at the stand in the Production state,
        // and fails with the stand's number otherwise.
        Assert.True(Simulation.RunUntil(() => stand.subassembly != null && stand.state == StandState.Production, 60f), "no body at stand " + stand.number);
        int taps = 0;
        // The loop ends when the body leaves, when the taps reach the stand's need, or after 100
        // taps, so a stuck stand cannot spin forever. The returned count shows the taps a body
        // takes: 10 normally, 5 with the double-tap kite.
        while (stand.subassembly != null && stand.productionTaps < stand.productionTapsNeeded && taps < 100)
        {
            Simulation.Tap("Factory/Stand " + stand.number + "/workButton");
            taps++;
            Simulation.Run(0.1f);
        }
        return taps;
    }

    [Fact]
    public void FirstStandIsBuiltAndTapsWorkABodyThatIsSoldPartWay()
    {
        GameSession.StartRegistered("Fabryka1");
        var stand = StandNumber(1);
        Tap("Factory/Stand 1/createStandButton");
        // Stand 1 costs 5000, so the 5000 left afterwards shows that a new player starts with
        // 10000.
        Tap(BuildPanel + "/Construct button", 0.5f);
        Assert.Equal(StandState.Building, stand.state);
        Assert.Equal(new Big_Integer(5000), Player.Instance.money);
        // Construction lasts a minute (the build panel shows [01m00s]), so 60 s of simulation
        // complete it. Once stand 1 is built, stand 2 becomes Available.
        Simulation.Run(60f);
        Assert.True(stand.WasBuilt());
        Assert.Equal(StandState.Available, StandNumber(2).state);

        Assert.Equal(10, WorkOneBody(stand));
        Assert.Equal(1, stand.unitsProduced);
        // Stand 2 is not built: the body skips the rest of the line and is paid at the last stand.
        Assert.True(Simulation.RunUntil(() => Player.Instance.money > new Big_Integer(5000), 30f));
        // No car is parked, because the body that skipped the line is paid out instead of becoming
        // a parking car.
        Assert.Empty(Parking.Instance.parkingCars);
        Assert.Empty(Simulation.Errors);
    }

    [Fact]
    public void ABodyThatSkippedTheLineButWasNotPaidIsPaidTwiceItsMaterialsOnTheNextStart()
    {
        string folder = GameSession.StartRegistered("Fabryka1b");
        // The body is marked as having skipped the rest of the line and is saved without being
        // paid. Its materials cost 1,500,000,000.
        var body = new SubassemblyData { skipRestOfStands = true, priceOfMaterials = 1500000000, carInformation = Production.Instance.GetCarInformation(0) };
        Subassemblies.Instance.data.subassemblies.Add(body);
        Subassemblies.Instance.Save();
        var money = Player.Instance.money;
        Simulation.Quit();

        GameSession.Start(folder, "Game");
        // On the next start the body is paid twice its materials: 2 × 1,500,000,000 =
        // 3,000,000,000. That is past int's 2,147,483,647, so the expected sum is built from a
        // long.
        Assert.Equal(money + (Big_Integer)3000000000L, Player.Instance.money);
        Assert.Empty(Subassemblies.Instance.data.subassemblies);
    }

    [Fact]
    public void OnTheWholeLineABodyGoesStandToStandThroughQualityControlAndParks()
    {
        GameSession.StartRegistered("Fabryka2");
        BuildWholeLine();
        // The crystal skips cost 3 for stand 1 and 10 for each of stands 2 to 5: 45 − 3 − 40 = 2.
        Assert.Equal(45 - 3 - 4 * 10, Player.Instance.crystals);
        Assert.True(ProductionController.Instance.data.allStandsWereBuilt);

        // Each stand is worked in turn. One body passes every stand, so each stand ends with one
        // unit produced.
        for (int number = 1; number <= 5; number++)
        {
            WorkOneBody(StandNumber(number));
            Assert.Equal(1, StandNumber(number).unitsProduced);
        }
        Assert.True(Simulation.RunUntil(() => Parking.Instance.parkingCars.Any(car => car.state == ParkingCarState.Parked), 60f));
        // The parked car counts once toward the BuildCar achievement.
        Assert.Equal(1, Achievements.Instance.data.achievements.First(achievement => achievement.type == AchievementType.BuildCar).amount);
        Assert.Empty(Simulation.Errors);
    }

    [Fact]
    public void BuildPanelShowsPriceAndTimeStaysDisabledWithoutMoneyAndAnAdCuts45Percent()
    {
        GameSession.StartRegistered("Fabryka3");
        var stand = StandNumber(1);
        // One below the 5000 price: the construct button stays disabled, and a forced tap on it
        // leaves the stand Available.
        Player.SetMoney(4999);
        Tap("Factory/Stand 1/createStandButton");
        Assert.Contains("Czas budowy [01m00s]", Texts(BuildPanel));
        Assert.Contains("Wybuduj 5K", Texts(BuildPanel + "/Construct button"));
        Assert.False(Simulation.Find(BuildPanel + "/Construct button").GetComponent<Button>().interactable);
        Simulation.Tap(BuildPanel + "/Construct button");
        Simulation.Run(0.5f);
        Assert.Equal(StandState.Available, stand.state);

        Player.SetMoney(5000);
        Tap(BuildPanel + "/Construct button", 0.5f);
        Assert.Equal(new Big_Integer(0), Player.Instance.money);
        // The ad cuts 45% off the one-minute build. Whether the cut applies to the whole 60 s or
        // to the 59.5 s left, the end falls near 33 s. That is after the 30.5 s checked here and
        // before the 3 s that follow.
        Tap(Timer("Stand 1", "Reduce by 45% button"), 30f);
        Assert.Equal(StandState.Building, stand.state);
        Simulation.Run(3f);
        Assert.True(stand.WasBuilt());
        Assert.Empty(Simulation.Errors);
    }

    [Fact]
    public void UpgradePanelShowsPriceAndTimeMoneyStartsItAnAdCutsItAndCrystalsSkipIt()
    {
        GameSession.StartRegistered("Fabryka4");
        Player.SetMoney(100000);
        // Building stand 1 takes 5000 of the 100000 and 3 crystals.
        BuildWithCrystals(1);
        var stand = StandNumber(1);
        Tap("Factory/Stand 1/upgradeButton");
        // The level 1 upgrade lasts 180 s and costs 1K, so 95000 − 1000 = 94000 once it starts.
        Assert.Contains("Czas modernizacji poziom 1: [03m00s]", Texts(UpgradePanel));
        Assert.Contains("Ulepsz 1K", Texts(UpgradePanel + "/Upgrade button"));

        Tap(UpgradePanel + "/Upgrade button", 0.5f);
        Assert.Equal(StandState.Upgrading, stand.state);
        Assert.Equal(new Big_Integer(94000), Player.Instance.money);
        // With the ad, 180 s × 0.55 = 99 s. At about 95.5 s the stand is still level 0, and 5 s
        // later it has reached level 1.
        Tap(Timer("Stand 1", "Reduce by 45% button"), 95f);
        Assert.Equal(0, stand.level);
        Simulation.Run(5f);
        Assert.Equal(1, stand.level);

        Tap("Factory/Stand 1/upgradeButton");
        // The level 2 upgrade lasts 504 s. Its price is 3000, as the drop from 94000 to 91000
        // shows, and the crystal skip costs 10, so 45 − 3 − 10 = 32 crystals remain.
        Assert.Contains("poziom 2: [08m24s]", Texts(UpgradePanel));
        Tap(UpgradePanel + "/Upgrade button", 0.5f);
        Tap(Timer("Stand 1", "Skip currency button"));
        Assert.Equal(2, stand.level);
        Assert.Equal(45 - 3 - 10, Player.Instance.crystals);
        Assert.Equal(new Big_Integer(91000), Player.Instance.money);
    }

    [Fact]
    public void AStandBreaksAtItsDurabilityAndTenRepairTapsMendIt()
    {
        GameSession.StartRegistered("Fabryka5");
        BuildWithCrystals(1);
        var stand = StandNumber(1);
        // The stand breaks when its units produced reach its durability of 20. Setting the count
        // to 19 means the next body breaks it.
        Assert.Equal(20, stand.durabilityMax);
        stand.data.unitsProduced = 19;

        WorkOneBody(stand);
        Simulation.Run(0.5f);
        Assert.Equal(StandState.Broken, stand.state);
        // Nine repair taps leave the stand Broken. The tenth mends it, resets the unit count to 0
        // and hides the repair button.
        for (int tap = 0; tap < 9; tap++)
        {
            Assert.True(Simulation.Tap("Factory/Stand 1/repairButton"));
        }
        Assert.Equal(StandState.Broken, stand.state);
        Assert.True(Simulation.Tap("Factory/Stand 1/repairButton"));
        Assert.Equal(0, stand.unitsProduced);
        Assert.False(Simulation.Find("Factory/Stand 1/repairButton").activeSelf);

        // The stand began with one unit of material, which the first body used up. The low quick
        // button restocks it so another body can come.
        Tap("Factory/Stand 1/Quick buttons/buttonLow");
        WorkOneBody(stand);
        Assert.Equal(1, stand.unitsProduced);
        Assert.Empty(Simulation.Errors);
    }

    [Fact]
    public void AHiredMaintenancePersonWalksToABrokenStandAndRepairsIt()
    {
        GameSession.StartRegistered("Fabryka6");
        // The maintenance person can be hired once the last stand is built.
        BuildWholeLine();
        // The maintenance person's row in the workers panel. It shows an Employ button when no one
        // is hired, and a Dismiss button when someone is.
        const string row = "Canvas/Panels/All workers/All workers(Clone)/Mask/Content/Maintenance person/";
        Tap("Canvas/Menu/Left menu/Human resources button");
        Tap(row + "No worker/Employ");
        Tap("Canvas/Panels/Recruitment department/Recruitment Department(Clone)/Workers/Worker 1/Employ");
        Assert.True(HumanResources.Instance.MaintenancePersonIsHired());
        var stand = StandNumber(1);
        // With 19 units produced, the next body makes 20 and breaks the stand. The hired person is
        // expected to reach it and repair it within 60 s.
        stand.data.unitsProduced = 19;

        WorkOneBody(stand);
        Assert.True(Simulation.RunUntil(() => stand.state == StandState.Broken, 5f));
        Assert.True(Simulation.RunUntil(() => stand.state != StandState.Broken, 60f));
        Assert.Equal(0, stand.unitsProduced);

        // Dismissed while walking in the office, then hired again while a stand needs repair.
        Simulation.Run(30f);
        Tap(row + "Worker employed/Buttons/Dismiss");
        // The dismissal goes through its panel's Advertisement button. Only after that does
        // MaintenancePersonIsHired turn false.
        Tap("Canvas/Panels/Dismiss/Dismissal panel(Clone)/Advertisement/Button");
        Assert.False(HumanResources.Instance.MaintenancePersonIsHired());
        stand.data.unitsProduced = 19;
        Tap(row + "No worker/Employ");
        Tap("Canvas/Panels/Recruitment department/Recruitment Department(Clone)/Workers/Worker 1/Employ");
        // The count returns to 0 only through a repair, so this waits for the newly hired person
        // to mend the stand.
        Assert.True(Simulation.RunUntil(() => stand.unitsProduced == 0, 60f));
        Assert.Empty(Simulation.Errors);
    }

    [Fact]
    public void AStandOutOfStockStopsAndAQuickButtonBuysMoreForMoneyButNotWithTooLittle()
    {
        GameSession.StartRegistered("Fabryka7");
        BuildWithCrystals(1);
        var stand = StandNumber(1);
        const string quick = "Factory/Stand 1/Quick buttons";
        // A newly built stand holds material for one body.
        Assert.Equal(1, Storehouse.Instance.GetMaterialsOnStand(1));

        WorkOneBody(stand);
        Assert.True(Simulation.RunUntil(() => Player.Instance.money > new Big_Integer(5000), 30f));
        Assert.Equal(0, Storehouse.Instance.GetMaterialsOnStand(1));
        Assert.Equal(StandState.NoMaterials, stand.state);
        Assert.Null(stand.subassembly);
        Assert.True(Simulation.Find(quick).activeSelf);
        // Once its material runs out, the stand stops in NoMaterials with no body, and the quick
        // buttons offer 1, 5 or 15 units.
        Assert.Equal("1|5|15", Texts(quick));

        // The medium button buys 5 units for 50 here. With 49 nothing is bought; with exactly 50
        // the purchase leaves 0 and hides the quick buttons.
        Player.SetMoney(49);
        Tap(quick + "/buttonMedium");
        Assert.Equal(0, Storehouse.Instance.GetMaterialsOnStand(1));
        Player.SetMoney(50);
        Tap(quick + "/buttonMedium");
        Assert.Equal(new Big_Integer(0), Player.Instance.money);
        Assert.False(Simulation.Find(quick).activeSelf);
        WorkOneBody(stand);
        Assert.Equal(2, stand.unitsProduced);
        // The next body uses one of the 5 units bought: 5 − 1 = 4 left, and the stand's second
        // unit produced.
        Assert.Equal(4, Storehouse.Instance.GetMaterialsOnStand(1));
    }

    [Fact]
    public void StorehouseUpgradeShowsPriceAndTimeMoneyStartsItAnAdCutsItCrystalsSkipItAndCapacityGrows()
    {
        var folder = GameSession.StartRegistered("Fabryka8");
        // The capacity of the last storehouse level is read on the first start and compared after
        // a restart.
        int maxCapacity = Storehouse.Instance.maxCapacity;
        Player.SetMoney(10000);
        Tap("Factory/Storehouse/upgradeButton");
        Assert.Contains("Czas modernizacji poziom 1: [02m00s]", Texts(StorehousePanel));
        Assert.Contains("Ulepsz 1K", Texts(StorehousePanel + "/Upgrade button"));

        Tap(StorehousePanel + "/Upgrade button", 0.5f);
        Assert.True(Storehouse.Instance.upgradingInProgress);
        Assert.Equal(new Big_Integer(9000), Player.Instance.money);
        // The level 1 upgrade lasts 120 s and costs 1K (10000 → 9000). With the ad, 120 × 0.55 =
        // 66 s: still level 0 at about 64.5 s, and level 1 at about 66.5 s.
        Tap(Timer("Storehouse", "Reduce by 45% button"), 64f);
        Assert.Equal(0, Storehouse.Instance.level);
        Simulation.Run(2f);
        Assert.Equal(1, Storehouse.Instance.level);
        // Capacity is 60 at level 1 and 70 at level 2, the second level being skipped for 10
        // crystals.
        Assert.Equal(60, Storehouse.Instance.capacity);

        Tap("Factory/Storehouse/upgradeButton");
        Tap(StorehousePanel + "/Upgrade button", 0.5f);
        Tap(Timer("Storehouse", "Skip currency button"));
        Assert.Equal(2, Storehouse.Instance.level);
        Assert.Equal(70, Storehouse.Instance.capacity);
        Assert.Equal(45 - 10, Player.Instance.crystals);
        Assert.Empty(Simulation.Errors);

        // The largest capacity, of the last level, is the same after a restart.
        Simulation.Quit();
        GameSession.Start(folder, "Game");
        Assert.Equal(maxCapacity, Storehouse.Instance.maxCapacity);
    }

    [Fact]
    public void ParkingUpgradeAddsEightSpotsAndItsPanelBarIsTheSameAfterARestart()
    {
        var folder = GameSession.StartRegistered("Fabryka9");
        Tap("Factory/Parking/upgradeButton");
        Assert.Contains("Czas modernizacji poziom 1: [02m00s]", Texts(ParkingPanel));
        // The panel shows that the upgrade adds 8 spots. The 10 starting spots become 18 after the
        // crystal skip.
        Assert.Contains("+8", Texts(ParkingPanel));
        Tap(ParkingPanel + "/Upgrade button", 0.5f);
        Tap(Timer("Parking", "Skip currency button"));
        Assert.Equal(18, Parking.Instance.parkingSpotsNumber);
        Assert.Equal(45 - 10, Player.Instance.crystals);

        Tap("Factory/Parking/upgradeButton");
        // The progress bar is read from the panel for the next level, before the restart and again
        // after it.
        float bar = Simulation.Find(ParkingPanel + "/Progressbar").GetComponent<Slider>().value;
        Simulation.Quit();
        GameSession.Start(folder, "Game");
        Tap("Factory/Parking/upgradeButton");
        Assert.Equal(bar, Simulation.Find(ParkingPanel + "/Progressbar").GetComponent<Slider>().value);
    }

    [Fact]
    public void TheSameStorehouseAndParkingUpgradeIsSkippedForTheSameCrystals()
    {
        GameSession.StartRegistered("Fabryka13");
        Player.SetMoney(1000000000000);
        Player.SetCrystals(50);
        // Both buildings are set to level 29, so the two rounds upgrade them to 30 and then to 31.
        Storehouse.Instance.data.level = 29;
        Parking.Instance.data.level = 29;
        // Level 30 is the last one at 10 crystals, 31 the first at 15.
        foreach (var skip in new[] { "Pomiń 10", "Pomiń 15" })
        {
            Tap("Factory/Storehouse/upgradeButton");
            Tap(StorehousePanel + "/Upgrade button", 0.5f);
            Tap("Factory/Parking/upgradeButton");
            Tap(ParkingPanel + "/Upgrade button", 0.5f);
            // "Pomiń 10" is eight characters long, so [..8] compares only the skip price at the
            // start of each button's text.
            Assert.Equal((skip, skip), (Texts(Timer("Storehouse", "Skip currency button"))[..8], Texts(Timer("Parking", "Skip currency button"))[..8]));
            Tap(Timer("Storehouse", "Skip currency button"));
            Tap(Timer("Parking", "Skip currency button"));
        }
        // Two skips at 10 and two at 15 use exactly the 50 crystals set above: 50 − 20 − 30 = 0.
        Assert.Equal((31, 31, 0L), (Storehouse.Instance.level, Parking.Instance.level, Player.Instance.crystals));
        Assert.Empty(Simulation.Errors);
    }

    [Fact]
    public void ParkedCarsAreSoldOnTheTimerAndBarTapsSpeedItUpBuildTheComboAndPay()
    {
        GameSession.StartRegistered("Fabryka10");
        BuildWholeLine();
        for (int number = 1; number <= 5; number++)
        {
            WorkOneBody(StandNumber(number));
        }
        // The car's price is read once it is being sold, because the payments below are computed
        // from it.
        Assert.True(Simulation.RunUntil(() => CarSeller.Instance.isCurrentlySellingCar, 60f));
        var car = CarSeller.Instance.CarToSell;
        long price = car.price;
        // The stand taps filled the combo; a minute without taps empties it.
        double offset = Player.serverTimeOffsetInSeconds;
        Player.serverTimeOffsetInSeconds += 61;
        Simulation.Run(0.2f);
        Player.serverTimeOffsetInSeconds = offset;
        // With the combo emptied, its multiplier is back at 1.
        Assert.Equal(1f, Combo.Instance.GetMultiplier());

        var money = Player.Instance.money;
        Assert.True(Simulation.Tap("Factory/Parking/Parking progressbar"));
        // A tap pays 1% of the car's price, with the combo.
        Assert.Equal(money + (Big_Integer)(long)System.Math.Round(price * 1.05 * 0.01), Player.Instance.money);
        for (int tap = 1; tap < 20; tap++)
        {
            Simulation.Tap("Factory/Parking/Parking progressbar");
        }
        // Twenty taps at 0.05 each bring the multiplier to 1 + 20 × 0.05 = 2.
        Assert.Equal(2f, Combo.Instance.GetMultiplier());
        money = Player.Instance.money;
        // 30 s to sell, each tap takes 3% off: 20 taps make it 12 s.
        Assert.True(Simulation.RunUntil(() => car.isMovingAway, 12.5f));
        // The sale pays twice the price, in step with the multiplier of 2 reached above.
        Assert.Equal(money + (Big_Integer)(price * 2), Player.Instance.money);
        // It drives out past waypoints it took on its way in: each lets a car on 0.1 s (real clock) after the last.
        Assert.True(Simulation.RunUntil(() => Parking.Instance.parkingCars.Count == 0, 600f));
        Assert.Empty(Simulation.Errors);
    }

    [Fact]
    public void WithEveryExternalSpotTakenAndOneCarLeavingANewCarParksUnderground()
    {
        string folder = GameSession.StartRegistered("Fabryka10b");
        for (int spot = 1; spot <= 10; spot++)
        {
            // Ten cars fill spots 01 to 10, the ten external spots of an unupgraded parking. They
            // are saved and loaded by a restart.
            Parking.Instance.data.parkingCars.Add(new ParkingCarData { id = 100 + spot, parkingSpotId = "parkingSpot" + spot.ToString("00"), state = ParkingCarState.Parked, sellingTime = 600 });
        }
        Player.Instance.SaveParking(Parking.Instance.data);
        Simulation.Quit();
        GameSession.Start(folder, "Game");
        // Selling the first car leaves its spot to the first new car. The second new car finds
        // every external spot taken and has to go underground.
        CarSeller.Instance.SellCar(Parking.Instance.parkingCars[0]);
        // The first new car takes the leaving car's spot; the next finds every external spot taken.
        var body = new SubassemblyData { carInformation = Production.Instance.GetCarInformation(0) };
        Parking.Instance.CreateParkingCar(body);
        Parking.Instance.CreateParkingCar(body);
        var car = Parking.Instance.parkingCars.Last();
        Assert.True(car.parkingSpot.isUndergroundParkingSpot);
        Assert.True(Simulation.RunUntil(() => car.state == ParkingCarState.Parked, 60f));
        Assert.Empty(Simulation.Errors);
    }

    [Fact]
    public void WithTheDoubleTapKiteOneTapCountsTwice()
    {
        GameSession.StartRegistered("Fabryka11");
        BuildWithCrystals(1);
        try
        {
            // The kite doubles each tap's power, so a body done in 10 taps takes 5.
            PowerupBonuses.Instance.ActivateKiteBonus(Simulation.Find("Powerups/Kites/Kite HigherTapPower").GetComponent<KitePowerup>());
            Assert.Equal(5, WorkOneBody(StandNumber(1)));
        }
        finally
        {
            // The flag is static and outlives the test. The finally block clears it even when an
            // assertion fails, so later tests do not inherit double taps.
            KitePowerup.higherTapPowerPowerupIsOn = false;
        }
    }

    [Fact]
    public void EraMovesOnOnlyWhenEveryStandAndTheStorehouseReachTheirLevels()
    {
        GameSession.StartRegistered("Fabryka12");
        BuildWholeLine();
        Assert.Equal(1, Era.Instance.GetEra());
        for (int number = 1; number <= 5; number++)
        {
            // Stand 1 is left one level short of the others, and the storehouse is at 8, so the
            // era cannot move yet.
            StandNumber(number).data.level = number == 1 ? 3 : 4;
        }
        Storehouse.Instance.data.level = 8;

        Tap("Factory/Stand 1/upgradeButton");
        Tap(UpgradePanel + "/Upgrade button", 0.5f);
        // Three ad cuts leave 0.55³ ≈ 17% of the upgrade time, which the three 3 s runs see
        // through to level 4.
        for (int ad = 0; ad < 3; ad++)
        {
            Tap(Timer("Stand 1", "Reduce by 45% button"), 3f);
        }
        Assert.Equal(4, StandNumber(1).level);
        // Every stand is now at 4, but the era stays 1 while the storehouse is at 8. Only the
        // storehouse reaching 9 moves it to era 2.
        Assert.Equal(1, Era.Instance.GetEra());

        Tap("Factory/Storehouse/upgradeButton");
        Tap(StorehousePanel + "/Upgrade button", 0.5f);
        for (int ad = 0; ad < 3; ad++)
        {
            Tap(Timer("Storehouse", "Reduce by 45% button"), 3f);
        }
        Assert.Equal(9, Storehouse.Instance.level);
        Assert.Equal(2, Era.Instance.GetEra());
    }
}
