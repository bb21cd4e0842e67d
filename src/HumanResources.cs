using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using UnityEngine;

/// <summary>
/// The staff: a recruitment list for each stand and for the maintenance person ("Konserwator"),
/// hiring, dismissing, wages and training. One worker per stand. The data is the one Player loaded,
/// so a new load (prestige, bankruptcy, cloud save) replaces it.
/// </summary>
public class HumanResources : Singleton<HumanResources>
{
    public const string maintenancePersonStandName = "Konserwator";

    [HideInInspector] public string selectedStandName;
    [HideInInspector] public int hiringWorkerPriceInCrystals = 30;
    [HideInInspector] public int replaceWorkersPriceInCrystals = 5;
    [HideInInspector] public float updateUIFrequency = 1;
    [HideInInspector] public int maxTrainingCharacteristicsValue = 20;

    /// <summary>
    /// Seconds between two checks for due wages and trainings.
    /// </summary>
    private float updateWorkersFrequency = 15;
    /// <summary>
    /// On the in-game clock: wages are paid for each shift, a training is earned each day.
    /// </summary>
    private int hoursBetweenSalaries = 8;
    private int hoursBetweenAvailableTrainings = 24;
    /// <summary>
    /// The recruitment list is replaced each day at this hour, UTC.
    /// </summary>
    private int hourOfNewWorkerOffers = 23;
    private int minWages = 50;
    private int maxWages = 100;
    private int availableTrainingOfWorker = 1;
    private int availableTrainingOfWorkerHiredByPaying = 5;
    /// <summary>
    /// The first training takes 10 minutes and each one after it 5 minutes more. Skipping costs a
    /// crystal for every 5 minutes of the whole training.
    /// </summary>
    private float trainingTimeInSeconds = 600;
    private float trainingTimeAddedAfterEachTraining = 300;
    private float trainingSecondsForOneCrystal = 300;
    /// <summary>
    /// Each point of speed takes 2% off the time of a single work, each point of strength 1%.
    /// </summary>
    private float singleWorkTimeReductionForSpeed = 0.02f;
    private float singleWorkTimeReductionForStrength = 0.01f;

    private static readonly string[] firstNames =
    {
        "Adam", "Bartosz", "Damian", "Grzegorz", "Jakub", "Jan", "Kamil", "Krzysztof", "Marek", "Michał",
        "Paweł", "Piotr", "Tomasz", "Wojciech", "Anna", "Ewa", "Joanna", "Katarzyna", "Magdalena", "Monika"
    };
    private static readonly string[] lastNames =
    {
        "Nowak", "Wójcik", "Kowalczyk", "Mazur", "Krawczyk", "Zając", "Król", "Wieczorek", "Pawlak", "Michalak",
        "Sikora", "Baran", "Duda", "Szewczyk", "Kaczmarek", "Adamczyk"
    };
    private static readonly Perks[] perksOfWorkersNotHiredByPaying = { Perks.Accuracy, Perks.Loyalty, Perks.Retiree, Perks.Speed, Perks.Strength };
    private static readonly Dictionary<Perks, string> perkNames = new Dictionary<Perks, string>()
    {
        { Perks.Accuracy, "Dokładny" },
        { Perks.Loyalty, "Lojalny" },
        { Perks.Outstanding, "Wybitny" },
        { Perks.Retiree, "Emeryt" },
        { Perks.Speed, "Szybki" },
        { Perks.SpeedAtOneShift, "Szybki na jednej zmianie" },
        { Perks.Strength, "Silny" },
    };

    protected HumanResources() { }

    public static HumanResourcesData data
    {
        get { return Singleton<Player>.Instance.humanResourcesData; }
    }

    public static void Save()
    {
        Player.SaveHumanResources();
    }

    private void Start()
    {
        StartCoroutine(AssignWorkersWhenStandsAreReady());
        StartCoroutine(UpdateWorkers());
    }

    /// <summary>
    /// Puts the saved workers to work and resumes their trainings once every stand has registered.
    /// </summary>
    private IEnumerator AssignWorkersWhenStandsAreReady()
    {
        while (Singleton<ProductionController>.Instance.stands.Count < Singleton<ProductionController>.Instance.numberOfStands)
        {
            yield return null;
        }

        foreach (Stand stand in Singleton<ProductionController>.Instance.stands)
        {
            if (stand.WasBuilt())
            {
                stand.TryToReplaceWorker();
            }
        }

        if (MaintenancePersonIsHired())
        {
            Singleton<MaintenancePerson>.Instance.TryToReplaceWorker();
        }

        foreach (Worker worker in data.employedWorkers.Where(worker => worker.trains).ToList())
        {
            StartCoroutine(FinishTrainingAtEndDate(worker));
        }
    }

