/*
 * Manages the cycle of timed tasks the player picks from: it offers a set of random tasks, tracks
 * progress on the accepted one, pays rewards or reports failure, then waits out a cooldown before
 * offering new ones. The state moves from NotSelected to Selected in AcceptTask, to
 * WaitingForNewTask in TaskEnded, and back to NotSelected in NewTasksAreAvailable. All progress
 * counters, the chosen task and the deadlines live in the shared TasksData, which is saved through
 * Player after each change. Game systems report events through CarWasBuilt, WorkerWasTrained,
 * BuidlingWasUpgraded and TapWasDone, and timeouts run as coroutines that check the state when
 * they resume.
 */
using System.Linq;

public class Tasks : Singleton<Tasks>
{
    /// <summary>
    /// This value serves both as the cooldown after a task ends and as the greatest age, in hours,
    /// that offered tasks may reach before TasksToSelectAreTooOld replaces them.
    /// </summary>
    [UnityEngine.HideInInspector] public float timeForNewTasksToBeAvailableInHours = 6;
    [UnityEngine.HideInInspector] public int priceInCrystalsToSkipWaiting = 5;
    /// <summary>
    /// TasksPanel reads this many entries from tasksToSelectFrom and this many child containers, so
    /// both must have at least this count.
    /// </summary>
    [UnityEngine.HideInInspector] public int numberOfTasksToSelectFrom = 3;

    /// <summary>
    /// Loaded from Player in Start. Every public accessor below reads through it, so none of them
    /// may be used before Start runs.
    /// </summary>
    private TasksData data;

    private const float secondsInHour = 3600;
    private const int moneyRewardMultiplier = 200000;
    private const int maxWorkersToTrain = 6;
    private const int maxBuildingsToUpgrade = 8;

    private const int minTaps = 100;
    private const int maxTaps = 1001;
    private const int tapsTimeMultiplier = 10;
    private const float tapsMoneyMultiplier = 1.5f;

    private const int notDevelopedCarRewardMultiplier = 10;
    private float minMoneyRewardFactor = 10;
    private float maxMoneyRewardFactor = 37.5f;
    [UnityEngine.HideInInspector] public TasksState state => data.state;
    [UnityEngine.HideInInspector] public int numberOfCarsBuilt => data.numberOfCarsBuilt;
    [UnityEngine.HideInInspector] public int numberOfWorkersToTrain => data.numberOfWorkersToTrain;
    [UnityEngine.HideInInspector] public int numberOfBuildingsToUpgrade => data.numberOfBuildingsToUpgrade;
    [UnityEngine.HideInInspector] public int numberOfTaps => data.numberOfTaps;
    [UnityEngine.HideInInspector] public Task selectedTask => data.selectedTask;
    [UnityEngine.HideInInspector] public System.DateTime timeWhenNewTasksWillBeAvailable => data.timeWhenNewTasksWillBeAvailable;
    [UnityEngine.HideInInspector]
    public System.Collections.Generic.List<Task> tasksToSelectFrom => data.tasksToSelectFrom;
    private System.DateTime timeWhenTasksWereCreated => data.timeWhenTasksWereCreated;


    private void Start()
    {
        // If reading the saved data throws, a fresh TasksData is created and saved so that later
        // reads succeed.
        try
        {
            data = Player.Instance.tasksData;
        }
        catch
        {
            data = new TasksData();
            Player.Instance.SaveTasks(data);
        }

        // Timers are restored only after the offline income panel is closed or skipped, not
        // straight away in Start.
        EventManager.AddListener("offlineIncomePanelWasClosedOrNotShown", OnStart);
    }

    private void OnStart()
    {
        try
        {
            if (state == TasksState.Selected)
            {
                // Offline time is left out here. A task whose deadline passed while the game was
                // closed gets a delay of 0 and fails on the next frame.
                var timeLeft = GetTaskTimeLeft(false);
                StartCoroutine(TaskWasNotCompleted(timeLeft > 0 ? (float)timeLeft : 0, data.selectedTask));
            }
        }
        catch
        {
            data = new TasksData();
            Player.Instance.SaveTasks(data);
        }
    }

