/*
 * Covers the start of the game: the Register scene for a new save folder, refusals of bad, taken
 * or unsendable nicks with their Polish messages, and a good nick that leads into Game with the
 * start money and the server's token saved. GameSession.Server stands for the backend: its Tokens
 * dictionary holds registered nicks and Requests logs each call. Simulation.InternetReachable and
 * Server.Stop and Start let a test cut the connection or the server and then restore it. The last
 * test restarts a saved folder and checks that a time request is made and the save is loaded.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests
{
    [Fact]
    public void NewPlayerPassesSplashAndSeesRegisterWithNickField()
    {
        GameSession.Start(GameSession.NewDataFolder(), "Register");

        // A fresh folder has no save, so the start lands in Register with the login manager and
        // the nick field active.
        Assert.NotNull(Object.FindObjectOfType<LoginManager>());
        Assert.True(Simulation.Find("Canvas/nickInputField").activeInHierarchy);
    }

    [Theory]
    [InlineData("ab", "Nick powinien składać się przynajmniej z 3 znaków.")]
    [InlineData("zły nick!", "Nick może zawierać tylko litery i cyfry.")]
    public void BadNickIsRefusedWithItsMessage(string nick, string message)
    {
        // Each case starts from its own empty folder, so no earlier registration interferes.
        GameSession.Start(GameSession.NewDataFolder(), "Register");

        Simulation.Type("Canvas/nickInputField", nick);
        Simulation.Tap("Canvas/submitButton");
        Simulation.Run(3f);

        // A refused nick keeps the player in Register and shows exactly one error text.
        Assert.Equal("Register", SceneManager.GetActiveScene().name);
        Assert.Equal(message, Simulation.Texts("Canvas/errorText").Single());
    }

    [Fact]
    public void TakenNickIsRefusedWithTheServersAnswer()
    {
        // Seeding Tokens with the nick makes the server treat it as already registered.
        GameSession.Server.Tokens["Zajety"] = "someone-elses-token";
        GameSession.Start(GameSession.NewDataFolder(), "Register");

        Simulation.Type("Canvas/nickInputField", "Zajety");
        Simulation.Tap("Canvas/submitButton");
        Simulation.Run(3f);

        Assert.Equal("Register", SceneManager.GetActiveScene().name);
        Assert.Equal("Ten nick jest już zajęty.", Simulation.Texts("Canvas/errorText").Single());

        // Online but the server gives no answer: its problem is told and the nick can be sent again.
        GameSession.Server.Stop();
        Simulation.Type("Canvas/nickInputField", "Wolny1");
        Simulation.Tap("Canvas/submitButton");
        Simulation.Run(3f);
        GameSession.Server.Start();
        Assert.Equal("Wystąpił problem z serwerem. Spróbuj ponownie za chwilę.", Simulation.Texts("Canvas/errorText").Single());
        // The submit button can still be tapped after the error, and the same form then registers
        // within ten seconds.
        Assert.True(Simulation.Tap("Canvas/submitButton"));
        Assert.True(Simulation.RunUntil(() => SceneManager.GetActiveScene().name == "Game", 10f));
    }

    // Job 6: offline, Register asks for the internet; once back, the same nick registers.
    [Fact]
    public void NickSentOfflineAsksForTheInternetAndRegistersOnceBack()
    {
        GameSession.Start(GameSession.NewDataFolder(), "Register");
        // The connection is cut only after the start, so a cached online result from the start
        // would otherwise hide the cut.
        Simulation.InternetReachable = false;
        // Past the connection check's 5 s cache of the start's online result.
        Simulation.Run(5f);

        Simulation.Type("Canvas/nickInputField", "Bezsieci1");
        Simulation.Tap("Canvas/submitButton");
        Simulation.Run(3f);
        Assert.Equal("Sprawdź czy jesteś połączony z internetem.", Simulation.Texts("Canvas/errorText").Single());
        // Nothing reaches the server while offline.
        Assert.False(GameSession.Server.Tokens.ContainsKey("Bezsieci1"));

        Simulation.InternetReachable = true;
        Simulation.Tap("Canvas/submitButton");
        // Once the internet is back, tapping submit again sends the same nick and ends in Game,
        // with the token created on the server.
        Assert.True(Simulation.RunUntil(() => SceneManager.GetActiveScene().name == "Game", 30f));
        Assert.True(GameSession.Server.Tokens.ContainsKey("Bezsieci1"));
    }

    [Fact]
    public void GoodNickReachesGameWithStartMoneyAndStoresTheServersToken()
    {
        GameSession.StartRegistered("Janek1");

        Assert.Equal(new Big_Integer(10000), Player.Instance.money);
        Assert.Equal(45, Player.Instance.crystals);
        Assert.Equal(5, Object.FindObjectsOfType<Stand>().Length);
        // The token is saved under "authToken" in encrypted form, and decrypting it with XORCipher
        // gives the token the server issued.
        Assert.Equal(GameSession.Server.Tokens["Janek1"], XORCipher.Decrypt(SaveGame.GetString("authToken")));
        Assert.Empty(Simulation.Errors);
    }

    [Fact]
    public void NextStartLoadsTheSaveAndGoesStraightToGameAfterTheTimeSync()
    {
        var folder = GameSession.StartRegistered("Janek2");
        Player.SetMoney(12345);
        Simulation.Quit();
        // The request log is cleared after the first session, so the next check sees only the
        // restart's calls.
        GameSession.Server.Requests.Clear();

        GameSession.Start(folder, "Game");

        // The restart asks the server for its time before the game is entered.
        Assert.Contains("GET /v1/time", GameSession.Server.Requests.ToArray());
        Assert.Equal("Janek2", Player.Instance.nick);
        Assert.Equal(new Big_Integer(12345), Player.Instance.money);
    }
}