    private IEnumerator UpdateWorkers()
    {
        while (true)
        {
            yield return new WaitForSeconds(updateWorkersFrequency);
            StartCoroutine(PayToWorkers(0));
            StartCoroutine(AddAvailableTrainingToWorkers(0));
        }
    }

    public void Show()
    {
        Singleton<AllWorkersPanel>.Instance.ShowPanel(true);
    }

    /// <summary>
    /// Opens the recruitment list for a stand, or for the maintenance person. The list is replaced
    /// when its time has come, otherwise filled up where a candidate was hired.
    /// </summary>
    public void RecruitmentDepartment(string standName)
    {
        selectedStandName = standName;

        if (DateTime.UtcNow >= data.timeWhenNewWorkerOffersWillAppear)
        {
            NewNotEmployedWorkers();
        }
        else
        {
            AddNotEmployedWorkers(standName);
            Save();
        }

        // The recruitment panel opens the staff panel again when it closes.
        Singleton<PanelManager>.Instance.TryToClosePanel(Panel.AllWorkers);
        Singleton<RecruitmentDepartmentPanel>.Instance.ShowPanel(GetWorkersForStand());
    }

    public List<Worker> GetWorkersForStand()
    {
        return GetNotEmployedWorkers(selectedStandName);
    }

    private List<Worker> GetNotEmployedWorkers(string standName)
    {
        return data.notEmployedWorkers.Where(worker => worker.workInformation.standName == standName).ToList();
    }

    /// <summary>
    /// A new list: for each stand and for the maintenance person as many candidates as the
    /// recruitment panel shows. The next list comes at the next 23:00 UTC.
    /// </summary>
    public void NewNotEmployedWorkers()
    {
        data.notEmployedWorkers.Clear();

        foreach (Stand stand in Singleton<ProductionController>.Instance.stands)
        {
            AddNotEmployedWorkers(stand.standName);
        }
        AddNotEmployedWorkers(maintenancePersonStandName);

        DateTime now = DateTime.UtcNow;
        data.timeWhenNewWorkerOffersWillAppear = new DateTime(now.Year, now.Month, now.Day, hourOfNewWorkerOffers, 0, 0);
        if (now >= data.timeWhenNewWorkerOffersWillAppear)
        {
            data.timeWhenNewWorkerOffersWillAppear = data.timeWhenNewWorkerOffersWillAppear.AddDays(1);
        }

        Save();
    }

    /// <summary>
    /// Fills the stand's candidates up to the number the panel shows. One of them, the last, is
    /// hired for crystals.
    /// </summary>
    private void AddNotEmployedWorkers(string standName)
    {
        int numberOfWorkers = Singleton<RecruitmentDepartmentPanel>.Instance.workers;
        List<Worker> workers = GetNotEmployedWorkers(standName);
        bool thereIsWorkerHiredByPaying = workers.Any(worker => worker.hiredByPayingCrystals);

        for (int i = workers.Count; i < numberOfWorkers; i++)
        {
            bool hiredByPaying = !thereIsWorkerHiredByPaying && i == numberOfWorkers - 1;
            data.notEmployedWorkers.Add(new Worker(standName, hiredByPaying));
        }
    }

    /// <summary>
    /// Replaces the list when its time comes, unless it was replaced meanwhile.
    /// </summary>
    public IEnumerator ReplaceWorkers(float delay)
    {
        DateTime timeWhenNewWorkerOffersWillAppear = data.timeWhenNewWorkerOffersWillAppear;
        yield return new WaitForSeconds(delay);

        if (data.timeWhenNewWorkerOffersWillAppear == timeWhenNewWorkerOffersWillAppear)
        {
            ReplaceWorkersInRecruitmentDepartment();
        }
    }

    public void ReplaceWorkersAdvertisement()
    {
        ReplaceWorkersInRecruitmentDepartment();
    }

    public void ReplaceWorkersCrystals()
    {
        if (Player.SubtractCrystals(replaceWorkersPriceInCrystals))
        {
            ReplaceWorkersInRecruitmentDepartment();
        }
    }

    private void ReplaceWorkersInRecruitmentDepartment()
    {
        NewNotEmployedWorkers();
        Singleton<PanelManager>.Instance.TryToRefreshPanel(Panel.RecruitmentDepartment);
    }

