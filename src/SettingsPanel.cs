/*
 * Builds and runs the settings panel through PanelManager. ShowPanel opens it with a fill
 * callback, and InformationInPanel fills in the labels, the sound and music toggles, the language
 * buttons and the cloud load and save buttons. Toggling sound or music, or picking a language,
 * changes Settings and then asks PanelManager to refresh the Settings panel, which fills it in
 * again with the new state. Load and save first open a confirmation panel, then a progress panel,
 * then check the connection before calling SaveGameCloud. The public OnSave and OnLoad handlers
 * report results into that same information panel.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class SettingsPanel : Singleton<SettingsPanel>
{
    /// <summary>
    /// Set each time InformationInPanel fills the panel, so
    /// TryToDisableReportProblemLoadAndSaveButtons can reach the live buttons. They stay null until
    /// the panel has been filled once.
    /// </summary>
    Button reportProblem;
    Button load;
    Button save;
    GameObject infromationCloseButton;
    /// <summary>
    /// Points at the text of the most recent information panel and is reassigned every time
    /// ShowInformationPanel fills one.
    /// </summary>
    TMPro.TextMeshProUGUI textInInformationPanel;


    public void ShowPanel()
    {
        ShowPanel(true);
    }


    /// <summary>
    /// The arguments are positional. The first callback fills the panel. The second closes the
    /// Settings panel and calls ShowPanel(false), so the panel comes back without animation.
    /// </summary>
    public void ShowPanel(bool showAnimation)
    {
        Singleton<PanelManager>.Instance.ShowPanel(
            this.gameObject,
            "Opcje",
            Background.Large,
            Panel.Settings,
            showAnimation,
            Direction.Right,
            (panel) =>
            {
                InformationInPanel(panel);
            },
            (panel) =>
            {
                Singleton<PanelManager>.Instance.TryToClosePanel(Panel.Settings);
                ShowPanel(false);
            },
            null,
            null,
            null,
            false,
            false,
            false,
            showAnimation
        );
    }


    void InformationInPanel(GameObject panel)
    {
        // Every child is looked up by its exact name in the prefab hierarchy. If a child is
        // renamed, Find returns null and GetComponent throws a NullReferenceException.
        panel.transform.Find("Exit").GetComponent<Button>().onClick.AddListener(() => Application.Quit());

        // Only the label is translated; the player's nick is appended after a space as it is.
        panel.transform.Find("Your nickname").GetComponent<TMPro.TextMeshProUGUI>().text = LocalizationManager.GetTextTranslation("Twój nick:") + " " + Singleton<Player>.Instance.nick;

        // The label text comes from OpenHyperlinks.GetLink, built from the URL constant and the
        // display text.
        panel.transform.Find("Terms and Conditions").GetComponent<TMPro.TextMeshProUGUI>().text = OpenHyperlinks.GetLink(OpenHyperlinks.termsAndConditionsUrl, "Terms and Conditions");

        panel.transform.Find("Privacy Policy").GetComponent<TMPro.TextMeshProUGUI>().text = OpenHyperlinks.GetLink(OpenHyperlinks.privacyPolicyUrl, "Privacy Policy");

        Button sound = panel.transform.Find("Sound").GetComponent<Button>();
        // After toggling, the refresh fills the panel again, so the "Off" overlay below picks up
        // the new setting.
        sound.onClick.AddListener(() =>
        {
            Singleton<Settings>.Instance.ToggleSound();
            Singleton<PanelManager>.Instance.TryToRefreshPanel(Panel.Settings);
        });
        // The "Off" child is shown when sound is disabled. For example, isSoundOn false makes it
        // active and true hides it.
        sound.transform.Find("Off").gameObject.SetActive(!Singleton<Settings>.Instance.data.isSoundOn);

        Button music = panel.transform.Find("Music").GetComponent<Button>();
        music.onClick.AddListener(() =>
        {
            Singleton<Settings>.Instance.ToggleMusic();
            Singleton<PanelManager>.Instance.TryToRefreshPanel(Panel.Settings);
        });
        music.transform.Find("Off").gameObject.SetActive(!Singleton<Settings>.Instance.data.isMusicOn);

        SetLanguages(panel);

        panel.transform.Find("New game").GetComponent<Button>().onClick.AddListener(() => Singleton<BankruptcyPanel>.Instance.Show());

        reportProblem = panel.transform.Find("Report problem").GetComponent<Button>();
        reportProblem.onClick.AddListener(() => Singleton<ReportProblem>.Instance.ShowPanel());

        load = panel.transform.Find("Load").GetComponent<Button>();
        save = panel.transform.Find("Save").GetComponent<Button>();
        // Load needs all four conditions: Android, a signed-in social user, a cloud save marked
        // available, and an API token. Save needs the same except the availability check. On any
        // other platform both buttons are disabled.
        load.interactable = Application.platform == RuntimePlatform.Android && Social.localUser.authenticated && Singleton<SaveGameCloud>.Instance.saveGameIsAvailable && Singleton<ApiManager>.Instance.HasToken();
        save.interactable = Application.platform == RuntimePlatform.Android && Social.localUser.authenticated && Singleton<ApiManager>.Instance.HasToken();

        // The bool selects the branch in AreYouSureQuestion: true loads and false saves.
        load.onClick.AddListener(() => AreYouSureQuestion(true));
        save.onClick.AddListener(() => AreYouSureQuestion(false));
    }


    /// <summary>
    /// The verb is concatenated into the sentence before translation, so each complete sentence
    /// variant is the string looked up.
    /// </summary>
    private void AreYouSureQuestion(bool load)
    {
        Singleton<PanelManager>.Instance.ShowPanel(
            this.gameObject,
            string.Empty,
            Background.VerySmall,
            Panel.LoadSaveFromCloudQuestion,
            false, null,
            (panel) =>
            {
                panel.transform.Find("Question").GetComponent<TMPro.TextMeshProUGUI>().text = LocalizationManager.GetTextTranslation("Czy na pewno chcesz " + (load ? "wczytać" : "zapisać") + " dane z chmury?");
                panel.transform.Find("Yes").GetComponent<Button>().onClick.AddListener(() =>
                {
                    // The question panel is closed, then the progress message opens without a
                    // close button. The cloud call runs only after the connection check reports
                    // being online.
                    Singleton<PanelManager>.Instance.TryToClosePanel(Panel.LoadSaveFromCloudQuestion);
                    ShowInformationPanel("Trwa " + (load ? "wczytywanie" : "zapisywanie") + "...", false);
                    InternetConnectionChecker.CheckConnection(isOnline =>
                    {
                        if (!isOnline)
                        {
                            // When offline, the progress panel is closed and the cloud buttons are
                            // disabled instead of calling SaveGameCloud.
                            OnNoInternetConnection();
                        }
                        else if (load)
                        {
                            // Load goes through the singleton instance, while Save is called as a
                            // static method.
                            Singleton<SaveGameCloud>.Instance.Load();
                        }
                        else
                        {
                            SaveGameCloud.Save();
                        }
                    });
                });
                panel.transform.Find("No").GetComponent<Button>().onClick.AddListener(() => Singleton<PanelManager>.Instance.TryToClosePanel(Panel.LoadSaveFromCloudQuestion));
            },
            null, null, null, null, false, false, false,
            true
        );
    }


    /// <summary>
    /// The progress panel is closed first so it does not stay open under the no-connection notice.
    /// </summary>
    private void OnNoInternetConnection()
    {
        Singleton<PanelManager>.Instance.TryToClosePanel(Panel.SaveGameCloudInformation);
        Singleton<NoInternetConnection>.Instance.OnNoInternetConnection(true);
        TryToDisableReportProblemLoadAndSaveButtons();
    }


    /// <summary>
    /// The visibility check keeps this from touching the button fields when the Settings panel is
    /// not shown, including before their first assignment.
    /// </summary>
    public void TryToDisableReportProblemLoadAndSaveButtons()
    {
        if (Singleton<PanelManager>.Instance.IsPanelVisible(Panel.Settings))
        {
            reportProblem.interactable = false;
            load.interactable = false;
            save.interactable = false;
        }
    }


    /// <summary>
    /// Result messages open with a close button. OnSaveSucces and OnSaveError always show one,
    /// while OnLoadError shows one only when the Settings panel is visible.
    /// </summary>
    public void OnSaveSucces()
    {
        ShowInformationPanel("Stan gry został nadpisany poprawnie", true);
    }


    public void OnSaveError()
    {
        ShowInformationPanel("Nie udało się nadpisać stanu gry", true);
    }


    public void OnLoadError()
    {
        if (Singleton<PanelManager>.Instance.IsPanelVisible(Panel.Settings))
        {
            ShowInformationPanel("Nie udało się wczytać stanu gry", true);
        }
    }


    private void ShowInformationPanel(string information, bool showCloseButton)
    {
        // Any existing information panel is closed first, so a result message replaces the
        // progress message instead of stacking on it.
        Singleton<PanelManager>.Instance.TryToClosePanel(Panel.SaveGameCloudInformation);
        Singleton<PanelManager>.Instance.ShowPanel(
            this.gameObject,
            string.Empty,
            Background.SmallRectangular,
            Panel.SaveGameCloudInformation,
            false, null,
            (panel) =>
            {
                textInInformationPanel = panel.transform.Find("Information").GetComponent<TMPro.TextMeshProUGUI>();
                textInInformationPanel.text = LocalizationManager.GetTextTranslation(information);

                // The close button is hidden for the progress message (false) and shown for result
                // messages (true).
                Singleton<PanelManager>.Instance.GetCloseButton(Panel.SaveGameCloudInformation).gameObject.SetActive(showCloseButton);
            },
            null, null, null, null, false, false, false,
            true
        );
    }


    /// <summary>
    /// The i-th entry of Settings.languages, in the dictionary's enumeration order, is paired with
    /// the i-th child of the container. The selected language gets a highlighted background and no
    /// click listener. Every other language gets a listener that selects it and refreshes the
    /// panel.
    /// </summary>
    private void SetLanguages(GameObject panel)
    {
        GameObject languagesContainer = panel.transform.Find("Languages container").gameObject;
        int i = 0;
        foreach (KeyValuePair<SystemLanguage, Language> language in Singleton<Settings>.Instance.languages)
        {
            bool selected = Singleton<Settings>.Instance.selectedLanguage == language.Key;
            // The post-increment means the first language uses child 0, the second child 1, and so
            // on.
            GameObject languageObject = languagesContainer.transform.GetChild(i++).gameObject;
            languageObject.transform.Find("Background").GetComponent<Image>().enabled = selected;
            languageObject.transform.Find("Name").GetComponent<TMPro.TextMeshProUGUI>().text = language.Value.name;
            languageObject.transform.Find("Flag").GetComponent<Image>().sprite = Singleton<Flags>.Instance.GetCountryFlag(language.Value.countryCode);

            if (!selected)
            {
                // Because the foreach variable is fresh on each iteration in C# 5 and later, each
                // lambda captures its own language.Key.
                languageObject.GetComponent<Button>().onClick.AddListener(() =>
                {
                    Singleton<Settings>.Instance.SetSelectedLanguage(language.Key);
                    Singleton<PanelManager>.Instance.TryToRefreshPanel(Panel.Settings);
                });
            }
        }
    }
}