    public double GetTaskTimeLeft(bool includeOfflineTime)
    {
        if (state == TasksState.Selected)
        {
            // Seconds left until the task's finish time, which is negative once it has passed. For
            // example, a deadline 90 s away plus an offline value of 30 gives 120.
            return (data.selectedTask.FinishTime() - Player.DateTimeUtcNow()).TotalSeconds +
                   (includeOfflineTime ? SaveGame.Instance.GetOfflineTime() : 0);
        }

        return 0;
    }

    private System.Collections.IEnumerator CheckIfWaitingTimeWasFinished(float delay)
    {
        yield return new UnityEngine.WaitForSeconds(delay);
        if (state == TasksState.WaitingForNewTask)
        {
            // The coroutine waits the full cooldown first, so this check only guards against the
            // time having moved or the state having changed in the meantime.
            if (timeWhenNewTasksWillBeAvailable < Player.DateTimeUtcNow())
            {
                NewTasksAreAvailable();
            }
        }
    }

    private void CreateNewTasks()
    {
        // The creation time is recorded so that TasksToSelectAreTooOld can later tell when these
        // offers have expired.
        data.timeWhenTasksWereCreated = Player.DateTimeUtcNow();
        if (tasksToSelectFrom != null)
        {
            tasksToSelectFrom.Clear();
        }
        else
        {
            data.tasksToSelectFrom = new System.Collections.Generic.List<Task>();
        }

        var mostExpensiveCar = Production.Instance.GetMostExpensiveCar();
        // The loop index is also the slot number, which scales the car count in
        // CreateProduceCarsTask. Decrementing it on an unavailable type rolls that slot again.
        for (var taskNumber = 0; taskNumber < numberOfTasksToSelectFrom; taskNumber++)
        {
            switch (GetRandomTaskType())
            {
                case TaskType.ProduceCars:
                    CreateProduceCarsTask(mostExpensiveCar, taskNumber);
                    break;

                case TaskType.TrainWorkers:
                    if (HumanResources.Instance.WorkersCantBeTrained())
                    {
                        // The loop adds one to taskNumber after this, so the same slot is filled
                        // again with a new random type.
                        taskNumber--;
                    }
                    else
                    {
                        CreateTrainWorkersTask();
                        break;
                    }

                    break;

                case TaskType.UpgradeBuildings:
                    if (ProductionController.Instance.BuildingsCantBeUpgraded())
                    {
                        taskNumber--;
                    }
                    else
                    {
                        CreateUpgradeBuildingsTask();
                        break;
                    }

                    break;

                case TaskType.Tap:
                    CreateTapTask();
                    break;

                case TaskType.ProduceNotDevelopedCars:
                    if (Production.Instance.WereAllCarsDeveloped())
                    {
                        taskNumber--;
                        break;
                    }

                    var notDevelopedCar = Production.Instance.GetNotDevelopedCar();
                    CreateProduceCarsTask(notDevelopedCar, taskNumber, false);
                    break;
            }
        }

        // Saved once after all slots are filled, so only a complete set of offers is stored.
        Player.Instance.SaveTasks(data);
    }

    private TaskType GetRandomTaskType()
    {
        var taskTypes = System.Enum.GetValues(typeof(TaskType));
        // Each TaskType value has an equal chance. A type that cannot be used in the current game
        // is rolled again by the caller, which makes Tap and ProduceCars come up more often.
        return (TaskType)taskTypes.GetValue(UnityEngine.Random.Range(0, taskTypes.Length));
    }

