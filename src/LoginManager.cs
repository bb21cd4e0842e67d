/*
 * Runs the nickname registration screen. A submit click trims and pre-validates the nick, then
 * calls ApiManager.Register. A non-empty auth_token in the response means success: if the screen
 * was opened only to change the nick, the existing player's nick and token are updated; otherwise
 * the registered event fires and the Game scene loads. Failures show a localized error in
 * errorText, which otherwise holds the privacy policy message. A five-second timer shows a waiting
 * indicator if no response has arrived, and every response callback hides it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using DG.Tweening;
using I2.Loc;


public class LoginManager : Singleton<LoginManager>
{
    public InputField nickInputField;
    public GameObject congratulations;
    public GameObject description;
    public TextMeshProUGUI errorText;
    public GameObject waitingForServerResponse;
    public Button submitButton;
    public GameObject loadingText;
    public GameObject backgroundColor;
    public GameObject loadingFromCloud;

    private bool _errorIsActive;
    private bool requestIsDone;
    /// <summary>
    /// This is chosen once in Awake and decides which success branch InitiateRegistration takes.
    /// </summary>
    private bool changeOfNick;

    void Awake()
    {
        changeOfNick = congratulations == null; // if panel is not in scene then the event was called to just change nick

        nickInputField.characterLimit = RegexConstantsAndFunction.MAX_LENGTH;
        // Ending an edit only blanks the error text; _errorIsActive and the text object stay as
        // they are.
        nickInputField.onEndEdit.AddListener(nick => {
            if (_errorIsActive)
                errorText.text = string.Empty;
        });

        submitButton.onClick.AddListener(() =>
        {
            // This also removes the privacy policy message before validation runs.
            errorText.text = string.Empty;

            ProcessRegistrationClick();
        });

        // The cloud-save panel is offered only on a first registration, never when just changing
        // the nick.
        if(SaveGameCloud.Instance.saveGameIsAvailable && !changeOfNick)
        {
            ShowLoadingFromCloudPanel();
        }

        StartCoroutine(ShowPrivacyPolicyMessage());
    }

    IEnumerator ShowPrivacyPolicyMessage()
    {
        gameObject.AddComponent<AppearanceOfText>();
        errorText.gameObject.AddComponent<OpenHyperlinks>();

        yield return null; // AppearanceOfText functions must be called after Start()

        errorText.gameObject.SetActive(true);
        errorText.color = SharedData.NAVY_BLUE;
        errorText.font = AppearanceOfText.Instance.exoRegularFontAsset;
        errorText.text = "By clicking Confirm you accept our " + OpenHyperlinks.GetLink(OpenHyperlinks.termsAndConditionsUrl, "Terms and Conditions") +
        " and " + OpenHyperlinks.GetLink(OpenHyperlinks.privacyPolicyUrl, "Privacy Policy");
    }

    public void ProcessRegistrationClick()
    {
        // The trimmed value is written back, so the field shows exactly what gets validated and
        // sent; for example, "  Driver7 " becomes "Driver7".
        var nick = nickInputField.text.Trim();
        nickInputField.text = nick;
        bool nickIsValid = PreValidateNick(nick);
        if (!nickIsValid)
            return;

        InitiateRegistration(nick);
    }

    /// <summary>
    /// Checks length before format, so a short nick reports the length error even if its characters
    /// are also invalid. Each failure shows its message and returns false.
    /// </summary>
    bool PreValidateNick(string nick)
    {
        if (nick.Length < RegexConstantsAndFunction.MIN_LENGTH)
        {
            ShowNickIsTooShortError();
            return false;
        }

        if(!RegexConstantsAndFunction.NameIsCorrect(nick))
        {
            ShowInvalidNickFormatError();
            return false;
        }

        return true;
    }

    private void InitiateRegistration(string nick)
    {
        // The inputs stay locked until a callback re-enables them; only the no-connection and
        // error callbacks do so.
        nickInputField.interactable = false;
        submitButton.interactable = false;

        // This is reset before the timer starts, so the five-second check sees this request and
        // not an earlier finished one.
        requestIsDone = false;
        StartCoroutine(CheckIfRequestTakesTooLong());

        ApiManager.Instance.Register(nick, false,
        json =>
        {
            JToken data = JObject.Parse(json.ToString());
            string authToken = (string)data.SelectToken("auth_token");

            // Success is judged only by a non-empty auth_token; otherwise the errors field is read
            // as a string and classified.
            bool isRegisterSuccess = !string.IsNullOrEmpty(authToken);
            if(isRegisterSuccess)
            {
                if (changeOfNick)
                {
                    OnChangeOfNick(nick, authToken);
                }
                else
                {
                    EventManager.TriggerEvent("registered", nick, authToken);
                    LoadGameScene();
                }
            }
            else
            {
                string nickError = (string)data.SelectToken("errors");
                ProcessBackendError(nickError);
            }

            requestIsDone = true;
            waitingForServerResponse.SetActive(false);
        },
        () =>
        {
            ShowCheckYourInternetConnectionError();

            requestIsDone = true;
            waitingForServerResponse.SetActive(false);
            nickInputField.interactable = true;
            submitButton.interactable = true;
        },
        error =>
        {
            ShowConnectionError(error);

            requestIsDone = true;
            waitingForServerResponse.SetActive(false);
            nickInputField.interactable = true;
            submitButton.interactable = true;
        });
    }

    void OnChangeOfNick(string nick, string authToken)
    {
        PanelManager.Instance.TryToClosePanel(Panel.ProblemWithAccount);
        // The new token is stored encrypted with XORCipher, then the country code, earned money,
        // fans and prestige are sent again through ApiManager. Both callbacks given to
        // SavePlayersCountryCode clear the country code in memory and in the save; the first one
        // also calls the no-internet handler.
        ApiManager.Instance.SetAuthToken(XORCipher.Encrypt(authToken));
        Player.Instance.nick = nick;
        SaveGame.SaveString("nick", nick, false);
        ApiManager.Instance.SavePlayersCountryCode(Player.Instance.countryCode, null,
        () =>
        {
            Player.Instance.countryCode = string.Empty;
            SaveGame.SaveString("countryCode", string.Empty, false);
            NoInternetConnection.Instance.OnNoInternetConnection(true);
        },
        () =>
        {
            Player.Instance.countryCode = string.Empty;
            SaveGame.SaveString("countryCode", string.Empty, false);
        });
        ApiManager.Instance.SavePlayersEarnedMoney();
        ApiManager.Instance.SavePlayersFans();
        ApiManager.Instance.SavePlayersPrestige();
    }

    /// <summary>
    /// Hides the form, shows the loading text, and loads the scene a frame later, so that screen
    /// can be drawn before the blocking LoadScene call.
    /// </summary>
    void LoadGameScene()
    {
        loadingText.SetActive(true);
        congratulations.SetActive(false);
        description.SetActive(false);
        errorText.gameObject.SetActive(false);
        nickInputField.gameObject.SetActive(false);       
        submitButton.gameObject.SetActive(false);

        StartCoroutine(ContinueLoadingGameInNextFrame());
    }

    /// <summary>
    /// This only shows the indicator; hiding it is left to the response callbacks, which may run
    /// after the five seconds.
    /// </summary>
    IEnumerator CheckIfRequestTakesTooLong()
    {
        yield return new WaitForSeconds(5f);

        if(!requestIsDone)
        {
            waitingForServerResponse.SetActive(true);
            waitingForServerResponse.GetComponent<Animator>().SetBool("Slow pulse", true);
        }
    }

    /// <summary>
    /// Any message containing "already exists" maps to the taken-nick error, and anything else maps
    /// to the generic server error. ShowConnectionError feeds transport errors through the same
    /// test.
    /// </summary>
    void ProcessBackendError(string nickError)
    {
        if(nickError.Contains("already exists"))
        {
            ShowNickAlreadyExistsError();
        }
        else
        {
            ShowUnknownNickError();
        }
    }

    IEnumerator ContinueLoadingGameInNextFrame()
    {
        yield return null;
        SceneManager.LoadScene("Game");
    }

    void ShowConnectionError(string error)
    {
        ProcessBackendError(error);
    }

    void ShowNickIsTooShortError()
    {
        ShowNickError(LocalizationManager.GetTextTranslation("Nick powinien składać się przynajmniej z 3 znaków."));
    }

    void ShowInvalidNickFormatError()
    {
        ShowNickError(LocalizationManager.GetTextTranslation("Nick może zawierać tylko litery i cyfry."));
    }

    void ShowNickAlreadyExistsError()
    {
        ShowNickError(LocalizationManager.GetTextTranslation("Ten nick jest już zajęty."));
    }

    void ShowUnknownNickError()
    {
        ShowNickError(LocalizationManager.GetTextTranslation("Wystąpił problem z serwerem. Spróbuj ponownie za chwilę."));
    }

    void ShowCheckYourInternetConnectionError()
    {
        ShowNickError(LocalizationManager.GetTextTranslation("Sprawdź czy jesteś połączony z internetem."));
    }

    /// <summary>
    /// Switches errorText to red bold styling, replacing the navy regular styling of the privacy
    /// message, and marks the error active so HideError will act.
    /// </summary>
    void ShowNickError(string localizedString)
    {
        errorText.color = Color.red;
        errorText.font = AppearanceOfText.Instance.exoBoldFontAsset;
        errorText.text = localizedString;
        errorText.gameObject.SetActive(true);
        _errorIsActive = true;
    }

    public void HideError()
    {
        if (_errorIsActive)
        {
            errorText.gameObject.SetActive(false);
            _errorIsActive = false;
        }
    }

    public void ShowLoadingFromCloudPanel()
    {
        backgroundColor.SetActive(false);
        loadingFromCloud.SetActive(true);
    }

    public void HideLoadingFromCloudPanel()
    {
        backgroundColor.SetActive(true);
        loadingFromCloud.SetActive(false);
    }

    /// <summary>
    /// Loads the cloud save before restoring the background and moving to the Game scene.
    /// </summary>
    public void LoadDataFromCloud()
    {
        SaveGameCloud.Instance.Load();
        HideLoadingFromCloudPanel();
        LoadGameScene();
    }
}
