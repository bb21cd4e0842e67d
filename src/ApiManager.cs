/*
 * Wraps the game server's REST endpoints in BestHTTP requests that run as coroutines on this
 * singleton and report back through callbacks. Each public method builds a JSON body or a query
 * string and starts one of the private Get, Post, Put or Delete coroutines. Those coroutines
 * attach headers and the bearer token, and may arm a delayed waiting panel. A HandleResult
 * overload that matches the callback types then sorts the outcome into success, server error or
 * lost connection, and a connectivity check settles connection failures. The auth token in
 * _authToken is shared by every authenticated request. It is filled from the save game or by
 * registration, through EventManager events this component listens to while it is enabled.
 */
using BestHTTP;
using Firebase.Crashlytics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class ApiManager : Singleton<ApiManager>
{
    /// <summary>
    /// Set only by SetServerTime, from a successful time response; stays null until then or when
    /// the response body was empty.
    /// </summary>
    [HideInInspector]
    public DateTime? serverDateTime;

    public const bool isRegistrationOn = false;
    public const string NICK_OR_COMPANY_EXISTS_ERROR = "already exists";
    /// <summary>
    /// Seconds CheckIfRequestTakesTooLong waits before it may show the waiting-for-server panel.
    /// </summary>
    public const float loadingPanelTime = 5f;

    /// <summary>
    /// Seconds for requests that ask for a short timeout. The testing delay before Send reuses this
    /// value, so that delay is also 10 seconds.
    /// </summary>
    private const int shortRequestTimeout = 10;
    private const int normalRequestTimeout = 60;
    /// <summary>
    /// Exception text that the HandleResult overloads compare against so these failures skip the
    /// connectivity check.
    /// </summary>
    private const string timeoutError = "Request timeout";
    /// <summary>
    /// Exception text OnHandleResult compares against to flag a wrong-date problem and log the
    /// failure.
    /// </summary>
    private const string certificateError = "SSL CA certificate error";
    private const string authorization = "Authorization";
    private const string bearer = "Bearer ";
    private const string headerName = "Content-type";
    private const string headerValue = "application/json";

    /// <summary>
    /// When true, GetUrl swaps the production host for the staging host in every request URL.
    /// </summary>
    public static bool stage = false;

    /// <summary>
    /// Holds the token as it was saved. Requests pass it through XORCipher.Decrypt when they build
    /// the Authorization header. It is null until Load or a registration fills it.
    /// </summary>
    private string _authToken;

    protected ApiManager() : base() { }

    /// <summary>
    /// The two listeners are added here and removed in OnDisable, so the token is only picked up
    /// while this component is enabled.
    /// </summary>
    private void OnEnable()
    {
        EventManager.AddListener("saveGameLoadingCompleted", Load);
        EventManager.AddListener<string, string>("registered", OnRegistered);
    }

    private void OnDisable()
    {
        EventManager.RemoveListener("saveGameLoadingCompleted", Load);
        EventManager.RemoveListener<string, string>("registered", OnRegistered);
    }

    /// <summary>
    /// Handles the registered event: the raw token is encrypted before it is kept and saved, so the
    /// field and the save entry hold the same encrypted form.
    /// </summary>
    private void OnRegistered(string nick, string authToken)
    {
        _authToken = XORCipher.Encrypt(authToken);
        SaveGame.SaveString("authToken", _authToken, false);
    }

    /// <summary>
    /// Runs once save loading completes and reads back the stored form; a missing entry gives null,
    /// which HasToken reports as no token.
    /// </summary>
    private void Load()
    {
        _authToken = SaveGame.GetString("authToken", null);
    }

    // --------------- Player --------------- //

    public void Register(string nick, bool migration, UnityAction<JObject> onSuccess, UnityAction onNoInternetConnection, UnityAction<string> onError = null)
    {
        var data = new JObject();
        data.Add(new JProperty("nick", nick));
        // Sent as 1 or 0 rather than a JSON boolean.
        data.Add(new JProperty("migration", migration ? 1 : 0));

        // Goes through the JObject Post overload, which sends no Authorization header. On failure
        // it gives onError the response body text, so the caller can read the server's message.
        var coroutine = Post(ApiUrls.register, data, onSuccess, onNoInternetConnection, onError);
        StartCoroutine(coroutine);
    }

    // --------------- Company --------------- //

    public void GetListOfCompanies(string companyName, bool randomOrder, UnityAction<JArray> onSuccess, UnityAction onNoInternetConnection, UnityAction onServerError)
    {
        Dictionary<string, string> args = new Dictionary<string, string>();
        args.Add("search", companyName);
        // bool.ToString gives "True" or "False", so it is lowered to send "true" or "false".
        args.Add("random_order", randomOrder.ToString().ToLower());

        // Uses the JArray Get overload; the final true there means the bearer token is sent, and
        // that overload always arms the waiting panel.
        var coroutine = Get(GetUrlWithArguments(ApiUrls.companies, args), onSuccess, onNoInternetConnection, onServerError, true);
        StartCoroutine(coroutine);
    }

    public void GetCountries(UnityAction<JArray> onSuccess, UnityAction onNoInternetConnection, UnityAction onServerError)
    {
        var coroutine = Get(ApiUrls.countries, onSuccess, onNoInternetConnection, onServerError);
        StartCoroutine(coroutine);
    }

    public void GetCompanyDetails(string company, UnityAction<JObject> onSuccess, UnityAction onNoInternetConnection, UnityAction onServerError)
    {
        var coroutine = Get(ApiUrls.GetOrModifyCompany(company), onSuccess, onNoInternetConnection, onServerError, true);
        StartCoroutine(coroutine);
    }

    public void SetCompanyDescription(string company, string description, UnityAction onSuccess, UnityAction onNoInternetConnection, UnityAction onServerError)
    {
        JObject data = new JObject();
        data.Add(new JProperty("description", description));

        var coroutine = Put(ApiUrls.GetOrModifyCompany(company), data.ToString(), onSuccess, onNoInternetConnection, onServerError);
        StartCoroutine(coroutine);
    }

    public void SetCompanyPrestige(int prestige, UnityAction onSuccess, UnityAction onNoInternetConnection, UnityAction onServerError)
    {
        JObject data = new JObject();
        data.Add(new JProperty("prestige", prestige));

        var coroutine = Put(ApiUrls.GetOrModifyCompany(Player.Instance.company), data.ToString(), onSuccess, onNoInternetConnection, onServerError);
        StartCoroutine(coroutine);
    }

    public void GetCompanyMembers(UnityAction<JObject> onSuccess, UnityAction onNoInternetConnection, UnityAction onServerError)
    {
        // The waiting panel is armed only when the caller supplies an error handler, so background
        // calls with no handler never show it.
        var coroutine = Get(ApiUrls.GetCompanyMembers(), onSuccess, onNoInternetConnection, onServerError, onServerError != null);
        StartCoroutine(coroutine);
    }

    public void GetCompanyUpgrades(UnityAction<JObject> onSuccess, UnityAction onNoInternetConnection, UnityAction onServerError, bool checkIfRequestTakesTooLong = true)
    {
        var coroutine = Get(ApiUrls.GetOrAddCompanyUpgrade(), onSuccess, onNoInternetConnection, onServerError, checkIfRequestTakesTooLong);
        StartCoroutine(coroutine);
    }

    public void GetCompanyChatMessages(UnityAction<JObject> onSuccess, UnityAction onNoInternetConnection, UnityAction onServerError)
    {
        var coroutine = Get(ApiUrls.GetOrAddCompanyChatMessage(), onSuccess, onNoInternetConnection, onServerError);
        StartCoroutine(coroutine);
    }

    public void GetMiniGameResults(bool yesterday, UnityAction<JObject> onSuccess, UnityAction onNoInternetConnection, UnityAction onServerError)
    {
        var coroutine = Get(ApiUrls.GetMiniGameResults(Player.Instance.company, yesterday), onSuccess, onNoInternetConnection, onServerError);
        StartCoroutine(coroutine);
    }

    public void SetMiniGameResult(int score, UnityAction onSuccess, UnityAction onNoInternetConnection, UnityAction onServerError)
    {
        JObject data = new JObject();
        data.Add(new JProperty("score", score));

        var coroutine = Post(ApiUrls.SetMiniGameResults(Player.Instance.company), data.ToString(), onSuccess, onNoInternetConnection, onServerError);
        StartCoroutine(coroutine);
    }

    public void RegisterCompany(string companyName, UnityAction onSuccess, UnityAction onNoInternetConnection, UnityAction<string> onServerError)
    {
        JObject data = new JObject();
        data.Add(new JProperty("company_name", companyName));

        var coroutine = Post(ApiUrls.registerCompany, data.ToString(), onSuccess, onNoInternetConnection, onServerError);
        StartCoroutine(coroutine);
    }

    // --------------- Player --------------- //

    public void GetPlayersCompany(string player, UnityAction<JObject> onSuccess)
    {
        // No failure callbacks and no waiting panel: if the request fails, nothing is called and
        // the caller is not told.
        var coroutine = Get(ApiUrls.GetOrSetPlayerData(player), onSuccess, null, null, false, true);
        StartCoroutine(coroutine);
    }

    public void SavePlayersCompanyAndRank(string player, string company, string rank, UnityAction onSuccess, UnityAction onNoInternetConnection, UnityAction onServerError)
    {
        JObject data = new JObject();
        // Only the rank is sent in the body; the player name goes into the URL.
        data.Add(new JProperty("rank", rank));

        var coroutine = Put(ApiUrls.GetOrSetPlayerData(player), data.ToString(), onSuccess, onNoInternetConnection, onServerError);
        StartCoroutine(coroutine);
    }

    public void SavePlayersCountryCode(string countryCode, UnityAction onSuccess, UnityAction onNoInternetConnection, UnityAction onServerError)
    {
        JObject data = new JObject();
        data.Add(new JProperty("country_code", countryCode));

        // As in GetCompanyMembers, the waiting panel is armed only when onServerError is given.
        var coroutine = Put(ApiUrls.GetOrSetPlayerData(Player.Instance.nick), data.ToString(), onSuccess, onNoInternetConnection, onServerError, onServerError != null);
        StartCoroutine(coroutine);
    }

    public void SavePlayersMoney()
    {
    }

    public void SavePlayersEarnedMoney()
    {
    }

    /// <summary>
    /// This save and the two after it share one pattern. Each returns at once while offline, sends
    /// the current Player value as a one-field PUT, passes no callbacks, and arms no panel, so a
    /// failure goes unnoticed.
    /// </summary>
    public void SavePlayersFans()
    {
        if (!NoInternetConnection.Instance.isOnline)
            return;

        var data = new JObject();
        data.Add(new JProperty("fans", Player.Instance.fans));

        var coroutine = Put(ApiUrls.GetOrSetPlayerData(Player.Instance.nick), data.ToString(), null, null, null, false);
        StartCoroutine(coroutine);
    }

    public void SavePlayersPrestige()
    {
        if (!NoInternetConnection.Instance.isOnline)
            return;

        var data = new JObject();
        data.Add(new JProperty("prestige", Player.Instance.prestige));

        var coroutine = Put(ApiUrls.GetOrSetPlayerData(Player.Instance.nick), data.ToString(), null, null, null, false);
        StartCoroutine(coroutine);
    }

    public void SavePlayersCrystals()
    {
        if (!NoInternetConnection.Instance.isOnline)
            return;

        var data = new JObject();
        data.Add(new JProperty("crystals", Player.Instance.crystals));

        var coroutine = Put(ApiUrls.GetOrSetPlayerData(Player.Instance.nick), data.ToString(), null, null, null, false);
        StartCoroutine(coroutine);
    }

    public void SaveDetectionOfCheating(UnityAction onSuccess, UnityAction onNoInternetConnectionOrServerError)
    {
        JObject data = new JObject();
        data.Add(new JProperty("is_cheater", true));

        // The one callback serves both a server error and a lost connection, and no waiting panel
        // is armed.
        var coroutine = Put(ApiUrls.GetOrSetPlayerData(Player.Instance.nick), data.ToString(), onSuccess, onNoInternetConnectionOrServerError, onNoInternetConnectionOrServerError, false);
        StartCoroutine(coroutine);
    }

    public void JoinCompany(string company, string passwordHash, UnityAction onSuccess, UnityAction onNoInternetConnection, UnityAction onServerError)
    {
        JObject data = new JObject();
        data.Add(new JProperty("password_hash", passwordHash));

        var coroutine = Post(ApiUrls.JoinCompany(company), data.ToString(), onSuccess, onNoInternetConnection, onServerError);
        StartCoroutine(coroutine);
    }

    public void LeaveCompany(UnityAction onSuccess, UnityAction onNoInternetConnection, UnityAction onServerError)
    {
        JObject data = new JObject();
        data.Add(new JProperty("nick", Player.Instance.nick));

        var coroutine = Post(ApiUrls.LeaveCompany(), data.ToString(), onSuccess, onNoInternetConnection, onServerError);
        StartCoroutine(coroutine);
    }

    public void KickPlayerOutOfCompany(string player, UnityAction onSuccess, UnityAction onNoInternetConnection, UnityAction onServerError)
    {
        JObject data = new JObject();
        data.Add(new JProperty("kick", player));

        var coroutine = Post(ApiUrls.KickPlayerOutOfCompany(), data.ToString(), onSuccess, onNoInternetConnection, onServerError);
        StartCoroutine(coroutine);
    }

    /// <summary>
    /// Levels 1 and 2 (and anything lower) go as a POST to the add endpoint, with a single-item
    /// upgrades list. Higher levels go as a PUT to the update endpoint named after the upgrade. For
    /// example, level 2 posts, level 3 puts. Both paths send price as company_points_to_subtract
    /// and pass no success callback.
    /// </summary>
    public void SaveCompanyUpgrade(int level, string name, int price, UnityAction onNoInternetConnection, UnityAction onServerError)
    {
        if (level <= 2)
        {
            var data = new CompanyUpgradeContainerJSON();
            data.upgrades = new List<CompanyUpgradeJSON>()
            {
                new CompanyUpgradeJSON()
                {
                    name = name,
                    level = level
                }
            };
            data.company_points_to_subtract = price;

            // Because onServerError here is a parameterless UnityAction, this resolves to the Post
            // overload that can leave out the token; the token is still sent by default.
            var coroutine = Post(ApiUrls.GetOrAddCompanyUpgrade(), JsonConvert.SerializeObject(data), null, onNoInternetConnection, onServerError);
            StartCoroutine(coroutine);
        }
        else
        {
            var data = new JObject();
            data.Add(new JProperty("upgrade_name", name));
            data.Add(new JProperty("upgrade_level", level));
            data.Add(new JProperty("company_points_to_subtract", price));
            
            var coroutine = Put(ApiUrls.UpdateCompanyUpgrade(name), data.ToString(), null, onNoInternetConnection, onServerError);
            StartCoroutine(coroutine);
        }
    }

    public void SaveCompanyChatMessage(string hash, UnityAction onSuccess, UnityAction onNoInternetConnection, UnityAction onServerError)
    {
        JObject data = new JObject();
        data.Add(new JProperty("hash", hash));

        var coroutine = Post(ApiUrls.GetOrAddCompanyChatMessage(), data.ToString(), onSuccess, onNoInternetConnection, onServerError);
        StartCoroutine(coroutine);
    }

    public void GetNumberOfChatMessages(UnityAction<JObject> onSuccess)
    {
        // Runs quietly: no panel, no failure callbacks and no token.
        var coroutine = Get(ApiUrls.GetNumberOfChatMessages(), onSuccess, null, null, false);
        StartCoroutine(coroutine);
    }

    public void DissolveCommpany(UnityAction onSuccess, UnityAction onNoInternetConnection, UnityAction onServerError)
    {
        var coroutine = Delete(ApiUrls.DissolveCompany(Player.Instance.nick), onSuccess, onNoInternetConnection, onServerError);
        StartCoroutine(coroutine);
    }

    // --------------- Company Password --------------- //

    public void GetCompanyPasswordHash(string company, UnityAction<JObject> onSuccess, UnityAction onNoInternetConnection, UnityAction onServerError)
    {
        // An empty dictionary makes GetUrlWithArguments return the URL unchanged.
        Dictionary<string, string> args = new Dictionary<string, string>();

        // The two trues arm the waiting panel and send the bearer token.
        var coroutine = Get(GetUrlWithArguments(ApiUrls.GetOrSetCompanyPasswordHash(company), args), onSuccess, onNoInternetConnection, onServerError, true, true);
        StartCoroutine(coroutine);
    }

    public void SetCompanyPasswordHash(string passwordHash, UnityAction onSuccess, UnityAction onNoInternetConnection, UnityAction onServerError)
    {
        JObject data = new JObject();
        data.Add(new JProperty("password_hash", passwordHash));

        var coroutine = Put(ApiUrls.GetOrSetCompanyPasswordHash(Player.Instance.company), data.ToString(), onSuccess, onNoInternetConnection, onServerError);
        StartCoroutine(coroutine);
    }

    // --------------- Report Problem --------------- //

    [HideInInspector] public DateTime lastTimeOfSendingErrorReport;

    /// <summary>
    /// Returns the coroutine instead of starting it, so the caller must pass it to StartCoroutine.
    /// It blocks until the screenshot exists, polling with no time limit, then posts the report
    /// without an Authorization header.
    /// </summary>
    public IEnumerator AddErrorReport(string description, string saveGameData, UnityAction onSuccess, UnityAction onNoInternetConnection, UnityAction onServerError, bool checkIfRequestTakesTooLong = true)
    { 
        // The screenshot must be requested before polling; WasScreenshotSaved only turns true
        // after this capture completes.
        ReportProblem.Instance.TakeScreenshot();

        var screenshotCheckFrequency = 0.1f;
        while (!ReportProblem.Instance.WasScreenshotSaved())
            yield return new WaitForSeconds(screenshotCheckFrequency);

        var data = new JObject();
        data.Add(new JProperty("nick", Player.Instance.nick));
        data.Add(new JProperty("description", description));
        data.Add(new JProperty("data_dump", saveGameData)); 
        // The report body is built only after the wait, so the screenshot read here is the
        // finished capture.
        data.Add(new JProperty("screenshot", ReportProblem.Instance.GetScreenshot()));

        var coroutine = Post(ApiUrls.AddErrorReport(), data.ToString(), onSuccess, onNoInternetConnection, onServerError, checkIfRequestTakesTooLong, false);
        StartCoroutine(coroutine);
    }

    /// <summary>
    /// Skips the request while offline; otherwise a silent, authenticated GET whose empty body is
    /// not logged (see IsRefundUrl).
    /// </summary>
    public void GetRefund(UnityAction<JObject> onSuccess)
    {
        if (!NoInternetConnection.Instance.isOnline)
            return;

        var coroutine = Get(ApiUrls.GetRefund(), onSuccess, null, null, false, true);
        StartCoroutine(coroutine);
    }

    // ========================== REQUESTS ========================== //

    private IEnumerator Get(string url, UnityAction<JObject> onSuccess, UnityAction onNoInternetConnection, UnityAction onServerError, bool checkIfRequestTakesTooLong = true, bool sendAuthToken = false, bool setShortRequestTimeout = false)
    {
        // The callback runs once BestHTTP finishes the request and hands it to the
        // JObject/server-error HandleResult. The setup below only configures the request, which
        // goes out when Send is called.
        var request = new HTTPRequest(new Uri(GetUrl(url)), HTTPMethods.Get, (finishedRequest, response) => HandleResult(finishedRequest, onSuccess, onNoInternetConnection, onServerError));

        // Armed before Send so its 5-second timer covers the whole request, including any testing
        // delay.
        if (checkIfRequestTakesTooLong)
            StartCoroutine(CheckIfRequestTakesTooLong(request));

        if (setShortRequestTimeout)
            request.Timeout = TimeSpan.FromSeconds(shortRequestTimeout);

        if (sendAuthToken)
            request.AddHeader(authorization, bearer + XORCipher.Decrypt(_authToken));

        // A testing switch that holds every request for 10 seconds before sending, to exercise
        // slow-server handling.
        if (Testing.isDelayForApiOn)
            yield return new WaitForSeconds(shortRequestTimeout);

        request.Send();
    }

    /// <summary>
    /// Every request URL passes through here, so the testing and stage switches apply to all
    /// endpoints.
    /// </summary>
    private string GetUrl(string url)
    {
        // Only in the Game scene and with the testing flag set. Replacing '?' with '/' folds any
        // query string into the path. For example, a companies URL with "?search=x" becomes
        // ".../companies/search=x/invalid".
        if (SceneManager.GetActiveScene().name == "Game" && Testing.Instance.serverError)
        {
            url += "/invalid"; // To create error response (500)
            url = url.Replace("?", "/");
        }

        // Runs after the error rewrite, so both switches can apply to the same URL.
        if (stage)
            url = url.Replace("https://api-prod.game.example", "https://api-stage.game.example");
        
        return url;
    }

    public void GetTime(UnityAction<JObject> onSuccess, UnityAction onNoInternetConnection = null, UnityAction onServerError = null, bool setShortRequestTimeout = false)
    {
        // No waiting panel and no token; the optional short timeout caps the request at 10
        // seconds.
        var coroutine = Get(ApiUrls.time, onSuccess, onNoInternetConnection, onServerError, false, false, setShortRequestTimeout);
        StartCoroutine(coroutine);
    }

    /// <summary>
    /// The array variant always arms the waiting panel and has no timeout option; its result goes
    /// to the JArray HandleResult.
    /// </summary>
    private IEnumerator Get(string url, UnityAction<JArray> onSuccess, UnityAction onNoInternetConnection, UnityAction onServerError, bool sendAuthToken = false)
    {
        var request = new HTTPRequest(new Uri(GetUrl(url)), HTTPMethods.Get, (finishedRequest, response) => HandleResult(finishedRequest, onSuccess, onNoInternetConnection, onServerError));
        
        StartCoroutine(CheckIfRequestTakesTooLong(request));

        if (sendAuthToken)
            request.AddHeader(authorization, bearer + XORCipher.Decrypt(_authToken));

        if (Testing.isDelayForApiOn)
            yield return new WaitForSeconds(shortRequestTimeout);

        request.Send();
    }

    /// <summary>
    /// The only overload that takes a JObject and reports errors as text; it never sends the token,
    /// which suits registration, made before a token exists.
    /// </summary>
    private IEnumerator Post(string url, JObject data, UnityAction<JObject> onSuccess, UnityAction onNoInternetConnection, UnityAction<string> onError)
    {
        string jsonData = data.ToString();
        byte[] bytes = Encoding.UTF8.GetBytes(jsonData);

        var request = new HTTPRequest(new Uri(GetUrl(url)), HTTPMethods.Post, (finishedRequest, response) => HandleResult(finishedRequest, onSuccess, onNoInternetConnection, onError));
        StartCoroutine(CheckIfRequestTakesTooLong(request));

        request.AddHeader(headerName, headerValue);
        request.RawData = bytes;

        if (Testing.isDelayForApiOn)
            yield return new WaitForSeconds(shortRequestTimeout);

        request.Send();
    }

    /// <summary>
    /// Reports server errors with the response body text and always sends the bearer token.
    /// </summary>
    private IEnumerator Post(string url, string jsonData, UnityAction onSuccess, UnityAction onNoInternetConnection, UnityAction<string> onError, bool checkIfRequestTakesTooLong = true)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(jsonData);

        var request = new HTTPRequest(new Uri(GetUrl(url)), HTTPMethods.Post, (finishedRequest, response) => HandleResult(finishedRequest, onSuccess, onNoInternetConnection, onError));

        if (checkIfRequestTakesTooLong)
            StartCoroutine(CheckIfRequestTakesTooLong(request));

        request.AddHeader(authorization, bearer + XORCipher.Decrypt(_authToken));
        request.AddHeader(headerName, headerValue);
        request.RawData = bytes;

        if (Testing.isDelayForApiOn)
            yield return new WaitForSeconds(shortRequestTimeout);

        request.Send();
    }

    /// <summary>
    /// Reports failures through a parameterless callback; sendAuthToken lets AddErrorReport skip
    /// the token.
    /// </summary>
    private IEnumerator Post(string url, string jsonData, UnityAction onSuccess, UnityAction onNoInternetConnection, UnityAction onServerError, bool checkIfRequestTakesTooLong = true, bool sendAuthToken = true)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(jsonData);

        var request = new HTTPRequest(new Uri(GetUrl(url)), HTTPMethods.Post, (finishedRequest, response) => HandleResult(finishedRequest, onSuccess, onNoInternetConnection, onServerError));

        if (checkIfRequestTakesTooLong)
            StartCoroutine(CheckIfRequestTakesTooLong(request));

        if (sendAuthToken)
            request.AddHeader(authorization, bearer + XORCipher.Decrypt(_authToken));

        request.AddHeader(headerName, headerValue);
        request.RawData = bytes;

        if (Testing.isDelayForApiOn)
            yield return new WaitForSeconds(shortRequestTimeout);

        request.Send();
    }

    /// <summary>
    /// Always sends the token; checkIfRequestTakesTooLong lets the fire-and-forget saves skip the
    /// waiting panel.
    /// </summary>
    private IEnumerator Put(string url, string jsonData, UnityAction onSuccess, UnityAction onNoInternetConnection, UnityAction onServerError, bool checkIfRequestTakesTooLong = true)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(jsonData);

        var request = new HTTPRequest(new Uri(GetUrl(url)), HTTPMethods.Put, (finishedRequest, response) => HandleResult(finishedRequest, onSuccess, onNoInternetConnection, onServerError));

        if (checkIfRequestTakesTooLong)
            StartCoroutine(CheckIfRequestTakesTooLong(request));

        request.AddHeader(authorization, bearer + XORCipher.Decrypt(_authToken));
        request.AddHeader(headerName, headerValue);
        request.RawData = bytes;

        if (Testing.isDelayForApiOn)
            yield return new WaitForSeconds(shortRequestTimeout);

        yield return request.Send();
    }

    /// <summary>
    /// Sends no body and no content type; it always arms the waiting panel and sends the token.
    /// </summary>
    private IEnumerator Delete(string url, UnityAction onSuccess, UnityAction onNoInternetConnection, UnityAction onServerError)
    {
        var request = new HTTPRequest(new Uri(GetUrl(url)), HTTPMethods.Delete, (finishedRequest, response) => HandleResult(finishedRequest, onSuccess, onNoInternetConnection, onServerError));
        StartCoroutine(CheckIfRequestTakesTooLong(request));

        request.AddHeader(authorization, bearer + XORCipher.Decrypt(_authToken));

        if (Testing.isDelayForApiOn)
            yield return new WaitForSeconds(shortRequestTimeout);

        request.Send();
    }

    /// <summary>
    /// Used only by the JObject Post. The body is parsed directly, so on success onSuccess must be
    /// non-null and the body must be valid JSON.
    /// </summary>
    private void HandleResult(HTTPRequest request, UnityAction<JObject> onSuccess, UnityAction onNoInternetConnection, UnityAction<string> onError)
    {
        // Runs first on every outcome, so the waiting panel is hidden even when a callback below
        // throws.
        OnHandleResult(request);

        // A BestHTTP timeout also ends in the Error state. The message check sends it to the
        // branches below, where Response is null. IsServerError treats a null response as an
        // error, so a timeout reaches onError, with an empty text, and no connectivity check.
        if (request.State == HTTPRequestStates.Error && request.Exception.Message != timeoutError)
            CheckInternetConnectionToHandleResult(request, onError, onNoInternetConnection);
        else if (IsServerError(request.Response))
        {
            if (onError != null)
                onError(request.Response != null ? request.Response.DataAsText : string.Empty);
        }
        else
        {
            var result = JObject.Parse(request.Response.DataAsText);
            onSuccess(result);
        }
    }

    /// <summary>
    /// Text-error variant for the parameterless-success Post. onSuccess is called without a null
    /// check, so callers of that Post must supply one.
    /// </summary>
    private void HandleResult(HTTPRequest request, UnityAction onSuccess, UnityAction onNoInternetConnection, UnityAction<string> onError)
    {
        OnHandleResult(request);
        
        if (request.State == HTTPRequestStates.Error && request.Exception.Message != timeoutError)
            CheckInternetConnectionToHandleResult(request, onError, onNoInternetConnection);
        else if (IsServerError(request.Response))
        {
            if (onError != null)
                onError(request.Response != null ? request.Response.DataAsText : string.Empty);
        }
        else
        {
            onSuccess();
        }
    }

    /// <summary>
    /// Started next to each request and independent of it. After 5 seconds it does nothing if the
    /// request has already finished or errored. Otherwise, in the Game scene, it shows the panel
    /// once, keyed by the request path, and OnHandleResult later hides it by the same key.
    /// </summary>
    private IEnumerator CheckIfRequestTakesTooLong(HTTPRequest request)
    {
        yield return new WaitForSeconds(loadingPanelTime);

        if (request.State == HTTPRequestStates.Finished || request.State == HTTPRequestStates.Error)
            yield break;

        // The visibility check keeps a second slow request from reopening a panel that is already
        // showing.
        if (SceneManager.GetActiveScene().name == "Game" && !PanelManager.Instance.IsPanelVisible(Panel.WaitingForServerResponse))
            Loading.Instance.ShowWaitingForServerResponsePanel(request.Uri.AbsolutePath);
    }

    /// <summary>
    /// JObject variant for the Get overloads. Unlike the text-error variant, the body first passes
    /// through UpdateRequestDownloadHandlerText, so an empty body parses to an empty object.
    /// </summary>
    private void HandleResult(HTTPRequest request, UnityAction<JObject> onSuccess, UnityAction onNoInternetConnection, UnityAction onServerError)
    {
        OnHandleResult(request);

        if (request.State == HTTPRequestStates.Error && request.Exception.Message != timeoutError)
            CheckInternetConnectionToHandleResult(onServerError, onNoInternetConnection);
        else if (IsServerError(request.Response))
        {
            if (onServerError != null)
                onServerError();
        }
        else
        {
            var result = JObject.Parse(UpdateRequestDownloadHandlerText(request.Response.DataAsText, request, false));
            onSuccess(result);
        }
    }

    /// <summary>
    /// Turns an empty or null body into "{}" or "[]", chosen by array, so JObject.Parse or
    /// JArray.Parse yields an empty container instead of throwing. Each such case is logged to
    /// Crashlytics with the path, the status code and any exception message.
    /// </summary>
    private string UpdateRequestDownloadHandlerText(string text, HTTPRequest request, bool array)
    {
        if (string.IsNullOrEmpty(text))
        {
            // Empty bodies from the refund path are not logged, but they still get the
            // empty-container fallback.
            if (!IsRefundUrl(request.Uri.AbsolutePath))
            { 
                // With no response the code part is a single space, for example "url=/x\nresponse
                // code= ".
                string errorData = "url=" + request.Uri.AbsolutePath + "\nresponse code=" + (request.Response != null ? request.Response.StatusCode.ToString() : " ");
                if (request.Exception != null)
                    errorData += "\nerror=" + request.Exception.Message;
                Crashlytics.LogException(new Exception("Nothing returned from API reason: " + errorData));
            }

            return array ? "[]" : "{}";
        }

        return text;
    }

    /// <summary>
    /// Matches on a substring of the path, so any path containing that segment counts.
    /// </summary>
    private bool IsRefundUrl(string url)
    {
        return url.Contains("admin_overrides");
    }

    /// <summary>
    /// Array variant for the JArray Get, with the same flow as the JObject one.
    /// </summary>
    private void HandleResult(HTTPRequest request, UnityAction<JArray> onSuccess, UnityAction onNoInternetConnection, UnityAction onServerError)
    {
        OnHandleResult(request);
 
        if (request.State == HTTPRequestStates.Error && request.Exception.Message != timeoutError)
            CheckInternetConnectionToHandleResult(onServerError, onNoInternetConnection);
        else if (IsServerError(request.Response))
        {
            if (onServerError != null)
                onServerError();
        }
        else
        {
            var result = JArray.Parse(UpdateRequestDownloadHandlerText(request.Response.DataAsText, request, true)); 
            onSuccess(result);
        }
    }

    /// <summary>
    /// Used by the parameterless Put, Post and Delete. onSuccess is null-checked here because the
    /// fire-and-forget saves, SaveCompanyUpgrade and DeleteVotes may pass null.
    /// </summary>
    private void HandleResult(HTTPRequest request, UnityAction onSuccess, UnityAction onNoInternetConnection, UnityAction onServerError)
    {
        OnHandleResult(request);

        if (request.State == HTTPRequestStates.Error && request.Exception.Message != timeoutError)
            CheckInternetConnectionToHandleResult(onServerError, onNoInternetConnection);
        else if (IsServerError(request.Response))
        {
            if (onServerError != null)
                onServerError();
        }
        else
        {
            if (onSuccess != null)
                onSuccess();
        }
    }

    /// <summary>
    /// Shared first step of all HandleResult overloads; it keeps no state beyond the flag it may
    /// set.
    /// </summary>
    private void OnHandleResult(HTTPRequest request)
    {
        if (SceneManager.GetActiveScene().name == "Game")
            Loading.Instance.TryToHideWaitingForServerResponsePanel(request.Uri.AbsolutePath);

        if (request.Exception != null && request.Exception.Message.Equals(certificateError))
        {
            // Sets a static flag that the server-problem UI reads. A certificate failure is
            // treated as a possible wrong device date.
            ProblemWithServer.showWrongDateInformation = true;

            string errorData = "url=" + request.Uri.AbsolutePath + "\nresponse code=" + (request.Response != null ? request.Response.StatusCode.ToString() : " ");
            Crashlytics.LogException(new Exception(errorData, request.Exception));
        }
    }

    /// <summary>
    /// Anything but a 2xx status is an error, and so is a missing response. For example, 204 counts
    /// as success, while 301 and 404 are errors.
    /// </summary>
    private bool IsServerError(HTTPResponse response)
    {
        return response == null || response.StatusCode < 200 || response.StatusCode >= 300;
    }

    /// <summary>
    /// Decides after a failed request whether the server or the device is at fault: if the device
    /// is online the server-error callback runs, otherwise the no-connection one. Either may be
    /// null and is then skipped.
    /// </summary>
    private void CheckInternetConnectionToHandleResult(UnityAction onServerError, UnityAction onNoInternetConnection)
    {
        try {
            // The outcome arrives through the lambda, so the callbacks may run after this method
            // has returned.
            InternetConnectionChecker.CheckConnection((isOnline) =>
            {
                if (isOnline)
                {
                    if (onServerError != null)
                        onServerError();
                }
                else if (onNoInternetConnection != null)
                    onNoInternetConnection();
            });
        }
        catch { 
        // This message names onServerError's method when the caller passed one.
        Crashlytics.LogException(new Exception("CheckInternetConnectionToHandleResult " + onServerError?.Method.Name + " " + onServerError?.Method.ReflectedType.FullName));
            // If starting the check throws, neither callback runs. The caller is left waiting, and
            // the problem is logged and reported instead.
            ReportProblem.Instance.ReportKnownProblem(Problem.CheckInternetConnection);
        }
    }

    /// <summary>
    /// Text variant: an online device gets the response body, or an empty string when there is
    /// none.
    /// </summary>
    private void CheckInternetConnectionToHandleResult(HTTPRequest request, UnityAction<string> onServerError, UnityAction onNoInternetConnection)
    {
        try { 
        InternetConnectionChecker.CheckConnection((isOnline) =>
        {
            if (isOnline)
            {
                // A connection error with no response, while the device is online, gives the
                // string callback an empty text.
                if (onServerError != null)
                    onServerError(request.Response != null ? request.Response.DataAsText : string.Empty);
            }
            else if (onNoInternetConnection != null)
                onNoInternetConnection();
        });
        }
        catch { 
        // The URI is appended without a separator, unlike the message in the other overload.
        Crashlytics.LogException(new Exception("CheckInternetConnectionToHandleResult" + request.Uri));
            ReportProblem.Instance.ReportKnownProblem(Problem.CheckInternetConnection);
        }
    }

    public string GetUrlWithArguments(string url, Dictionary<string, string> arguments) // Get
    {
        var argumentNumber = 0;
        var fullUrl = new StringBuilder(url);

        if (arguments != null && arguments.Count > 0)
        {
            foreach (var argument in arguments)
            {
                argumentNumber++;

                fullUrl.Append(argumentNumber == 1 ? "?" : "&");
                fullUrl.Append(argument.Key + "=" + WWW.EscapeURL(argument.Value, Encoding.UTF8));
            }
        }

        return fullUrl.ToString();
    }

    // --------------- Voting --------------- //

    public void GetVotes(UnityAction<JObject> onSuccess, UnityAction onNoInternetConnection, UnityAction onServerError)
    {
        // Authenticated, with no waiting panel.
        var coroutine = Get(ApiUrls.GetAddOrDeleteVote(), onSuccess, onNoInternetConnection, onServerError, false, true);
        StartCoroutine(coroutine);
    }

    public void GetVotingResults(UnityAction<JObject> onSuccess)
    {
        // Silent and authenticated: no panel and no failure callbacks.
        var coroutine = Get(ApiUrls.GetVotingResults(), onSuccess, null, null, false, true);
        StartCoroutine(coroutine);
    }

    public void DeleteVotes(UnityAction onSuccess)
    {
        // With both failure callbacks null, a failed delete is reported to nobody.
        var coroutine = Delete(ApiUrls.GetAddOrDeleteVote(), onSuccess, null, null);
        StartCoroutine(coroutine);
    }

    public void AddVote(string player, UnityAction onSuccess, UnityAction onNoInternetConnection, UnityAction onServerError)
    {
        JObject data = new JObject();
        data.Add(new JProperty("vote", player));

        var coroutine = Post(ApiUrls.GetAddOrDeleteVote(), data.ToString(), onSuccess, onNoInternetConnection, onServerError);
        StartCoroutine(coroutine);
    }

    /// <summary>
    /// True when a token was loaded, registered or set; it does not check whether the server still
    /// accepts it.
    /// </summary>
    public bool HasToken()
    {
        return !string.IsNullOrEmpty(_authToken);
    }
    
    /// <summary>
    /// The value is stored and saved as passed. Requests later run it through XORCipher.Decrypt, so
    /// it must be in the same form Load reads back.
    /// </summary>
    public void SetAuthToken(string authToken)
    {
        _authToken = authToken;
        SaveGame.SaveString("authToken", _authToken, false);
    }

    /// <summary>
    /// Fetches the server time and records how far the local clock is off. onFinished runs exactly
    /// once on every outcome, so callers can chain on it whether or not the time arrived.
    /// </summary>
    public void SetServerTime(UnityAction onFinished)
    {
        GetTime((time) =>
        {
            var serverTimeAsJson = time.ToString();

            // An empty body was already turned into "{}" by UpdateRequestDownloadHandlerText, so
            // this check skips parsing when no time came back.
            if (!serverTimeAsJson.Equals("{}"))
            {
                var serverDateTime = JsonConvert.DeserializeObject<ServerDateTime>(serverTimeAsJson);
                this.serverDateTime = ParseDateTime.GetDate(serverDateTime.datetime);

                // The offset is server minus local. For example, a server time of 12:00:30 against
                // a local 12:00:00 stores +30 seconds.
                var difference = this.serverDateTime - Player.DateTimeUtcNow();
                Player.serverTimeOffsetInSeconds = difference.Value.TotalSeconds;
            }

            onFinished();
        }, () =>
        {
            onFinished();
        }, () =>
        {
            // The trailing true asks GetTime for the 10-second short timeout.
            onFinished();
        }, true);
    }
}