    private void CreateProduceCarsTask(CarInformation car, int taskNumber, bool carWasDeveloped = true)
    {
        var carId = car.id;
        var carName = Production.Instance.GetHumanizedCarType(car);

        // Later slots ask for more cars. Slot 0 asks for 5 to 10, slot 1 for 10 to 15 and slot 2
        // for 15 to 20, because the int Range upper bound is exclusive and +1 makes the maximum
        // inclusive.
        var minCarsToBuild = (taskNumber + 1) * 5;
        var maxCarsToBuild = minCarsToBuild + 5;
        var numberOfCarsToBuild = UnityEngine.Random.Range(minCarsToBuild, maxCarsToBuild + 1);
        // The time allowed is 1.5 times the pure build time. For example, 12 cars at 20 s each
        // gives 360 s.
        var taskTimeInSeconds = car.GetCarConstructionTime() * numberOfCarsToBuild * 1.5f;
        if (Testing.Instance != null && Testing.Instance.shorterTime)
        {
            taskTimeInSeconds /= 125;
        }

        // The float Range includes both ends, so the factor lies from 10 to 37.5. For example, a
        // price of 1000 times a factor of 20 times 12 cars gives 240000.
        var randomMoneyMultiplier = UnityEngine.Random.Range(minMoneyRewardFactor, maxMoneyRewardFactor);
        var carPrice = car.GetPriceOfMaterials();
        // A long, as the product can pass int's range, for instance with very expensive cars or
        // the tenfold multiplier below.
        var moneyRewardToEarn = System.Convert.ToInt64(carPrice * randomMoneyMultiplier * numberOfCarsToBuild);

        const float crystalChanceToEarn = 0.05f;
        // With a 5% chance the task also pays 5 to 9 crystals, since the int upper bound of 10 is
        // exclusive.
        var randomChance = UnityEngine.Random.Range(0, 1f);
        var crystalRewardToEarn = 0;
        if (randomChance <= crystalChanceToEarn)
        {
            crystalRewardToEarn = UnityEngine.Random.Range(5, 10);
        }

        if (!carWasDeveloped)
        {
            // Tasks for a car that is not yet developed pay ten times as much money and crystals.
            // For example, 240000 becomes 2400000.
            moneyRewardToEarn *= notDevelopedCarRewardMultiplier;
            crystalRewardToEarn *= notDevelopedCarRewardMultiplier;
        }

        tasksToSelectFrom.Add(new Task((carWasDeveloped ? TaskType.ProduceCars : TaskType.ProduceNotDevelopedCars), carId, carName, numberOfCarsToBuild,
            taskTimeInSeconds, moneyRewardToEarn, crystalRewardToEarn));
    }

    private void CreateTrainWorkersTask()
    {
        // Between 1 and 5 workers, since the upper bound is exclusive. Each worker adds one hour
        // and 200000 money; for example, 3 workers give 10800 s and 600000.
        var numberOfWorkersToTrain = UnityEngine.Random.Range(1, maxWorkersToTrain);
        var trainingTimeInSeconds = numberOfWorkersToTrain * secondsInHour;
        var moneyRewardToEarn = numberOfWorkersToTrain * moneyRewardMultiplier;
        tasksToSelectFrom.Add(new Task(TaskType.TrainWorkers, 0, string.Empty, numberOfWorkersToTrain, trainingTimeInSeconds, moneyRewardToEarn, 0));
    }

    private void CreateUpgradeBuildingsTask()
    {
        // Between 1 and 7 buildings, each adding an hour. The money also grows with the era; for
        // example, 4 buildings in era 2 give 4 × 200000 × 2 = 1600000.
        var numberOfBuildingsToUpgrade = UnityEngine.Random.Range(1, maxBuildingsToUpgrade);
        var upgradesTimeInSeconds = numberOfBuildingsToUpgrade * secondsInHour;
        var rewardMultiplier = Era.Instance.GetEra();
        // Era 0 would make the reward zero, so it counts as 1.
        rewardMultiplier = rewardMultiplier == 0 ? 1 : rewardMultiplier;
        var moneyRewardToEarn = numberOfBuildingsToUpgrade * moneyRewardMultiplier * rewardMultiplier;

        tasksToSelectFrom.Add(new Task(TaskType.UpgradeBuildings, 0, string.Empty, numberOfBuildingsToUpgrade, upgradesTimeInSeconds,
            moneyRewardToEarn, 0));
    }

    private void CreateTapTask()
    {
        // Between 100 and 1000 taps, giving 10 s of time per tap. For example, 500 taps give 5000
        // s and a reward of the default income × 500 × 1.5.
        var numberOfTaps = UnityEngine.Random.Range(minTaps, maxTaps);
        var tappingTime = numberOfTaps * tapsTimeMultiplier;
        var moneyRewardToEarn =
            System.Convert.ToInt32(EarningsAnimatorManager.Instance.GetDefaultIncome() * numberOfTaps * tapsMoneyMultiplier);
        tasksToSelectFrom.Add(new Task(TaskType.Tap, 0, string.Empty, numberOfTaps, tappingTime, moneyRewardToEarn, 0));
    }

