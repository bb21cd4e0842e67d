/*
 * Opens, tracks, refreshes and closes UI panels loaded as prefabs from Resources. ShowPanel builds
 * up to three objects under a caller-given container: a dimming background, an optional framed
 * background with title and close button, and the panel prefab. It records them with their
 * callbacks in a PanelContainer entry in instantiatedPanels. The list always holds closed entries
 * first and open ones after, in the order they were shown, so the last entry is the top open panel
 * and only that one keeps its dimming background active. A panel counts as visible while its
 * backgroundBehindPanel reference is non-null, and while any panel is visible, camera scrolling
 * and parking progressbar taps are switched off.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;
using I2.Loc;
using TMPro;
using System;
using System.Text.RegularExpressions;
using UnityEngine.Events;
using UnityEngine.Analytics;
using System.Collections;
using AnalyticsEvents;

public class PanelManager : Singleton<PanelManager>
{
    /// <summary>
    /// Name of the Animator bool parameter toggled by StartPulseNotLoopAnimation.
    /// </summary>
    private const string pulseNotLoopAnimation = "Pulse not loop";

    /// <summary>
    /// Child object name looked up inside a framed background to find its close button.
    /// </summary>
    private const string closeButtonName = "Close button";

    private const float scrollRectMoveTime = 2f;

    /// <summary>
    /// Entries are kept after closing, so a reopened panel of the same type reuses its stored
    /// scroll rect and scroll position.
    /// </summary>
    private List<PanelContainer> instantiatedPanels = new List<PanelContainer>();

    /// <summary>
    /// Maps each panel type to its prefab path under Resources/Panels.
    /// </summary>
    private Dictionary<Panel, string> panelFileNames = new Dictionary<Panel, string>();

    /// <summary>
    /// Fills the path map; ShowPanel also calls this directly if it runs first, and the guard keeps
    /// the second call from adding duplicate keys, which would throw.
    /// </summary>
    private void Start()
    {
        if (panelFileNames.Count != 0)
        {
            return;
        }

        panelFileNames.Add(Panel.LoadSaveFromCloudQuestion, "Settings/Load Save from cloud question");
        panelFileNames.Add(Panel.RawMaterials, "Raw materials/Panel container");
        panelFileNames.Add(Panel.Mailbox, "Mailbox/Panel container");
        panelFileNames.Add(Panel.Map, "Information/Map");
        panelFileNames.Add(Panel.AllWorkers, "Human resources/All workers");
        panelFileNames.Add(Panel.ExplanationOfPerks, "Human resources/Explanation of perks panel");
        panelFileNames.Add(Panel.RecruitmentDepartment, "Human resources/Recruitment Department");
        panelFileNames.Add(Panel.Dismiss, "Human resources/Dismissal panel");
        panelFileNames.Add(Panel.Transfer, "Human resources/Transfer panel");
        panelFileNames.Add(Panel.Training, "Human resources/Training panel");
        panelFileNames.Add(Panel.AllCars, "Production/All cars");
        panelFileNames.Add(Panel.UpgradesOfCar, "Production/Upgrades of car");
        panelFileNames.Add(Panel.SelectTask, "Tasks/Select task");
        panelFileNames.Add(Panel.TaskSelected, "Tasks/Task selected");
        panelFileNames.Add(Panel.WaitingForNewTask, "Tasks/Waiting for a new task");
        panelFileNames.Add(Panel.DailyLogin, "Daily login/Panel container");
        panelFileNames.Add(Panel.Achievements, "Achievements/Panel container");
        panelFileNames.Add(Panel.Bonuses, "Bonuses/Panel container");
        panelFileNames.Add(Panel.BuyingCrystals, "Buying crystals/Panel container");
        panelFileNames.Add(Panel.PrestigeState, "Prestige/State panel");
        panelFileNames.Add(Panel.BuildStand, "Build or upgrade building/Build stand");
        panelFileNames.Add(Panel.UpgradeStand, "Build or upgrade building/Upgrade stand");
        panelFileNames.Add(Panel.UpgradeParking, "Build or upgrade building/Upgrade parking");
        panelFileNames.Add(Panel.UpgradeStorehouse, "Build or upgrade building/Upgrade storehouse");
        panelFileNames.Add(Panel.Settings, "Settings/Panel container");
        panelFileNames.Add(Panel.Bankruptcy, "Bankruptcy/Panel container");
        panelFileNames.Add(Panel.ReportProblem, "Settings/Report problem");
        panelFileNames.Add(Panel.ReportProblemResult, "Settings/Report problem result");
        panelFileNames.Add(Panel.SaveGameCloudInformation, "Settings/Save game cloud information");
        panelFileNames.Add(Panel.LeavingGame, "Settings/Leaving game panel");
        panelFileNames.Add(Panel.NoInternetConnection, "Information/No internet connection");
        panelFileNames.Add(Panel.ProblemWithServer, "Information/Problem with server");
        panelFileNames.Add(Panel.ProblemWithAccount, "Information/Problem with account");
        panelFileNames.Add(Panel.PowerupInfo, "Powerups/Powerup info");
        panelFileNames.Add(Panel.DoublePowerup, "Powerups/Double powerup");
        panelFileNames.Add(Panel.Merchant, "Merchant/Panel");
        panelFileNames.Add(Panel.Congratulations, "Information/Congratulations");
        panelFileNames.Add(Panel.OfflineIncome, "Offline income/Panel container");
        panelFileNames.Add(Panel.SceneLoading, "Loading/Scene loading container");
        panelFileNames.Add(Panel.WaitingForServerResponse, "Loading/Waiting for server response container");
        panelFileNames.Add(Panel.RedeemCode, "Buying crystals/Redeem code");
        panelFileNames.Add(Panel.QuickUpgrades, "Quick upgrades/Panel container");
        panelFileNames.Add(Panel.PiggyBank, "Piggy bank/Panel container");
        panelFileNames.Add(Panel.ExpressLine, "Express line/Panel container");
        panelFileNames.Add(Panel.GreatOffer, "Great offer/Panel container");
        panelFileNames.Add(Panel.Scientists, "Scientists/Panel container");

        // Panel.Hidden has no prefab and no path, which the minus one allows for; adding an enum
        // member without adding a path here makes this throw.
        if (panelFileNames.Count != Enum.GetNames(typeof(Panel)).Length - 1)
        {
            throw new Exception("panelFileNames dictionary does not have all file names.");
        }
    }

    /// <summary>
    /// Checks once per frame until no panel is visible, then shows the queued panel with the same
    /// arguments.
    /// </summary>
    private System.Collections.IEnumerator ShowPanelWhenNoOtherPanelIsVisible(GameObject container, string title,
                                                                              Background backgroundType,
                                                                              Panel panelType, bool showAnimation, Direction? direction,
                                                                              UnityAction<GameObject> panelContent = null,
                                                                              UnityAction<GameObject> refreshPanel = null,
                                                                              UnityAction<GameObject> refreshInformationInPanel = null,
                                                                              UnityAction onFinished = null, UnityAction onClosePanel = null,
                                                                              bool hidePanelContent = false, bool disableCloseButton = false,
                                                                              bool onlyOnePanelCanBeVisibleAtATime = false, bool sendEvent = true)
    {
        while (IsAnyPanelVisible())
        {
            yield return null;
        }
        ShowPanel(container, title, backgroundType, panelType, showAnimation, direction, panelContent, refreshPanel, refreshInformationInPanel,
                  onFinished, onClosePanel, hidePanelContent, disableCloseButton, onlyOnePanelCanBeVisibleAtATime, sendEvent);
    }

    /// <summary>
    /// All later lookups by panelType use First, so a type can be shown only once at a time;
    /// showing it again replaces its entry's objects and callbacks.
    /// </summary>
    public void ShowPanel(GameObject container, string title,
                          Background backgroundType,
                          Panel panelType, bool showAnimation, Direction? direction,
                          UnityAction<GameObject> panelContent = null,
                          UnityAction<GameObject> refreshPanel = null,
                          UnityAction<GameObject> refreshInformationInPanel = null,
                          UnityAction onFinished = null, UnityAction onClosePanel = null,
                          bool hidePanelContent = false, bool disableCloseButton = false,
                          bool onlyOnePanelCanBeVisibleAtATime = false, bool sendEvent = true)
    {
        // Covers calls that arrive before Unity has run Start on this object.
        if (panelFileNames.Count == 0)
        {
            Start();
        }

        // Queues the request instead of stacking it on the open panel.
        if (onlyOnePanelCanBeVisibleAtATime && IsAnyPanelVisible())
        {
            StartCoroutine(ShowPanelWhenNoOtherPanelIsVisible(container, title, backgroundType, panelType, showAnimation, direction, panelContent,
                                                              refreshPanel, refreshInformationInPanel, onFinished, onClosePanel,
                                                              hidePanelContent, disableCloseButton, onlyOnePanelCanBeVisibleAtATime, sendEvent));
            return;
        }

        // Removes any background-only overlay before a new panel opens, except for the
        // waiting-for-server overlay, which is shown on top of it.
        if (panelType != Panel.WaitingForServerResponse)
        {
            TryToClosePanel(Panel.Hidden);
        }

        // Always created; its non-null reference is what IsPanelVisible treats as open.
        GameObject backgroundBehindPanel = Instantiate(Resources.Load("Panels/Background/Background behind panel") as GameObject, container.transform);

        GameObject panelBackground;
        if (backgroundType == Background.Hidden)
        {
            panelBackground = null;
        }
        else
        {
            // The prefab file name is the Background member's name.
            panelBackground = Instantiate(Resources.Load("Panels/Background/" + backgroundType) as GameObject, container.transform);
        }
        // The title is a localization key translated through I2 Localization; the framed
        // background prefab needs a child named Title.
        if (!String.IsNullOrEmpty(title))
        {
            panelBackground.transform.Find("Title").GetComponent<TextMeshProUGUI>().text = LocalizationManager.GetTextTranslation(title);
        }

        if (backgroundType != Background.Hidden)
        {
            Button closeButton = panelBackground.transform.Find(closeButtonName).GetComponent<Button>();
            if (disableCloseButton)
            {
                closeButton.gameObject.SetActive(false);
            }
            else
            {
                // The lambda captures panelType, so the button closes this panel's entry whichever
                // panel is on top.
                closeButton.onClick.AddListener(() => TryToClosePanel(panelType));
            }
        }

        GameObject panel;
        if (panelType == Panel.Hidden)
        {
            panel = null;
        }
        else
        {
            // For example, Panel.Map loads "Panels/Information/Map".
            panel = Instantiate(Resources.Load("Panels/" + panelFileNames[panelType]) as GameObject, container.transform);
        }
        PanelContainer panelContainer;
        // Reusing the existing entry keeps its saved scrollRect and verticalNormalizedPosition;
        // the fields below are overwritten for the new showing.
        if (instantiatedPanels.Any(instantiatedPanel => instantiatedPanel.type == panelType))
        {
            panelContainer = instantiatedPanels.First(instantiatedPanel => instantiatedPanel.type == panelType);
        }
        else
        {
            panelContainer = new PanelContainer();
        }
        panelContainer.type = panelType;
        panelContainer.panelGameObjectsContainer.backgroundBehindPanel = backgroundBehindPanel;
        panelContainer.panelGameObjectsContainer.panelBackground = panelBackground;
        panelContainer.panelGameObjectsContainer.panel = panel;
        panelContainer.refreshPanel = refreshPanel;
        panelContainer.refreshInformationInPanel = refreshInformationInPanel;
        panelContainer.onClosePanel = onClosePanel;
        // Removing and re-adding puts this entry last, making it the top panel for
        // UpdateBackgroundsForPanel.
        instantiatedPanels.Remove(instantiatedPanels.FirstOrDefault(instantiatedPanel => instantiatedPanel.type == panelType));
        instantiatedPanels.Add(panelContainer);

        UpdateBackgroundsForPanel();

        // Runs after the entry is registered, so panelContent can start SetScrollRect for this
        // panelType; that method's First lookup would throw if it ran earlier.
        if (panelContent != null)
        {
            panelContent(panel);
        }

        // Alpha 0 hides the content while keeping it laid out and active.
        if (hidePanelContent)
        {
            CanvasGroup canvasGroup = panel.AddComponent<CanvasGroup>();
            canvasGroup.alpha = 0;
        }

        if (showAnimation)
        {
            // onFinished is handed to the animation coroutine instead of being called here.
            StartCoroutine(Singleton<PanelAnimation>.Instance.Animation(panelBackground, panel, direction, onFinished));
        }
        else if (onFinished != null)
        {
            onFinished();
        }

        ToggleScrollingScreenAndParkingProgressbarButton(false);

        // The event name is the enum name split into words, e.g. DailyLogin is sent as "Daily
        // login".
        if (sendEvent && panelType != Panel.Hidden && panelType != Panel.BuyingCrystals)
        {
            EventsManagerMethods.OnPanelWasShown(CamelCaseToNormalText(panelType.ToString()));
        }
    }

    /// <summary>
    /// Example: "LoadSaveFromCloudQuestion" becomes "Load Save From Cloud Question" after the
    /// regex, then "Load save from cloud question" once every word after the first is lowercased.
    /// </summary>
    private string CamelCaseToNormalText(string text)
    {
        // \B[A-Z] matches a capital that follows another word character, so the first letter gets
        // no leading space.
        string modificatedText = Regex.Replace(text, @"(\B[A-Z])", " $1");
        string[] words = modificatedText.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 1; i < words.Length; i++)
        {
            words[i] = words[i].ToLower();
        }
        modificatedText = string.Empty;
        for (int i = 0; i < words.Length; i++)
        {
            modificatedText += words[i];
            if (i != words.Length - 1)
            {
                modificatedText += " ";
            }
        }
        return modificatedText;
    }

    /// <summary>
    /// Shows only the dimming layer, with no title, frame or prefab; it still counts as a visible
    /// panel and blocks scrolling until closed with Panel.Hidden.
    /// </summary>
    public void ShowOnlyBackgroundForPanel(GameObject container)
    {
        ShowPanel(container, string.Empty, Background.Hidden, Panel.Hidden, false, null);
    }

    /// <summary>
    /// Leaves the dimming layer active only on entries whose type matches the last entry, so
    /// stacked panels are not dimmed twice. On an empty list the loop body never runs, so Last is
    /// never called on it.
    /// </summary>
    private void UpdateBackgroundsForPanel()
    {
        foreach (PanelContainer instantiatedPanel in instantiatedPanels)
        {
            // Closed entries have a null reference and are skipped.
            if (instantiatedPanel.panelGameObjectsContainer.backgroundBehindPanel != null)
                instantiatedPanel.panelGameObjectsContainer.backgroundBehindPanel.SetActive(instantiatedPanel.type == instantiatedPanels.Last().type);
        }
    }

    /// <summary>
    /// Does nothing if the panel is not open, so it is safe to call for any type.
    /// </summary>
    public void TryToClosePanel(Panel panelType)
    {
        if (!IsPanelVisible(panelType))
        {
            return;
        }

        PanelContainer panelContainer = instantiatedPanels.First(instantiatedPanel => instantiatedPanel.type == panelType);
        if (panelContainer.scrollRect != null)
        {
            // Saves the scroll position so the next SetScrollRect for this type can restore it.
            panelContainer.verticalNormalizedPosition = panelContainer.scrollRect.verticalNormalizedPosition;
        }
        if (panelContainer.onClosePanel != null)
        {
            // Runs before the objects are destroyed.
            panelContainer.onClosePanel();
        }
        PanelGameObjectsContainer panelGameObjectsContainer = panelContainer.panelGameObjectsContainer;
        Destroy(panelGameObjectsContainer.backgroundBehindPanel);
        Destroy(panelGameObjectsContainer.panelBackground);
        Destroy(panelGameObjectsContainer.panel);
        // Unity's Destroy is deferred, so the references are cleared here to make IsPanelVisible
        // report the panel closed right away.
        panelGameObjectsContainer.backgroundBehindPanel = null;
        panelGameObjectsContainer.panelBackground = null;
        panelGameObjectsContainer.panel = null;
        panelContainer.panelGameObjectsContainer = panelGameObjectsContainer;
        instantiatedPanels.Remove(panelContainer);
        // Moving the closed entry to the front keeps every closed entry ahead of the open ones, so
        // the last entry stays the top open panel.
        instantiatedPanels.Insert(0, panelContainer);
        UpdateBackgroundsForPanel();
        // Input is restored only when the last open panel closes.
        if (!IsAnyPanelVisible())
        {
            ToggleScrollingScreenAndParkingProgressbarButton(true);
        }
    }

    /// <summary>
    /// Must be run as a coroutine; the First lookup throws if panelType was never shown.
    /// Registering the scroll rect lets TryToClosePanel save its position.
    /// </summary>
    public IEnumerator SetScrollRect(Panel panelType, ScrollRect scrollRect, bool waitOneFrame = true, bool resetScrollRect = false)
    {
        PanelContainer panelContainer = instantiatedPanels.First(instantiatedPanel => instantiatedPanel.type == panelType);
        panelContainer.scrollRect = scrollRect;
        if (waitOneFrame)
        {
            // Waiting a frame applies the position after that frame's layout.
            yield return null;
        }
        if (resetScrollRect)
        {
            // 1 is the top of a Unity ScrollRect.
            panelContainer.verticalNormalizedPosition = 1;
        }
        scrollRect.verticalNormalizedPosition = panelContainer.verticalNormalizedPosition;
    }

    /// <summary>
    /// Applies a given position a frame later, without storing anything for a panel type.
    /// </summary>
    public IEnumerator SetScrollRect(ScrollRect scrollRect, float verticalNormalizedPosition)
    {
        yield return null;
        scrollRect.verticalNormalizedPosition = verticalNormalizedPosition;
    }

    /// <summary>
    /// Visibility is checked after the delay, so a panel closed in the meantime is not refreshed.
    /// </summary>
    public IEnumerator TryToRefreshPanel(Panel panelType, float delay)
    {
        yield return new WaitForSeconds(delay);
        if (IsPanelVisible(panelType))
        {
            PanelContainer panelContainer = instantiatedPanels.First(instantiatedPanel => instantiatedPanel.type == panelType);
            if (panelContainer.refreshPanel != null)
            {
                // The callback receives the panel prefab instance, which is null for Panel.Hidden.
                panelContainer.refreshPanel(panelContainer.panelGameObjectsContainer.panel);
            }
        }
    }

    public void TryToRefreshPanel(Panel panelType)
    {
        if (IsPanelVisible(panelType))
        {
            PanelContainer panelContainer = instantiatedPanels.First(instantiatedPanel => instantiatedPanel.type == panelType);
            if (panelContainer.refreshPanel != null)
            {
                panelContainer.refreshPanel(panelContainer.panelGameObjectsContainer.panel);
            }
        }
    }

    /// <summary>
    /// Calls the separate refreshInformationInPanel callback instead of refreshPanel, letting
    /// callers update only part of the panel.
    /// </summary>
    public void TryToRefreshInformationInPanel(Panel panelType)
    {
        if (IsPanelVisible(panelType))
        {
            PanelContainer panelContainer = instantiatedPanels.First(instantiatedPanel => instantiatedPanel.type == panelType);
            if (panelContainer.refreshInformationInPanel != null)
            {
                panelContainer.refreshInformationInPanel(panelContainer.panelGameObjectsContainer.panel);
            }
        }
    }

    /// <summary>
    /// True only while an entry exists and its dimming layer reference is set; closed entries stay
    /// in the list with null references.
    /// </summary>
    public bool IsPanelVisible(Panel panelType)
    {
        return instantiatedPanels.Any(instantiatedPanel => instantiatedPanel.type == panelType) &&
               instantiatedPanels.First(instantiatedPanel => instantiatedPanel.type == panelType).panelGameObjectsContainer.backgroundBehindPanel != null;
    }

    public bool IsAnyPanelVisible()
    {
        return instantiatedPanels.Any(instantiatedPanel => IsPanelVisible(instantiatedPanel.type));
    }

    /// <summary>
    /// Resets the bool, restores normal scale on the next frame, then sets the bool again a frame
    /// later, so the one-shot pulse restarts from scale 1. The animator is checked before each step
    /// because its object may be destroyed between frames.
    /// </summary>
    public IEnumerator StartPulseNotLoopAnimation(Animator animator)
    {
        if (animator != null)
        {
            animator.SetBool(pulseNotLoopAnimation, false);
        }
        yield return null;
        if (animator != null)
        {
            animator.transform.localScale = new Vector3(1, 1, 1);
        }
        yield return null;
        if (animator != null)
        {
            animator.SetBool(pulseNotLoopAnimation, true);
        }
    }

    public Button GetCloseButton(Panel panelType)
    {
        // Throws if the type has no entry; it also needs a framed background that is still open.
        return instantiatedPanels.First(instantiatedPanel => instantiatedPanel.type == panelType).panelGameObjectsContainer.panelBackground.transform.Find(closeButtonName).GetComponent<Button>();
    }

    /// <summary>
    /// Sets static flags read elsewhere; false while any panel is open.
    /// </summary>
    private void ToggleScrollingScreenAndParkingProgressbarButton(bool enable)
    {
        CameraSettings.canScroll = enable;
        ParkingProgressbar.canTap = enable;
    }
}