    /// <summary>
    /// Hires a candidate (for crystals if the candidate asks for them) and puts the worker to work.
    /// A worker already on that stand leaves.
    /// </summary>
    public void EmployWorker(Worker worker)
    {
        if (worker.hiredByPayingCrystals && !Player.SubtractCrystals(hiringWorkerPriceInCrystals))
        {
            return;
        }

        string standName = worker.workInformation.standName;
        Worker previousWorker = WorkerWasEmployedOnStand(standName);
        if (previousWorker != null)
        {
            data.employedWorkers.Remove(previousWorker);
        }

        data.notEmployedWorkers.Remove(worker);
        DateTime now = Singleton<Player>.Instance.dateTime;
        worker.dates.dateOfReceiptOfSalary = now.AddHours(hoursBetweenSalaries);
        worker.dates.dateOfReceiptOfAvailableTraining = now.AddHours(hoursBetweenAvailableTrainings);
        data.employedWorkers.Add(worker);
        Save();

        ReplaceWorkerAtWork(standName);
        AnalyticsEvents.EventsManagerMethods.EmployeeHired(standName);
        Singleton<Achievements>.Instance.AddAmountToAchievement(1, AchievementType.WorkersTotal);
    }

    /// <summary>
    /// Called when a stand has been built: its worker, if one was hired, starts there, and with the
    /// last stand the maintenance person starts too.
    /// </summary>
    public void EmployWorkerOnStand(int standNumber, bool isFinalStand)
    {
        Stand stand = Singleton<ProductionController>.Instance.stands.FirstOrDefault(s => s.number == standNumber);
        if (stand != null)
        {
            stand.TryToReplaceWorker();
        }

        if (isFinalStand && MaintenancePersonIsHired())
        {
            Singleton<MaintenancePerson>.Instance.TryToReplaceWorker();
        }
    }

    public void DismissWorker(Worker worker)
    {
        data.employedWorkers.Remove(worker);
        Save();

        ReplaceWorkerAtWork(worker.workInformation.standName);
        Singleton<Achievements>.Instance.AddAmountToAchievement(1, AchievementType.Fire);
    }

    /// <summary>
    /// The stand (or the maintenance person) takes the worker now employed there, or none.
    /// </summary>
    private void ReplaceWorkerAtWork(string standName)
    {
        if (standName == maintenancePersonStandName)
        {
            Singleton<MaintenancePerson>.Instance.TryToReplaceWorker();
            return;
        }

        Stand stand = Singleton<ProductionController>.Instance.stands.FirstOrDefault(s => s.standName == standName);
        if (stand != null && stand.WasBuilt())
        {
            stand.TryToReplaceWorker();
        }
    }

    public Worker WorkerWasEmployedOnStand(string standName)
    {
        return data.employedWorkers.FirstOrDefault(worker => worker.workInformation.standName == standName);
    }

    public Worker GetWorker(Stand stand)
    {
        return WorkerWasEmployedOnStand(stand.standName);
    }

    public bool MaintenancePersonIsHired()
    {
        return data.employedWorkers.Any(worker => worker.IsMaintenancePerson());
    }

    public bool WorkersCantBeTrained()
    {
        return !data.employedWorkers.Any(worker => !worker.IsMaintenancePerson() && worker.CanTrain());
    }

    /// <summary>
    /// Pays every salary that has fallen due on the in-game clock, one shift's wages each, even
    /// into debt.
    /// </summary>
    public IEnumerator PayToWorkers(float delay)
    {
        yield return new WaitForSeconds(delay);

        DateTime now = Singleton<Player>.Instance.dateTime;
        ulong wages = 0;
        foreach (Worker worker in data.employedWorkers)
        {
            while (worker.dates.dateOfReceiptOfSalary <= now)
            {
                wages += Convert.ToUInt64(worker.Wages());
                worker.dates.dateOfReceiptOfSalary = worker.dates.dateOfReceiptOfSalary.AddHours(hoursBetweenSalaries);
            }
        }

        if (wages > 0)
        {
            Player.SubtractMoney(wages);
            data.alreadyPaidWages += wages;
            Save();
            Singleton<Achievements>.Instance.AddAmountToAchievement(Convert.ToInt64(wages), AchievementType.MoneySpentOnCosts);
        }
    }

