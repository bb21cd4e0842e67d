/*
 * Exercises the factory's staff and research through the UI: hiring, replacing, training and
 * dismissing workers on stand 1, wages, the maintenance person, achievements, scientists' car
 * research, car upgrades and the research eras. StartWithStand1 registers a player, skips the
 * tutorial and builds stand 1 at once by paying crystals. HireOnStand1 opens the recruitment list
 * from the staff panel and returns the worker HumanResources reports for the stand, or null when
 * the hire fails. Several tests write shared static state (server time offset, culture, the worker
 * id counter, the roe powerup flag) and put it back in finally, so later tests start clean.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class WorkersTests
{
    const string Menu = "Canvas/Menu/Left menu/";
    const string Staff = "Canvas/Panels/All workers/All workers(Clone)/";
    const string Stand1Row = Staff + "Mask/Content/Stand 1/";
    const string Recruitment = "Canvas/Panels/Recruitment department/Recruitment Department(Clone)/";
    const string TrainingView = "Canvas/Panels/Training/Training panel(Clone)/";
    const string Cars = "Canvas/Panels/Production/All cars(Clone)/";
    const string CarUpgrades = "Canvas/Panels/Production/Upgrades of car(Clone)/";
    const string Research = "Canvas/Panels/Quick upgrades/Panel container(Clone)/";
    const string Era1 = Research + "Mask/Content/Era container 5 upgrades(Clone)/";
    const string Lab = "Canvas/Panels/Scientists/Panel container(Clone)/";

    /// <summary>
    /// Looks stand 1 up again on each use, so the current object is found after a restart or
    /// rebuild. First throws if no stand numbered 1 exists.
    /// </summary>
    static Stand Stand1 => Object.FindObjectsOfType<Stand>().First(stand => stand.number == 1);

    /// <summary>A new player who skips the tutorial and builds stand 1, skipping its time for crystals.</summary>
    static string StartWithStand1(string nick)
    {
        string folder = GameSession.StartRegistered(nick);
        Tap("Canvas/Tutorial/Skip button");
        Tap("Factory/Stand 1/createStandButton");
        Tap("Canvas/Panels/Build or upgrade stand/Build stand(Clone)/Construct button");
        // Skipping the build timer with crystals makes stand 1 usable at once instead of after its
        // build time.
        Tap("Factory/Stand 1/timer/Build or upgrade timer(Clone)/Skip currency button");
        return folder;
    }

    static void Tap(string path)
    {
        Assert.True(Simulation.Tap(path), path);
        Simulation.Run(1f);
    }

    /// <summary>Opens stand 1's recruitment list from the staff panel and hires candidate n (4 asks for crystals).</summary>
    static Worker HireOnStand1(int candidate = 1)
    {
        // Opens the staff panel only when it is not already showing, so the helper also works when
        // called while the panel is open.
        if (!PanelManager.Instance.IsPanelVisible(Panel.AllWorkers))
        {
            Tap(Menu + "Human resources button");
        }
        Tap(Stand1Row + "No worker/Employ");
        Tap(Recruitment + "Workers/Worker " + candidate + "/Employ");
        // Returns null when the hire did not go through, as when the candidate asks for more
        // crystals than the player has.
        return HumanResources.Instance.WorkerWasEmployedOnStand(Stand1.standName);
    }

    [Fact]
    public void HiredWorkerIsListedAndRunsStandOneByHimself()
    {
        StartWithStand1("Work18");
        // Hired while a body is at the stand, he works it at his own pace only.
        Assert.True(Simulation.RunUntil(() => Stand1.subassembly != null, 30f));
        Tap(Menu + "Human resources button");
        Tap(Stand1Row + "No worker/Employ");
        var offer = Simulation.Texts(Recruitment);
        // Four candidates are offered, each with a wage line, and one of them is hired for 30
        // crystals.
        Assert.Equal(4, offer.Count(text => text.StartsWith("Pensja:")));
        Assert.Contains("Zatrudnij 30 <sprite name=\"Currency\">", offer);

        Tap(Recruitment + "Workers/Worker 1/Employ");

        Worker worker = Stand1.worker;
        Assert.NotNull(worker);
        Assert.Contains(worker.name, Simulation.Texts(Stand1Row + "Worker employed"));
        Assert.True(Simulation.RunUntil(() => Stand1.productionTaps >= 1, 30f));
        Simulation.Run(15f);
        // Once the worker has made his first tap, 15 more seconds give about six taps, which is
        // his own pace with no taps from the player.
        Assert.InRange(Stand1.productionTaps, 5.5f, 6.5f);
        Tap(Staff + "Explanation of perks");
        Assert.True(PanelManager.Instance.IsPanelVisible(Panel.ExplanationOfPerks));
        // The perks explanation gives the caps for accuracy (20) and speed (10).
        Assert.Contains(Simulation.Texts("Canvas/Panels/Explanation of perks"), text => text.StartsWith("- Dokładność do 20\n- Szybkość do 10"));
        Assert.Empty(Simulation.Errors);
    }

    [Fact]
    public void WithTheFasterProductionRoeAWorkerTapsAFifthSooner()
    {
        StartWithStand1("Work19");
        HireOnStand1();
        Assert.True(Simulation.RunUntil(() => Stand1.productionTaps >= 1, 30f));
        float start = Time.time;
        // Measures the time for two taps at normal pace, then the time for the next two with the
        // roe bonus. A ratio near 0.8 (0.75 to 0.85) is the fifth sooner.
        Assert.True(Simulation.RunUntil(() => Stand1.productionTaps >= 3, 30f));
        float without = Time.time - start;
        try
        {
            PowerupBonuses.Instance.ActivateRoeBonus(Simulation.Find("Powerups/Roes/Roe FasterCarsProduction").GetComponent<RoePowerup>());
            start = Time.time;
            Assert.True(Simulation.RunUntil(() => Stand1.productionTaps >= 5, 30f));
            Assert.InRange((Time.time - start) / without, 0.75f, 0.85f);
        }
        finally
        {
            // The bonus flag is static, so it is cleared even when an assert fails.
            RoePowerup.fasterCarsProductionPowerupIsOn = false;
        }
    }

    [Fact]
    public void RecruitmentListIsReplacedOnItsTimeByAnAdOrForFiveCrystals()
    {
        StartWithStand1("Work18b");
        Tap(Menu + "Human resources button");
        Tap(Stand1Row + "No worker/Employ");
        var offered = HumanResources.Instance.GetWorkersForStand();

        Tap(Recruitment + "Replace workers advertisement");
        var afterAd = HumanResources.Instance.GetWorkersForStand();
        // Watching the ad replaces every offered candidate: the new list shares no one with the
        // old list.
        Assert.Empty(afterAd.Intersect(offered));
        Assert.Contains(afterAd[0].name, Simulation.Texts(Recruitment + "Workers/Worker 1"));

        long crystals = Player.Instance.crystals;
        Tap(Recruitment + "Replace workers currency");
        var afterPaying = HumanResources.Instance.GetWorkersForStand();
        // Replacing for crystals costs 5 and again gives a wholly new list.
        Assert.Equal(crystals - 5, Player.Instance.crystals);
        Assert.Empty(afterPaying.Intersect(afterAd));

        // Moves the next free replacement three seconds ahead. Until then, reopening the list
        // shows the same candidates; after it, four new ones.
        HumanResources.data.timeWhenNewWorkerOffersWillAppear = System.DateTime.UtcNow.AddSeconds(3);
        Tap("Canvas/Panels/Recruitment department/Large(Clone)/Close button");
        Tap(Stand1Row + "No worker/Employ");
        Assert.Equal(afterPaying, HumanResources.Instance.GetWorkersForStand());
        Simulation.Run(3f);
        Assert.Empty(HumanResources.Instance.GetWorkersForStand().Intersect(afterPaying));
        Assert.Equal(4, HumanResources.Instance.GetWorkersForStand().Count);
    }

    [Fact]
    public void CandidateAskingForCrystalsIsRefusedWithTooFewAndComesWithFiveTrainings()
    {
        StartWithStand1("Work18c");
        Player.SetCrystals(29);

        // Candidate 4 asks for 30 crystals. With 29 the hire fails, no crystals are taken and the
        // crystal shop opens instead.
        Assert.Null(HireOnStand1(4));
        Assert.Equal(29, Player.Instance.crystals);
        Assert.True(PanelManager.Instance.IsPanelVisible(Panel.BuyingCrystals));

        Player.SetCrystals(30);
        Tap(Recruitment + "Workers/Worker 4/Employ");
        Worker worker = Stand1.worker;
        // With exactly 30 the hire takes everything, leaving 0, and brings an Outstanding worker
        // with five trainings.
        Assert.Equal(0, Player.Instance.crystals);
        Assert.Equal(Perks.Outstanding, worker.Perk);
        Assert.Equal(5, worker.availableTraining);
    }

    [Fact]
    public void DismissingCostsThreeTimesTheWagesOrAnAd()
    {
        StartWithStand1("Work18d");
        Worker worker = HireOnStand1();
        Big_Integer money = Player.Instance.money;
        // The dismissal fee is three times the wage. The panel shows it and paying takes it from
        // the money.
        ulong fee = (ulong)worker.Wages() * 3;

        Tap(Stand1Row + "Worker employed/Buttons/Dismiss");
        Assert.Contains(fee + " <sprite name=\"Money\">", Simulation.Texts("Canvas/Panels/Dismiss"));
        Tap("Canvas/Panels/Dismiss/Dismissal panel(Clone)/Pay/Button");
        Assert.Equal(money - fee, Player.Instance.money);
        Assert.Null(Stand1.worker);
        Assert.True(Simulation.Find(Stand1Row + "No worker").activeInHierarchy);

        HireOnStand1();
        Tap(Stand1Row + "Worker employed/Buttons/Dismiss");
        // Dismissing by ad costs no money, leaves no one employed and brings the Fire
        // achievement's count to 2 for the two dismissals.
        Tap("Canvas/Panels/Dismiss/Dismissal panel(Clone)/Advertisement/Button");
        Assert.Equal(money - fee, Player.Instance.money);
        Assert.Empty(HumanResources.data.employedWorkers);
        Assert.Equal(2, Achievements.Instance.data.achievements.First(achievement => achievement.type == AchievementType.Fire).amount);
    }

    [Fact]
    public void WagesArePaidForEachShiftOnTheGameClock()
    {
        StartWithStand1("Work18e");
        Worker worker = HireOnStand1();
        Player.SetMoney(5000);
        // Sixteen seconds of play with the game clock unchanged pays no wages.
        Simulation.Run(16f);
        Assert.Equal(new Big_Integer(5000), Player.Instance.money);

        // Advancing the player's game clock by 16 hours makes the next updates pay two wages,
        // which are deducted from money and added to alreadyPaidWages.
        Player.Instance.dateTime = Player.Instance.dateTime.AddHours(16);
        Simulation.Run(16f);

        Assert.Equal(new Big_Integer(5000 - 2 * worker.Wages()), Player.Instance.money);
        Assert.Equal((ulong)(2 * worker.Wages()), HumanResources.data.alreadyPaidWages);
    }

    [Fact]
    public void TrainingTakesItsTimeAndRaisesWhatItPromised()
    {
        StartWithStand1("Work18f");
        Worker worker = HireOnStand1();
        var before = worker.characteristics;
        int wages = worker.Wages();
        Tap(Stand1Row + "Worker employed/Buttons/Training");
        Tap(TrainingView + "Training not in progress/Train");
        var promised = worker.trainingInformation.trainingEffects;
        float taps = Stand1.productionTaps;

        // At 590 seconds the worker is still training and the stand makes no taps; by 600 seconds
        // the training is over.
        Simulation.Run(590f);
        Assert.True(worker.trains);
        Assert.Equal(taps, Stand1.productionTaps);
        Simulation.Run(10f);

        Assert.False(worker.trains);
        // Each stat goes up by one only if the training promised it, and the wage rises exactly
        // when promised. The single available training is then used up.
        Assert.Equal(before.accuracy + (promised.willAccuracyIncrease ? 1 : 0), worker.characteristics.accuracy);
        Assert.Equal(before.speed + (promised.willSpeedIncrease ? 1 : 0), worker.characteristics.speed);
        Assert.Equal(before.strength + (promised.willStrengthIncrease ? 1 : 0), worker.characteristics.strength);
        Assert.Equal(promised.willWagesIncrease, worker.Wages() > wages);
        Assert.Equal(0, worker.availableTraining);
        Simulation.Run(5f);
        // Production resumes once the training ends.
        Assert.True(Stand1.productionTaps > taps);
    }

    [Fact]
    public void TrainingIsSkippedForCrystalsOrByAnAd()
    {
        StartWithStand1("Work18g");
        Worker worker = HireOnStand1();
        long crystals = Player.Instance.crystals;
        Tap(Stand1Row + "Worker employed/Buttons/Training");
        Tap(TrainingView + "Training not in progress/Train");
        Assert.Contains("2 <sprite name=\"Currency\">", Simulation.Texts(TrainingView + "Training in progress/Currency"));

        // Skipping the running training costs 2 crystals and ends it at once.
        Tap(TrainingView + "Training in progress/Currency");
        Assert.False(worker.trains);
        Assert.Equal(crystals - 2, Player.Instance.crystals);

        Tap("Canvas/Panels/Training/Large(Clone)/Close button");
        Tap(Staff + "BuyTrainingPointsButton");
        // Buying training points costs 20 more, 22 in all, and allows a second training, which is
        // ended by an ad at no cost.
        Assert.Equal(crystals - 22, Player.Instance.crystals);
        Tap(Stand1Row + "Worker employed/Buttons/Training");
        Tap(TrainingView + "Training not in progress/Train");
        Tap(TrainingView + "Training in progress/Watch ad");

        Assert.False(worker.trains);
        Assert.Equal(2, worker.trainingInformation.amountOfTrainingCompleted);
        Assert.Equal(crystals - 22, Player.Instance.crystals);
    }

    [Fact]
    public void MaintenancePersonIsHiredOnceTheLastStandIsBuilt()
    {
        GameSession.StartRegistered("Work18i");
        Tap("Canvas/Tutorial/Skip button");
        Player.SetMoney(1000000);
        Player.SetCrystals(1000);
        const string row = Staff + "Mask/Content/Maintenance person/";
        Tap(Menu + "Human resources button");
        // The maintenance person cannot be hired before all five stands are built.
        Assert.False(Simulation.Find(row + "No worker/Employ").GetComponent<UnityEngine.UI.Button>().interactable);
        Tap("Canvas/Panels/All workers/Large(Clone)/Close button");
        // Builds stands 1 to 5 in order, skipping each build timer with crystals; the 1000
        // crystals and 1000000 money set above pay for this.
        for (int n = 1; n <= 5; n++)
        {
            Tap("Factory/Stand " + n + "/createStandButton");
            Tap("Canvas/Panels/Build or upgrade stand/Build stand(Clone)/Construct button");
            Tap("Factory/Stand " + n + "/timer/Build or upgrade timer(Clone)/Skip currency button");
        }

        Tap(Menu + "Human resources button");
        Tap(row + "No worker/Employ");
        Assert.Contains("Konserwator", Simulation.Texts(Recruitment + "Title"));
        Tap(Recruitment + "Workers/Worker 1/Employ");

        Assert.True(HumanResources.Instance.MaintenancePersonIsHired());
        Assert.NotNull(Simulation.Find("Factory/Maintenance person/Maintenance person animation(Clone)"));
        // Unlike stand workers, the maintenance person has no training button.
        Assert.Null(Simulation.Find(row + "Worker employed/Buttons/Training"));
        Assert.Empty(Simulation.Errors);
    }

    [Fact]
    public void WorkersHiredInALaterSessionGetNewIds()
    {
        // lastWorkerId is a private static counter. Its value is saved and restored in finally so
        // other tests keep their ids.
        var counter = typeof(Worker).GetField("lastWorkerId", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
        int left = (int)counter.GetValue(null);
        try
        {
            // Each session is a new process: the counter starts from 0.
            counter.SetValue(null, 0);
            string folder = StartWithStand1("Work18j");
            int first = HireOnStand1().id;
            Tap("Canvas/Panels/All workers/Large(Clone)/Close button");
            Simulation.Quit();
            // Reset again before the restart, as a new process would have it, while the save still
            // holds the first session's worker with his id.
            counter.SetValue(null, 0);
            GameSession.Start(folder, "Game");
            Tap(Menu + "Human resources button");
            Tap(Stand1Row + "Worker employed/Buttons/Dismiss");
            Tap("Canvas/Panels/Dismiss/Dismissal panel(Clone)/Advertisement/Button");
            Tap(Stand1Row + "No worker/Employ");

            // The candidate who fills the hired one's place is new in this session.
            int newcomer = HumanResources.Instance.GetWorkersForStand().Last().id;
            Assert.NotEqual(first, newcomer);
            Assert.DoesNotContain(newcomer, HumanResources.data.workersForWhomFlashAnimationWasShown);
        }
        finally
        {
            counter.SetValue(null, left);
        }
    }

    [Fact]
    public void AchievementRewardIsCollectedOnceAtEachLevel()
    {
        StartWithStand1("Work18k");
        HireOnStand1(4);
        Tap(Stand1Row + "Worker employed/Buttons/Training");
        // Five trainings, each ended by an ad, fill the BoostTrainings achievement so its reward
        // can be collected.
        for (int i = 0; i < 5; i++)
        {
            Tap(TrainingView + "Training not in progress/Train");
            Tap(TrainingView + "Training in progress/Watch ad");
        }
        Achievement trainings = Achievements.Instance.data.achievements.First(achievement => achievement.type == AchievementType.BoostTrainings);
        Assert.True(trainings.rewardCanBeCollected);
        long crystals = Player.Instance.crystals;

        Tap("Canvas/Panels/Training/Large(Clone)/Close button");
        Tap("Canvas/Menu/Right menu/Achievements button");
        var collect = trainings.container.transform.Find("Collect").GetComponent<UnityEngine.UI.Button>();
        // Invoking Collect twice gives the reward of 5 crystals only once; the achievement moves
        // to level 1 with its progress at 0 of 15.
        collect.onClick.Invoke();
        collect.onClick.Invoke();

        Assert.Equal(crystals + 5, Player.Instance.crystals);
        Assert.Equal(1, trainings.level);
        Assert.Equal(0, trainings.amount);
        Assert.Equal("0/15", trainings.GetDescriptionOfProgress());
    }

    [Fact]
    public void ScientistsResearchTheNextCarWhichTheLineThenBuilds()
    {
        StartWithStand1("Cars16");
        Tap(Menu + "Production button");
        // At the start car 0 is in production, car 1 (Sedan) is being unlocked and car 2
        // (Hatchback) is available for development.
        Assert.Contains("Produkowany", Simulation.Texts(Cars + "Mask/Content/Car 0"));
        Assert.Contains("Odblokowywanie samochodu: Sedan", Simulation.Texts(Cars + "Mask/Content/Car 1"));
        Assert.Contains("Typ: Hatchback", Simulation.Texts(Cars + "Mask/Content/Car 2/Development available"));

        Tap(Cars + "Scientists button");
        Tap(Lab + "Hire scientist");
        Tap(Lab + "Reduce time");
        // Hiring a scientist and reducing his time leave 2000 money and 35 crystals; the lab shows
        // his speed in green.
        Assert.Equal(new Big_Integer(2000), Player.Instance.money);
        Assert.Equal(35, Player.Instance.crystals);
        Assert.Contains("Szybkość: <color=#8AD12FFF>2<sprite name=\"Navy blue bottle\">/ 6.8s</color>", Simulation.Texts(Lab));

        // The research has gone on for a while: 10 points are left.
        Scientists.Instance.data.points = 170;
        Simulation.Run(30f);
        Assert.False(Production.Instance.WasCarDeveloped(1));
        Assert.True(Simulation.RunUntil(() => Production.Instance.WasCarDeveloped(1), 10f));

        // A newly developed car becomes the one in production: car 1 is marked as produced and car
        // 0 can be chosen again.
        Assert.Equal(1, Production.Instance.currentlyManufacturedCar.id);
        Tap("Canvas/Panels/Scientists/Large(Clone)/Close button");
        Tap(Menu + "Production button");
        Assert.Contains("Produkowany", Simulation.Texts(Cars + "Mask/Content/Car 1"));
        Assert.Contains("Produkuj", Simulation.Texts(Cars + "Mask/Content/Car 0"));
        Assert.Contains("Odblokowywanie samochodu: Hatchback", Simulation.Texts(Cars + "Mask/Content/Car 2"));
        Assert.Empty(Simulation.Errors);
    }

    [Fact]
    public void SwitchingTheProducedCarChangesTheNextCarBodyAndItsPrice()
    {
        StartWithStand1("Cars16b");
        Assert.True(Simulation.RunUntil(() => Stand1.subassembly != null, 30f));
        Assert.Equal(0, Stand1.subassembly.data.carInformation.id);
        // 179 is one point short of the 180 needed, so car 1 is developed within the next cycle.
        Scientists.Instance.data.points = 179;
        Assert.True(Simulation.RunUntil(() => Production.Instance.WasCarDeveloped(1), 10f));

        Tap(Menu + "Production button");
        // Tapping Manufactured on the car already produced changes nothing; tapping it on car 1
        // switches production.
        Tap(Cars + "Mask/Content/Car 0/Developed/Buttons/Manufactured");
        Assert.Equal(0, Production.Instance.currentlyManufacturedCar.id);
        Tap(Cars + "Mask/Content/Car 1/Developed/Buttons/Manufactured");
        Assert.Contains("Produkowany", Simulation.Texts(Cars + "Mask/Content/Car 1"));
        Tap("Canvas/Panels/Production/Large(Clone)/Close button");
        // Ten quick taps at 0.2-second intervals finish the car 0 body already on the stand, so
        // the next body follows the new choice.
        for (int i = 0; i < 10; i++)
        {
            Simulation.Tap("Factory/Stand 1/workButton");
            Simulation.Run(0.2f);
        }
        // Car 1 takes two of stand 1's raw material, which the quick button buys.
        Tap("Factory/Stand 1/Quick buttons/buttonLow");
        Assert.True(Simulation.RunUntil(() => Stand1.subassembly != null && Stand1.subassembly.data.carInformation.id == 1, 30f));
        // The body on the stand is now car 1, whose lowest price is above car 0's.
        Assert.True(Stand1.subassembly.data.carInformation.MinPrice() > Production.Instance.cars[0].MinPrice());
    }

    [Fact]
    public void CarUpgradesAreBoughtWithMoneyOrCrystals()
    {
        StartWithStand1("Cars16c");
        Player.SetMoney(10000);
        CarInformation compact = Production.Instance.cars[0];
        long minPrice = compact.MinPrice(), maxPrice = compact.MaxPrice();
        Tap(Menu + "Production button");
        Tap(Cars + "Mask/Content/Car 0/Developed/Buttons/Upgrades");
        Assert.Contains("7.5K<sprite name=\"Money\">", Simulation.Texts(CarUpgrades + "Car value"));

        Tap(CarUpgrades + "Car value/Upgrade");
        // The car value upgrade costs 7.5K, so 10000 leaves 2500. The maximum price grows by 5%,
        // rounded to a whole number with Convert.ToInt64.
        Assert.Equal(new Big_Integer(2500), Player.Instance.money);
        Assert.Equal(1, compact.carValueLevel);
        Assert.Equal(System.Convert.ToInt64(maxPrice * 1.05), compact.MaxPrice());
        Assert.Contains("+5%", Simulation.Texts(CarUpgrades + "Car value"));

        Tap(CarUpgrades + "Sell price/Upgrade");
        // The sell price upgrade is paid in crystals, leaving 37, and raises the lowest price.
        Assert.Equal(37, Player.Instance.crystals);
        Assert.Equal(1, compact.sellPriceLevel);
        Assert.True(compact.MinPrice() > minPrice);
    }

    [Fact]
    public void ResearchUpgradeRaisesItsLevelAndEffectAndFillsThePiggyBank()
    {
        GameSession.StartRegistered("Research17");
        Tap("Canvas/Tutorial/Skip button");
        Tap(Menu + "Quick upgrades button");
        Assert.Contains("Badania", Simulation.Texts("Canvas/Panels/Quick upgrades"));
        // Upgrade 1 costs 500 money at first. After one purchase, money is 10000 - 500 = 9500, the
        // income multiplier is 1.01 and the price rises to 600.
        Assert.Contains("UPGRADE\n500 <sprite name=\"Money\">", Simulation.Texts(Era1 + "Upgrade 1"));
        // The piggy bank button is locked while the bank is empty.
        Assert.False(Simulation.Find(Research + "piggybank").GetComponent<UnityEngine.UI.Button>().interactable);

        Tap(Era1 + "Upgrade 1/Buy");
        Assert.Equal(new Big_Integer(9500), Player.Instance.money);
        Assert.Equal(1.01f, QuickUpgrades.Instance.GetUpgrade(QuickUpgradeType.IncomeMultiplier), 4);
        Assert.Contains("UPGRADE\n600 <sprite name=\"Money\">", Simulation.Texts(Era1 + "Upgrade 1"));
        Tap(Era1 + "Upgrade 5/Buy");
        // Upgrade 5 costs one crystal, 45 to 44, and raises the multiplier by another 0.01.
        Assert.Equal(44, Player.Instance.crystals);
        Assert.Equal(1.02f, QuickUpgrades.Instance.GetUpgrade(QuickUpgradeType.IncomeMultiplier), 4);
        // A crystal purchase has no flying crystal: the counter follows it at once.
        Tap(Era1 + "Upgrade 5/Buy");
        // One money purchase and two crystal purchases have put three crystals in the piggy bank,
        // which now opens.
        Assert.Contains("3 <sprite name=\"Currency\">", Simulation.Texts(Research + "piggybankText"));
        Tap(Research + "piggybank");
        Assert.True(PanelManager.Instance.IsPanelVisible(Panel.PiggyBank));
    }

    [Fact]
    public void OnAPolishDeviceResearchReadsItsDotDecimalValues()
    {
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("pl-PL");
        try
        {
            GameSession.StartRegistered("Research17c");
            // Under pl-PL, where the decimal separator is a comma, the catalogue's dot values must
            // still read as 0.1 and -1.5.
            Assert.Equal(0.1f, QuickUpgrades.Instance.GetUpgradeData(1).feature);
            Assert.Equal(-1.5f, QuickUpgrades.Instance.GetUpgradeData(20).feature);
        }
        finally
        {
            // The previous culture is put back so later tests parse as before.
            System.Globalization.CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void ASaveOfAnotherResearchCatalogueKeepsEachLevelOnItsUpgrade()
    {
        string folder = GameSession.StartRegistered("Research17d");
        Tap("Canvas/Tutorial/Skip button");
        Tap(Menu + "Quick upgrades button");
        Tap(Era1 + "Upgrade 1/Buy");
        Tap(Era1 + "Upgrade 1/Buy");
        Tap(Era1 + "Upgrade 3/Buy");

        // A save from a catalogue one upgrade shorter is rebuilt on the next start.
        Player.Instance.quickUpgradesData.upgrades.RemoveAt(55);
        Player.Instance.SaveQuickUpgrades(Player.Instance.quickUpgradesData);
        Simulation.Quit();
        GameSession.Start(folder, "Game");
        Assert.Equal(new[] { 2, 0, 1, 0, 0, 0 }, Enumerable.Range(0, 6).Select(i => QuickUpgrades.Instance.GetUpgradeData(i).level));
        Assert.Empty(Simulation.Errors);
    }

    [Fact]
    public void MoreThan35ResearchLevelsOpenTheSecondEra()
    {
        GameSession.StartRegistered("Research17b");
        Tap("Canvas/Tutorial/Skip button");
        Player.SetMoney(1000000);
        Tap(Menu + "Quick upgrades button");
        // Only active era containers are counted. At the start there are two, and the second's
        // first upgrade cannot be bought yet.
        var containers = Simulation.Find(Research + "Mask/Content").transform.Cast<Transform>().Where(child => child.gameObject.activeSelf).ToList();
        Assert.Equal(2, containers.Count);
        Assert.False(containers[1].Find("Upgrade 1/Buy").gameObject.activeSelf);
        Assert.Contains("Kup jeszcze 36 ulepszeń, aby odblokować kolejne", Simulation.Texts(Research + "Mask/Content"));

        // 36 purchases: 25 on upgrade 1, which then shows MAX, 10 on upgrade 2 and 1 on upgrade 3.
        // This passes the 35 needed, opens era 2 with a third container and sets the next goal at
        // 80.
        for (int i = 0; i < 36; i++)
        {
            Tap(Era1 + "Upgrade " + (i < 25 ? 1 : i < 35 ? 2 : 3) + "/Buy");
        }

        Assert.Equal(2, QuickUpgrades.Instance.GetEra());
        Assert.True(containers[1].Find("Upgrade 1/Buy").gameObject.activeSelf);
        Assert.Equal(3, Simulation.Find(Research + "Mask/Content").transform.Cast<Transform>().Count(child => child.gameObject.activeSelf));
        Assert.Contains("Kup jeszcze 80 ulepszeń, aby odblokować kolejne", Simulation.Texts(Research + "Mask/Content"));
        Assert.Contains("MAX", Simulation.Texts(Era1 + "Upgrade 1"));
    }

    [Fact]
    public void ResearchAfterTimeAwayStillNeedsAllItsPoints()
    {
        string folder = GameSession.StartRegistered("Cars16d");
        // The points are saved explicitly, so the quit writes the save with this value.
        Scientists.Instance.data.points = 79;
        Player.Instance.SaveScientists(Scientists.Instance.data);
        double offset = Player.serverTimeOffsetInSeconds;
        try
        {
            // Saved 700 s before now: the player was away that long, 100 research cycles.
            Player.serverTimeOffsetInSeconds = offset - 700;
            Simulation.Quit();
            Player.serverTimeOffsetInSeconds = offset;
            GameSession.Start(folder, "Game");

            // 79 points plus 100 cycles gives 179, one short of 180. The car is developed only in
            // the next live cycle, after which the points return to 0.
            Assert.Equal(179, Scientists.Instance.data.points);
            Assert.False(Production.Instance.WasCarDeveloped(1));
            Assert.True(Simulation.RunUntil(() => Production.Instance.WasCarDeveloped(1), 10f));
            Assert.Equal(0, Scientists.Instance.data.points);
        }
        finally
        {
            // The offset is static and shared, so it is restored even if the restart fails.
            Player.serverTimeOffsetInSeconds = offset;
        }
    }
}
