/// <summary>
/// Tasks picks a type at random over all values, so each value is an equally likely task.
/// </summary>
public enum TaskType
{
    ProduceCars,
    ProduceNotDevelopedCars,
    Tap,
    TrainWorkers,
    UpgradeBuildings
}
