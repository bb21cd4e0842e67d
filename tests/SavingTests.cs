/*
 * Tests the game's saving by driving its real scenes through the Simulation harness. Each test
 * starts a session in a data folder, taps UI paths, advances time, then quits or pauses and calls
 * GameSession.Start on the same folder, and finally asserts what the reloaded singletons hold. A
 * fake server reached through GameSession.Server keeps tokens, players, requests, error reports,
 * an error status and admin overrides, so a test can seed it before a start and inspect it
 * afterwards. The helpers build stand 1, write legacy keys into a fresh folder, and open a
 * settings button. The one test that sets an error status clears it in a finally block, so the
 * shared server answers normally again.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SavingTests
{
    /// <summary>
    /// Opens stand 1's build panel, constructs, and finishes at once with the skip-currency button;
    /// each short run lets the next panel or timer appear before its button is tapped. Callers
    /// later compare the crystal count with 42 after this spend.
    /// </summary>
    static void BuildStand1WithCrystals()
    {
        Assert.True(Simulation.Tap("Factory/Stand 1/createStandButton"));
        Simulation.Run(1);
        Assert.True(Simulation.Tap("Canvas/Panels/Build or upgrade stand/Build stand(Clone)/Construct button"));
        Simulation.Run(1);
        Assert.True(Simulation.Tap("Factory/Stand 1/timer/Build or upgrade timer(Clone)/Skip currency button"));
        Simulation.Run(2);
    }

    static Stand Stand1()
    {
        // First throws when no stand has number 1, so this is only called after the Game scene has
        // loaded.
        return UnityEngine.Object.FindObjectsOfType<Stand>().First(stand => stand.number == 1);
    }

    /// <summary>Old Polish keys of a first start, written where the next start reads them.</summary>
    static string OldSave(string nick, string country = null)
    {
        // The simulation is reset to the new folder before any write, so these PlayerPrefs land
        // where the following GameSession.Start reads them.
        var folder = GameSession.NewDataFolder();
        Simulation.Reset(folder);
        PlayerPrefs.SetString("Nick", nick);
        PlayerPrefs.SetString("Monety", "123456");
        PlayerPrefs.SetString("WalutaString", "77");
        PlayerPrefs.SetString("FaniString", "12");
        PlayerPrefs.SetString("Poczta 1 wiadomosc", "Witaj");
        // Dates in the legacy keys are DateTime.ToBinary values written as decimal strings.
        PlayerPrefs.SetString("Poczta 1 data", DateTime.UtcNow.ToBinary().ToString());
        PlayerPrefs.SetInt("Więcej fanów z zadań permanentnie", 2);
        var date = DateTime.UtcNow.ToBinary();
        // One space-separated record per worker, with dots joining words inside a field; the
        // import test expects the name back with a space, id 3, stand name "rama", the speed perk
        // and speed 3.
        PlayerPrefs.SetString("Pracownik 3 danePracownika", $"Jan.Nowak 2 120 1 x x x Stanowisko.-.rama x {date} {date} 10 15 5 nie");
        PlayerPrefs.SetInt("Zatrudniony Stanowisko - rama 0", 3);
        // The research end lies eight hours ahead; the import test expects about two hours left
        // afterwards.
        PlayerPrefs.SetString("Black Chopper-KoniecBadania", DateTime.UtcNow.AddHours(8).ToBinary().ToString());
        // The country key is written only when a country is given, so the plain import test runs
        // without one.
        if (country != null)
            PlayerPrefs.SetString("kraj", country);
        // Flushes the prefs so the next scene load sees them.
        PlayerPrefs.Save();
        return folder;
    }

    // Job 4
    [Fact]
    public void WhatThePlayerBuiltBoughtAndAcceptedComesBackOnTheNextStart()
    {
        // StartRegistered returns the data folder that the restart below reuses.
        var folder = GameSession.StartRegistered("Zapis1");
        Assert.True(Simulation.Tap("Canvas/Tutorial/Skip button"));
        Assert.True(Simulation.Tap("Factory/Storehouse/upgradeButton"));
        Simulation.Run(1);
        Assert.True(Simulation.Tap("Canvas/Panels/Upgrade parking or storehouse/Upgrade storehouse(Clone)/Upgrade button"));
        Simulation.Run(1);
        BuildStand1WithCrystals();
        // Stand 2 is still being built at the quit: stand 3 is not offered yet after the start.
        Player.SetMoney(100000);
        Assert.True(Simulation.Tap("Factory/Stand 2/createStandButton"));
        Simulation.Run(1);
        Assert.True(Simulation.Tap("Canvas/Panels/Build or upgrade stand/Build stand(Clone)/Construct button"));
        // Construct is tapped with no run afterwards, so stand 2 is still building when the game
        // quits.
        Assert.True(Simulation.Tap("Canvas/Menu/Right menu/Tasks button"));
        Simulation.Run(1);
        Assert.True(Simulation.Tap("Canvas/Panels/Tasks/Select task(Clone)/Tasks/Task 1/Accept"));
        Simulation.Run(1);
        // Money, stand state and the accepted task are captured before the quit, so the checks
        // after the restart compare the loaded values with them.
        var money = Player.Instance.money;
        var state = Stand1().state;
        var task = Singleton<Tasks>.Instance.selectedTask.carName;
        // The storehouse upgrade must be in progress before the quit; otherwise the same check
        // after the restart would prove nothing.
        Assert.True(Storehouse.Instance.upgradingInProgress);
        Simulation.Quit();

        GameSession.Start(folder, "Game");

        Assert.NotEqual(StandState.Available, state);
        Assert.Equal(state, Stand1().state);
        // Stand 2 must load as Building and stand 3 as Hidden.
        Assert.Equal(new[] { StandState.Building, StandState.Hidden }, new[] { 2, 3 }.Select(number => Simulation.Find("Factory/Stand " + number).GetComponent<Stand>().state));
        Assert.True(Storehouse.Instance.upgradingInProgress);
        Assert.Equal(TasksState.Selected, Singleton<Tasks>.Instance.state);
        Assert.Equal(task, Singleton<Tasks>.Instance.selectedTask.carName);
        Assert.Equal(money, Player.Instance.money);
        Assert.Equal(42, Player.Instance.crystals);
        Assert.Empty(Simulation.Errors);
    }

    [Fact]
    public void ChangesAreCommittedFiveSecondsLaterOrOnPause()
    {
        var folder = GameSession.StartRegistered("Zapis2");
        // Six seconds let the start's own changes be committed before the money change.
        Simulation.Run(6f);
        Player.SetMoney(4321);
        // Restarting 0.3 s after a change, before the five-second commit, loses it: money loads as
        // 10000, the value from before the change.
        Simulation.Run(0.3f);
        GameSession.Start(folder, "Game");
        Assert.Equal(new Big_Integer(10000), Player.Instance.money);

        // Lets the start's requests (the refund) answer before the next restart.
        Simulation.Run(2f);
        Player.SetMoney(4321);
        // 5.5 s passes the five-second delay, so 4321 is on disk when the game restarts.
        Simulation.Run(5.5f);
        GameSession.Start(folder, "Game");
        Assert.Equal(new Big_Integer(4321), Player.Instance.money);

        Simulation.Run(2f);
        Player.SetMoney(999);
        // A pause commits at once, so 999 survives a restart with no waiting.
        Simulation.Pause();
        GameSession.Start(folder, "Game");
        Assert.Equal(new Big_Integer(999), Player.Instance.money);
        // The saved list replaces the new save's { 0 } on each load instead of adding to it.
        Assert.Equal(new[] { 0 }, Player.Instance.productionData.developedCars);
    }

    // A device set to Polish writes dates and decimals its own way; the save reads them back.
    [Theory]
    [InlineData("Zapis3", "")]
    [InlineData("Zapis4", "pl-PL")]
    public void TimeAwayIsMeasuredFromTheSavedTime(string nick, string culture)
    {
        // An empty culture name gives the invariant culture; the pl-PL case shows the save reads
        // back values written under Polish formatting.
        var deviceCulture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo(culture);
        try
        {
            var folder = GameSession.StartRegistered(nick);
            var offset = Player.serverTimeOffsetInSeconds;
            // Shifting the server offset back an hour before the quit stamps the save an hour
            // early; restoring it afterwards makes the next start see about 3600 s away.
            Player.serverTimeOffsetInSeconds = offset - 3600;
            Simulation.Quit();
            Player.serverTimeOffsetInSeconds = offset;

            GameSession.Start(folder, "Game");

            // The range allows a few seconds of simulated start-up time on either side of 3600.
            Assert.InRange(OfflineIncomeManager.Instance.lastSecondsOffline, 3595, 3610);
            Assert.True(PanelManager.Instance.IsPanelVisible(Panel.OfflineIncome));
        }
        finally
        {
            // Restored even when an assertion fails, so later tests keep the device culture.
            CultureInfo.CurrentCulture = deviceCulture;
        }
    }

    [Fact]
    public void OldSingleBlobIsReadOnceIntoTheNewKeys()
    {
        var folder = GameSession.NewDataFolder();
        Simulation.Reset(folder);
        // Builds the legacy single-blob save: an encrypted SaveGameData, Base64-encoded, under the
        // one "savegame" key.
        var data = new SaveGameData();
        data.dictionary["nick"] = "Blob1";
        data.dictionary["money"] = new Big_Integer(98765);
        data.dictionary["crystals"] = 321L;
        PlayerPrefs.SetString("savegame", Convert.ToBase64String(SaveGame.PrepareEncryptedData(data)));
        PlayerPrefs.Save();

        GameSession.Start(folder, "Game");
        Assert.Equal("Blob1", Player.Instance.nick);
        Assert.Equal(new Big_Integer(98765), Player.Instance.money);
        Assert.Equal(321, Player.Instance.crystals);

        // After the import the new keys are what loads: money set to 5 survives the restart
        // instead of the blob's 98765, so the blob is not read again.
        Simulation.Run(2f);
        Player.SetMoney(5);
        Simulation.Quit();
        GameSession.Start(folder, "Game");
        Assert.Equal(new Big_Integer(5), Player.Instance.money);
    }

    // Job 3
    [Fact]
    public void OldPolishKeysAreImportedAndAKnownNickMigratesWithItsToken()
    {
        // Seeding a token for the nick makes the server know it, so the import should reuse that
        // token.
        GameSession.Server.Tokens["Stary1"] = "old-token";
        var folder = OldSave("Stary1");
        // Clears the requests made while writing the old save, so only the start's requests are
        // counted.
        GameSession.Server.Requests.Clear();

        GameSession.Start(folder, "Game");

        Assert.Equal(new Big_Integer(123456), Player.Instance.money);
        Assert.Equal(77, Player.Instance.crystals);
        Assert.Equal(12, Player.Instance.fans);
        Assert.Equal("Witaj", Player.Instance.mailboxData.messages.Single().text);
        // The research still running in the old save goes on: 8 old hours end in 2.
        Assert.Equal(CarStatus.DevelopmentInProgress, Production.Instance.cars[1].carStatus);
        Assert.InRange((Production.Instance.endOfDevelopment[1] - DateTime.UtcNow).TotalMinutes, 115, 121);
        var worker = HumanResources.data.employedWorkers.Single();
        Assert.Equal(("Jan Nowak", 3, "rama", Perks.Speed, 3), (worker.name, worker.id, worker.workInformation.standName, worker.Perk, worker.characteristics.speed));
        // The token is stored XOR-encrypted under authToken and must decrypt to the seeded one.
        Assert.Equal("old-token", XORCipher.Decrypt(SaveGame.GetString("authToken")));
        // Exactly one register request may go out during the migration.
        Assert.Single(GameSession.Server.Requests.ToArray(), "POST /v1/register");
        // The permanent fans bonus stays its own: the build-time bonus has its own old key.
        Assert.Equal(new[] { "Więcej fanów z zadań - permanentnie" }, Player.Instance.bonusesData.bonusesWithLevels.Keys);
        Assert.Empty(Simulation.Errors);
    }

    // Job 6 (and the country of job 7)
    [Fact]
    public void ImportedNickUnknownToTheServerIsRegisteredAgainInGameWithItsCountry()
    {
        var folder = OldSave("Stary2", "PL");

        GameSession.Start(folder, "Game");
        // Two seconds let the in-game re-registration finish.
        Simulation.Run(2f);

        // The saved token must equal the one the server issued for the new registration.
        Assert.Equal(GameSession.Server.Tokens["Stary2"], XORCipher.Decrypt(SaveGame.GetString("authToken")));
        // The imported country reaches the server as the player's country_code.
        Assert.Equal("PL", GameSession.Server.Players["Stary2"]["country_code"].ToString());
        Assert.True(NoInternetConnection.Instance.isOnline);
    }

    [Fact]
    public void NoInternetPanelOpensOfflineAndTheShopOpensOnceBack()
    {
        var folder = GameSession.StartRegistered("Siec1");
        Simulation.Quit();
        // Quit and reset to the same folder, then register the game start and cut the connection
        // before loading scene 0, so start-up runs offline.
        Simulation.Reset(folder);
        GameStart.Register();
        Simulation.InternetReachable = false;
        SceneManager.LoadScene(0);
        // Waits up to 30 s for the start-up scenes to hand over to Game.
        Assert.True(Simulation.RunUntil(() => SceneManager.GetActiveScene().name == "Game", 30f));
        Simulation.Run(1f);

        Assert.False(NoInternetConnection.Instance.isOnline);
        Assert.True(Simulation.Tap("Canvas/Top bar/Crystals container/Buy button image"));
        Simulation.Run(1f);
        // While offline, the buy button opens the no-internet panel instead of the crystal shop.
        Assert.True(PanelManager.Instance.IsPanelVisible(Panel.NoInternetConnection));
        Assert.False(PanelManager.Instance.IsPanelVisible(Panel.BuyingCrystals));

        Simulation.InternetReachable = true;
        // Seven seconds with the connection back give the connection check time to notice it.
        Simulation.Run(7f);
        Assert.True(NoInternetConnection.Instance.isOnline);
        // The no-internet panel is closed first, so the second tap is judged only on the shop.
        Assert.True(Simulation.Tap("Canvas/Panels/No internet connection/No internet connection(Clone)/Close"));
        Simulation.Run(1f);
        Assert.True(Simulation.Tap("Canvas/Top bar/Crystals container/Buy button image"));
        Simulation.Run(1f);
        Assert.False(PanelManager.Instance.IsPanelVisible(Panel.NoInternetConnection));
        Assert.True(PanelManager.Instance.IsPanelVisible(Panel.BuyingCrystals));
    }

    // Jobs 6 and 8: the known-problem report is what a player can reach of "report a problem".
    [Fact]
    public void ServerErrorOnReRegistrationShowsProblemWithAccountAndTriesToReportIt()
    {
        var folder = OldSave("Blad1");
        // Every server request now fails with status 500, which makes the re-registration fail.
        GameSession.Server.ErrorStatus = 500;
        try
        {
            GameSession.Start(folder, "Game");
            Simulation.Run(3f);

            Assert.True(PanelManager.Instance.IsPanelVisible(Panel.ProblemWithAccount));
            Assert.Contains("POST /v1/debug/error_reports", GameSession.Server.Requests);
            // A report the server refused is not marked sent, so it goes again next time.
            Assert.Empty(Player.Instance.reportProblemData.reportedProblems);
            // The failed registration leaves no token saved.
            Assert.Null(SaveGame.GetString("authToken"));
        }
        finally
        {
            // Cleared in finally, so a failing assertion still leaves the shared server working.
            GameSession.Server.ErrorStatus = 0;
        }
    }

    // Job 7
    [Fact]
    public void CrystalsFansAndPrestigeReachTheServer()
    {
        GameSession.StartRegistered("Dane1");
        BuildStand1WithCrystals();
        Player.SetFans(15);
        Player.AddPrestige();
        // Two seconds let the updates reach the server before its player record is read.
        Simulation.Run(2f);

        var player = GameSession.Server.Players["Dane1"];
        // Player fields are JSON nodes and are cast to numbers for the comparison.
        Assert.Equal(42, (long)player["crystals"]);
        Assert.Equal(15, (long)player["fans"]);
        Assert.Equal(1, (int)player["prestige"]);
    }

    [Fact]
    public void AdminOverrideIsAppliedOnTheNextStartOnly()
    {
        var folder = GameSession.StartRegistered("Zwrot1");
        // The override is placed after registration and before the quit, so the next start fetches
        // it.
        GameSession.Server.AdminOverrides["Zwrot1"] = JsonNode.Parse(
            "{\"money\":1000,\"crystals\":5,\"prestige_level\":3,\"highest_car_researched\":3,\"highest_building_lvl\":2}").AsObject();
        Simulation.Quit();
        GameSession.Start(folder, "Game");
        Simulation.Run(3f);

        // Money is added to rather than replaced: the new save's 10000 plus the override's 1000
        // gives 11000.
        Assert.Equal(new Big_Integer(11000), Player.Instance.money);
        Assert.Equal(50, Player.Instance.crystals);
        Assert.Equal(3, Player.Instance.prestige);
        // A highest researched car of 3 leaves cars 0, 1 and 2 developed.
        Assert.Equal(new[] { 0, 1, 2 }, Production.Instance.cars.Where(car => car.carStatus == CarStatus.Developed).Select(car => car.id));
        // The building level of 2 applies to every stand, to the parking and to the storehouse.
        Assert.All(UnityEngine.Object.FindObjectsOfType<Stand>(), stand => Assert.Equal(2, stand.level));
        Assert.Equal(2, Parking.Instance.level);
        Assert.Equal(2, Storehouse.Instance.level);

        // The server serves an override once: the start after that pays nothing again.
        Simulation.Quit();
        GameSession.Start(folder, "Game");
        Simulation.Run(3f);
        // Unchanged values after a second restart show the override was not applied twice.
        Assert.Equal(new Big_Integer(11000), Player.Instance.money);
        Assert.Equal(50, Player.Instance.crystals);
    }

    /// <summary>
    /// Path prefix of the settings panel; button paths below are built from it.
    /// </summary>
    const string Settings = "Canvas/Panels/Settings/";

    /// <summary>
    /// Opens settings from the right menu and taps a button in the panel's container, waiting a
    /// second after each tap for the UI to update.
    /// </summary>
    static void InSettings(string button)
    {
        Assert.True(Simulation.Tap("Canvas/Menu/Right menu/Settings button"));
        Simulation.Run(1f);
        Assert.True(Simulation.Tap(Settings + "Panel container(Clone)/" + button));
        Simulation.Run(1f);
    }

    [Fact]
    public void CloudSaveFromSettingsIsLoadedBackThereAndOfferedOnANewDevice()
    {
        var folder = GameSession.StartRegistered("Chmura1");
        Assert.True(Simulation.Tap("Canvas/Tutorial/Skip button"));
        Player.SetMoney(4321);
        InSettings("Save");
        // The Save button asks for confirmation, which Yes gives.
        Assert.True(Simulation.Tap(Settings + "Load Save from cloud question(Clone)/Yes"));
        Simulation.Run(2f);
        Assert.Contains("Stan gry został nadpisany poprawnie", Simulation.Texts(Settings + "Save game cloud information(Clone)"));
        // After a successful save the cloud copy is reported as available.
        Assert.True(SaveGameCloud.Instance.saveGameIsAvailable);
        var newDevice = GameSession.NewDataFolder();
        Directory.CreateDirectory(Path.Combine(newDevice, "cloud"));
        // Copying the cloud file into a fresh folder makes a second device that finds the same
        // cloud save.
        File.Copy(Path.Combine(folder, "cloud", "savegame.dat"), Path.Combine(newDevice, "cloud", "savegame.dat"));
        Simulation.Quit();

        GameSession.Start(folder, "Game");
        // Money and fans are changed after the cloud save, so the load must bring back 4321 and
        // drop the fans.
        Player.SetMoney(5);
        // Fans came after the cloud save: the load leaves none of them.
        Player.SetFans(7);
        InSettings("Load");
        Assert.True(Simulation.Tap(Settings + "Load Save from cloud question(Clone)/Yes"));
        // The load is asynchronous, so the test waits up to ten seconds for the money instead of
        // running a fixed time.
        Assert.True(Simulation.RunUntil(() => Player.Instance.money == new Big_Integer(4321), 10f));
        Assert.Equal(0, Player.Instance.fans);

        // The new device starts at the Register scene, where it must offer the cloud save.
        GameSession.Start(newDevice, "Register");
        Assert.True(Simulation.RunUntil(() => Simulation.Find("Canvas/loadingFromCloud").activeInHierarchy, 5f));
        Assert.True(Simulation.Tap("Canvas/loadingFromCloud/Load"));
        // Loading the offered save must move on to the Game scene with the saved nick and money.
        Assert.True(Simulation.RunUntil(() => SceneManager.GetActiveScene().name == "Game", 10f));
        Simulation.Run(2f);
        Assert.Equal("Chmura1", Player.Instance.nick);
        Assert.Equal(new Big_Integer(4321), Player.Instance.money);
        Assert.Empty(Simulation.Errors);
    }

    [Fact]
    public void CloudSaveThatCannotBeWrittenIsToldAsFailed()
    {
        var folder = GameSession.StartRegistered("Chmura2");
        Assert.True(Simulation.Tap("Canvas/Tutorial/Skip button"));
        // The saved game's place is taken by a folder, so the commit fails.
        Directory.CreateDirectory(Path.Combine(folder, "cloud", "savegame.dat"));
        InSettings("Save");
        Assert.True(Simulation.Tap(Settings + "Load Save from cloud question(Clone)/Yes"));
        Simulation.Run(2f);

        // The panel must show the failure message rather than the success one.
        Assert.Contains("Nie udało się nadpisać stanu gry", Simulation.Texts(Settings + "Save game cloud information(Clone)"));
    }

    [Fact]
    public void ReportWithADescriptionReachesTheServerAndAnEmptyOneIsNotSent()
    {
        GameSession.StartRegistered("Zglos1");
        Assert.True(Simulation.Tap("Canvas/Tutorial/Skip button"));
        // Clears reports made during start-up, so only the ones made here are counted.
        GameSession.Server.ErrorReports.Clear();
        InSettings("Report problem");
        const string report = "Canvas/Panels/Report problem/Report problem(Clone)/";

        // With both fields empty the tap sends nothing.
        Assert.True(Simulation.Tap(report + "Report problem"));
        Simulation.Run(1f);
        Assert.Empty(GameSession.Server.ErrorReports);

        Simulation.Type(report + "Email InputField", "jan@example.com");
        Simulation.Type(report + "Description InputField", "Samochody stoją");
        // The tap's result is not asserted; the report reaching the server is checked instead.
        Simulation.Tap(report + "Report problem");
        Simulation.Run(2f);

        var sent = GameSession.Server.ErrorReports.Single().ToJsonString();
        // Only the part before the non-ASCII letter is matched, since the serialized JSON may hold
        // it escaped.
        Assert.Contains("Samochody stoj", sent);
        Assert.Contains("jan@example.com", sent);
        // The result panel's thank-you text must be visible after the report is sent.
        Assert.True(Simulation.Find("Canvas/Panels/Report problem result").transform.Find("Report problem result(Clone)/Thank you information").gameObject.activeInHierarchy);
    }
}
