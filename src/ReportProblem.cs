/*
 * Sends problem reports to the game's API, each with the current save data. Users report from a
 * panel with a description and an e-mail, known Problem values are sent once, and a log handler
 * reports exceptions at most once per hour. Known problems are recorded in the player's
 * ReportProblemData only from the success callback, so a failed send is tried again on a later
 * call. The screenshot helpers capture the screen to a file, then read it, downscale it,
 * Base64-encode it and delete it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ReportProblemData
{
    public List<Problem> reportedProblems = new List<Problem>();
}

public class ReportProblem : Singleton<ReportProblem>
{
    public const string screenshotFile = "screenshot.png";

    private InputField email;
    private InputField description;
    private Button reportProblem;

    private ReportProblemData data;

    private const int screenshotHeight = 400;

    private const int minReportExceptionIntervalnHours = 1;
    /// <summary>
    /// Starts at DateTime.MinValue, so the first exception is always sent.
    /// </summary>
    private DateTime lastExceptionReportTime;

    #region Unity Methods
    private void Start()
    {
        // This guard lets ReportKnownProblem call Start early without reloading data.
        if (data != null)
        {
            return;
        }

        data = Player.Instance.reportProblemData;
    }

    private void LogMessageReceived(string condition, string stackTrace, LogType type)
    {
        if (type.Equals(LogType.Exception))
        {
            // An exception within an hour of the last report is dropped, not queued.
            if ((Player.DateTimeUtcNow() - lastExceptionReportTime).TotalHours >= minReportExceptionIntervalnHours)
            {
                lastExceptionReportTime = Player.DateTimeUtcNow();

                StartCoroutine(ApiManager.Instance.AddErrorReport(condition + " " + stackTrace, SaveGame.GetSaveGameData(), null, null, null));
            }
        }
    }
    #endregion

    public void ShowPanel()
    {
        // When offline, the no-connection prompt is shown and the related settings buttons are
        // disabled instead of opening the panel.
        if (!NoInternetConnection.Instance.isOnline)
        {
            NoInternetConnection.Instance.OnNoInternetConnection(true);
            SettingsPanel.Instance.TryToDisableReportProblemLoadAndSaveButtons();

            return;
        }

        PanelManager.Instance.ShowPanel(gameObject, "Opcje", Background.Large, Panel.ReportProblem, false, Direction.Unspecified,
            delegate (GameObject panel)
            {
                email = panel.transform.Find("Email InputField").GetComponent<InputField>();

                description = panel.transform.Find("Description InputField").GetComponent<InputField>();
                // The report button is enabled only when the description is non-empty at the end
                // of editing. reportProblem is assigned below, before any edit can trigger this
                // listener.
                description.onEndEdit.AddListener((string description) => { reportProblem.interactable = description.Length > 0; });

                reportProblem = panel.transform.Find("Report problem").GetComponent<Button>();
                reportProblem.onClick.AddListener(SendReport);

                panel.transform.Find("Back").GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => { PanelManager.Instance.TryToClosePanel(Panel.ReportProblem); });
            },
            null, null, null, null, false, false, false, true);
    }

    private void SendReport()
    {
        PanelManager.Instance.ShowOnlyBackgroundForPanel(gameObject);

        // Packs the description, e-mail, OS, device model and app version into one space-separated
        // string.
        string description = this.description.text + " " + email.text + " " + SystemInfo.operatingSystem + " " + SystemInfo.deviceModel + " Version: " + Application.version;

        // Three callbacks follow. The first shows the thank-you result. The second closes this
        // panel and shows the offline prompt. The third shows the failure result.
        StartCoroutine(ApiManager.Instance.AddErrorReport(description, SaveGame.GetSaveGameData(), delegate
        {
             ReportProblemResultPanel.Instance.ShowPanel(true);
        },
        delegate
        {
            PanelManager.Instance.TryToClosePanel(Panel.ReportProblem);
            NoInternetConnection.Instance.OnNoInternetConnection(true);
            SettingsPanel.Instance.TryToDisableReportProblemLoadAndSaveButtons();
        },
        delegate
        {
            ReportProblemResultPanel.Instance.ShowPanel(false);
        }, true));
    }

    public void ReportKnownProblem(Problem problem)
    {
        if (data == null)
        {
            Start();
        }

        // Each Problem value is sent until one send succeeds. Crashlytics logs it on every attempt
        // until then.
        if (!data.reportedProblems.Contains(problem))
        {
            Firebase.Crashlytics.Crashlytics.LogException(new Exception(problem.ToString()));

            StartCoroutine(ApiManager.Instance.AddErrorReport(problem.ToString(), SaveGame.GetSaveGameData(), delegate { data.reportedProblems.Add(problem); Player.Instance.SaveReportProblem(data);}, null, null));
        }
    }

    #region Screenshot
    public void TakeScreenshot()
    {
        // In the Windows editor the full path is built explicitly. Elsewhere only the file name is
        // passed, and the readers below look for it in persistentDataPath.
        if (Application.platform == RuntimePlatform.WindowsEditor)
        {
            ScreenCapture.CaptureScreenshot(Application.persistentDataPath + "/" + screenshotFile);
        }
        else
        {
            ScreenCapture.CaptureScreenshot(screenshotFile);
        }
    }

    public bool WasScreenshotSaved()
    {
        return File.Exists(Path.Combine(Application.persistentDataPath, screenshotFile));
    }

    /// <summary>
    /// The file must exist (see WasScreenshotSaved); otherwise ReadAllBytes throws.
    /// </summary>
    public string GetScreenshot()
    {
        string filePath = Path.Combine(Application.persistentDataPath, screenshotFile);

        byte[] fileData = File.ReadAllBytes(filePath);
        var screenshotTexture = new Texture2D(Screen.width, Screen.height);
        screenshotTexture.LoadImage(fileData);

        // Downscales to 400 px high while keeping the screen's aspect. For example, 1920x1080
        // becomes 711x400, since 400 * 1920 / 1080 = 711.1, rounded.
        if (screenshotHeight < Screen.height)
        {
            TextureScale.Bilinear(screenshotTexture, System.Convert.ToInt32(screenshotHeight * ((float)Screen.width / Screen.height)), screenshotHeight);
        }

        // The file is deleted once loaded, so each capture can be read only once.
        File.Delete(filePath);

        string screenshot = System.Convert.ToBase64String(screenshotTexture.EncodeToPNG());
        Destroy(screenshotTexture);
        return screenshot;
    }
    #endregion
}