    /// <summary>
    /// Gives each worker a training for every in-game day since the last one. The maintenance
    /// person is not trained.
    /// </summary>
    public IEnumerator AddAvailableTrainingToWorkers(float delay)
    {
        yield return new WaitForSeconds(delay);

        DateTime now = Singleton<Player>.Instance.dateTime;
        bool trainingWasAdded = false;
        foreach (Worker worker in data.employedWorkers.Where(worker => !worker.IsMaintenancePerson()))
        {
            while (worker.dates.dateOfReceiptOfAvailableTraining <= now)
            {
                worker.availableTraining++;
                worker.dates.dateOfReceiptOfAvailableTraining = worker.dates.dateOfReceiptOfAvailableTraining.AddHours(hoursBetweenAvailableTrainings);
                trainingWasAdded = true;
            }
        }

        if (trainingWasAdded)
        {
            Save();
            RefreshPanels();
            Singleton<Tutorial>.Instance.TryToShow(TutorialStep.TrainingOfWorker);
        }
    }

    public void AddAvailableTrainingForAllWorkers(int amount)
    {
        foreach (Worker worker in data.employedWorkers.Where(worker => !worker.IsMaintenancePerson()))
        {
            worker.availableTraining += amount;
        }

        Save();
        RefreshPanels();
    }

    /// <summary>
    /// Uses one available training. Each characteristic below its limit will grow by one, and the
    /// wages with them unless the worker is loyal. The worker does not work meanwhile.
    /// </summary>
    public void StartTraining(Worker worker)
    {
        if (worker.trains || worker.availableTraining <= 0 || !worker.CanTrain())
        {
            return;
        }

        worker.availableTraining--;
        worker.trains = true;
        worker.trainingInformation.startDate = DateTime.UtcNow;
        worker.trainingInformation.endDate = worker.trainingInformation.startDate.AddSeconds(GetTrainingTime(worker.trainingInformation.amountOfTrainingCompleted));
        worker.trainingInformation.trainingEffects.willAccuracyIncrease = worker.characteristics.accuracy < worker.characteristics.maxAccuracy;
        worker.trainingInformation.trainingEffects.willSpeedIncrease = worker.characteristics.speed < worker.characteristics.maxSpeed;
        worker.trainingInformation.trainingEffects.willStrengthIncrease = worker.characteristics.strength < worker.characteristics.maxStrength;
        worker.trainingInformation.trainingEffects.willWagesIncrease = worker.Perk != Perks.Loyalty;
        Save();

        ReplaceWorkerAtWork(worker.workInformation.standName);
        StartCoroutine(FinishTrainingAtEndDate(worker));
        Singleton<Tutorial>.Instance.TryToHide(TutorialStep.TrainingOfWorker);
        RefreshPanels();
    }

    private IEnumerator FinishTrainingAtEndDate(Worker worker)
    {
        DateTime endDate = worker.trainingInformation.endDate;
        yield return new WaitForSeconds(GetTrainingTimeLeft(worker));

        // After a skip the worker may train again: only the training waited for is finished here.
        if (worker.trainingInformation.endDate == endDate)
        {
            FinishTraining(worker);
        }
    }

    public void SkipTrainingCrystals(Worker worker)
    {
        // The price the training panel shows, which falls as the training goes on.
        int price = Singleton<TrainingPanel>.Instance.crystalsForSkip > 0 ? Singleton<TrainingPanel>.Instance.crystalsForSkip : GetSkipTrainingPriceInCrystals(worker.trainingInformation.amountOfTrainingCompleted);
        if (Player.SubtractCrystals(price))
        {
            FinishTraining(worker);
        }
    }

    public void SkipTrainingWatchAd(Worker worker)
    {
        FinishTraining(worker);
    }

    /// <summary>
    /// Counts the training for the tasks and the achievements and puts the worker back to work. A
    /// worker dismissed meanwhile is left alone.
    /// </summary>
    private void FinishTraining(Worker worker)
    {
        if (!worker.trains || !data.employedWorkers.Contains(worker))
        {
            return;
        }

        worker.trains = false;
        worker.trainingInformation.amountOfTrainingCompleted++;
        if (worker.trainingInformation.trainingEffects.willAccuracyIncrease)
        {
            worker.characteristics.accuracy++;
        }
        if (worker.trainingInformation.trainingEffects.willSpeedIncrease)
        {
            worker.characteristics.speed++;
        }
        if (worker.trainingInformation.trainingEffects.willStrengthIncrease)
        {
            worker.characteristics.strength++;
        }
        Save();

        ReplaceWorkerAtWork(worker.workInformation.standName);
        RefreshPanels();
        AnalyticsEvents.EventsManagerMethods.EmployeeUpgraded(worker.workInformation.standName);
        Singleton<Achievements>.Instance.AddAmountToAchievement(1, AchievementType.BoostTrainings);
        if (worker.IsIdeal())
        {
            Singleton<Achievements>.Instance.AddAmountToAchievement(1, AchievementType.CaptainLevel);
        }
        Singleton<Tasks>.Instance.WorkerWasTrained();
    }

