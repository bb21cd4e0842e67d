// Stands in for the game's server (the routes of ApiUrls under "/v1"): a plain HTTP server on 127.0.0.1 that answers from what it was sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

/// <summary>
/// Start() listens on a free port of 127.0.0.1; the game reaches it when GAME_API_URL is BaseUrl.
/// Its state is public so a test can read or set it: the players' tokens, the players' data as
/// sent, admin overrides per nick, error reports, every request, and ErrorStatus to make every
/// route answer an error.
/// </summary>
public class GameServerStandIn
{
    private readonly object sync = new object();
    private HttpListener listener;

    /// <summary>Nick to auth token of every registered player.</summary>
    public readonly Dictionary<string, string> Tokens = new Dictionary<string, string>();

    /// <summary>Nick to the player's data: "nick" and every field as last sent.</summary>
    public readonly Dictionary<string, JsonObject> Players = new Dictionary<string, JsonObject>();

    /// <summary>Nick to what players/{nick}/admin_overrides gives once; then, or when none is set, an empty answer.</summary>
    public readonly Dictionary<string, JsonObject> AdminOverrides = new Dictionary<string, JsonObject>();

    public readonly List<JsonObject> ErrorReports = new List<JsonObject>();

    /// <summary>"METHOD /path?query" of every request, in order.</summary>
    public readonly List<string> Requests = new List<string>();

    /// <summary>When not 0, every request is answered with this status and an error body.</summary>
    public int ErrorStatus;

    /// <summary>"http://127.0.0.1:port", without the "/v1" the game adds.</summary>
    public string BaseUrl { get; private set; }

    /// <summary>Listens on a free port, or after Stop on the same one again.</summary>
    public void Start()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = BaseUrl != null ? new Uri(BaseUrl).Port : ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();

        listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        BaseUrl = "http://127.0.0.1:" + port;

        Task.Run(Listen);
    }

    public void Stop()
    {
        if (listener != null)
            listener.Close();
        listener = null;
    }

    /// <summary>Forgets every player, override, report and request and answers normally again.</summary>
    public void Clear()
    {
        lock (sync)
        {
            Tokens.Clear();
            Players.Clear();
            AdminOverrides.Clear();
            ErrorReports.Clear();
            Requests.Clear();
            ErrorStatus = 0;
        }
    }

    private async Task Listen()
    {
        var current = listener;
        while (current.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await current.GetContextAsync();
            }
            catch (Exception)
            {
                return;
            }

            try
            {
                Answer(context);
            }
            catch (Exception)
            {
                // The client went away before the answer was written.
            }
        }
    }

    private void Answer(HttpListenerContext context)
    {
        var request = context.Request;
        string body;
        using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            body = reader.ReadToEnd();

        int status;
        string text;
        lock (sync)
        {
            Requests.Add(request.HttpMethod + " " + request.Url.PathAndQuery);

            JsonNode answer;
            if (ErrorStatus != 0)
            {
                status = ErrorStatus;
                answer = Error("Server error");
            }
            else
            {
                status = Route(request.HttpMethod, request.Url.AbsolutePath, request.Headers["Authorization"], body, out answer);
            }
            text = answer == null ? string.Empty : answer.ToJsonString();
        }

        var bytes = Encoding.UTF8.GetBytes(text);
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json";
        context.Response.ContentLength64 = bytes.Length;
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }

    private int Route(string method, string path, string authorization, string body, out JsonNode answer)
    {
        var segments = path.Trim('/').Split('/');
        for (int i = 0; i < segments.Length; i++)
            segments[i] = Uri.UnescapeDataString(segments[i]);

        if (segments.Length >= 2 && segments[0] == "v1")
        {
            string route = segments[1];
            int length = segments.Length - 1;

            if (route == "register" && length == 1 && method == "POST")
                return Register(body, out answer);

            if (route == "time" && length == 1 && method == "GET")
            {
                // The game reads "datetime" as a DateTime.ToBinary value (ParseDateTime.GetDate).
                answer = new JsonObject { ["datetime"] = DateTime.UtcNow.ToBinary().ToString() };
                return 200;
            }

            if (route == "countries" && length == 1 && method == "GET")
            {
                answer = new JsonArray();
                return 200;
            }

            if (route == "debug" && length == 2 && segments[2] == "error_reports" && method == "POST")
                return AddErrorReport(body, out answer);

            if (route == "players" && length == 2 && method != "DELETE")
            {
                if (!IsAuthorized(authorization))
                    return Unauthorized(out answer);
                return method == "GET" ? GetPlayer(segments[2], out answer) : UpdatePlayer(segments[2], body, out answer);
            }

            if (route == "players" && length == 3 && segments[3] == "admin_overrides" && method == "GET")
            {
                if (!IsAuthorized(authorization))
                    return Unauthorized(out answer);

                JsonObject overrides;
                answer = AdminOverrides.Remove(segments[2], out overrides) ? overrides : null;
                return 200;
            }
        }

        answer = Error("Not found");
        return 404;
    }

    private int Register(string body, out JsonNode answer)
    {
        var data = Parse(body);
        string nick = data != null && data["nick"] != null ? data["nick"].ToString() : null;
        if (string.IsNullOrEmpty(nick))
        {
            answer = Error("nick is required");
            return 400;
        }

        bool migration = data["migration"] != null && data["migration"].ToString() == "1";
        bool known = Tokens.ContainsKey(nick);

        // A migration moves a player the server already holds; a new registration needs a free nick.
        if (migration && !known)
        {
            answer = Error("Player " + nick + " does not exist");
            return 404;
        }

        if (!migration && known)
        {
            answer = Error("Player " + nick + " already exists");
            return 409;
        }

        if (!known)
        {
            Tokens[nick] = Guid.NewGuid().ToString("N");
            Players[nick] = new JsonObject { ["nick"] = nick };
        }

        answer = new JsonObject { ["auth_token"] = Tokens[nick] };
        return known ? 200 : 201;
    }

    private int GetPlayer(string nick, out JsonNode answer)
    {
        JsonObject player;
        if (!Players.TryGetValue(nick, out player))
        {
            answer = Error("Player " + nick + " does not exist");
            return 404;
        }

        answer = player;
        return 200;
    }

    private int UpdatePlayer(string nick, string body, out JsonNode answer)
    {
        JsonObject player;
        if (!Players.TryGetValue(nick, out player))
        {
            answer = Error("Player " + nick + " does not exist");
            return 404;
        }

        var data = Parse(body);
        if (data == null)
        {
            answer = Error("Invalid JSON");
            return 400;
        }

        foreach (var field in data)
            player[field.Key] = field.Value == null ? null : field.Value.DeepClone();

        answer = player;
        return 200;
    }

    private int AddErrorReport(string body, out JsonNode answer)
    {
        var report = Parse(body);
        if (report == null)
        {
            answer = Error("Invalid JSON");
            return 400;
        }

        ErrorReports.Add(report);
        answer = report;
        return 201;
    }

    private bool IsAuthorized(string authorization)
    {
        const string bearer = "Bearer ";
        if (authorization == null || !authorization.StartsWith(bearer))
            return false;
        return Tokens.ContainsValue(authorization.Substring(bearer.Length));
    }

    private static int Unauthorized(out JsonNode answer)
    {
        answer = Error("Invalid auth token");
        return 401;
    }

    private static JsonObject Parse(string body)
    {
        try
        {
            return JsonNode.Parse(body) as JsonObject;
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static JsonObject Error(string message)
    {
        return new JsonObject { ["errors"] = message };
    }
}