    public void AcceptTask(Task task)
    {
        data.state = TasksState.Selected;
        data.selectedTask = task;
        // Start is called on the task before the timeout coroutine reads task.time and before the
        // data is saved, so the saved task already carries its start.
        selectedTask.Start();
        // The failure coroutine holds this exact task. If the task is completed or replaced before
        // the delay ends, the identity check in TaskWasNotCompleted makes it do nothing.
        StartCoroutine(TaskWasNotCompleted(task.time, selectedTask));
        PanelManager.Instance.TryToRefreshPanel(Panel.SelectTask);
        Player.Instance.SaveTasks(data);
    }

    public void ChangeTasks()
    {
        CreateNewTasks();
        PanelManager.Instance.TryToRefreshPanel(Panel.SelectTask);
        // The panel is refreshed before the animation starts, because PlayReplaceTasksAnimation
        // uses the animator that is stored when the select panel is built.
        StartCoroutine(TasksPanel.Instance.PlayReplaceTasksAnimation());
    }

    private bool TasksToSelectAreTooOld()
    {
        return (Player.DateTimeUtcNow() - timeWhenTasksWereCreated).TotalHours > timeForNewTasksToBeAvailableInHours;
    }

    public void NewTasksAreAvailable(bool refreshPanel = true)
    {
        // The state is set before CreateNewTasks so that the panel refresh shows the selection
        // view.
        data.state = TasksState.NotSelected;
        CreateNewTasks();
        if (refreshPanel)
        {
            PanelManager.Instance.TryToRefreshPanel(Panel.WaitingForNewTask);
        }
    }

    public void CarWasBuilt(CarInformation car)
    {
        if (selectedTask == null)
        {
            return;
        }

        // Both car task types use the same counter and the same car id check.
        if ((selectedTask.type == TaskType.ProduceCars || selectedTask.type == TaskType.ProduceNotDevelopedCars) == false)
        {
            return;
        }

        if (selectedTask.carId == car.id)
        {
            data.numberOfCarsBuilt++;
            if (selectedTask.WasCompleted(data.numberOfCarsBuilt))
            {
                TaskWasCompleted();
            }
        }

        // The data is saved even when the built car does not match the task's car.
        Player.Instance.SaveTasks(data);
    }

    public void CarWasBuilt(Assets.Scripts.Production_line.OfflineIncome.CarType carType)
    {
        // First throws if no car in the production list has this car type.
        var car = Production.Instance.cars.First(builtCar => builtCar.carType == carType);
        CarWasBuilt(car);
    }

    public void WorkerWasTrained()
    {
        if (selectedTask == null)
        {
            return;
        }

        if (selectedTask.type != TaskType.TrainWorkers)
        {
            return;
        }

        data.numberOfWorkersToTrain++;
        if (selectedTask.WasCompleted(data.numberOfWorkersToTrain))
        {
            TaskWasCompleted();
        }

        Player.Instance.SaveTasks(data);
    }

    public void BuidlingWasUpgraded()
    {
        if (selectedTask == null)
        {
            return;
        }

        if (selectedTask.type != TaskType.UpgradeBuildings)
        {
            return;
        }

        data.numberOfBuildingsToUpgrade++;
        if (selectedTask.WasCompleted(data.numberOfBuildingsToUpgrade))
        {
            TaskWasCompleted();
        }

        Player.Instance.SaveTasks(data);
    }

    public void TapWasDone()
    {
        if (selectedTask == null)
        {
            return;
        }

        if (selectedTask.type != TaskType.Tap)
        {
            return;
        }

        data.numberOfTaps++;
        if (selectedTask.WasCompleted(data.numberOfTaps))
        {
            TaskWasCompleted();
        }

        Player.Instance.SaveTasks(data);
    }

