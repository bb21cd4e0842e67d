/*
 * Builds and runs the staff panel through PanelManager. When the panel content is created, it
 * wires the scroll view and the top buttons, including a crystal-priced purchase of training
 * points. It then fills one container per child of "Mask/Content", where the sibling index picks
 * either a production stand or a maintainer slot. A refresh closes the panel and shows it again
 * without animation, so all containers are rebuilt from current data. Closing the panel calls
 * HumanResources.Save.
 */
using System.Collections;
using I2.Loc;
using TMPro; 
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class AllWorkersPanel : Singleton<AllWorkersPanel>
{
    /// <summary>
    /// Seconds between refreshes of the training-in-progress label in UpdateWorkerContainer.
    /// </summary>
    private float updateWorkerContainerFrequency = 1;
    /// <summary>
    /// Crystal amount both shown on the buy-training-points button and subtracted when it is
    /// pressed.
    /// </summary>
    private int addTrainingPointsCrystalsCost = 20;
    /// <summary>
    /// showAnimation also becomes sendEvent, so the refresh path, which calls ShowPanel(false),
    /// reopens the panel without animating it or sending the event.
    /// </summary>
    public void ShowPanel(bool showAnimation)
    {
        Singleton<PanelManager>.Instance.ShowPanel(container: gameObject, title: "Dział personalny",
        backgroundType: Background.Large, panelType: Panel.AllWorkers,
        showAnimation: showAnimation, direction: Direction.Left, panelContent: (panel) =>
        {
            // SetScrollRect is a coroutine, so it has to be started on a MonoBehaviour, here this
            // panel.
            StartCoroutine(Singleton<PanelManager>.Instance.SetScrollRect(Panel.AllWorkers, panel.transform.Find("Mask").GetComponent<ScrollRect>()));

            panel.transform.Find("Explanation of perks").GetComponent<Button>().onClick.AddListener(delegate { Singleton<ExplanationOfPerksPanel>.Instance.ShowPanel(); });
            panel.transform.Find("TechnologiesButton").GetComponent<Button>().onClick.AddListener(delegate { OpenTechnologiesPanel(); });

            PayButton addTrainingPointsButton = panel.transform.Find("BuyTrainingPointsButton").GetComponent<PayButton>();

            addTrainingPointsButton.SetTypeAndPrice(PayButtonType.Crystals, addTrainingPointsCrystalsCost);

            // The purchase subtracts crystals, adds one training point to every employed worker
            // and refreshes the panel, in that order, before reporting the analytics event.
            addTrainingPointsButton.Button.onClick.AddListener(() =>
            {
                Player.SubtractCrystals(addTrainingPointsCrystalsCost);
                AddTrainingPointsToAllWorkers();
                AnalyticsEvents.EventsManagerMethods.OnTrainingPointsBought();
            });

            // The label combines the price with the crystal sprite tag so that TextMeshPro renders
            // the icon after the number.
            addTrainingPointsButton.GetComponentInChildren<TextMeshProUGUI>().text = $"{addTrainingPointsCrystalsCost} {Sprites.crystalsSprite}";

            InformationPanel(panel);
        },
        refreshPanel: (panel) =>
        {
            // Refreshing works by closing and reopening the panel, so each button listener and
            // coroutine belongs to a freshly built container rather than piling onto the old one.
            Singleton<PanelManager>.Instance.TryToClosePanel(Panel.AllWorkers);
            ShowPanel(false);
        },
        onClosePanel: () => { HumanResources.Save(); }, sendEvent: showAnimation);

        // Opening the staff panel hides the stand-repair tutorial hint.
        Singleton<Tutorial>.Instance.TryToHide(TutorialStep.RepairOfStand);
    }

    /// <summary>
    /// Fills every worker container. Empty slots get an Employ button that is only clickable once
    /// the matching stand has been built.
    /// </summary>
    private void InformationPanel(GameObject panel)
    {
        foreach (Transform workerContainer in panel.transform.Find("Mask/Content"))
        {
            int siblingIndex = workerContainer.GetSiblingIndex();
            // Containers past the stand count are maintainer slots. With numberOfStands = 5,
            // indexes 0–4 are stands and index 5 is a maintainer.
            bool isMaintainerContainer = siblingIndex >= Singleton<ProductionController>.Instance.numberOfStands;
            // Maintainer slots look up their worker under a fixed name instead of a stand name,
            // and the same name is passed to recruitment.
            string standName = isMaintainerContainer ? "Konserwator" : Singleton<ProductionController>.Instance.stands[siblingIndex].standName;

            workerContainer.Find("Title").GetComponent<TextMeshProUGUI>().text
                                = isMaintainerContainer ? LocalizationManager.GetTextTranslation("Konserwator") : LocalizationManager.GetTextTranslation("Stanowisko - " + standName);

            // A null result means nobody works on this stand, so the "No worker" view with its
            // Employ button stays in place.
            Worker worker = Singleton<HumanResources>.Instance.WorkerWasEmployedOnStand(standName);

            if (worker != null)
            {
                workerContainer.Find("No worker").gameObject.SetActive(false);
                GameObject employedWorkerContainer = workerContainer.Find("Worker employed").gameObject;
                employedWorkerContainer.SetActive(true);
                InformationInEmployedWorkerContainer(worker, employedWorkerContainer);
            }
            else
            {
                Button employButton = workerContainer.Find("No worker/Employ").GetComponent<Button>();

                employButton.onClick.AddListener(() =>
                {
                    Singleton<HumanResources>.Instance.RecruitmentDepartment(standName);
                });

                // A maintainer slot checks the stand one index before it. With 5 stands, the
                // maintainer at index 5 checks stands[4].
                if (isMaintainerContainer)
                {
                    employButton.interactable = Singleton<ProductionController>.Instance.stands[siblingIndex - 1].WasBuilt();
                }
                else
                {
                    employButton.interactable = Singleton<ProductionController>.Instance.stands[siblingIndex].WasBuilt();
                }
            }
        }
    }

    /// <summary>
    /// Fills the employed-worker view with portrait, name, training, perk and wage texts, and wires
    /// the Dismiss and Training buttons. Maintenance workers lose the Training button and get no
    /// refresh coroutine.
    /// </summary>
    private void InformationInEmployedWorkerContainer(Worker worker, GameObject employedWorkerContainer)
    {
        employedWorkerContainer.transform.Find("Image/Worker image").GetComponent<Image>().sprite =
            Singleton<HumanResources>.Instance.GetWorkerSprite(worker);

        // Runs before the texts are filled so the flash animator starts on the first display of a
        // worker.
        FlashAnimation(worker, employedWorkerContainer);

        GameObject informationContainer = employedWorkerContainer.transform.Find("Information").gameObject;

        informationContainer.transform.Find("Worker name").GetComponent<Text>().text = worker.name;
        informationContainer.transform.Find("Available training").GetComponent<TextMeshProUGUI>().text = Singleton<HumanResources>.Instance.GetTrainingInformation(worker);
        informationContainer.transform.Find("Perk").GetComponent<TextMeshProUGUI>().text = Singleton<HumanResources>.Instance.GetPerkInformation(worker);
        // The second argument to GetWagesInformation is true in this panel.
        informationContainer.transform.Find("Wages").GetComponent<TextMeshProUGUI>().text = Singleton<HumanResources>.Instance.GetWagesInformation(worker, true);

        GameObject buttonsContainer = employedWorkerContainer.transform.Find("Buttons").gameObject;

        buttonsContainer.transform.Find("Dismiss").GetComponent<Button>().onClick.AddListener(() =>
        {
            Singleton<DismissPanel>.Instance.ShowPanel(worker);
        });

        Button trainingButton = buttonsContainer.transform.Find("Training").GetComponent<Button>();

        if (worker.IsMaintenancePerson())
        {
            // Maintenance workers cannot be trained, so the button is removed from this rebuilt
            // container.
            Destroy(trainingButton.gameObject);
        }
        else
        {
            trainingButton.onClick.AddListener(() =>
            {
                Singleton<TrainingPanel>.Instance.ShowPanel(worker, true);
            });

            // The coroutine is tied to this container and stops on its own once the panel is
            // closed or rebuilt.
            StartCoroutine(UpdateWorkerContainer(worker, employedWorkerContainer));
        }
    }

    /// <summary>
    /// Each loop shows the training label only while the worker trains and updates its
    /// remaining-time text. It waits updateWorkerContainerFrequency seconds between passes.
    /// </summary>
    private IEnumerator UpdateWorkerContainer(Worker worker, GameObject employedWorkerContainer)
    {
        Text trainingInProgress = employedWorkerContainer.transform.Find("Image/Training in progress").GetComponent<Text>();

        while (!WasClosed(employedWorkerContainer))
        {
            trainingInProgress.gameObject.SetActive(worker.trains);

            if (worker.trains)
            {
                float trainingTimeLeft = Singleton<HumanResources>.Instance.GetTrainingTimeLeft(worker);
                trainingInProgress.text = Singleton<HumanResources>.Instance.GetTrainingText(trainingTimeLeft);
            }

            yield return new WaitForSeconds(updateWorkerContainerFrequency);
        }
    }

    /// <summary>
    /// Unity's overloaded == treats a destroyed GameObject as null, so this becomes true once the
    /// panel is torn down, which ends the refresh loop.
    /// </summary>
    private bool WasClosed(GameObject employedWorkerContainer)
    {
        return employedWorkerContainer == null;
    }

    /// <summary>
    /// The flash plays once per worker id: the id is recorded before the animator is enabled, so
    /// later openings skip it.
    /// </summary>
    private void FlashAnimation(Worker worker, GameObject employedWorkerContainer)
    {
        if (!HumanResources.data.workersForWhomFlashAnimationWasShown.Contains(worker.id))
        {
            HumanResources.data.workersForWhomFlashAnimationWasShown.Add(worker.id);
            employedWorkerContainer.transform.Find("Image/Flash").GetComponent<Animator>().enabled = true;
        }
    }

    private void OpenTechnologiesPanel()
    {
        // The technologies button does not open a separate panel. It focuses the bonuses window on
        // one named bonus.
        Singleton<BonusesPanel>.Instance.FocusWindowOnBonus("Szybsi pracownicy - permanentnie");
    }

    /// <summary>
    /// Gives each employed worker exactly one extra training point. The refresh then rebuilds the
    /// containers so the new counts appear.
    /// </summary>
    private void AddTrainingPointsToAllWorkers()
    {
        var workers = HumanResources.data.employedWorkers;

        for (int i = 0; i < workers.Count; i++)
        {
            workers[i].availableTraining ++;
        }

        Singleton<PanelManager>.Instance.TryToRefreshPanel(Panel.AllWorkers);
    }
}
