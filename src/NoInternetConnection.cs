/*
 * Tracks whether the game is online and sets up the player's server account. After the save
 * finishes loading, it checks the connection. If the connection is down it goes offline without a
 * panel. If the player has a token it stays online, and otherwise it registers to get one. Going
 * offline starts a once-a-second poll that sets isOnline back to true when the connection returns.
 * Server failures show either the server-problem panel or a blocking account-problem panel.
 */
using I2.Loc;
using Newtonsoft.Json.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class NoInternetConnection : Singleton<NoInternetConnection> {

    [HideInInspector]
    public bool isOnline = true;



    List<GameObject> menuButtonsToHide = new List<GameObject>() { };

    float checkInternetConnectionFrequency = 1;

    void OnEnable() {
        EventManager.AddListener("saveGameLoadingCompleted", OnStart);
    }

    void OnStart() {
        // The lambda parameter hides the field, which is why the field is set through
        // this.isOnline.
        InternetConnectionChecker.CheckConnection((bool isOnline) => {
            if (!isOnline) {
                OnNoInternetConnection(false);
                return;
            }

            if (Singleton<ApiManager>.Instance.HasToken())
                this.isOnline = true;
            else
                OnPlayerDidNotReceiveTokenAfterImportingData(true);

        });
    }

    /// <summary>
    /// Registration runs first with migration true. If the server says the player does not exist,
    /// it runs again with false as a fresh registration.
    /// </summary>
    void OnPlayerDidNotReceiveTokenAfterImportingData(bool migration) {
        Singleton<ApiManager>.Instance.Register(Singleton<Player>.Instance.nick, migration, (json) => {
            JToken response = JObject.Parse(json.ToString());

            string auth_token = (string)response.SelectToken("auth_token");
            bool tokenIsReceived = !string.IsNullOrEmpty(auth_token);

            if (tokenIsReceived) {
                // The token is stored XOR-encrypted, and the save is committed at once so the
                // token is not lost.
                Singleton<ApiManager>.Instance.SetAuthToken(XORCipher.Encrypt(auth_token));
                Singleton<SaveGame>.Instance.ForceInstantCommit();

                // Only a fresh registration sends the country code and the earned money, fans and
                // prestige stats to the server.
                if (!migration) {
                    if (!string.IsNullOrEmpty(Singleton<Player>.Instance.countryCode)) {
                        // Both of the last two callbacks clear the country code in memory and in
                        // the save, so this block does not run again once the code is empty. The
                        // first callback also enters offline mode.
                        Singleton<ApiManager>.Instance.SavePlayersCountryCode(Singleton<Player>.Instance.countryCode, null, () => {
                            Singleton<Player>.Instance.countryCode = string.Empty;
                            SaveGame.SaveString("countryCode", string.Empty, false);
                            OnNoInternetConnection();

                        }, () => {
                            Singleton<Player>.Instance.countryCode = string.Empty;
                            SaveGame.SaveString("countryCode", string.Empty, false);
                        });
                    }

                    Singleton<ApiManager>.Instance.SavePlayersEarnedMoney();
                    Singleton<ApiManager>.Instance.SavePlayersFans();
                    Singleton<ApiManager>.Instance.SavePlayersPrestige();
                }
            } else {
                OnServerError();
            }
        }, () => {
            // This callback enters offline mode with the panel shown.
            OnNoInternetConnection();
        }, (error) => {

            // The retry passes false, so the "does not exist" branch cannot run again and
            // recursion stops after one extra call.
            if (error.Contains("does not exist") && migration)
                OnPlayerDidNotReceiveTokenAfterImportingData(false);
            else
                OnServerError();

        });
    }

    void OnServerError() {
        // A static flag on ProblemWithServer picks which panel to show and which known problem to
        // report. Only the wrong-date path also sets isOnline to false.
        if (ProblemWithServer.showWrongDateInformation) {
            Singleton<ProblemWithServer>.Instance.TryToShowPanel();
            isOnline = false;
            Singleton<ReportProblem>.Instance.ReportKnownProblem(Problem.WrongDateAndToken);
        }
        else {
            ShowProblemWithAccountPanel();
            Singleton<ReportProblem>.Instance.ReportKnownProblem(Problem.TokenInVersion102);
        }
    }

    void ShowProblemWithAccountPanel() {
        Singleton<PanelManager>.Instance.ShowPanel(gameObject, string.Empty, Background.MediumOrange, Panel.ProblemWithAccount, true, Direction.Left);
        // Hiding the close button keeps the player from dismissing the account-problem panel.
        Singleton<PanelManager>.Instance.GetCloseButton(Panel.ProblemWithAccount).gameObject.SetActive(false);
    }

    public void OnNoInternetConnection(bool showPanel = true) {

        if (showPanel)
            TryToShowNoInternetConnectionPanel();


        // Reads isOnline before clearing it, so only the switch from online to offline starts a
        // polling coroutine. Repeated calls while offline do not stack new coroutines.
        if (isOnline)
            StartCoroutine(CheckInternetConnection());

        isOnline = false;
    }

    IEnumerator CheckInternetConnection() {
        bool stopCoroutine = false;

        while (!stopCoroutine) {

            // The result arrives through a callback that writes the captured local stopCoroutine.
            // The loop stops on the first check after a success has been reported.
            InternetConnectionChecker.CheckConnection((bool isOnline) => {
                if (isOnline) {
                    this.isOnline = true;
                    stopCoroutine = true;
                }
            });

            yield return new WaitForSeconds(checkInternetConnectionFrequency);
        }
    }

    void TryToShowNoInternetConnectionPanel() {
        if (Singleton<PanelManager>.Instance.IsPanelVisible(Panel.NoInternetConnection))
            return;

        Singleton<PanelManager>.Instance.ShowPanel(gameObject, string.Empty, Background.MediumOrange, Panel.NoInternetConnection, true, Direction.Left,
        (GameObject panel) => {
            panel.transform.Find("Close").GetComponent<Button>().onClick.AddListener(() => {
                Singleton<PanelManager>.Instance.TryToClosePanel(Panel.NoInternetConnection);
            });
        });
    }
}
