using System;

/// <summary>
/// The parts of a worker's record. They are value types, so each is changed in place on the
/// worker and saved with it.
/// </summary>
public partial class Worker
{
    [Serializable]
    public struct WorkInformation
    {
        /// <summary>
        /// The stand the worker belongs to, or "Konserwator" for the maintenance person.
        /// </summary>
        public string standName;
    }

    [Serializable]
    public struct Characteristics
    {
        public int accuracy;
        public int speed;
        public int strength;
        public int maxAccuracy;
        public int maxSpeed;
        public int maxStrength;
    }

    [Serializable]
    public struct Training
    {
        public int amountOfTrainingCompleted;
        public DateTime startDate;
        public DateTime endDate;
        public TrainingEffects trainingEffects;
    }

    /// <summary>
    /// What the running training will change when it ends.
    /// </summary>
    [Serializable]
    public struct TrainingEffects
    {
        public bool willAccuracyIncrease;
        public bool willSpeedIncrease;
        public bool willStrengthIncrease;
        public bool willWagesIncrease;
    }

    /// <summary>
    /// Next dates on the in-game clock when the worker gets a training and a salary.
    /// </summary>
    [Serializable]
    public struct Dates
    {
        public DateTime dateOfReceiptOfAvailableTraining;
        public DateTime dateOfReceiptOfSalary;
    }
}