    /// <summary>
    /// The staff panel is redrawn first, so the training panel stays over it.
    /// </summary>
    private void RefreshPanels()
    {
        Singleton<PanelManager>.Instance.TryToRefreshPanel(Panel.AllWorkers);
        Singleton<PanelManager>.Instance.TryToRefreshPanel(Panel.Training);
    }

    public float GetTrainingTime(int amountOfTrainingCompleted)
    {
        return trainingTimeInSeconds + trainingTimeAddedAfterEachTraining * amountOfTrainingCompleted;
    }

    public float GetTrainingTimeLeft(Worker worker)
    {
        return Mathf.Max(0, (float)(worker.trainingInformation.endDate - DateTime.UtcNow).TotalSeconds);
    }

    public int GetSkipTrainingPriceInCrystals(int amountOfTrainingCompleted)
    {
        return Mathf.CeilToInt(GetTrainingTime(amountOfTrainingCompleted) / trainingSecondsForOneCrystal);
    }

    public string GetTrainingText(float timeLeft)
    {
        return LocalizationManager.GetTextTranslation("Szkolenie") + " " + DisplayedLeftTime.WithoutSquareBracketsAndWithoutZeros(timeLeft);
    }

    /// <summary>
    /// Seconds the worker needs for one work at a stand: speed and strength shorten it, and so does
    /// the faster workers bonus.
    /// </summary>
    public float GetTimeOfFinishingSingleWork(Worker worker)
    {
        if (worker == null)
        {
            return Stand.defaultTimeOfFinishingSingleWork;
        }

        float reduction = 1 - worker.characteristics.speed * singleWorkTimeReductionForSpeed - worker.characteristics.strength * singleWorkTimeReductionForStrength;
        return Stand.defaultTimeOfFinishingSingleWork * reduction * Singleton<Bonuses>.Instance.GetFasterWorkersMultiplier();
    }

    public string GetRandomName()
    {
        return firstNames[UnityEngine.Random.Range(0, firstNames.Length)] + " " + lastNames[UnityEngine.Random.Range(0, lastNames.Length)];
    }

    /// <summary>
    /// Workers hired for crystals are outstanding; the others get one of the other perks.
    /// </summary>
    public Perks GetPerk(bool hiredByPaying)
    {
        if (hiredByPaying)
        {
            return Perks.Outstanding;
        }
        return perksOfWorkersNotHiredByPaying[UnityEngine.Random.Range(0, perksOfWorkersNotHiredByPaying.Length)];
    }

    public int GetAvailableTraining(bool hiredByPaying)
    {
        return hiredByPaying ? availableTrainingOfWorkerHiredByPaying : availableTrainingOfWorker;
    }

    /// <summary>
    /// Base wages for one shift; training raises them (see Worker.Wages).
    /// </summary>
    public int GetWages()
    {
        return UnityEngine.Random.Range(minWages, maxWages + 1);
    }

    /// <summary>
    /// One picture for each perk, in the order of Perks.
    /// </summary>
    public Sprite GetWorkerSprite(Worker worker)
    {
        return Resources.LoadAll<Sprite>("Sprites/Workers")[(int)worker.Perk];
    }

    public string GetPerkInformation(Worker worker)
    {
        return LocalizationManager.GetTextTranslation("Cecha:") + " " + LocalizationManager.GetTextTranslation(perkNames[worker.Perk]);
    }

    public string GetTrainingInformation(Worker worker)
    {
        return LocalizationManager.GetTextTranslation("Dostępne szkolenia:") + " " + worker.availableTraining;
    }

    public string GetWagesInformation(Worker worker, bool withTitle)
    {
        string wages = DisplayedAmount.GetDisplayedAmount(Convert.ToInt64(worker.Wages())) + " " + Sprites.moneySprite;
        return withTitle ? LocalizationManager.GetTextTranslation("Pensja:") + " " + wages : wages;
    }
}
