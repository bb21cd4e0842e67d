/*
 * Builds the tasks screen for whichever state Tasks is in: the list of offered tasks, the progress
 * of the accepted task, or the cooldown countdown. Show picks the panel type and passes
 * PanelManager two callbacks: one fills the panel and one closes it and shows it again to refresh
 * it. Polling coroutines update the text once per second while the state stays the same, and
 * DOTween loops animate circles on offers for cars that are not yet developed. Buttons send the
 * player's choices back to Tasks, which owns all the data.
 */
using DG.Tweening;

public class TasksPanel : Singleton<TasksPanel>
{
    private float updatePanelFrequency = 1f;
    private readonly UnityEngine.Vector3 circleFinalScale = new UnityEngine.Vector3(2.5f, 2.5f);

    private TasksState state => Tasks.Instance.state;

    private UnityEngine.Animator replaceTasksAnimation;

    private const float circleAnimationDelay = 1f;
    private const float circleAnimationTime = 2f;
    private const float circleFadeDelay = 1.2f;
    private const float circleFadeTime = 0.4f;

    public void Show(bool showAnimation)
    {
        if ((Testing.Instance != null) && Testing.Instance.shorterTime)
        {
            // With testing's shorter time, the cooldown drops to about 11 seconds.
            Tasks.Instance.timeForNewTasksToBeAvailableInHours = 0.003f;
        }

        var timeLeft = (float)(Tasks.Instance.timeWhenNewTasksWillBeAvailable - Player.DateTimeUtcNow()).TotalSeconds;
        // When the cooldown has already passed, the delay is 0. The coroutine then runs up to its
        // end inside StartCoroutine, without yielding, so the state is already NotSelected before
        // the panel type is chosen below.
        StartCoroutine(CheckIfWaitingTimeWasFinished((timeLeft <= 0 ? 0 : timeLeft)));

        var panelType = Panel.SelectTask;
        if (state == TasksState.Selected)
        {
            panelType = Panel.TaskSelected;
        }
        else if (state == TasksState.WaitingForNewTask)
        {
            panelType = Panel.WaitingForNewTask;
        }

        PanelManager.Instance.ShowPanel(gameObject,
            "Zadania",
            state == TasksState.WaitingForNewTask ? Background.TasksWaiting : Background.Tasks,
            panelType,
            showAnimation, Direction.Right,
            panel =>
            {
                // The state is read again when the panel is filled, so it can differ from the one
                // used to pick panelType.
                if (state == TasksState.NotSelected)
                {
                    InstantiateSelectTaskPanel(panel);
                }
                else if (state == TasksState.Selected)
                {
                    InstantiateTaskSelectedPanel(panel);
                }
                else
                {
                    InstantiateWaitingForNewTaskPanel(panel);
                }
            },
            panel =>
            {
                PanelManager.Instance.TryToClosePanel(panelType);
                // Closing and showing again without animation is how the panel refreshes itself.
                Show(false);
            },
            sendEvent: showAnimation);
    }

    private System.Collections.IEnumerator CheckIfWaitingTimeWasFinished(float delay)
    {
        var isThereAnyDelay = delay > 0;
        if (isThereAnyDelay)
        {
            yield return new UnityEngine.WaitForSeconds(delay);
        }

        if (state == TasksState.WaitingForNewTask)
        {
            // After a real wait the panel must be refreshed. With no delay the panel is still
            // being built with the new state, so refreshPanel is false.
            Tasks.Instance.NewTasksAreAvailable(isThereAnyDelay);
        }
    }

