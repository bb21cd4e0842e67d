/*
 * Works out and applies what the player earned while the app was closed or paused. Start hides the
 * listed objects, then after one frame StartInNextFrame takes the absence from the static
 * pauseTime if a resume set it, or from the save otherwise. It adds the absence to the stored
 * uncollected seconds and, past the threshold, shows the panel, computes income and scientist
 * points and passes them to OnOfflineIncomeWasCalculated. That method saves the uncollected income
 * and hands the offline seconds to stands, storehouse, parking, powerups and player.
 * OnApplicationPause times a pause and reloads the scene so the same path runs again, and
 * OnIncomePanelWasClosed clears the stored totals.
 */
using Assets.Scripts;
using Assets.Scripts.Production_line.OfflineIncome;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class OfflineIncomeManager : Singleton<OfflineIncomeManager>
{
    /// <summary>
    /// Hidden in Start and shown again on both branches of StartInNextFrame, once the offline
    /// result is known.
    /// </summary>
    public List<GameObject> hiddenGameObjects;
    /// <summary>
    /// Keeps this start's absence before speedUpSecondsOffline is added to secondsOffline in
    /// OnOfflineIncomeWasCalculated.
    /// </summary>
    public int lastSecondsOffline { get; private set; }
    private const float productionTimeScaleFactor = 3.3614018f;
    private const int normalTimeScale = 1;
    private const int fastTimeScale = 1000;
    private const float maxSpeedUpGameTimeInSeconds = 743.7f;
    private const float maxSpeedUpTime = 2.5f;
    private const float trainingTimeScaleDivisor = 297.49493f;
    private const int minOfflineTimeInSecondsToCalculateOfflineIncome = 30;
    public static int timeScale = normalTimeScale;
    private ulong incomeFromSpeedUp;
    private int secondsOffline;
    private int bonusToEarningsSeconds;
    private int speedUpSecondsOffline;
    private long incomeForSubassemblies;
    private bool offlineIncomeWasCalculated;
    /// <summary>
    /// Static, so it survives the scene reload started from OnApplicationPause; StartInNextFrame
    /// reads it and then zeroes it.
    /// </summary>
    private static int pauseTime;
    private OfflineIncomeManagerData data;
    /// <summary>
    /// Starts at creation time, so a resume with no recorded pause measures from when the manager
    /// was created.
    /// </summary>
    private DateTime gamePaused = DateTime.UtcNow;

    private void Start()
    {
        data = Player.Instance.offlineIncomeManagerData;
        
        foreach (var gameObject in hiddenGameObjects)
        {
            ShowHideGameObject.Instance.HideGameObject(gameObject);
        }

        StartCoroutine(StartInNextFrame());
    }

    private IEnumerator StartInNextFrame() //needed if quit was executed on android
    {
        yield return null;

        // A nonzero pauseTime means the scene was reloaded after a pause, so it takes priority
        // over the saved offline time; a negative saved time is clamped to 0.
        secondsOffline = pauseTime > 0 ? pauseTime : Math.Max(0, SaveGame.Instance.GetOfflineTime());
        lastSecondsOffline = secondsOffline;
        bonusToEarningsSeconds = Math.Max(0, SaveGame.Instance.GetBonusToEarningsTime());
        pauseTime = 0;
        // This runs before the threshold check, so even short absences finish jobs that were
        // nearly done.
        AddOfflineTimeInSpeedUpForBuildings();
        SaveGame.canSaveSavedAt = true;

        // The sum with earlier uncollected seconds is tested: 20 s now plus 15 s stored gives 35 >
        // 30 and shows the panel, while 20 s with nothing stored does not.
        if(secondsOffline + data.secondOfflineForNotCollectedIncome > minOfflineTimeInSecondsToCalculateOfflineIncome)
        {
            Sounds.Instance.PlaySound(SoundName.OfflineIncomeCounting);
            data.secondOfflineForNotCollectedIncome += secondsOffline;
            Player.Instance.SaveOfflineIncomeManager(data);
            OfflineIncomePanel.Instance.ShowPanel(data.secondOfflineForNotCollectedIncome);
            // Income and scientist points are capped by how long raw materials could last, but the
            // panel still shows the full uncollected time. The points of earlier uncollected
            // seconds were added then, so only this absence adds more.
            int offlineTimeForExpenses = Math.Min(data.secondOfflineForNotCollectedIncome, RawMaterials.Instance.GetMaxOfflineTime());
            ulong income = GetOfflineIncome(offlineTimeForExpenses);
            int scientistsPoints = Scientists.Instance.GetAndAddPointsInOfflineTime(Math.Min(secondsOffline, offlineTimeForExpenses));
            OnOfflineIncomeWasCalculated(income, 0, scientistsPoints);

            foreach (var gameObject in hiddenGameObjects)
            {
                ShowHideGameObject.Instance.ShowGameObject(gameObject);
            }
        }
        else
        {
            foreach (var gameObject in hiddenGameObjects)
            {
                ShowHideGameObject.Instance.ShowGameObject(gameObject);
            }

            // No panel will be closed on this branch, so the event is raised here for listeners
            // waiting on that close.
            EventManager.TriggerEvent("offlineIncomePanelWasClosedOrNotShown");
        }
    }

    /// <summary>
    /// Runs only for absences under maxSpeedUpGameTimeInSeconds and only for jobs with less time
    /// left than the absence. The real delay is proportional to the time left: 371.85 s left gives
    /// 371.85 / 743.7 * 2.5 = 1.25 s. The time added is rounded to nearest plus one, here 372 + 1 =
    /// 373, so it always covers the remaining time.
    /// </summary>
    private void AddOfflineTimeInSpeedUpForBuildings()
    {
        if (secondsOffline < maxSpeedUpGameTimeInSeconds)
        {
            foreach (var stand in ProductionController.Instance.stands)
            {
                float buildingTimeLeft = stand.BuildingTimeLeft();

                if (buildingTimeLeft < secondsOffline)
                {
                    StartCoroutine(stand.TryToAddOfflineTimeForBuilding(buildingTimeLeft / maxSpeedUpGameTimeInSeconds * maxSpeedUpTime, Convert.ToInt32(buildingTimeLeft) + 1));
                }

                float upgradingTimeLeft = stand.UpgradingTimeLeft();

                if (upgradingTimeLeft < secondsOffline)
                {
                    StartCoroutine(stand.TryToAddOfflineTimeForUpgrading(upgradingTimeLeft / maxSpeedUpGameTimeInSeconds * maxSpeedUpTime, Convert.ToInt32(upgradingTimeLeft) + 1));
                }
            }

            float storehouseTimeLeft = Storehouse.Instance.UpgradingTimeLeft();

            if (storehouseTimeLeft < secondsOffline)
            {
                StartCoroutine(Storehouse.Instance.TryToAddOfflineTimeForUpgrading(storehouseTimeLeft / maxSpeedUpGameTimeInSeconds * maxSpeedUpTime, Convert.ToInt32(storehouseTimeLeft) + 1));
            }

            float parkingTimeLeft = Parking.Instance.UpgradingTimeLeft();

            if (parkingTimeLeft < secondsOffline)
            {
                StartCoroutine(Parking.Instance.TryToAddOfflineTimeForUpgrading(parkingTimeLeft / maxSpeedUpGameTimeInSeconds * maxSpeedUpTime, Convert.ToInt32(parkingTimeLeft) + 1));
            }
        }
    }

    /// <summary>
    /// Takes the worker off the stand, waits the training time left divided by the divisor but
    /// never less than maxSpeedUpTime (100 s left gives 0.34 s, so 2.5 s), then restores the worker
    /// and restarts its work.
    /// </summary>
    private IEnumerator SimulateWorkerTraining(double trainingTimeLeft, Stand stand)
    {
        Worker worker = stand.worker;

        stand.NoWorker();

        yield return new WaitForSeconds(Mathf.Max((float)trainingTimeLeft / trainingTimeScaleDivisor, maxSpeedUpTime));

        stand.worker = worker;
        stand.TryToStartWorkOfWorker();
    }

    /// <summary>
    /// Measured from when the absence began (now minus the offline seconds), so the result is
    /// negative if training had already ended by then.
    /// </summary>
    private double TrainingTimeLeft(Worker worker, int secondsOffline)
    {
        DateTime currentTime = DateTime.UtcNow - new TimeSpan(0, 0, secondsOffline);

        return (worker.trainingInformation.endDate - currentTime).TotalSeconds;
    }

    /// <summary>
    /// The flag turns repeated calls on the same instance into no-ops, so offline time is handed
    /// out only once.
    /// </summary>
    public void OnOfflineIncomeWasCalculated(ulong income, ulong workerExpenses, int scientistsPoints)
    {
        if (offlineIncomeWasCalculated)
        {
            return;
        }

        offlineIncomeWasCalculated = true;

        // The income already counts every uncollected second, multipliers included.
        ulong incomeToDisplay = income + incomeFromSpeedUp;
        data.notCollectedIncome = incomeToDisplay;
        Player.Instance.SaveOfflineIncomeManager(data);
        OfflineIncomePanel.Instance.SetIncomeAndWorkerWages(incomeToDisplay, workerExpenses, scientistsPoints);

        // Speed-up seconds are folded in here, after lastSecondsOffline was taken, so every
        // receiver below gets the larger total.
        secondsOffline += speedUpSecondsOffline;

        foreach (var stand in ProductionController.Instance.stands)
        {
            StartCoroutine(stand.TryToAddOfflineTimeForBuilding(0, secondsOffline));
            StartCoroutine(stand.TryToAddOfflineTimeForUpgrading(0, secondsOffline));
        }

        StartCoroutine(Storehouse.Instance.TryToAddOfflineTimeForUpgrading(0, secondsOffline));
        StartCoroutine(Parking.Instance.TryToAddOfflineTimeForUpgrading(0, secondsOffline));
        PowerupBonuses.Instance.AddOfflineTime(secondsOffline);
        Player.Instance.AddOflineTime(secondsOffline);
        StartCoroutine(HumanResources.Instance.AddAvailableTrainingToWorkers(0));
    }

    void OnApplicationPause(bool isPaused)
    {
        if (isPaused)
        {
            gamePaused = DateTime.UtcNow;
        }
        else
        {
            // The pause length is rounded to whole seconds.
            pauseTime = Convert.ToInt32((DateTime.UtcNow - gamePaused).TotalSeconds);

            // A reload happens only for a pause past the threshold, not right after an ad, and not
            // while the offline panel is up; otherwise pauseTime is cleared so the next start
            // reads the save.
            if (pauseTime > minOfflineTimeInSecondsToCalculateOfflineIncome &&
                !Ads.Instance.WasAdJustShown() && 
                !PanelManager.Instance.IsPanelVisible(Panel.OfflineIncome)) //after quit
            {
                Loading.Instance.ShowSceneLoadingPanel();
                StartCoroutine(LoadGameSceneInNextFrame());
            }
            else
            {
                pauseTime = 0;
            }
        }
    }

    private IEnumerator LoadGameSceneInNextFrame()
    {
        yield return null;
        // The time scale is reset before the new scene loads.
        timeScale = normalTimeScale;
        SceneManager.LoadScene("Game");
    }

    public void OnIncomePanelWasClosed()
    {
        // Cleared after collection because StartInNextFrame adds each new absence onto these
        // stored seconds.
        data.notCollectedIncome = 0;
        data.secondOfflineForNotCollectedIncome = 0;
        Player.Instance.SaveOfflineIncomeManager(data);
    }

    /// <summary>
    /// Taps per car are the car's Taps feature times the number of stands, and Convert.ToInt32
    /// rounds the factor to 3. For example, 10 taps and 5 stands give 50, times 3 is 150; with an
    /// adjusted mid price of 3000, 600 s yields 600 / 150 * 3000 = 12000.
    /// </summary>
    private ulong GetOfflineIncome(int secondsOffline)
    {
        CarInformation carInformation = Production.Instance.currentlyManufacturedCar;
        int numberOfTapsToCreateCar = carInformation.features[CarParams.Taps] * ProductionController.Instance.numberOfStands;
        int maxTapsToCalculateEfficiency = Convert.ToInt32(productionTimeScaleFactor) * numberOfTapsToCreateCar;
        long carPrice = (carInformation.MinPrice() + carInformation.MaxPrice()) / 2;
        carPrice = CarSeller.Instance.GetCarOrSubassemblyPrice(carPrice);

        return Convert.ToUInt64(secondsOffline / (float)maxTapsToCalculateEfficiency * carPrice);
    }
}