    private void TaskWasCompleted()
    {
        PaymentAnimation.Instance.DoNotShowNextAnimation();
        // DoNotShowNextAnimation is called before each of the two additions, so neither the money
        // payment nor the crystal payment plays its usual animation.
        Player.AddMoney(selectedTask.priceMoney);
        PaymentAnimation.Instance.DoNotShowNextAnimation();
        Player.AddCrystals(selectedTask.priceCrystals,
            AnalyticsEvents.SourceOfCrystalEarnings.Tasks);
        AnalyticsEvents.EventsManagerMethods.TaskCompleted(selectedTask.type.ToString());
        // AddMessage and the analytics call read selectedTask, so they must run before TaskEnded
        // clears it.
        AddMessage();
        TaskEnded();
        Achievements.Instance.AddAmountToAchievement(1, AchievementType.Task);
        Sounds.Instance.PlaySound(SoundName.TaskCompleted);
    }

    private void AddMessage()
    {
        // The base text plus one digit per reward forms the localization key, for example
        // "...Otrzymałeś 12" when there are both money and crystals. The translation holds /1/ and
        // /2/ placeholders, which are then replaced by the reward texts in list order.
        var message = "Zadanie wykonane. Otrzymałeś ";
        var thereAreMoneyRewards = selectedTask.priceMoney > 0;
        var thereAreCrystalRewards = selectedTask.priceCrystals > 0;
        System.Collections.Generic.List<string> rewards = new System.Collections.Generic.List<string>();
        if (thereAreMoneyRewards)
        {
            rewards.Add(DisplayedAmount.GetDisplayedAmount(selectedTask.priceMoney) + " " + Sprites.moneySprite);
        }

        if (thereAreCrystalRewards)
        {
            rewards.Add(DisplayedAmount.GetDisplayedAmount(selectedTask.priceCrystals) + " " + Sprites.crystalsSprite);
        }

        for (var i = 1; i <= rewards.Count; i++)
        {
            message += i;
        }

        message = I2.Loc.LocalizationManager.GetTextTranslation(message);
        for (var i = 1; i <= rewards.Count; i++)
        {
            message = message.Replace("/" + i + "/", rewards[i - 1]);
        }

        Mailbox.Instance.AddMessage(message);
    }

    public System.Collections.IEnumerator TaskWasNotCompleted(float delay, Task task)
    {
        yield return new UnityEngine.WaitForSeconds(delay);
        // If the task was finished or cancelled before the delay ended, selectedTask is another
        // value and nothing happens. The cancel button starts this coroutine with a delay of 0.
        if (selectedTask == task)
        {
            Mailbox.Instance.AddMessage(I2.Loc.LocalizationManager.GetTextTranslation("Niestety, zadanie nie zostało wykonane"));
            TaskEnded();
            Sounds.Instance.PlaySound(SoundName.TaskFailed);
        }
    }

    private void TaskEnded()
    {
        // All four counters are cleared, so the next task starts from zero whatever its type.
        data.numberOfCarsBuilt = 0;
        data.numberOfWorkersToTrain = 0;
        data.numberOfBuildingsToUpgrade = 0;
        data.numberOfTaps = 0;
        data.selectedTask = null;
        data.state = TasksState.WaitingForNewTask;
        data.timeWhenNewTasksWillBeAvailable = Player.DateTimeUtcNow().AddHours(timeForNewTasksToBeAvailableInHours);
        // The delay equals the full cooldown, measured from the time just stored.
        StartCoroutine(CheckIfWaitingTimeWasFinished((float)(timeWhenNewTasksWillBeAvailable - Player.DateTimeUtcNow())
            .TotalSeconds));
        PanelManager.Instance.TryToRefreshPanel(Panel.TaskSelected);
        Player.Instance.SaveTasks(data);
    }

    public void OnInstantiateSelectTaskPanel()
    {
        // The offers are made again when none exist yet or when they are older than the cooldown
        // hours.
        if (tasksToSelectFrom == null || TasksToSelectAreTooOld())
        {
            CreateNewTasks();
        }
    }

    public bool WasTaskSelectedToDevelopNotProducedCar()
    {
        // This check handles a missing data object or a missing selected task by returning false.
        return data != null && data.selectedTask != null && data.selectedTask.type == TaskType.ProduceNotDevelopedCars;
    }

    public int GetNotDevelopedCarIdFromTask()
    {
        // This assumes a task is selected, for instance after
        // WasTaskSelectedToDevelopNotProducedCar has returned true.
        return data.selectedTask.carId;
    }
}