    private void InstantiateSelectTaskPanel(UnityEngine.GameObject panel)
    {
        // New offers must exist before tasksToSelectFrom is indexed below.
        Tasks.Instance.OnInstantiateSelectTaskPanel();

        var tasks = panel.transform.Find("Tasks").gameObject;
        replaceTasksAnimation = tasks.GetComponent<UnityEngine.Animator>();

        for (var taskNumber = 0; taskNumber < Tasks.Instance.numberOfTasksToSelectFrom; taskNumber++)
        {
            // Container i shows offer i, so the "Tasks" object needs at least
            // numberOfTasksToSelectFrom children.
            var task = Tasks.Instance.tasksToSelectFrom[taskNumber];
            var taskContainer = tasks.transform.GetChild(taskNumber).gameObject;
            InformationInTaskContainer(task, taskContainer);

            var acceptTaskButton = taskContainer.transform.Find("Accept").GetComponent<UnityEngine.UI.Button>();
            // task is declared inside the loop, so each button's delegate captures its own offer.
            acceptTaskButton.onClick.AddListener(delegate { Tasks.Instance.AcceptTask(task); });
        }

        var changeTasksButton = panel.transform.Find("Change tasks").GetComponent<UnityEngine.UI.Button>();
        changeTasksButton.onClick.AddListener(delegate
        {
            // The tasks are changed only in the callback that Ads runs.
            Ads.Instance.ShowAd(delegate
            {
                Tasks.Instance.ChangeTasks();
                AnalyticsEvents.EventsManagerMethods.OnAdWasWatched("Zakładka produkcja - Zmień zadanie");
            }, true);
        });
    }

    private void InformationInTaskContainer(Task task, UnityEngine.GameObject taskContainer)
    {
        var image = taskContainer.transform.Find("Image/Car image").GetComponent<UnityEngine.UI.Image>();

        var description = string.Empty;
        var taskSubject = string.Empty;
        if (task.type == TaskType.ProduceCars || task.type == TaskType.ProduceNotDevelopedCars)
        {
            image.sprite = Production.Instance.GetCarSprite(task.carId);
            description = I2.Loc.LocalizationManager.GetTextTranslation("Wyprodukuj");
            taskSubject = task.carName;
            if (task.type == TaskType.ProduceNotDevelopedCars)
            {
                var circleMask = taskContainer.transform.Find("Image/Circle mask").gameObject;
                var firstCircle = circleMask.transform.Find("Circle 1").gameObject;
                var secondCircle = circleMask.transform.Find("Circle 2").gameObject;

                // The two circles run one second apart, so a new ripple begins while the previous
                // one is still growing.
                StartCoroutine(CircleAnimation(firstCircle, 0f));
                StartCoroutine(CircleAnimation(secondCircle, circleAnimationDelay));
            }
        }
        else if (task.type == TaskType.TrainWorkers)
        {
            image.gameObject.SetActive(false);
            taskContainer.transform.Find("Image/Worker image").gameObject.SetActive(true);
            description = I2.Loc.LocalizationManager.GetTextTranslation("Szkól");
            taskSubject = I2.Loc.LocalizationManager.GetTextTranslation("razy pracowników");
        }
        else if (task.type == TaskType.UpgradeBuildings)
        {
            image.gameObject.SetActive(false);
            taskContainer.transform.Find("Image/Building image").gameObject.SetActive(true);
            description = I2.Loc.LocalizationManager.GetTextTranslation("Ulepsz");
            taskSubject = I2.Loc.LocalizationManager.GetTextTranslation("budynków");
        }
        else if (task.type == TaskType.Tap)
        {
            image.gameObject.SetActive(false);
            taskContainer.transform.Find("Image/Tap image").gameObject.SetActive(true);
            description = I2.Loc.LocalizationManager.GetTextTranslation("Wykonaj");
            taskSubject = I2.Loc.LocalizationManager.GetTextTranslation("tapnięć");
        }

        // The four counts are added so that one line can serve every task type. This gives the
        // required amount when only the count for the task's own type is non-zero.
        taskContainer.transform.Find("Information/Task").GetComponent<TMPro.TextMeshProUGUI>().text = description + " <b>" +
                                                                                                       (task.numberOfCarsToBuild +
                                                                                                        task.numberOfWorkersToTrain +
                                                                                                        task.numberOfBuildingsToUpgrade +
                                                                                                        task.numberOfRequiredTaps).ToString()
                                                                                                       + "</b> " + taskSubject + "\n" +
                                                                                                       I2.Loc.LocalizationManager.GetTextTranslation("Czas:") +
                                                                                                       " " + DisplayedLeftTime.WithSquareBrackets(task.time);
        taskContainer.transform.Find("Information/Prices amount").GetComponent<TMPro.TextMeshProUGUI>().text =
            DisplayedAmount.GetDisplayedAmount(task.priceMoney) + Sprites.moneySprite + " " +
            (task.priceCrystals > 0 ? DisplayedAmount.GetDisplayedAmount(task.priceCrystals) + Sprites.crystalsSprite : string.Empty);
    }

