/*
 * Runs a tutorial that shows one step at a time. Start builds the fixed list of steps and, one
 * frame later, tries to show the nick-entry step. Other code calls TryToShow with a step; it shows
 * the step only if tutorials aren't skipped, nothing else is showing and the step isn't yet
 * recorded in the player's tutorial data. A shown step gets a hand animation and, if it has text,
 * a delayed assistant bubble, all kept in one list. TryToHide for that same step destroys
 * everything in the list, records the step and saves, which frees the tutorial for the next step.
 * Skip sets the saved skip flag, hides the current step and unlocks the listed buttons.
 */
using DG.Tweening;
using I2.Loc;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class Tutorial : Singleton<Tutorial>
{
    public GameObject containerForSpriteRendererAnimation;
    /// <summary>
    /// Buttons locked while the tutorial starts. Only the first ones, counted as Count minus
    /// disabledButtonImages.Count, have their own Image recoloured; the rest only toggle
    /// interactable.
    /// </summary>
    public List<Button> disabledButtons;
    public List<Image> disabledButtonImages;
    public GameObject skipButton;

    /// <summary>
    /// True from the moment a step with a message starts showing, including the assistant's delay,
    /// until that step is hidden.
    /// </summary>
    [HideInInspector]
    public bool assistantIsVisible;

    /// <summary>
    /// Every object spawned for the current step: hands, assistant and parking flash. TryToHide
    /// destroys them all and empties the list.
    /// </summary>
    List<GameObject> instantiatedGameobjects = new List<GameObject>();
    readonly Color disabledColor = new Color(0.8f, 0.8f, 0.8f);
    readonly Color enabledColor = new Color(1, 1, 1);

    List<TutorialMessageData> tutorialMessages;
    TutorialData data;
    /// <summary>
    /// Only one step is shown at a time. While this is true, TryToShow drops further steps instead
    /// of queueing them.
    /// </summary>
    bool isVisible;
    /// <summary>
    /// Not cleared on hide, so TryToHide also checks isVisible, and Skip reads its name.
    /// </summary>
    TutorialMessageData currentlyVisibleTutorialStep;

    void Start()
    {
        // TryToShow may call Start before Unity does. This guard stops the list from being rebuilt
        // when Unity's own call follows.
        if (data != null) return;
        data = Player.Instance.tutorialData;

        // Steps with an empty message show only the hand animation and no assistant bubble. The
        // message strings are used as localization keys when the assistant appears.
        tutorialMessages = new List<TutorialMessageData>();
        tutorialMessages.Add(new TutorialMessageData(TutorialStep.EnteringNick, string.Empty, AdditionalAnimationType.SpriteRenderer));
        tutorialMessages.Add(new TutorialMessageData(TutorialStep.BuildButton, string.Empty, AdditionalAnimationType.Image));
        tutorialMessages.Add(new TutorialMessageData(TutorialStep.BuildingOfStand1, "Brawo! \n Wybudowałeś swoje pierwsze stanowisko. Aktualnie nie ma surowców w magazynie. \n Kliknij w guzik, aby w szybki sposób uzupełnić ten surowiec.", AdditionalAnimationType.SpriteRenderer));
        tutorialMessages.Add(new TutorialMessageData(TutorialStep.RawMaterialAtStand, "Aktualnie nie posiadasz pracowników", AdditionalAnimationType.SpriteRenderer));
        tutorialMessages.Add(new TutorialMessageData(TutorialStep.StandFinishedProduction, "Brawo! \n Wyprodukowałeś pierwszy podzespół. Zaraz po zjechaniu z linii produkcyjnej zostanie on sprzedany. Na parking będą wjeżdżać tylko w pełni wyprodukowane samochody. \n Kontynuuj budowę podzespołów, aby zarobić na kolejne stanowisko.", AdditionalAnimationType.Null));
        tutorialMessages.Add(new TutorialMessageData(TutorialStep.BuildingOfStand2, "Każde stanowisko ma indywidualny surowiec, który jest potrzebny do rozwinięcia półproduktu - pamiętaj, aby nigdy ich nie zabrakło.", AdditionalAnimationType.Image));
        tutorialMessages.Add(new TutorialMessageData(TutorialStep.UpgradeButton, "W tym miejscu możesz modernizować swoje budynki.", AdditionalAnimationType.Null));
        tutorialMessages.Add(new TutorialMessageData(TutorialStep.SelectingWorker, "Cecha pracownika oznacza jego mocne strony. Weź je pod uwagę przeglądając listę kandydatów.", AdditionalAnimationType.Image));
        tutorialMessages.Add(new TutorialMessageData(TutorialStep.RepairOfStand, "Stanowisko wymaga przeglądu, napraw je sam lub zatrudnij konserwatora w dziale personalnym.", AdditionalAnimationType.SpriteRenderer));
        tutorialMessages.Add(new TutorialMessageData(TutorialStep.WholeProductionLineWasBuilt, "Brawo! \n Zbudowałeś całą linię produkcyjną. Spróbuj wyprodukować swój pierwszy samochód. \n Pamiętaj, aby pilnować stan surowców na każdym stanowisku!", AdditionalAnimationType.Null));
        tutorialMessages.Add(new TutorialMessageData(TutorialStep.CarWasProduced, "Wyprodukowane auta będą trafiać na parking. Modernizuj go, aby zwiększać jego pojemność.", AdditionalAnimationType.Null));
        tutorialMessages.Add(new TutorialMessageData(TutorialStep.CarParked, "Poczekaj chwilę, a na pewno znajdzie się kupiec. Możesz przyśpieszyć sprzedaż klikając tutaj.", AdditionalAnimationType.SpriteRenderer));
        tutorialMessages.Add(new TutorialMessageData(TutorialStep.RawMaterials, "Tutaj możesz monitorować stan swoich surowców oraz dokupić je na zapas.", AdditionalAnimationType.Null));
        tutorialMessages.Add(new TutorialMessageData(TutorialStep.TrainingOfWorker, "Gdy pracownik nabierze doświadczenia można wysłać go na szkolenie. Pamiętaj, że w czasie jego trwania nie będzie mógł pracować.", AdditionalAnimationType.Null));
        tutorialMessages.Add(new TutorialMessageData(TutorialStep.Production, "Możesz tutaj ulepszyć produkowany samochód lub zlecić badanie nowego modelu. Niektóre z modeli wymagają \"prestiż\" - możesz go zdobyć dobrze rozwijając firmę i sprzedając ją zainteresowanemu kupcowi.", AdditionalAnimationType.Null));
        tutorialMessages.Add(new TutorialMessageData(TutorialStep.Bonuses, "Tutaj możesz wydać swoje kryształy. Pamiętaj, że tylko bonusy permanentne zostaną z tobą na stałe - nawet po prestiżu", AdditionalAnimationType.Null));

        StartCoroutine(TryToShowFirstTutorialInNextFrame());
    }

    IEnumerator TryToShowFirstTutorialInNextFrame()
    {
        // Waiting a frame means the first step is shown only after every Start of this frame has
        // run.
        yield return null;
        TryToShow(TutorialStep.EnteringNick, () =>
        {
            // onShown runs only if the step was actually shown, so the buttons stay unlocked for a
            // player who skipped or already passed this step.
            UpdateButtons(false);
        });
    }

    public IEnumerator TryToShowWithDelay(TutorialStep name)
    {
        // The call still goes through all of TryToShow's checks after the wait, so it is dropped
        // if another step appeared in the meantime.
        float delay = 0.5f;
        yield return new WaitForSeconds(delay);
        TryToShow(name);
    }

    public void TryToShow(TutorialStep name, UnityAction onShown = null, float delayOfShowingAssistant = 0)
    {
        // Lets a call that arrives before Start has run set up the data and the step list first.
        if (data == null)
        {
            Start();
        }
        // A step counts as shown only after TryToHide records it, so a step that was shown but
        // never hidden can pass this check again.
        if (data.skip == false && isVisible == false && data.shownTutorials.Contains(name) == false)
        {
            isVisible = true;
            skipButton.SetActive(true);

            // Looks the step up in the fixed list, where each listed step appears once.
            currentlyVisibleTutorialStep = tutorialMessages.FirstOrDefault(t => t.name == name);

            bool thereIsMessage = currentlyVisibleTutorialStep.message != string.Empty;
            if (thereIsMessage)
            {
                StartCoroutine(ShowAssistant(delayOfShowingAssistant));
                // Set now, although the bubble itself appears only after the delay.
                assistantIsVisible = true;
            }

            if (currentlyVisibleTutorialStep.name == TutorialStep.EnteringNick)
            {
                UpdateButtons(false);
            }

            GameObject instantiatedAnimationGameobject = null;
            // SpriteRenderer hands go under containerForSpriteRendererAnimation, and Image hands
            // under this object's own transform.
            if (currentlyVisibleTutorialStep.additionalAnimationType == AdditionalAnimationType.SpriteRenderer)
            {
                instantiatedAnimationGameobject = (GameObject)Instantiate(Resources.Load("Animations/Tutorial hand sprite renderer"), containerForSpriteRendererAnimation.transform);
            }
            else if (currentlyVisibleTutorialStep.additionalAnimationType == AdditionalAnimationType.Image)
            {
                instantiatedAnimationGameobject = (GameObject)Instantiate(Resources.Load("Animations/Tutorial hand image"), transform);
            }

            if (instantiatedAnimationGameobject != null)
            {
                // The Animator state name is built from the step. For example, BuildButton plays
                // "BuildButton Tutorial hand", so the prefab's Animator needs a state with that
                // exact name.
                instantiatedAnimationGameobject.GetComponent<Animator>().Play($"{currentlyVisibleTutorialStep.name} Tutorial hand");
                instantiatedGameobjects.Add(instantiatedAnimationGameobject);
            }

            onShown?.Invoke();
            // Analytics receive the step when it is shown, not when it is hidden.
            AnalyticsEvents.EventsManagerMethods.TutorialCompleted(name);
        }
    }

    IEnumerator ShowAssistant(float delay)
    {
        TutorialMessageData step = currentlyVisibleTutorialStep;
        yield return new WaitForSeconds(delay);
        // A step hidden or replaced during the delay gets no assistant.
        if (!isVisible || currentlyVisibleTutorialStep != step) yield break;
        GameObject assistantAnimation = (GameObject)Instantiate(Resources.Load("Animations/Assistant animation"), transform);

        var message = assistantAnimation.transform.Find("Message").gameObject;
        // The stored message is used as a localization key.
        message.GetComponent<TMPro.TextMeshProUGUI>().text = LocalizationManager.GetTextTranslation(currentlyVisibleTutorialStep.message);
        // Tapping the text or the close button hides whichever step is current at the moment of
        // the tap.
        message.AddComponent<Button>().onClick.AddListener(() => TryToHide(currentlyVisibleTutorialStep.name));
        assistantAnimation.transform.Find("Close").GetComponent<Button>().onClick.AddListener(() => TryToHide(currentlyVisibleTutorialStep.name));
        // Tracked so that TryToHide destroys the bubble together with the hand.
        instantiatedGameobjects.Add(assistantAnimation);
    }

    public void UpdateButtons(bool enable)
    {
        // Counts from 1. With 5 buttons and 2 images, buttons 1 to 3 are recoloured, buttons 4 and
        // 5 only toggle interactable, and the two images are tinted in the loop below.
        int buttonNumber = 0;
        foreach (var button in disabledButtons)
        {
            buttonNumber++;
            if (enable)
            {
                EnableButton(button, buttonNumber <= disabledButtons.Count - disabledButtonImages.Count);
            }
            else
            {
                DisableButton(button, buttonNumber <= disabledButtons.Count - disabledButtonImages.Count);
            }
        }
        foreach (var buttonImage in disabledButtonImages)
        {
            buttonImage.color = enable ? enabledColor : disabledColor;
        }
    }

    public void EnableButton(Button button, bool changeColor)
    {
        button.interactable = true;
        if (changeColor) button.GetComponent<Image>().color = enabledColor;
    }

    public void DisableButton(Button button, bool changeColor)
    {
        // Once the tutorial is skipped, buttons are never locked again, while EnableButton always
        // unlocks.
        if (!data.skip)
        {
            button.interactable = false;
            if (changeColor) button.GetComponent<Image>().color = disabledColor;
        }
    }

    public void TryToHide(TutorialStep name)
    {
        // Only the step now showing can be hidden; a call for any other step does nothing.
        if (isVisible && currentlyVisibleTutorialStep != null && currentlyVisibleTutorialStep.name == name)
        {
            for (int i = 0; i < instantiatedGameobjects.Count; i++)
            {
                Destroy(instantiatedGameobjects[i]);
            }
            instantiatedGameobjects.Clear();
            isVisible = false;
            skipButton.SetActive(false);

            // Recorded and saved here, so TryToShow never offers this step again for this data.
            // Clearing isVisible above lets the next step through.
            data.shownTutorials.Add(name);
            Player.Instance.SaveTutorial(data);
            assistantIsVisible = false;
        }
    }

    public IEnumerator ShowStandWorkAnimation(StandAppearance standAppearance)
    {
        // Waits half a cycle (0.9625 s), then restarts the stand's progress bar every 1.925 s.
        // isVisible is checked before each restart, so the loop stops at the first check after the
        // step is hidden.
        float animationTime = 1.925f;
        float delay = animationTime / 2;
        yield return new WaitForSeconds(delay);
        while (isVisible)
        {
            standAppearance.progressbar.StartAnimation();
            yield return new WaitForSeconds(animationTime);
        }
    }

    public void ShowParkingFlashAnimation()
    {
        // Added to the tracked list, so it is destroyed together with the current step's other
        // objects.
        GameObject instantiatedAnimationGameobject = (GameObject)Instantiate(Resources.Load("Animations/Parking flash"), containerForSpriteRendererAnimation.transform);
        instantiatedGameobjects.Add(instantiatedAnimationGameobject);
    }

    public void Skip()
    {
        // With skip set, TryToShow shows nothing more and DisableButton no longer locks anything.
        data.skip = true;
        Player.Instance.SaveTutorial(data);
        TryToHide(currentlyVisibleTutorialStep.name);
        // Unlocks the listed buttons and restores their tint.
        UpdateButtons(true);
    }
}
