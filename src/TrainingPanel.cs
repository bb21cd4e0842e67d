/*
 * Fills the training panel for one worker and keeps it current while training runs.
 * InformationInPanel sets the worker's details and three characteristic bars with their locks,
 * then shows either the in-progress section, with ad and crystal skip buttons, effect arrows and a
 * progress coroutine, or the section that starts training. The skip price in crystals falls as
 * training progresses, and the coroutine writes it to both the label and the PayButton each tick.
 * Refreshing closes the panel and rebuilds it for the same worker. The UI fields refer to the most
 * recently built panel, and selectedWorker is shared by all button callbacks.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TrainingPanel : Singleton<TrainingPanel>
{
    [HideInInspector]
    public float updateTrainingFrequency = 1;
    [HideInInspector]
    public int crystalsForSkip;
    Worker selectedWorker;
    GameObject trainingInProgress;
    GameObject trainingNotInProgress;
    GameObject wagesArrow;
    GameObject accuracyArrow;
    GameObject speedArrow;
    GameObject strengthArrow;
    TextMeshProUGUI trainingProgressText;
    Slider trainingProgressProgressbar;
    GameObject lockAtStartAccuracy;
    GameObject lockAtHalfAccuracy;
    GameObject lockAtStartSpeed;
    GameObject lockAtHalfSpeed;
    GameObject lockAtStartStrength;
    GameObject lockAtHalfStrength;
    Button skipWatchAd;
    /// <summary>
    /// Full skip price at zero progress, from the number of trainings already completed.
    /// </summary>
    int maxCrystalsForSkip;
    TextMeshProUGUI skipCrystalsButtonText;
    PayButton payButton;

    public void ShowPanel(Worker worker, bool showAnimation) {
        selectedWorker = worker;

        Singleton<PanelManager>.Instance.ShowPanel(gameObject, string.Empty, Background.Large, Panel.Training, showAnimation, Direction.Left, InformationInPanel, panel => {
            // Refreshing closes the panel and reopens it without animation for the same worker.
            Singleton<PanelManager>.Instance.TryToClosePanel(Panel.Training);
            ShowPanel(selectedWorker, false);
        }, null, null, null, false, false, false, showAnimation);
    }

    void InformationInPanel(GameObject panel) {
        panel.transform.Find("Image/Worker image").GetComponent<Image>().sprite = Singleton<HumanResources>.Instance.GetWorkerSprite(selectedWorker);

        GameObject workerInformation = panel.transform.Find("Worker information").gameObject;
        workerInformation.transform.Find("Name").GetComponent<Text>().text = selectedWorker.name;
        workerInformation.transform.Find("Available training").GetComponent<TextMeshProUGUI>().text = Singleton<HumanResources>.Instance.GetTrainingInformation(selectedWorker);
        workerInformation.transform.Find("Perk").GetComponent<TextMeshProUGUI>().text = Singleton<HumanResources>.Instance.GetPerkInformation(selectedWorker);
        workerInformation.transform.Find("Wages").GetComponent<TextMeshProUGUI>().text = Singleton<HumanResources>.Instance.GetWagesInformation(selectedWorker, false);
        wagesArrow = workerInformation.transform.Find("Arrow").gameObject;

        GameObject accuracy = panel.transform.Find("Accuracy").gameObject;
        UpdateProgressbar(accuracy, selectedWorker.characteristics.accuracy);
        // The ref parameters store the arrow and lock objects into the fields that HideLocks and
        // the arrow methods use.
        SetFields(accuracy, ref accuracyArrow, ref lockAtStartAccuracy, ref lockAtHalfAccuracy);

        GameObject speed = panel.transform.Find("Speed").gameObject;
        UpdateProgressbar(speed, selectedWorker.characteristics.speed);
        SetFields(speed, ref speedArrow, ref lockAtStartSpeed, ref lockAtHalfSpeed);

        GameObject strength = panel.transform.Find("Strength").gameObject;
        UpdateProgressbar(strength, selectedWorker.characteristics.strength);
        SetFields(strength, ref strengthArrow, ref lockAtStartStrength, ref lockAtHalfStrength);

        trainingInProgress = panel.transform.Find("Training in progress").gameObject;
        trainingProgressText = trainingInProgress.transform.Find("Training progress").GetComponent<TextMeshProUGUI>();
        trainingProgressProgressbar = panel.transform.Find("Training in progress/Training progressbar").GetComponent<Slider>();
        trainingNotInProgress = panel.transform.Find("Training not in progress").gameObject;

        // Must follow the SetFields calls, since it reads the lock fields they fill.
        HideLocks();

        if (selectedWorker.trains) {
            trainingInProgress.SetActive(true);
            trainingNotInProgress.SetActive(false);

            skipWatchAd = trainingInProgress.transform.Find("Watch ad").GetComponent<Button>();
            skipWatchAd.onClick.AddListener(
                () => { Singleton<Ads>.Instance.ShowAd(() => {
                    Singleton<HumanResources>.Instance.SkipTrainingWatchAd(selectedWorker);
                    AnalyticsEvents.EventsManagerMethods.OnAdWasWatched("Zakładka pracownicy - Pomiń szkolenie"); 
                    }); }
            );
            var skipCrystals = trainingInProgress.transform.Find("Currency").GetComponent<Button>();
            maxCrystalsForSkip = Singleton<HumanResources>.Instance.GetSkipTrainingPriceInCrystals(selectedWorker.trainingInformation.amountOfTrainingCompleted);
            skipCrystals.onClick.AddListener(
                () => { Singleton<HumanResources>.Instance.SkipTrainingCrystals(selectedWorker); }
            );
            skipCrystalsButtonText = skipCrystals.transform.Find("Text").GetComponent<TextMeshProUGUI>();
            skipCrystalsButtonText.text = maxCrystalsForSkip.ToString() + " " + Sprites.crystalsSprite;
            payButton = skipCrystals.gameObject.AddComponent<PayButton>();
            // Sets the first price at progress 0, i.e. the full price, and must follow the
            // PayButton's creation because it writes payButton.price.
            SetSkipCrystalsButtonText(0f);
            StartCoroutine(payButton.UpdateSetInteractable(PayButtonType.Crystals, updateTrainingFrequency));

            ShowArrows();

            StartCoroutine(UpdateTrainingProgress());
        } else {
            HideArrows();

            // A worker with every characteristic at its maximum gets no training section at all.
            if (selectedWorker.CanTrain() == false) {
                trainingNotInProgress.SetActive(false);
            } else {
                Button train = trainingNotInProgress.transform.Find("Train").GetComponent<Button>();
                train.onClick.AddListener(() => {
                    Singleton<HumanResources>.Instance.StartTraining(selectedWorker);
                });
                train.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = I2.Loc.LocalizationManager.GetTextTranslation("Szkól") + " " + DisplayedLeftTime.WithSquareBrackets(Singleton<HumanResources>.Instance.GetTrainingTime(selectedWorker.trainingInformation.amountOfTrainingCompleted));
                // Training also needs at least one available training left.
                train.interactable = selectedWorker.availableTraining > 0 && selectedWorker.CanTrain();
            }
        }
    }

    /// <summary>
    /// The "End" piece stays visible only when the bar is at its maximum.
    /// </summary>
    void UpdateProgressbar(GameObject container, int value) {
        Slider progressbar = container.transform.Find("Progressbar").GetComponent<Slider>();
        progressbar.value = value;
        if (progressbar.normalizedValue != 1) {
            progressbar.transform.Find("End").gameObject.SetActive(false);
        }
    }

    void SetFields(GameObject container, ref GameObject arrow, ref GameObject lockAtStart, ref GameObject lockAtHalf) {
        arrow = container.transform.Find("Arrow").gameObject;
        lockAtStart = container.transform.Find("Progressbar/Lock at start").gameObject;
        lockAtHalf = container.transform.Find("Progressbar/Lock at half").gameObject;
    }

    void HideLocks() {
        HideLocksForCharacteristic(selectedWorker.characteristics.maxAccuracy, lockAtStartAccuracy, lockAtHalfAccuracy);
        HideLocksForCharacteristic(selectedWorker.characteristics.maxSpeed, lockAtStartSpeed, lockAtHalfSpeed);
        HideLocksForCharacteristic(selectedWorker.characteristics.maxStrength, lockAtStartStrength, lockAtHalfStrength);
    }

    /// <summary>
    /// Maximum 0 hides only the half lock; half the training maximum hides only the start lock; the
    /// full maximum hides both. Any other maximum leaves both locks as they are. For example, if
    /// maxTrainingCharacteristicsValue is 20, a maximum of 10 hides the start lock.
    /// </summary>
    void HideLocksForCharacteristic(int maxCharacteristic, GameObject lockAtStart, GameObject lockAtHalf) {
        if (maxCharacteristic == 0) {
            lockAtHalf.SetActive(false);
        } else if (maxCharacteristic == Singleton<HumanResources>.Instance.maxTrainingCharacteristicsValue / 2) {
            lockAtStart.SetActive(false);
        } else if (maxCharacteristic == Singleton<HumanResources>.Instance.maxTrainingCharacteristicsValue) {
            lockAtHalf.SetActive(false);
            lockAtStart.SetActive(false);
        }
    }

    /// <summary>
    /// Progress is the elapsed fraction: with 600 seconds in total and 150 left it is 0.75. The
    /// loop ends when the worker stops training.
    /// </summary>
    IEnumerator UpdateTrainingProgress() {
        while (selectedWorker.trains) {
            float totalTime = (float)(selectedWorker.trainingInformation.endDate - selectedWorker.trainingInformation.startDate).TotalSeconds;
            float timeLeft = Singleton<HumanResources>.Instance.GetTrainingTimeLeft(selectedWorker);
            trainingProgressText.text = Singleton<HumanResources>.Instance.GetTrainingText(timeLeft);
            float progress = (totalTime - timeLeft) / totalTime;
            SetSkipCrystalsButtonText(progress);
            trainingProgressProgressbar.value = progress;
            yield return new WaitForSeconds(updateTrainingFrequency);
        }
    }

    /// <summary>
    /// The price is ceil((1 - progress) * max), clamped to between 1 and max. With max 10, progress
    /// 0.75 gives 3, and progress 0.99 or 1 gives 1, so skipping never becomes free.
    /// </summary>
    void SetSkipCrystalsButtonText(float progress) {
        crystalsForSkip = Mathf.Clamp(Mathf.CeilToInt((1f - progress) * maxCrystalsForSkip), 1, maxCrystalsForSkip);        
        skipCrystalsButtonText.text = crystalsForSkip.ToString() + " " + Sprites.crystalsSprite;
        payButton.price = System.Convert.ToUInt64(crystalsForSkip);
    }

    /// <summary>
    /// Each arrow shows whether the running training will raise that value.
    /// </summary>
    void ShowArrows() {
        wagesArrow.SetActive(selectedWorker.trainingInformation.trainingEffects.willWagesIncrease);
        accuracyArrow.SetActive(selectedWorker.trainingInformation.trainingEffects.willAccuracyIncrease);
        speedArrow.SetActive(selectedWorker.trainingInformation.trainingEffects.willSpeedIncrease);
        strengthArrow.SetActive(selectedWorker.trainingInformation.trainingEffects.willStrengthIncrease);
    }

    void HideArrows() {
        wagesArrow.SetActive(false);
        accuracyArrow.SetActive(false);
        speedArrow.SetActive(false);
        strengthArrow.SetActive(false);
    }
}