    private System.Collections.IEnumerator CircleAnimation(UnityEngine.GameObject circle, float delay = 0f)
    {
        yield return new UnityEngine.WaitForSeconds(delay);
        // With one argument, C# chooses the overload without the optional parameter, so this
        // starts the endless tween loop and does not start another coroutine.
        CircleAnimation(circle);
    }

    private void CircleAnimation(UnityEngine.GameObject circle)
    {
        // Unity's null check is also true for a destroyed object, so the loop ends once the panel
        // is gone.
        if (circle == null)
        {
            return;
        }

        UnityEngine.UI.Image circleImage = circle.GetComponent<UnityEngine.UI.Image>();
        // One cycle fades in for 0.4 s, stays for 1.2 s and fades out for 0.4 s. That is 2 s in
        // all, the same as the scale tween, so each ripple is invisible when it restarts.
        circleImage.DOFade(1f, circleFadeTime).OnComplete(() =>
        {
            circleImage.DOFade(0f, circleFadeTime).SetDelay(circleFadeDelay);
        });

        // The scale is reset to 1 before each cycle grows it to 2.5.
        circle.transform.localScale = UnityEngine.Vector3.one;
        circle.transform.DOScale(circleFinalScale, circleAnimationTime).OnComplete(() =>
        {
            CircleAnimation(circle);
        });
    }

    private void InstantiateTaskSelectedPanel(UnityEngine.GameObject panel)
    {
        var taskContainer = panel.transform.Find("Task container").gameObject;
        InformationInTaskContainer(Tasks.Instance.selectedTask, taskContainer);

        var taskProgress = panel.transform.Find("Progress").GetComponent<TMPro.TextMeshProUGUI>();
        StartCoroutine(UpdateTaskProgress(taskProgress));

        var cancelTheTaskButton = panel.transform.Find("Cancel the task").GetComponent<UnityEngine.UI.Button>();
        cancelTheTaskButton.onClick.AddListener(delegate
        {
            // Cancelling ends the task as a failure straight away: it sends the failure message,
            // starts the cooldown and plays the failure sound.
            StartCoroutine(Tasks.Instance.TaskWasNotCompleted(0, Tasks.Instance.selectedTask));
        });
    }

    private void InstantiateWaitingForNewTaskPanel(UnityEngine.GameObject panel)
    {
        var leftTimeText = panel.transform.Find("Left time").GetComponent<TMPro.TextMeshProUGUI>();
        StartCoroutine(UpdateTimeWhenNewTaskWillBeAvailable(leftTimeText));

        var skipButton = panel.transform.Find("Skip").GetComponent<UnityEngine.UI.Button>();
        skipButton.onClick.AddListener(delegate
        {
            SkipTasksCooldown();
            // The price is subtracted after NewTasksAreAvailable has already started new tasks.
            Player.SubtractCrystals(Tasks.Instance.priceInCrystalsToSkipWaiting);
        });
        skipButton.gameObject.transform.Find("Text").GetComponent<TMPro.TextMeshProUGUI>().text = I2.Loc.LocalizationManager.GetTextTranslation("Pomiń") +
                                                                                                  " " + Tasks.Instance.priceInCrystalsToSkipWaiting + " " +
                                                                                                  Sprites.crystalsSprite;
        // PayButton gets the same crystal price that is shown on the label and subtracted in the
        // click handler.
        PayButton skipButtonPay = skipButton.gameObject.AddComponent<PayButton>();
        skipButtonPay.SetTypeAndPrice(PayButtonType.Crystals, Tasks.Instance.priceInCrystalsToSkipWaiting);
    }

