/*
 * Builds, as strings, the addresses the client sends its server requests to. A base made of host
 * plus version prefix is computed once when the class is initialized. Fixed routes are stored in
 * readonly fields, while methods build their route on each call. Many methods read the current
 * player's company, or in one case nick, from Singleton<Player>.Instance at that moment, so that
 * state must be set before they are called.
 */
using System;
using UnityEngine;

/// <summary>
/// Static route table: every address is built from _apiUrl, so all requests go to the host named
/// by GAME_API_URL when it is set, else to the production host, under the "v1" prefix.
/// </summary>
public static class ApiUrls
{

    private const string _API_VERSION = "v1";

    public const string _BASE_API_URL = "https://api-prod.game-service.example";
    public const string _STAGE_API_URL = "https://api-stage.game-service.example";

    /// <summary>
    /// Evaluated only once, at class initialization, so changing GAME_API_URL later in the process
    /// has no effect. It must stay declared above the route fields, because static initializers run
    /// in text order and those fields would otherwise be built from an empty base.
    /// </summary>
    private static readonly string _apiUrl = $"{Environment.GetEnvironmentVariable("GAME_API_URL") ?? _BASE_API_URL}/{_API_VERSION}";

    public static readonly string register = $"{_apiUrl}/register";
    public static readonly string companies = $"{_apiUrl}/companies";
    public static readonly string countries = $"{_apiUrl}/countries";
    /// <summary>
    /// Holds the same string as companies, so both fields lead to one endpoint.
    /// </summary>
    public static readonly string registerCompany = $"{_apiUrl}/companies";
    public static readonly string time = $"{_apiUrl}/time";

    /// <summary>
    /// The company is read at call time; with company "Blue" this returns the base followed by
    /// /companies/Blue/members.
    /// </summary>
    public static string GetCompanyMembers()
    {
        return $"{_apiUrl}/companies/{Singleton<Player>.Instance.company}/members";
    }

    public static string GetOrAddCompanyUpgrade()
    {
        return $"{_apiUrl}/companies/{Singleton<Player>.Instance.company}/upgrades";
    }

    /// <summary>
    /// upgradeName becomes the last path segment under the current company's upgrades route.
    /// </summary>
    public static string UpdateCompanyUpgrade(string upgradeName)
    {
        return $"{_apiUrl}/companies/{Singleton<Player>.Instance.company}/upgrades/{upgradeName}";
    }

    public static string GetOrAddCompanyChatMessage()
    {
        return $"{_apiUrl}/companies/{Singleton<Player>.Instance.company}/messages";
    }

    public static string GetNumberOfChatMessages()
    {
        return $"{_apiUrl}/companies/{Singleton<Player>.Instance.company}/messages/count";
    }

    public static string GetOrModifyCompany(string company)
    {
        return $"{_apiUrl}/companies/{company}";
    }

    /// <summary>
    /// The company comes from the current player, not from an argument, while nick travels as the
    /// query value after ?nick=.
    /// </summary>
    public static string DissolveCompany(string nick)
    {
        return $"{_apiUrl}/companies/{Singleton<Player>.Instance.company}?nick={nick}";
    }

    public static string GetOrSetCompanyPasswordHash(string company)
    {
        return $"{_apiUrl}/companies/{company}/password";
    }

    public static string GetOrSetPlayerData(string player)
    {
        return $"{_apiUrl}/players/{player}";
    }

    /// <summary>
    /// The only route here built from the current player's nick rather than the company.
    /// </summary>
    public static string GetRefund()
    {
        return $"{_apiUrl}/players/{Singleton<Player>.Instance.nick}/admin_overrides";
    }

    public static string GetPlayerRanking(string player, string type)
    {
        return $"{_apiUrl}/player_ranking/{player}/{type}";
    }

    public static string GetCompanyRanking(string company)
    {
        return $"{_apiUrl}/companies/ranking/{company}";
    }

    public static string GetFansBattleResults()
    {
        return $"{_apiUrl}/countries/war_of_fans";
    }

    public static string GetMiniGameResults(string company, bool yesterday)
    {
        // bool.ToString gives "True" or "False", so ToLower yields the query text true or false,
        // e.g. mini_game?yesterday=false.
        return $"{_apiUrl}/companies/{company}/mini_game?yesterday={yesterday.ToString().ToLower()}";
    }

    public static string SetMiniGameResults(string company)
    {
        return $"{_apiUrl}/companies/{company}/mini_game";
    }

    public static string GetOrAddBankruptPlayer()
    {
        // Bankrupt players are grouped by the current company, under the players path rather than
        // companies.
        return $"{_apiUrl}/players/bankrupts/{Singleton<Player>.Instance.company}";
    }


    public static string JoinCompany(string company)
    {
        return $"{_apiUrl}/companies/{company}/join";
    }

    public static string LeaveCompany()
    {
        return $"{_apiUrl}/companies/{Singleton<Player>.Instance.company}/leave";
    }

    public static string KickPlayerOutOfCompany()
    {
        return $"{_apiUrl}/companies/{Singleton<Player>.Instance.company}/kick";
    }

    /// <summary>
    /// Voting routes sit under /voting and are keyed by the current company.
    /// </summary>
    public static string GetAddOrDeleteVote()
    {
        return $"{_apiUrl}/voting/{Singleton<Player>.Instance.company}/votes";
    }

    public static string GetVotingResults()
    {
        return $"{_apiUrl}/voting/{Singleton<Player>.Instance.company}/results";
    }

    public static string AddErrorReport() {
        return $"{_apiUrl}/debug/error_reports";
    }
}
