/*
 * Opens the recruitment panel through PanelManager and supplies its setup, refresh and close
 * callbacks. Setup sets the translated title, wires ad and crystal buttons that replace the
 * candidate list, starts a countdown label, and fills the worker slots. Refresh fills the slots
 * again from HumanResources and pulses the replace animation, while close hides the tutorial step
 * and shows AllWorkersPanel. WorkerInformationInPanel maps each slot to a worker by the slot's
 * sibling index and sets up its hire button, adding or removing a crystal PayButton to match the
 * candidate.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RecruitmentDepartmentPanel : Singleton<RecruitmentDepartmentPanel>
{
    [HideInInspector]
    public Animator replaceWorkersAnimation;
    [HideInInspector]
    public int workers = 4;

    /// <summary>
    /// This parameter hides the workers field; it must hold at least as many entries as there are
    /// slots under "Workers", since slots index into it.
    /// </summary>
    public void ShowPanel(List<Worker> workers) {
        Singleton<PanelManager>.Instance.ShowPanel(gameObject, "Dział zatrudnienia", Background.Large, Panel.RecruitmentDepartment, false, null,
        panel => {
            // The "Konserwator" key is translated as it is; any other stand name gets the stand
            // prefix before lookup.
            string standNamePrefix = Singleton<HumanResources>.Instance.selectedStandName == "Konserwator" ? string.Empty : "Stanowisko - ";
            panel.transform.Find("Title").GetComponent<TextMeshProUGUI>().text = LocalizationManager.GetTextTranslation(standNamePrefix + Singleton<HumanResources>.Instance.selectedStandName);

            replaceWorkersAnimation = panel.GetComponent<Animator>();
            panel.transform.Find("Replace workers advertisement").GetComponent<Button>().onClick.AddListener(
                () => { Singleton<Ads>.Instance.ShowAd(() => {
                    Singleton<HumanResources>.Instance.ReplaceWorkersAdvertisement();
                    AnalyticsEvents.EventsManagerMethods.OnAdWasWatched(" Zakładka pracownicy - Odśwież pracowników dostępnych do zatrudnienia");                   
                }); }
            );

            var replaceWorkersCurrency = panel.transform.Find("Replace workers currency").GetComponent<Button>();
            replaceWorkersCurrency.onClick.AddListener(
                () => { Singleton<HumanResources>.Instance.ReplaceWorkersCrystals(); }
            );
            // This setup callback runs on every show, on a new copy of the panel, so the button
            // holds one PayButton.
            var payButton = replaceWorkersCurrency.gameObject.AddComponent<PayButton>();
            payButton.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = Singleton<HumanResources>.Instance.replaceWorkersPriceInCrystals.ToString() + " " + Sprites.crystalsSprite;
            payButton.SetTypeAndPrice(PayButtonType.Crystals, Singleton<HumanResources>.Instance.replaceWorkersPriceInCrystals);

            var newWorkersText = panel.transform.Find("Employee list will be refreshed in").GetComponent<TextMeshProUGUI>();
            // The loop stops once the label is destroyed with the panel, since a destroyed Unity
            // object compares equal to null.
            StartCoroutine(UpdateNewWorkersInformation(newWorkersText));

            WorkerInformationInPanel(workers, panel);

            Singleton<Tutorial>.Instance.TryToShow(TutorialStep.SelectingWorker);
        },
        panel => {
            // On refresh the slots reuse the existing panel, so the list is read again from
            // HumanResources rather than the list passed to ShowPanel.
            WorkerInformationInPanel(Singleton<HumanResources>.Instance.GetWorkersForStand(), panel);
            StartCoroutine(PlayReplaceWorkersAnimation());
        },
        null, null,
        () => {
            Singleton<Tutorial>.Instance.TryToHide(TutorialStep.SelectingWorker);
            Singleton<AllWorkersPanel>.Instance.ShowPanel(false);
        });
    }

    /// <summary>
    /// Each time the panel is shown this also starts HumanResources.ReplaceWorkers with the
    /// remaining seconds, then rewrites the countdown every updateUIFrequency seconds.
    /// </summary>
    IEnumerator UpdateNewWorkersInformation(TextMeshProUGUI newWorkersText) {
        StartCoroutine(Singleton<HumanResources>.Instance.ReplaceWorkers(TimeLeftToRefreshListOfWorkers()));
        string listWillBeRefreshed = LocalizationManager.GetTextTranslation("Lista pracowników zostanie odświeżona za:");
        while (newWorkersText != null) {
            newWorkersText.text = listWillBeRefreshed + " " + DisplayedLeftTime.WithoutSquareBrackets(TimeLeftToRefreshListOfWorkers());
            yield return new WaitForSeconds(Singleton<HumanResources>.Instance.updateUIFrequency);
        }
    }

    /// <summary>
    /// Seconds until new offers appear, negative once that time has passed; an offer due in 90
    /// seconds gives 90.
    /// </summary>
    float TimeLeftToRefreshListOfWorkers() {
        return (float)(HumanResources.data.timeWhenNewWorkerOffersWillAppear - System.DateTime.UtcNow).TotalSeconds;
    }

    /// <summary>
    /// Slots live on and are filled again on refresh, so listeners are cleared first; without that
    /// a single click would hire several earlier candidates.
    /// </summary>
    void WorkerInformationInPanel(List<Worker> workers, GameObject panel) {
        foreach (Transform workerSlot in panel.transform.Find("Workers")) {
            int workerIndex = workerSlot.GetSiblingIndex();
            workerSlot.transform.Find("Image/Worker image").GetComponent<Image>().sprite = Singleton<HumanResources>.Instance.GetWorkerSprite(workers[workerIndex]);

            GameObject information = workerSlot.transform.Find("Information").gameObject;
            information.transform.Find("Worker name").GetComponent<Text>().text = workers[workerIndex].name;
            information.transform.Find("Available training").GetComponent<Text>().text = Singleton<HumanResources>.Instance.GetTrainingInformation(workers[workerIndex]);
            information.transform.Find("Perk").GetComponent<TextMeshProUGUI>().text = Singleton<HumanResources>.Instance.GetPerkInformation(workers[workerIndex]);
            information.transform.Find("Wages").GetComponent<TextMeshProUGUI>().text = Singleton<HumanResources>.Instance.GetWagesInformation(workers[workerIndex], true);

            Button employButton = workerSlot.transform.Find("Employ").gameObject.GetComponent<Button>();
            // Each closure captures its own workerIndex, so a click hires the worker shown in that
            // slot.
            employButton.onClick.RemoveAllListeners();
            employButton.onClick.AddListener(() => {
                Singleton<HumanResources>.Instance.EmployWorker(workers[workerIndex]);
                Singleton<PanelManager>.Instance.TryToClosePanel(Panel.RecruitmentDepartment);
            });
            // The slot keeps its PayButton while it holds a candidate asking for crystals and drops
            // it, with the price, once a refresh puts a free candidate there.
            var payButton = employButton.GetComponent<PayButton>();
            if (workers[workerIndex].hiredByPayingCrystals) {
                employButton.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = LocalizationManager.GetTextTranslation("Zatrudnij") + " "
                    + Singleton<HumanResources>.Instance.hiringWorkerPriceInCrystals.ToString() + " " + Sprites.crystalsSprite;
                if (payButton == null) {
                    payButton = employButton.gameObject.AddComponent<PayButton>();
                }
                payButton.SetTypeAndPrice(PayButtonType.Crystals, Singleton<HumanResources>.Instance.hiringWorkerPriceInCrystals);
            }
            else if (payButton != null) {
                // When a free candidate replaces a paid one, the slot is made clickable again and
                // its label loses the price.
                Destroy(payButton);
                employButton.interactable = true;
                employButton.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = LocalizationManager.GetTextTranslation("Zatrudnij");
            }
        }
    }

    /// <summary>
    /// Switches the bool on for half a second and then off, giving the animator a short trigger.
    /// </summary>
    public IEnumerator PlayReplaceWorkersAnimation() {
        string animationName = "Replace workers";
        replaceWorkersAnimation.SetBool(animationName, true);
        float delay = 0.5f;
        yield return new WaitForSeconds(delay);
        replaceWorkersAnimation.SetBool(animationName, false);
    }
}
