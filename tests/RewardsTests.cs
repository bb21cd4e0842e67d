/*
 * Plays the game's rewards through the simulated scene: tasks, daily login, achievements, bonuses,
 * the mailbox, the merchant, offline income, return notifications, power-ups, the express line and
 * free crystals. Time-bound rules are reached by moving the static
 * Player.serverTimeOffsetInSeconds, which xUnit's per-test instance puts back in Dispose. Saved
 * state is checked by quitting and starting GameSession again on the same folder. Helpers give a
 * player past the tutorial, build stand 1, open a right-menu panel, move the clock and read money
 * as a long.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RewardsTests : IDisposable
{
    const string Panels = "Canvas/Panels/";

    // Tests move the game's server clock; it is static, so it is put back after each test.
    readonly double clockOffset = Player.serverTimeOffsetInSeconds;

    /// <summary>
    /// xUnit disposes the class instance after each test, and the field initializer captured the
    /// offset before the test ran, so clock moves do not leak into later tests.
    /// </summary>
    public void Dispose()
    {
        Player.serverTimeOffsetInSeconds = clockOffset;
    }

    /// <summary>A new player in the Game scene with the tutorial skipped.</summary>
    static string InGame(string nick)
    {
        var folder = GameSession.StartRegistered(nick);
        // The tutorial skip is tapped only when it shows, so players whose tutorial does not
        // appear reach the same state.
        if (Simulation.Find("Canvas/Tutorial/Skip button").activeInHierarchy)
        {
            Simulation.Tap("Canvas/Tutorial/Skip button");
        }
        Simulation.Run(1f);
        return folder;
    }

    /// <summary>Stand 1 built and a car body on it, to be tapped.</summary>
    static void BuildStand1()
    {
        Assert.True(Simulation.Tap("Factory/Stand 1/createStandButton"));
        Simulation.Run(0.5f);
        Assert.True(Simulation.Tap(Panels + "Build or upgrade stand/Build stand(Clone)/Construct button"));
        // Built in 60 s; then the first car body comes to it.
        Assert.True(Simulation.RunUntil(() => ProductionController.Instance.stands[0].subassembly != null, 180f));
    }

    static void Open(string menuButton)
    {
        // Right-menu buttons share the "<name> button" naming. The one-second run lets the panel's
        // clone be created before it is searched.
        Assert.True(Simulation.Tap("Canvas/Menu/Right menu/" + menuButton + " button"));
        Simulation.Run(1f);
    }

    static void MoveClock(double hours)
    {
        // The offset is in seconds. For example, 6.01 h adds 21,636 s.
        Player.serverTimeOffsetInSeconds += hours * 3600;
    }

    static long Money()
    {
        // Money goes through decimal to long. A decimal-to-long cast throws when the value does
        // not fit a long.
        return (long)Big_Integer.ConvertToDecimal(Player.Instance.money);
    }

    // 19: tasks

    [Fact]
    public void AcceptedTaskCountsTapsPaysItsRewardAndStartsTheCooldown()
    {
        InGame("Zadania1");
        BuildStand1();
        Open("Tasks");
        // The offer is random: the first task is made a 5-tap task for 100 money and 3 crystals.
        Task task = Tasks.Instance.tasksToSelectFrom[0];
        // The offered task is rewritten in place: only taps count, and the other goals are zeroed
        // so they cannot hold the task back.
        task.type = TaskType.Tap;
        task.numberOfCarsToBuild = task.numberOfWorkersToTrain = task.numberOfBuildingsToUpgrade = 0;
        task.numberOfRequiredTaps = 5;
        task.priceMoney = 100;
        task.priceCrystals = 3;

        Assert.True(Simulation.Tap(Panels + "Tasks/Select task(Clone)/Tasks/Task 1/Accept"));
        Simulation.Run(1f);
        Assert.Equal(TasksState.Selected, Tasks.Instance.state);
        // The progress label carries <b> tags around its numbers, which are stripped so the text
        // reads "0 / 5".
        Assert.Contains("0 / 5", string.Join(" ", Simulation.Texts(Panels + "Tasks/Task selected(Clone)/Progress")).Replace("<b>", "").Replace("</b>", ""));
        long crystals = Player.Instance.crystals;
        // Stand 1 has a body after BuildStand1, so each work-button tap counts toward the task.
        for (int i = 0; i < 5; i++)
        {
            Simulation.Tap("Factory/Stand 1/workButton");
        }
        Simulation.Run(1f);

        Assert.Equal(crystals + 3, Player.Instance.crystals);
        // The message embeds the money and crystal sprite tags from Sprites between the amounts.
        Assert.Equal("Zadanie wykonane. Otrzymałeś 100 " + Sprites.moneySprite + " oraz 3 " + Sprites.crystalsSprite, Mailbox.Instance.messages[0].text);
        Assert.Equal(TasksState.WaitingForNewTask, Tasks.Instance.state);
        // The next tasks come six hours after completion. The lower bound of 5.9 h leaves room for
        // the simulated seconds already run.
        Assert.InRange((Tasks.Instance.timeWhenNewTasksWillBeAvailable - Player.DateTimeUtcNow()).TotalHours, 5.9, 6);
        Assert.NotNull(Simulation.Find(Panels + "Tasks/Waiting for a new task(Clone)/Left time"));
        Assert.Empty(Simulation.Errors);
    }

    [Fact]
    public void TaskNotDoneInTimeFailsAndTheCooldownHoldsUntilItsTimeOrTheCrystalSkip()
    {
        InGame("Zadania2");
        Open("Tasks");
        // The first task is given 5 s, so the 6 s run lets it expire unfinished. The failure pays
        // nothing, and money stays equal.
        Tasks.Instance.tasksToSelectFrom[0].time = 5f;
        Simulation.Tap(Panels + "Tasks/Select task(Clone)/Tasks/Task 1/Accept");
        long money = Money();
        Simulation.Run(6f);

        Assert.Equal("Niestety, zadanie nie zostało wykonane", Mailbox.Instance.messages[0].text);
        Assert.Equal(money, Money());
        // Reopened during the cooldown, the panel still waits.
        Simulation.Tap(Panels + "Tasks/TasksWaiting(Clone)/Close button");
        Simulation.Run(1f);
        Open("Tasks");
        Assert.Equal(TasksState.WaitingForNewTask, Tasks.Instance.state);
        Assert.NotNull(Simulation.Find(Panels + "Tasks/Waiting for a new task(Clone)"));
        // Six hours later new tasks are offered.
        Simulation.Tap(Panels + "Tasks/TasksWaiting(Clone)/Close button");
        // 6.01 hours moves the clock just past the six-hour cooldown that the failure started.
        MoveClock(6.01);
        Open("Tasks");
        Assert.Equal(TasksState.NotSelected, Tasks.Instance.state);
        // The skip ends the next cooldown at once for 5 crystals.
        Simulation.Tap(Panels + "Tasks/Select task(Clone)/Tasks/Task 1/Accept");
        Simulation.Run(1f);
        // Cancelling the accepted task starts a new cooldown, which the skip then ends.
        Simulation.Tap(Panels + "Tasks/Task selected(Clone)/Cancel the task");
        Simulation.Run(1f);
        long crystals = Player.Instance.crystals;
        // The skip costs 5 crystals and brings back a choice of tasks at once.
        Assert.True(Simulation.Tap(Panels + "Tasks/Waiting for a new task(Clone)/Skip"));
        Simulation.Run(1f);
        Assert.Equal(crystals - 5, Player.Instance.crystals);
        Assert.Equal(TasksState.NotSelected, Tasks.Instance.state);
        Assert.NotNull(Simulation.Find(Panels + "Tasks/Select task(Clone)/Tasks/Task 1/Accept"));
        Assert.Empty(Simulation.Errors);
    }

    [Fact]
    public void ChangeTasksByAdOffersOtherTasks()
    {
        InGame("Zadania3");
        Open("Tasks");
        Task[] before = Tasks.Instance.tasksToSelectFrom.ToArray();

        Assert.True(Simulation.Tap(Panels + "Tasks/Select task(Clone)/Change tasks"));
        Simulation.Run(1f);

        Assert.Equal(3, Tasks.Instance.tasksToSelectFrom.Count);
        // None of the three new tasks may be one of the earlier offer. before.Contains serves as
        // the predicate.
        Assert.DoesNotContain(Tasks.Instance.tasksToSelectFrom, before.Contains);
        Simulation.Tap(Panels + "Tasks/Select task(Clone)/Tasks/Task 2/Accept");
        // Accepting Task 2 selects the task at index 1 of the offer.
        Assert.Same(Tasks.Instance.tasksToSelectFrom[1], Tasks.Instance.selectedTask);
        Assert.Empty(Simulation.Errors);
    }

    [Fact]
    public void TaskForACarNotYetDevelopedPaysTenTimesEvenPastIntsRange()
    {
        InGame("Zadania4");
        // Raw materials so dear that even the smallest reward times ten passes int's range.
        foreach (RawMaterial material in Storehouse.Instance.rawMaterials.Values)
        {
            // A price of 1,000,000 for every raw material makes task rewards large enough to pass
            // int's 2,147,483,647.
            material.price = 1000000;
        }
        Open("Tasks");
        // The offer is random, so it is changed up to 40 times until a ProduceNotDevelopedCars
        // task appears. If none does, First throws and the test fails.
        for (int ad = 0; ad < 40 && !Tasks.Instance.tasksToSelectFrom.Any(task => task.type == TaskType.ProduceNotDevelopedCars); ad++)
        {
            Simulation.Tap(Panels + "Tasks/Select task(Clone)/Change tasks");
            Simulation.Run(1f);
        }

        Task notDeveloped = Tasks.Instance.tasksToSelectFrom.First(task => task.type == TaskType.ProduceNotDevelopedCars);
        Assert.True(notDeveloped.priceMoney > int.MaxValue, notDeveloped.priceMoney.ToString());
        Assert.Empty(Simulation.Errors);
    }

    // 21: daily login

    /// <summary>Moves the clock just past the time the next daily reward can be collected and collects it in the panel.</summary>
    static DailyLoginReward CollectDailyReward()
    {
        // The first reward not yet collected is the next in the week's order.
        DailyLoginReward reward = DailyLogin.Instance.rewards.First(r => r.state != RewardState.Collected);
        // Moves the clock by the hours left until the reward can be collected, plus 0.01 h (36 s),
        // so it is due when the panel opens.
        MoveClock((reward.nearestTimeWhenPlayerCanCollectReward - Player.DateTimeUtcNow()).TotalHours + 0.01);
        Open("Daily login");
        Assert.True(Simulation.Tap(Panels + "Daily login/Panel container(Clone)/Collect"));
        // Four seconds let the collect animation finish and the reward be paid before the caller
        // reads money.
        Simulation.Run(4f);
        return reward;
    }

    [Fact]
    public void DailyRewardsAreCollectedDayByDay()
    {
        InGame("Dzienny1");
        // Nothing to collect on the first day before the evening.
        Assert.False(DailyLogin.Instance.CanRewardBeCollected());

        // The first day's money is the unit that the later money days multiply.
        long unit = DailyLogin.Instance.rewards[0].Money();
        Assert.True(unit > 0);
        // Money x1, x2, 25 crystals, x3, x4, 100 crystals.
        foreach (var (multiplier, prize) in new[] { (1, 0), (2, 0), (0, 25), (3, 0), (4, 0), (0, 100) })
        {
            // Each round compares money and crystals before and after one collection. Money days
            // add their multiplier × unit and crystal days add their prize.
            long money = Money(), crystals = Player.Instance.crystals;
            CollectDailyReward();
            Assert.Equal(money + multiplier * unit, Money());
            Assert.Equal(crystals + prize, Player.Instance.crystals);
        }
        // Counted as "DailyLogin", it reaches the list's "Odbierz nagrodę dzienną x razy".
        Assert.Equal(6, Achievements.Instance.data.achievements.Single(a => a.type == AchievementType.DailyReward).amount);
        // The week is done: all ticked, and nothing more to collect today.
        Assert.True(DailyLogin.Instance.AllRewardsWereCollected());
        Assert.False(DailyLogin.Instance.CanRewardBeCollected());
        // The ticks show until the next week starts.
        MoveClock(48);
        // Two days on, the week's ticks are cleared.
        Assert.False(DailyLogin.Instance.AllRewardsWereCollected());
        Assert.Empty(Simulation.Errors);
    }

    [Fact]
    public void AMissedDayRestartsTheStreak()
    {
        InGame("Dzienny2");
        CollectDailyReward();
        CollectDailyReward();
        // Two days pass with no collection, which breaks the streak after the second reward.
        MoveClock(48);
        Open("Daily login");

        // The week starts over: only the first reward can be collected, and every later one waits.
        Assert.Equal(RewardState.CanCollect, DailyLogin.Instance.rewards[0].state);
        Assert.All(DailyLogin.Instance.rewards.Skip(1), r => Assert.Equal(RewardState.WillCollect, r.state));
        long money = Money();
        Simulation.Tap(Panels + "Daily login/Panel container(Clone)/Collect");
        // The restarted streak pays the first day's money again, not the third reward.
        Assert.Equal(money + DailyLogin.Instance.rewards[0].Money(), Money());
    }

    // 20: achievements

    [Fact]
    public void TapsReachTheTapAchievementAndItsCrystalsAreCollectedInThePanel()
    {
        InGame("Osiagniecia1");
        BuildStand1();
        // Two hundred work taps reach the first goal of the tap achievement.
        for (int i = 0; i < 200; i++)
        {
            Simulation.Tap("Factory/Stand 1/workButton");
        }
        Open("Achievements");
        long crystals = Player.Instance.crystals;

        // The first container is the taps one ("Tapnij 200 razy").
        string container = Panels + "Achievements/Panel container(Clone)/Scroll rect/Mask/Content/Achievement container(Clone)";
        Assert.Contains("200/200", Simulation.Texts(container));
        Assert.True(Simulation.Tap(container + "/Collect"));

        Achievement taps = Achievements.Instance.data.achievements[0];
        // Collecting pays 5 crystals, raises the achievement to level 1 and sets its next goal to
        // 1K, with the count starting again from 0.
        Assert.Equal(crystals + 5, Player.Instance.crystals);
        Assert.Equal(1, taps.level);
        Assert.False(taps.rewardCanBeCollected);
        Assert.Contains("0/1K", Simulation.Texts(container));
        // Icons follow the full list: two achievements before the captain's are no longer offered.
        Sprite[] icons = Resources.LoadAll<Sprite>("Sprites/achievements");
        // The icon index comes from the full achievement list of GetAchievementsData, not from the
        // list offered to the player, which lacks two earlier entries.
        int captain = Achievements.GetAchievementsData().achievements.FindIndex(a => a.type == AchievementType.CaptainLevel);
        Assert.Same(icons[captain], Achievements.Instance.data.achievements.Single(a => a.type == AchievementType.CaptainLevel).container.transform.Find("Image").GetComponent<Image>().sprite);
        Assert.Empty(Simulation.Errors);
    }

    [Fact]
    public void ProgressHeldBackByTheFiveSecondSpacingIsStoredOnPauseOrOnceTheSpacingAllows()
    {
        var folder = InGame("Osiagniecia2");
        BuildStand1();
        // Read fresh each time, after the restart has loaded the saved achievements.
        Func<long> taps = () => Achievements.Instance.data.achievements.First(a => a.type == AchievementType.Tap).amount;
        Action tapTwice = () => Assert.True(Simulation.Tap("Factory/Stand 1/workButton") && Simulation.Tap("Factory/Stand 1/workButton"));
        // Taps within 5 s of the last write are held back, then stored on pause...
        tapTwice();
        // Pausing stores the two held-back taps, and the restart reads 2 from the save.
        Simulation.Pause();
        GameSession.Start(folder, "Game");
        Assert.Equal(2, taps());

        // ... or once the 5 s have passed, with no pause.
        tapTwice();
        // Six seconds on the clock passes the 5 s spacing. The 11 s run lets the held-back taps be
        // written without a pause, so the restart reads 4.
        MoveClock(6 / 3600.0);
        Simulation.Run(11f);
        GameSession.Start(folder, "Game");
        Assert.Equal(4, taps());
    }

    // 22: bonuses

    static string Bonus(int number)
    {
        // The bonus rows are numbered from 1, and row n is bonuses[n − 1] in the game's list. For
        // example, Bonus 11 is bonuses[10].
        return Panels + "Bonuses/Panel container(Clone)/Mask/Content/Bonus " + number + "/Buy";
    }

    [Fact]
    public void BonusBoughtWithCrystalsRaisesItsLevelAndItsEffect()
    {
        InGame("Bonusy1");
        Assert.True(Simulation.Tap("Canvas/Menu/Left menu/Bonuses button"));
        Simulation.Run(1f);
        // "Siła kliknięć gracza - do prestiżu": 15 crystals, +0.5 tap.
        long crystals = Player.Instance.crystals;
        Assert.True(Simulation.Tap(Bonus(11)));
        Simulation.Run(1f);

        // The tapping bonus costs 15 crystals and, at level 1, adds 0.5 to the player's tap power.
        Assert.Equal(crystals - 15, Player.Instance.crystals);
        Assert.Equal(1, Bonuses.Instance.bonuses[10].level);
        Assert.Equal(0.5f, Bonuses.Instance.GetPlayersTapingPower());

        // "Czas przygotowania magazynu" (-5% a level): the storehouse prepares a product sooner.
        Assert.True(Simulation.Tap(Bonus(4)));
        Simulation.Run(1f);
        Assert.Equal(1, Bonuses.Instance.bonuses[3].level);
        // The storehouse bonus at level 1 gives a preparation factor of 0.975, compared to 4
        // decimal places.
        Assert.Equal(0.975f, Bonuses.Instance.GetReduceTimeOfProductPreparationInStorehouse(), 4);
        Assert.Empty(Simulation.Errors);
    }

    [Fact]
    public void DoubleEarningsByAdOrCrystalsAndTooFewCrystalsOpenTheShop()
    {
        InGame("Bonusy2");
        Assert.True(Simulation.Tap("Canvas/Menu/Left menu/Bonuses button"));
        Simulation.Run(1f);
        Assert.False(Bonuses.Instance.BonusToEarningsIsOn());

        // By ad: x2 for the 4 hours its description promises.
        Assert.True(Simulation.Tap(Bonus(1)));
        Simulation.Run(1f);
        Assert.True(Bonuses.Instance.BonusToEarningsIsOn());
        // While the ad bonus runs, earnings are doubled: 100 becomes 200.
        Assert.Equal(200, Bonuses.Instance.GetBonusToEarningsPrice(100));
        // The range 3.9–4 h allows for the seconds run since the tap. DateTime.UtcNow is used
        // here, not the moved server clock.
        Assert.InRange((Bonuses.Instance.timeWhenBonusToEarningsWillFinish - DateTime.UtcNow).TotalHours, 3.9, 4);

        // For 10 crystals: one more hour.
        long crystals = Player.Instance.crystals;
        // Bonus 15 costs 10 crystals and adds one hour to the running time, bringing it to about
        // five hours.
        Simulation.Tap(Bonus(15));
        Simulation.Run(1f);
        Assert.Equal(crystals - 10, Player.Instance.crystals);
        Assert.InRange((Bonuses.Instance.timeWhenBonusToEarningsWillFinish - DateTime.UtcNow).TotalHours, 4.9, 5);

        // 110 crystals are more than the player has: the crystal shop opens, nothing is bought.
        Simulation.Tap(Bonus(17));
        Simulation.Run(1f);
        Assert.Equal(crystals - 10, Player.Instance.crystals);
        Assert.NotNull(Simulation.Find(Panels + "Buying crystals/Panel container(Clone)"));

        // The ad's bonus can't be bought while its time runs; once the time is up, by ad again.
        Assert.False(Simulation.Find(Bonus(1)).GetComponent<Button>().interactable);
        // Setting the end date to now ends the bonus. The 2 s run lets the button become
        // interactable again, and another ad gives four fresh hours.
        Bonuses.Instance.bonuses[0].endDate = DateTime.UtcNow;
        Simulation.Run(2f);
        Assert.True(Simulation.Tap(Bonus(1)));
        Simulation.Run(1f);
        Assert.InRange((Bonuses.Instance.bonuses[0].endDate - DateTime.UtcNow).TotalHours, 3.9, 4);
        Assert.Empty(Simulation.Errors);
    }

    // 23: mailbox

    [Fact]
    public void MessagesArriveCountAsUnseenAreReadAndDeleted()
    {
        InGame("Poczta1");
        Open("Tasks");
        // Accepting and cancelling a task sends the failure message, the only message in a new
        // player's mailbox.
        Simulation.Tap(Panels + "Tasks/Select task(Clone)/Tasks/Task 1/Accept");
        Simulation.Run(1f);
        Simulation.Tap(Panels + "Tasks/Task selected(Clone)/Cancel the task");
        Simulation.Run(1f);
        Simulation.Tap(Panels + "Tasks/TasksWaiting(Clone)/Close button");
        Simulation.Run(1f);

        Assert.Equal(1, Mailbox.Instance.numberOfUnseenMessages);
        Assert.True(Simulation.Tap("Canvas/New mail button"));
        Simulation.Run(1f);
        string message = Panels + "Mailbox/Panel container(Clone)/Scroll rect/Mask/Content/Message container(Clone)";
        Assert.Contains("Niestety, zadanie nie zostało wykonane", Simulation.Texts(message));
        // Opening the mailbox marks the message seen, which zeroes the count and hides the
        // new-mail button.
        Assert.Equal(0, Mailbox.Instance.numberOfUnseenMessages);
        Assert.False(Simulation.Find("Canvas/New mail button").activeSelf);

        Assert.True(Simulation.Tap(message + "/Delete"));
        Simulation.Run(2f);
        Assert.Empty(Mailbox.Instance.messages);
        // After Delete, the message container is destroyed, so Find returns null.
        Assert.Null(Simulation.Find(message));
        Assert.Empty(Simulation.Errors);
    }

    // 24: merchant

    /// <summary>A player with ten cars parked and the merchant due, after a restart.</summary>
    static string TenParkedCarsAndTheMerchantDue(string nick)
    {
        string folder = InGame(nick);
        // The first ten external parking spots of the scene take the saved cars, keyed by each
        // waypoint's id.
        var spots = UnityEngine.Object.FindObjectsOfType<Waypoint>().Where(w => w.isParkingSpot && !w.isUndergroundParkingSpot).Take(10).ToList();
        for (int i = 0; i < spots.Count; i++)
        {
            Parking.Instance.data.parkingCars.Add(new ParkingCarData { id = 100 + i, parkingSpotId = spots[i].id, state = ParkingCarState.Parked, sellingTime = 600 });
        }
        Player.Instance.SaveParking(Parking.Instance.data);
        // The merchant's next appearance is set a minute in the past and saved, so he is due as
        // soon as the restarted game checks.
        Merchant.Instance.data.nextDateTimeOfAppearance = Player.Instance.dateTime.AddMinutes(-1);
        Player.Instance.SaveMerchant(Merchant.Instance.data);
        Simulation.Quit();
        GameSession.Start(folder, "Game");
        Assert.Equal(10, Parking.Instance.parkingCars.Count);
        // He looks in once a minute.
        Assert.True(Simulation.RunUntil(() => Merchant.Instance.AnimationIsVisible(), 61f));
        return folder;
    }

    [Fact]
    public void MerchantComesForParkedCarsAndYesPaysAndTheCarsLeave()
    {
        string folder = TenParkedCarsAndTheMerchantDue("Kupiec1");
        Assert.True(Simulation.Tap("Canvas/Merchant/Mechant animation(Clone)/Merchant"));
        Simulation.Run(1f);
        long money = Money();
        string offer = Simulation.Texts(Panels + "Merchant offer/Panel(Clone)/Offer").Single();
        Assert.True(Simulation.Tap(Panels + "Merchant offer/Panel(Clone)/Yes"));

        // The merchant takes between one and five cars. The sold cars are told apart by
        // soldToMerchant.
        var sold = Parking.Instance.parkingCars.Where(c => c.soldToMerchant).ToList();
        Assert.InRange(sold.Count, 1, 5);
        Assert.Equal(money + Parking.Instance.GetPriceOfCars(sold), Money());
        // The offer text names the number of cars and their displayed total price, and that total
        // is what Yes pays.
        Assert.EndsWith(" od ciebie " + sold.Count + " samochodów za " + DisplayedAmount.GetDisplayedAmount(Parking.Instance.GetPriceOfCars(sold)) + ".", offer);
        Assert.All(sold, c => Assert.True(c.data.isMovingAway));
        Assert.False(Merchant.Instance.AnimationIsVisible());
        // The merchant leaves with his next visit set in the future of the player's clock.
        Assert.True(Merchant.Instance.data.nextDateTimeOfAppearance > Player.Instance.dateTime);
        Assert.Empty(Simulation.Errors);

        // Quit while the bought cars still drive away: they don't come back.
        Simulation.Run(3f);
        Simulation.Quit();
        GameSession.Start(folder, "Game");
        // The restart loads only the cars the merchant did not buy.
        Assert.Equal(10 - sold.Count, Parking.Instance.parkingCars.Count);
    }

    [Fact]
    public void MerchantDoesNotBuyCarsAlreadySoldAndLeaving()
    {
        TenParkedCarsAndTheMerchantDue("Kupiec2");
        // Six cars were just sold (and paid): they drive away while the merchant makes his offer.
        var leaving = Parking.Instance.parkingCars.Take(6).ToList();
        // SellCar pays for the six cars before money is read, so the increase after Yes comes only
        // from the merchant's purchase.
        leaving.ForEach(CarSeller.Instance.SellCar);
        Simulation.Tap("Canvas/Merchant/Mechant animation(Clone)/Merchant");
        long money = Money();
        Simulation.Tap(Panels + "Merchant offer/Panel(Clone)/Yes");

        // Cars already leaving are not offered to the merchant, so soldToMerchant stays false for
        // all six.
        Assert.DoesNotContain(leaving, c => c.soldToMerchant);
        var sold = Parking.Instance.parkingCars.Where(c => c.soldToMerchant).ToList();
        Assert.Equal(money + Parking.Instance.GetPriceOfCars(sold), Money());
    }

    // 25: offline income

    /// <summary>Quits, sets the save's time back by that many hours and starts again: the welcome-back panel shows.</summary>
    static ulong ComeBackAfter(string folder, double hours)
    {
        Simulation.Quit();
        // As in a new process, the save time stays as saved until the offline time is read.
        SaveGame.canSaveSavedAt = false;
        // SAVED_AT is set the given number of hours back, so the restart counts that long as time
        // away.
        SaveGame.Save(SaveKeyName.SAVED_AT, DateTime.UtcNow.AddHours(-hours), true);
        GameSession.Start(folder, "Game");
        Simulation.Run(2f);
        Assert.NotNull(Simulation.Find(Panels + "Offline income/Panel container(Clone)"));
        // The income waiting in the panel is returned, so callers can compare payments and
        // absences.
        return Player.Instance.offlineIncomeManagerData.notCollectedIncome;
    }

    [Fact]
    public void AfterATimeAwayTheIncomeIsShownAndTakenDoubledByAnAd()
    {
        string folder = InGame("Offline1");
        ulong income = ComeBackAfter(folder, 0.5);
        Assert.True(income > 0);
        long money = Money();

        // The ad doubles the waiting income, and take then pays the doubled amount: money grows by
        // 2 × income, and the panel closes.
        Assert.True(Simulation.Tap(Panels + "Offline income/Panel container(Clone)/takeX2"));
        Simulation.Run(1f);
        Assert.True(Simulation.Tap(Panels + "Offline income/Panel container(Clone)/take"));
        Simulation.Run(1f);

        Assert.Equal(money + 2 * (long)income, Money());
        Assert.Null(Simulation.Find(Panels + "Offline income/Panel container(Clone)"));
        Assert.Equal(0UL, Player.Instance.offlineIncomeManagerData.notCollectedIncome);
        Assert.Empty(Simulation.Errors);
    }

    [Fact]
    public void OfflineIncomeGrowsWithTheTimeAwayUpToTheRawMaterialCap()
    {
        string folder = InGame("Offline2");
        ulong halfAnHour = ComeBackAfter(folder, 0.5);
        long money = Money();
        Simulation.Tap(Panels + "Offline income/Panel container(Clone)/take");
        // Take pays exactly the half-hour's income.
        Assert.Equal(money + (long)halfAnHour, Money());

        // One box of raw materials lasts an hour: two or three hours away earn the same.
        ulong twoHours = ComeBackAfter(folder, 2);
        Simulation.Tap(Panels + "Offline income/Panel container(Clone)/take");
        ulong threeHours = ComeBackAfter(folder, 3);
        Assert.True(twoHours > halfAnHour);
        // Half an hour earns less than two hours. Past the hour that a box of raw materials lasts,
        // a third hour adds nothing, so two and three hours are equal.
        Assert.Equal(twoHours, threeHours);
    }

    [Fact]
    public void IncomeLeftUncollectedAtQuitIsCountedOnceWithTheNextAbsence()
    {
        string folder = InGame("Offline3");
        // Six minutes away: 1 research point per 7 s and the income stay in the panel, not taken.
        ulong first = ComeBackAfter(folder, 0.1);
        // Research points are read after the first absence, so the difference counts only the
        // second one.
        float points = Scientists.Instance.data.points;
        ulong both = ComeBackAfter(folder, 0.1);

        // The first income was left in the panel, so the second return shows both absences, about
        // twice the first.
        Assert.InRange((double)both / first, 1.95, 2.05);
        // 0.1 h is 360 s, and at one point per 7 s that is about 51 points. The range 45–58 leaves
        // room for the seconds run.
        Assert.InRange(Scientists.Instance.data.points - points, 45, 58);
        Assert.Empty(Simulation.Errors);
    }

    // 26: notifications and return rewards

    [Fact]
    public void PauseSchedulesTheRemindersAndFourDaysAwayGiveTheReturnReward()
    {
        string folder = InGame("Powrot1");
        var scheduled = Assets.SimpleAndroidNotifications.NotificationManager.Scheduled;
        Simulation.Pause();
        // Pausing schedules four local reminders, among them the three-day one and the
        // daily-reward one.
        Assert.Equal(4, scheduled.Count);
        Assert.Contains(scheduled, n => n.Message == "Chłopacy, mamy wolne, nie widziałem szefa przez 3 dni!" && n.Delay == TimeSpan.FromDays(3));
        Assert.Contains(scheduled, n => n.Message == "Odbierz swoją codzienną nagrodę!");
        Simulation.Resume();

        // Ninety-six hours (four days) away clear the scheduled reminders on return.
        ulong income = ComeBackAfter(folder, 96);
        Assert.Empty(scheduled);
        long money = Money(), crystals = Player.Instance.crystals;
        // The rewards come once the welcome-back panel is closed.
        Simulation.Tap(Panels + "Offline income/Panel container(Clone)/take");
        Simulation.Run(1f);

        // Closing the panel pays the offline income plus Notifications.moneyReward.
        Assert.Equal(money + (long)income + Notifications.moneyReward, Money());
        // The four-day reward adds its crystals to the free crystals given for the absence.
        Assert.Equal(crystals + Notifications.crystalsReward + Notifications.Instance.freeCrystalsReward, Player.Instance.crystals);
        // The boxes were full long ago: the raw materials panel opens after the congratulations.
        Assert.True(Simulation.Tap(Panels + "Congratulations/Congratulations(Clone)/OK button"));
        Simulation.Run(1f);
        // The raw materials panel opens only after the congratulations panel is closed.
        Assert.NotNull(Simulation.Find(Panels + "Raw materials/Panel container(Clone)"));
        Assert.Empty(Simulation.Errors);
    }

    [Fact]
    public void HalfADayAwayGivesOnlyTheFreeCrystals()
    {
        string folder = InGame("Powrot2");
        // 12.5 h away gives the free crystals, between 10 and 29, but not the money reward, so
        // money grows only by the income.
        ulong income = ComeBackAfter(folder, 12.5);
        long money = Money(), crystals = Player.Instance.crystals;
        Simulation.Tap(Panels + "Offline income/Panel container(Clone)/take");
        Simulation.Run(1f);

        Assert.Equal(money + (long)income, Money());
        Assert.InRange(Notifications.Instance.freeCrystalsReward, 10, 29);
        Assert.Equal(crystals + Notifications.Instance.freeCrystalsReward, Player.Instance.crystals);
        Assert.Contains("Otrzymałeś " + Notifications.Instance.freeCrystalsReward + " kryształów", Simulation.Texts(Panels + "Congratulations"));
    }

    // 27: power-ups

    /// <summary>Waits for a power-up of that container to fly in: the path of it (or of its animation, which takes the taps).</summary>
    static string WaitForPowerup(string container, bool animation, float maxSeconds)
    {
        string path = null;
        Assert.True(Simulation.RunUntil(() =>
        {
            // From the container, this picks the first active power-up with a child whose name
            // ends in "(Clone)", meaning one that has flown in. It returns that power-up's path,
            // or with animation the clone's path, which receives the taps.
            path = Simulation.Find("Powerups/" + container).GetComponentsInChildren<DefaultPowerup>()
                .Select(p => (p, clone: p.transform.Cast<Transform>().FirstOrDefault(c => c.name.EndsWith("(Clone)"))))
                .Where(x => x.p.gameObject.activeInHierarchy && x.clone != null)
                .Select(x => "Powerups/" + container + "/" + x.p.name + (animation ? "/" + x.clone.name : ""))
                .FirstOrDefault();
            // RunUntil calls the lambda each frame, and the captured path keeps the last match for
            // the return.
            return path != null;
        }, maxSeconds));
        return path;
    }

    [Fact]
    public void TappedPlanePaysMoneyAndTappedGnomeGivesCrystals()
    {
        InGame("Samolot1");
        string plane = WaitForPowerup("Planes", true, 100f);
        long money = Money();
        Assert.True(Simulation.Tap(plane));
        // The plane pays some money at once. A tapped gnome gives 3 crystals once its 2 s have
        // run.
        Assert.True(Money() > money);

        string gnome = WaitForPowerup("Gnomes", true, 300f);
        long crystals = Player.Instance.crystals;
        Assert.True(Simulation.Tap(gnome));
        Simulation.Run(2f);
        Assert.Equal(crystals + 3, Player.Instance.crystals);
        Assert.Empty(Simulation.Errors);
    }

    [Fact]
    public void KiteBonusDoubledByAnAdLastsTwoMinutesAndIsKeptAcrossARestart()
    {
        string folder = InGame("Latawiec1");
        string kite = WaitForPowerup("Kites", false, 200f);
        Assert.True(Simulation.Tap(kite));
        Simulation.Run(1f);
        // Doubling by ad starts the kite bonus for two minutes, so the timer reads "1:5x" right
        // after.
        Assert.True(Simulation.Tap(Panels + "Double powerup/Double powerup(Clone)/doubleButton"));
        Simulation.Run(1f);

        Assert.True(PowerupBonuses.kiteBonusIsActive);
        Assert.True(Simulation.Find("Canvas/Powerup bonuses/Kite bonus").activeSelf);
        Assert.Contains(Simulation.Texts("Canvas/Powerup bonuses/Kite bonus/Time left"), t => t.StartsWith("1:5"));
        // The time left is saved at most once a second of real time.
        System.Threading.Thread.Sleep(1100);
        Simulation.Run(10f);
        Simulation.Quit();
        GameSession.Start(folder, "Game");
        Assert.True(PowerupBonuses.kiteBonusIsActive);
        Assert.Contains(Simulation.Texts("Canvas/Powerup bonuses/Kite bonus/Time left"), t => t.StartsWith("1:"));
        // It ends on its time.
        Simulation.Run(121f);
        Assert.False(PowerupBonuses.kiteBonusIsActive);
        Assert.Empty(Simulation.Errors);
    }

    // 28: express line

    [Fact]
    public void AfterTwoMinutesAnAdDoublesTheSpeedForFiveMinutes()
    {
        InGame("Ekspres1");
        // The express-line button stays hidden until a stand works and two minutes have passed.
        Assert.False(Simulation.Find("Canvas/Express line/Button").activeSelf);
        BuildStand1();
        Simulation.Run(120f);
        Assert.True(Simulation.Tap("Canvas/Express line/Button"));
        Simulation.Run(1f);
        Assert.True(Simulation.Tap(Panels + "Express line/Panel container(Clone)/watchAd"));
        Simulation.Run(1f);

        // The ad doubles the game's time scale and swaps the button for the counter.
        Assert.Equal(2, OfflineIncomeManager.timeScale);
        Assert.True(Simulation.Find("Canvas/Express line/Counter").activeSelf);
        Assert.False(Simulation.Find("Canvas/Express line/Button").activeSelf);
        // The body done and more raw material bought, the storehouse prepares the next one in half its 5 s.
        var progressbar = Storehouse.Instance.appearance.storehouseProgressbar.gameObject;
        // Taps finish the current body, so the medium quick button can buy materials and set the
        // storehouse preparing the next body.
        while (ProductionController.Instance.stands[0].subassembly != null)
        {
            Simulation.Tap("Factory/Stand 1/workButton");
            Simulation.Run(0.1f);
        }
        Assert.True(Simulation.Tap("Factory/Stand 1/Quick buttons/buttonMedium"));
        Assert.True(Simulation.RunUntil(() => progressbar.activeInHierarchy, 5f));
        // Frames of 0.01 s, so each of its 0.05 s ticks takes its own time.
        float start = Time.time;
        while (progressbar.activeInHierarchy && Time.time - start < 5f)
        {
            Simulation.Step(0.01f);
        }
        // The storehouse's 5 s preparation at double speed takes about 2.5 s. The range 2.3–2.7 s
        // leaves room for its 0.05 s ticks.
        Assert.InRange(Time.time - start, 2.3f, 2.7f);
        Simulation.Run(300f);
        // Five minutes on, the speed returns to 1 and the button shows again.
        Assert.Equal(1, OfflineIncomeManager.timeScale);
        Assert.True(Simulation.Find("Canvas/Express line/Button").activeSelf);
        Assert.Empty(Simulation.Errors);
    }

    // 29: free crystals

    [Fact]
    public void TheBoxGivesFiveCrystalsEveryFiveMinutes()
    {
        InGame("Skrzynka1");
        long crystals = Player.Instance.crystals;
        Simulation.Tap("Canvas/Free crystals box/Box");
        // Before five minutes have passed, the box gives nothing.
        Assert.Equal(crystals, Player.Instance.crystals);

        // 5/60 h is five minutes. One tap then gives 5 crystals, and a second tap 2 s later gives
        // none.
        MoveClock(5 / 60.0);
        Simulation.Run(2f);
        Assert.True(Simulation.Tap("Canvas/Free crystals box/Box"));
        Assert.Equal(crystals + 5, Player.Instance.crystals);
        Simulation.Run(2f);
        Simulation.Tap("Canvas/Free crystals box/Box");
        Assert.Equal(crystals + 5, Player.Instance.crystals);
        Assert.Empty(Simulation.Errors);
    }

    [Fact]
    public void ShopAdGives25CrystalsThreeTimesBeforeEachTwoHourCooldown()
    {
        InGame("Reklama1");
        Simulation.Tap("Canvas/Top bar/Crystals container/Buy button image");
        Simulation.Run(1f);
        string adOffer = Panels + "Buying crystals/Panel container(Clone)/Ad offer/";
        long crystals = Player.Instance.crystals;
        // Each round: three ads of 25 crystals each (75), then the cooldown hides Buy. Moving the
        // clock 2.01 h and running 61 s lets the offer refresh.
        for (int round = 0; round < 2; round++)
        {
            for (int ad = 0; ad < 3; ad++)
            {
                Assert.True(Simulation.Tap(adOffer + "Buy"));
                Simulation.Run(1f);
            }
            crystals += 75;
            Assert.Equal(crystals, Player.Instance.crystals);
            // The cooldown: the offer shows its wait time instead.
            Assert.False(Simulation.Find(adOffer + "Buy").activeSelf);
            Assert.Contains(Simulation.Texts(adOffer + "Wait time"), t => t.StartsWith("Czas oczekiwania:"));
            MoveClock(2.01);
            Simulation.Run(61f);
            Assert.True(Simulation.Find(adOffer + "Buy").activeSelf);
        }
        Assert.Empty(Simulation.Errors);
    }

    [Fact]
    public void TopBarFreeCrystalsButtonGives25ByAdUntilItsCooldown()
    {
        InGame("Reklama2");
        long crystals = Player.Instance.crystals;
        for (int ad = 0; ad < 3; ad++)
        {
            // Three ads at 25 crystals each give 75, after which the button is no longer
            // interactable.
            Assert.True(Simulation.Tap("Canvas/Top bar/Free crystals button"));
            Simulation.Run(1f);
        }

        Assert.Equal(crystals + 75, Player.Instance.crystals);
        Assert.False(Simulation.Find("Canvas/Top bar/Free crystals button").GetComponent<UnityEngine.UI.Button>().interactable);
        Assert.Empty(Simulation.Errors);
    }

    [Fact]
    public void CrossPromotionOfferOnceDueGivesFiftyCrystalsOnce()
    {
        string folder = InGame("Oferta1");
        Simulation.Quit();
        // The offer's day has come.
        PlayerPrefs.SetString("newGame1showDateTime", DateTime.Now.AddDays(-1).ToBinary().ToString());
        PlayerPrefs.Save();
        GameSession.Start(folder, "Game");
        string offer = "Canvas/Our new games offer/Offer 1";
        Assert.False(Simulation.Find(offer).activeSelf);
        // The offer stays hidden at start and shows within 120 s.
        Simulation.Run(120f);
        long crystals = Player.Instance.crystals;

        Assert.True(Simulation.Tap(offer));
        // The tap pays 50 crystals and hides the offer.
        Assert.Equal(crystals + 50, Player.Instance.crystals);
        Assert.False(Simulation.Find(offer).activeSelf);
        Simulation.Quit();
        GameSession.Start(folder, "Game");
        Simulation.Run(121f);
        // After a restart and 121 s, the offer is still hidden, so it pays only once.
        Assert.False(Simulation.Find(offer).activeSelf);
        Assert.Empty(Simulation.Errors);
    }
}
