/*
 * A task record holding its type, car, work target, duration in seconds and prices. The
 * constructor stores taskWorkUnits only in the counter that matches the type, and WasCompleted
 * compares progress against that same counter. Start must be called before FinishTime, otherwise
 * startedAt keeps its default DateTime value. priceFans is not set by the constructor, so it stays
 * 0 until assigned.
 */
using System;

public class Task
{
    public TaskType type;
    public int carId;
    public string carName;
    public int numberOfCarsToBuild;
    public int numberOfWorkersToTrain;
    public int numberOfBuildingsToUpgrade;
    public int numberOfRequiredTaps;
    public float time;
    public DateTime startedAt;
    public long priceMoney;
    public int priceFans;
    public int priceCrystals;


    public Task(TaskType type, int typeOfCarId, string carName, int taskWorkUnits, float time, long priceMoney, int priceCrystals)
    {
        this.type = type;
        carId = typeOfCarId;
        this.carName = carName;
        // For any type outside these four branches, taskWorkUnits is not stored anywhere.
        if (type == TaskType.ProduceCars || type == TaskType.ProduceNotDevelopedCars)
        {
            numberOfCarsToBuild = taskWorkUnits;
        }
        else if (type == TaskType.TrainWorkers)
        {
            numberOfWorkersToTrain = taskWorkUnits;
        }
        else if (type == TaskType.UpgradeBuildings)
        {
            numberOfBuildingsToUpgrade = taskWorkUnits;
        }
        else if (type == TaskType.Tap)
        {
            numberOfRequiredTaps = taskWorkUnits;
        }
        this.time = time;
        this.priceMoney = priceMoney;
        this.priceCrystals = priceCrystals;
    }


    public void Start()
    {
        startedAt = Player.DateTimeUtcNow();
    }


    public DateTime FinishTime()
    {
        // With time 90, the task finishes 90 seconds after the moment Start recorded.
        return startedAt.AddSeconds(time);
    }


    /// <summary>
    /// For ProduceCars with 5 cars to build, a progress of 4 returns false and 5 returns true.
    /// Types outside the four branches throw here, even though the constructor accepts them.
    /// </summary>
    public bool WasCompleted(int taskWorkUnits)
    {
        if (type == TaskType.ProduceCars || type == TaskType.ProduceNotDevelopedCars)
        {
            return taskWorkUnits >= numberOfCarsToBuild;
        }
        else if (type == TaskType.TrainWorkers)
        {
            return taskWorkUnits >= numberOfWorkersToTrain;
        }
        else if (type == TaskType.UpgradeBuildings)
        {
            return taskWorkUnits >= numberOfBuildingsToUpgrade;
        }
        else if (type == TaskType.Tap)
        {
            return taskWorkUnits >= numberOfRequiredTaps;
        }
        else
        {
            throw new Exception("Unknown task type: " + type);
        }
    }
}