    private void SkipTasksCooldown()
    {
        Tasks.Instance.NewTasksAreAvailable();
    }

    private System.Collections.IEnumerator UpdateTaskProgress(TMPro.TextMeshProUGUI taskProgress)
    {
        // The loop stops on the first check after the task ends, because TaskEnded changes the
        // state.
        while (state == TasksState.Selected)
        {
            var description = string.Empty;
            if (Tasks.Instance.selectedTask.type == TaskType.ProduceCars || Tasks.Instance.selectedTask.type == TaskType.ProduceNotDevelopedCars)
            {
                description = I2.Loc.LocalizationManager.GetTextTranslation("Wyprodukowano:");
            }
            else if (Tasks.Instance.selectedTask.type == TaskType.TrainWorkers)
            {
                description = I2.Loc.LocalizationManager.GetTextTranslation("Wyszkolono:");
            }
            else if (Tasks.Instance.selectedTask.type == TaskType.UpgradeBuildings)
            {
                description = I2.Loc.LocalizationManager.GetTextTranslation("Ulepszono:");
            }
            else if (Tasks.Instance.selectedTask.type == TaskType.Tap)
            {
                description = I2.Loc.LocalizationManager.GetTextTranslation("Wykonano:");
            }

            var timeLeft = (float)(Tasks.Instance.selectedTask.FinishTime() - Player.DateTimeUtcNow()).TotalSeconds;
            taskProgress.text = "<b>" + I2.Loc.LocalizationManager.GetTextTranslation("Progres:") + "</b>\n" + description + " <b>" +
                                (Tasks.Instance.numberOfCarsBuilt + Tasks.Instance.numberOfWorkersToTrain + Tasks.Instance.numberOfBuildingsToUpgrade + Tasks.Instance.numberOfTaps).ToString() +
                                "</b> / " +
                                (Tasks.Instance.selectedTask.numberOfCarsToBuild + Tasks.Instance.selectedTask.numberOfWorkersToTrain +
                                 Tasks.Instance.selectedTask.numberOfBuildingsToUpgrade + Tasks.Instance.selectedTask.numberOfRequiredTaps).ToString() +
                                "\n" + I2.Loc.LocalizationManager.GetTextTranslation("Pozostało:") + " <b>" +
                                DisplayedLeftTime.WithoutSquareBracketsAndWithoutZeros(timeLeft);
            yield return new UnityEngine.WaitForSeconds(updatePanelFrequency);
        }
    }

    private System.Collections.IEnumerator UpdateTimeWhenNewTaskWillBeAvailable(TMPro.TextMeshProUGUI leftTimeText)
    {
        // Refreshes every second until the state leaves WaitingForNewTask, for example through the
        // skip button or the check in Tasks.
        while (state == TasksState.WaitingForNewTask)
        {
            var timeLeft = (float)(Tasks.Instance.timeWhenNewTasksWillBeAvailable - Player.DateTimeUtcNow()).TotalSeconds;
            leftTimeText.text = I2.Loc.LocalizationManager.GetTextTranslation("Nowe zadania za:") + " <b>" +
                                DisplayedLeftTime.WithoutSquareBracketsAndWithoutZeros(timeLeft) + "</b>";
            yield return new UnityEngine.WaitForSeconds(updatePanelFrequency);
        }
    }

    public System.Collections.IEnumerator PlayReplaceTasksAnimation()
    {
        const string animationName = "Replace tasks";
        // Sets the animator flag for half a second. The null check covers an animator destroyed in
        // the meantime, such as when the panel is closed.
        replaceTasksAnimation.SetBool(animationName, true);
        const float delay = 0.5f;
        yield return new UnityEngine.WaitForSeconds(delay);
        if (replaceTasksAnimation != null)
        {
            replaceTasksAnimation.SetBool(animationName, false);
        }
    }
}
