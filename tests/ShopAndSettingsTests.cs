/*
 * Drives a registered player's Game scene through its UI by tapping hierarchy paths with
 * Simulation, then checks the crystal shop, piggy bank, great offer, raw-material boxes, prestige,
 * bankruptcy, settings, tutorial, menus, camera, top bar and analytics. NewPlayer registers
 * through GameSession and skips the tutorial so the menus respond. Tap asserts that the tap hit
 * something and then runs simulated time, so that panels and coroutines settle before the next
 * assertion. Store purchases are recorded in BillingStandIn.Purchases and only grant their goods
 * once PayNextPurchases is set. Several tests quit and start again from the same save folder to
 * check what was persisted.
 */
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class ShopAndSettingsTests
{
    /// <summary>
    /// Paths into the scene hierarchy; the "(Clone)" suffix is the name Unity gives to objects
    /// instantiated from a prefab, so these panels exist only after they have been opened.
    /// </summary>
    const string Shop = "Canvas/Panels/Buying crystals/Panel container(Clone)/";
    const string RawPanel = "Canvas/Panels/Raw materials/Panel container(Clone)/";
    const string SettingsPanel = "Canvas/Panels/Settings/Panel container(Clone)/";
    const string ShopButton = "Canvas/Top bar/Crystals container/Buy button image";
    const string SettingsButton = "Canvas/Menu/Right menu/Settings button";
    const string Leaving = "Canvas/Panels/Leaving game/Leaving game panel(Clone)";

    /// <summary>A registered player in Game, with the tutorial skipped so the menus work.</summary>
    static string NewPlayer(string nick)
    {
        // The returned save folder lets a test quit and later restart the same player with
        // GameSession.Start.
        var folder = GameSession.StartRegistered(nick);
        // Without this skip the tutorial keeps other buttons locked, as the tutorial test shows
        // with the Tasks button. The assert fails fast if the skip button is missing.
        Assert.True(Simulation.Tap("Canvas/Tutorial/Skip button"));
        Simulation.Run(1f);
        return folder;
    }

    static void Tap(string path, float seconds = 1f)
    {
        // The path is passed as the assert message, so a failing test names the element it could
        // not tap.
        Assert.True(Simulation.Tap(path), path);
        // The default of one second gives the panel time to open or animate before anything is
        // read from it; slower steps pass a longer time.
        Simulation.Run(seconds);
    }

    static bool Active(string path)
    {
        // Active returns false instead of throwing when nothing is found, so it can check panels
        // that have been destroyed or were never created.
        var found = Simulation.Find(path);
        return found != null && found.activeInHierarchy;
    }

    static bool Interactable(string path)
    {
        // Unlike Active, this dereferences the Find result, so the path must exist and must carry
        // a Button.
        return Simulation.Find(path).GetComponent<Button>().interactable;
    }

    /// <summary>Buys the first research for money, which puts a crystal in the piggy bank, and opens it.</summary>
    static void OpenPiggyBank()
    {
        // Opens the research panel and buys era 1's first upgrade with money. The two-second wait
        // leaves time for the piggy bank to be filled before its button is tapped.
        Tap("Canvas/Menu/Left menu/Quick upgrades button");
        Tap("Canvas/Panels/Quick upgrades/Panel container(Clone)/Mask/Content/Era container 5 upgrades(Clone)/Upgrade 1/Buy", 2f);
        Tap("Canvas/Panels/Quick upgrades/Panel container(Clone)/piggybank");
    }

    /// <summary>The great offer shows after 5 minutes of play; the play time follows the server time.
    /// It is opened on a Polish phone, whose decimal separator is a comma.</summary>
    static void OpenGreatOffer()
    {
        // 301 seconds is just past the five minutes of play, reached by moving the server time
        // forward rather than by waiting.
        Player.serverTimeOffsetInSeconds += 301;
        try
        {
            Simulation.Run(2f);
        }
        finally
        {
            // The offset is undone in finally, so later code that reads the server time is not
            // shifted even if the run throws.
            Player.serverTimeOffsetInSeconds -= 301;
        }
        CultureInfo culture = CultureInfo.CurrentCulture;
        // Only the tap that opens the offer runs under pl-PL, so any price or number parsing done
        // while the panel opens meets a comma decimal separator.
        CultureInfo.CurrentCulture = new CultureInfo("pl-PL");
        try
        {
            Tap("Canvas/Great offer/Button");
        }
        finally
        {
            // The previous culture is put back even if the tap's assert fails, so tests that run
            // afterwards are not affected.
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void CrystalShopShowsItsPacksAndATappedPackEndsUnpaid()
    {
        NewPlayer("Sklep1");

        Tap(ShopButton);
        // Pack 1 shows 250 crystals and pack 6 shows 35 000, so large amounts are formatted with a
        // space between the thousands.
        Assert.Equal("250<sprite name=\"Currency\">", Simulation.Texts(Shop + "Offers container/Offer 1/Amount of crystals").Single());
        Assert.Equal("35 000<sprite name=\"Currency\">", Simulation.Texts(Shop + "Offers container/Offer 6/Amount of crystals").Single());
        Tap(Shop + "Offers container/Offer 1/Buy");

        // The tap sends the product id "250crystals" to the store. Because PayNextPurchases is not
        // set, the purchase goes unpaid: crystals stay at the start's 45 and the offers give way
        // to the error message.
        Assert.Equal(new[] { "250crystals" }, BillingStandIn.Purchases);
        Assert.Equal(45, Player.Instance.crystals);
        Assert.False(Active(Shop + "Offers container"));
        Assert.Equal("Nie udało się zakupić kryształów", Simulation.Texts(Shop + "Error message").Single());
        Assert.Empty(Simulation.Errors);
    }

    [Fact]
    public void ShopsAdOfferGivesItsCrystals()
    {
        NewPlayer("Sklep2");

        Tap(ShopButton);
        Tap(Shop + "Ad offer/Buy");

        // The ad is granted without going through the store: a new player's 45 crystals plus the
        // panel's freeCrystalsReward.
        Assert.Equal(45 + BuyingCrystalsPanel.freeCrystalsReward, Player.Instance.crystals);
    }

    [Fact]
    public void SecondBoxIsBoughtWithMoneyAndRaisesTheOfflineCapAndAllBoxesOnceTheStorePays()
    {
        NewPlayer("Sklep3");

        Tap("Canvas/Menu/Left menu/Raw materials button");
        // The second box is a money purchase. 10000 of start money minus the 5000 price leaves
        // 5000, and no store purchase is recorded.
        Assert.Equal(5000UL, Simulation.Find(RawPanel + "Buy second box").GetComponent<PayButton>().price);
        Tap(RawPanel + "Buy second box");

        Assert.Equal(new Big_Integer(5000), Player.Instance.money);
        // Two boxes give two hours of offline time, 2 * 3600 = 7200 seconds, and the panel shows
        // it as ">2h<".
        Assert.Equal(2 * 3600, RawMaterials.Instance.GetMaxOfflineTime());
        Assert.Contains(Simulation.Texts(RawPanel + "maxAwayTime"), t => t.Contains(">2h<"));
        Assert.Empty(BillingStandIn.Purchases);

        Tap(RawPanel + "Buy all boxes");
        // Unpaid, "allboxes" reaches the store but the state stays at Two boxes.
        Assert.Equal(new[] { "allboxes" }, BillingStandIn.Purchases);
        Assert.Equal(RawMaterialBoxes.Two, RawMaterials.Instance.GetState());

        // From here on the store pays, so the second tap on "Buy all boxes" completes the
        // purchase.
        BillingStandIn.PayNextPurchases = true;
        Tap(RawPanel + "Buy all boxes");
        Assert.True(RawMaterials.Instance.AllBoxesWereBought());
        // The bought offer is hidden in the open panel and takes no more taps.
        Assert.False(Simulation.Tap(RawPanel + "Buy all boxes"));
        Simulation.Run(1f);
        Assert.Equal(new[] { "allboxes", "allboxes" }, BillingStandIn.Purchases);
    }

    [Fact]
    public void PiggyBankAndGreatOfferShowTheirOffersAndEndUnpaid()
    {
        NewPlayer("Sklep4");

        OpenPiggyBank();
        // One money research puts one crystal in the piggy bank, so the panel reads "1 " followed
        // by the currency sprite.
        Assert.Equal("1 <sprite name=\"Currency\">", Simulation.Find("Canvas/Panels/Piggy bank/Panel container(Clone)").GetComponent<PiggyBankPanelUI>().amountOfCrystals.text);
        Tap("Canvas/Panels/Piggy bank/Panel container(Clone)/Buy");
        // The piggy bank must be closed before the great offer can be opened from its own button.
        Tap("Canvas/Panels/Piggy bank/SmallMoreRectangular(Clone)/Close button");
        OpenGreatOffer();
        var offer = Simulation.Find("Canvas/Panels/Great offer/Panel container(Clone)").GetComponent<GreatOfferPanelUI>();
        // Read after the offer is opened under pl-PL: the old price of 20 and the 9 boxes come
        // through unchanged.
        Assert.Equal("20", offer.oldPrice.text);
        Assert.Equal("9", offer.amountOfBoxes.text);
        Tap("Canvas/Panels/Great offer/Panel container(Clone)/Buy");

        // Both offers reach the store in the order they were tapped and neither is paid: the
        // crystals stay at 45, the piggy bank still holds its one crystal and the boxes are not
        // granted.
        Assert.Equal(new[] { "piggybank", "greatoffer" }, BillingStandIn.Purchases);
        Assert.Equal(45, Player.Instance.crystals);
        Assert.Equal(1, QuickUpgrades.Instance.GetCrystalsReward());
        Assert.False(RawMaterials.Instance.AllBoxesWereBought());
    }

    [Fact]
    public void WhenTheStorePaysTheShopsGrantWhatTheySell()
    {
        NewPlayer("Sklep5");
        BillingStandIn.PayNextPurchases = true;

        Tap(ShopButton);
        Tap(Shop + "Offers container/Offer 2/Buy");
        // Pack 2 adds 850 to the start's 45 once the store pays.
        Assert.Equal(45 + 850, Player.Instance.crystals);
        Tap("Canvas/Panels/Buying crystals/Large(Clone)/Close button");

        OpenPiggyBank();
        Tap("Canvas/Panels/Piggy bank/Panel container(Clone)/Buy");
        Assert.Equal(45 + 850 + 1, Player.Instance.crystals);
        // Emptying the piggy bank moves its single crystal to the player (45 + 850 + 1) and resets
        // its reward to 0.
        Assert.Equal(0, QuickUpgrades.Instance.GetCrystalsReward());

        OpenGreatOffer();
        Tap("Canvas/Panels/Great offer/Panel container(Clone)/Buy");
        // The great offer adds 12000 crystals, buys all boxes, lifts the offline cap to 10 hours
        // (36000 seconds) and starts an earnings bonus.
        Assert.Equal(45 + 850 + 1 + 12000, Player.Instance.crystals);
        Assert.True(RawMaterials.Instance.AllBoxesWereBought());
        Assert.Equal(10 * 3600, RawMaterials.Instance.GetMaxOfflineTime());
        // The bonus ends about four hours from now; the lower bound of 3.9 leaves room for the
        // simulated time that passed since it started.
        Assert.InRange((Bonuses.Instance.timeWhenBonusToEarningsWillFinish - System.DateTime.UtcNow).TotalHours, 3.9, 4);
        Assert.Empty(Simulation.Errors);
    }

    [Fact]
    public void SellingTheFactoryToTheSheikhMovesToTheNextCityWithItsRewards()
    {
        NewPlayer("Szejk1");
        // A new player does not earn enough to see the sheikh yet.
        Assert.False(Sheikh.Instance.IsVisible());
        // In Forest the top bar's city opens the panel: Small city, two cities on, asks 40M.
        Tap("Canvas/Top bar/City");
        var texts = Simulation.Texts("Canvas/Panels/Prestige/State panel(Clone)/Mask/Content");
        // In the prestige list the price text follows the city's name, so the item after "Small
        // city" is its price, 40M.
        Assert.Equal("40M", texts[texts.IndexOf("Small city") + 1]);
        Tap("Canvas/Panels/Prestige/MediumWithDollars(Clone)/Close button");

        // Earned money for this prestige is set to 10M directly, and the AddMoney call of 1 then
        // goes through the normal money path. After one more second the sheikh is visible.
        Player.SetEarnedMoneyCurrentPrestige(new Big_Integer(10000000));
        Player.AddMoney(1);
        Simulation.Run(1f);
        Assert.True(Sheikh.Instance.IsVisible());
        // Opening the panel before did not mark this notice read.
        Assert.True(Active("Canvas/Top bar/New area is available"));
        Tap("Sheikh");
        // Five seconds after selling the player is still at prestige 0; the move to the next city
        // completes during the following six seconds.
        Tap("Canvas/Panels/Prestige/State panel(Clone)/Mask/Content/Unlocking city(Clone)/sellFactory", 5f);
        Assert.Equal(0, Player.Instance.prestige);
        Simulation.Run(6f);

        Assert.Equal("Game", SceneManager.GetActiveScene().name);
        Assert.Equal(1, Player.Instance.prestige);
        // After the move, the Game scene is loaded again, money is 110000, 50 crystals are added
        // to the start's 45, car prices rise by 50% and the top bar names the new city.
        Assert.Equal(new Big_Integer(110000), Player.Instance.money);
        Assert.Equal(45 + 50, Player.Instance.crystals);
        Assert.Equal(50f, Player.Instance.percentOfIncreasePriceOfCars);
        Assert.Equal("Small village", Simulation.Texts("Canvas/Top bar/City").Single());
    }

    [Fact]
    public void StuckPlayerIsOfferedANewGameOnceAndItStartsAgainWithTheStartMoney()
    {
        NewPlayer("Bankrut1");
        // Emptying every raw material and then the money leaves the player unable to produce
        // anything, which brings up the bankruptcy panel.
        foreach (var material in Storehouse.Instance.rawMaterials.Values)
        {
            material.quantity = 0;
        }

        Player.SetMoney(0);
        Simulation.Run(1f);
        Assert.True(Active("Canvas/Panels/Bankruptcy/Panel container(Clone)/New game"));
        Tap("Canvas/Panels/Bankruptcy/Panel container(Clone)/Close");
        // The second time the player goes broke no panel appears, because the offer is made only
        // once.
        Player.SetMoney(0);
        Simulation.Run(1f);
        Assert.False(Active("Canvas/Panels/Bankruptcy/Panel container(Clone)"));

        // The settings' "New game" goes through the same panel.
        Tap(SettingsButton);
        Tap(SettingsPanel + "New game");
        // Confirming a new game reloads Game with the start money of 10000 and clears
        // panelWasShown, so the offer can be made again in the new game.
        Tap("Canvas/Panels/Bankruptcy/Panel container(Clone)/New game", 3f);

        Assert.Equal("Game", SceneManager.GetActiveScene().name);
        Assert.Equal(new Big_Integer(10000), Player.Instance.money);
        Assert.False(Player.Instance.bankruptcyData.panelWasShown);
        Assert.Empty(Simulation.Errors);
    }

    [Fact]
    public void SoundMusicAndLanguageChosenInSettingsAreObeyedAndSaved()
    {
        var folder = NewPlayer("Opcje1");

        Tap(SettingsButton);
        // Each tap toggles its setting, so sound and music go from on to off.
        Tap(SettingsPanel + "Sound");
        Tap(SettingsPanel + "Music");
        // Language 2 of the container selects English, which I2 localization then reports as its
        // current language.
        Tap(SettingsPanel + "Languages container/Language 2");
        Assert.True(Active(SettingsPanel + "Sound/Off"));
        Assert.True(Active(SettingsPanel + "Music/Off"));
        // Music channel 1 is checked through ANAMusic.isPlaying, which shows that the off setting
        // is obeyed and not only displayed.
        Assert.False(ANAMusic.isPlaying(1));
        Assert.Equal("English", I2.Loc.LocalizationManager.CurrentLanguage);
        // Quitting writes the save. GameSession.Start then reloads the same folder, where the
        // settings must come back off and in English.
        Simulation.Quit();

        GameSession.Start(folder, "Game");
        Assert.False(Settings.Instance.data.isSoundOn);
        Assert.False(Settings.Instance.data.isMusicOn);
        Assert.Equal(SystemLanguage.English, Settings.Instance.selectedLanguage);
        Assert.False(ANAMusic.isPlaying(1));
        Tap(SettingsButton);
        // Turning music back on after the restart starts channel 1 again.
        Tap(SettingsPanel + "Music");
        Assert.True(ANAMusic.isPlaying(1));
    }

    [Fact]
    public void ExitInSettingsAndYesWhenLeavingQuitTheGameAndSaveIt()
    {
        var folder = NewPlayer("Opcje2");

        // Music toggled right before the exit, while the save waits to commit, is in the save.
        Tap(SettingsButton);
        // Music and Exit are tapped without running any simulated time between them, so the save
        // has had no chance to commit before the exit.
        Assert.True(Simulation.Tap(SettingsPanel + "Music"));
        Assert.True(Simulation.Tap(SettingsPanel + "Exit"));
        Assert.True(Simulation.QuitRequested);
        GameSession.Start(folder, "Game");
        Assert.False(Settings.Instance.data.isMusicOn);

        // The leaving question opens on the phone's back key.
        Simulation.PressKey(KeyCode.Escape);
        Simulation.Run(1f);
        Tap(Leaving + "/No");
        Assert.False(Active(Leaving));
        Simulation.PressKey(KeyCode.Escape);
        Simulation.Run(1f);
        Tap(Leaving + "/Yes");
        Assert.True(Simulation.QuitRequested);
        Assert.True(LeavingGame.gameWasClosed);
        // gameWasClosed is static and survives between tests, so it is reset here.
        LeavingGame.gameWasClosed = false;
    }

    [Fact]
    public void OverlappingSoundPausesLeaveThePlayersSoundSettingOn()
    {
        NewPlayer("Opcje3");

        var sounds = Sounds.Instance;
        // Two two-second sound pauses overlap by one second. After both have run out, the player's
        // own setting must still read on.
        sounds.StartCoroutine(sounds.DisableSoundsForATime(2f));
        Simulation.Run(1f);
        sounds.StartCoroutine(sounds.DisableSoundsForATime(2f));
        Simulation.Run(3f);

        Assert.True(Settings.Instance.data.isSoundOn);
    }

    [Fact]
    public void NewPlayerIsLedThroughTheFirstStepsAndEachStepIsSaved()
    {
        var folder = GameSession.StartRegistered("Samouczek1");
        // steps is the saved list itself, so later asserts on it see each step as it is recorded.
        var steps = Player.Instance.tutorialData.shownTutorials;
        Assert.True(Active("Canvas/Tutorial/Skip button"));
        // The Tasks button stays locked until the first tutorial step is done.
        Assert.False(Interactable("Canvas/Menu/Right menu/Tasks button"));

        Tap("Factory/Stand 1/createStandButton");
        Assert.Equal(new[] { TutorialStep.EnteringNick }, steps);
        Assert.True(Interactable("Canvas/Menu/Right menu/Tasks button"));
        Tap("Canvas/Panels/Build or upgrade stand/Build stand(Clone)/Construct button");
        Assert.Equal(new[] { TutorialStep.EnteringNick, TutorialStep.BuildButton }, steps);
        // After building, the skip button comes back only when the tutorial reaches its next step,
        // which can take up to 90 seconds of simulated time.
        Assert.True(Simulation.RunUntil(() => Active("Canvas/Tutorial/Skip button"), 90f));
        Tap("Factory/Stand 1/workButton");
        // The tap on the working stand records RawMaterialAtStand as the last step.
        Assert.Equal(TutorialStep.RawMaterialAtStand, steps.Last());
        // Later taps on the stand record the hidden step no more.
        Tap("Factory/Stand 1/workButton");
        Tap("Factory/Stand 1/workButton");
        Simulation.Quit();

        GameSession.Start(folder, "Game");
        // After a restart the same three steps are loaded in order, with no duplicates from the
        // extra taps.
        Assert.Equal(new[] { TutorialStep.EnteringNick, TutorialStep.BuildButton, TutorialStep.RawMaterialAtStand }, Player.Instance.tutorialData.shownTutorials);
        Assert.Empty(Simulation.Errors);
    }

    [Fact]
    public void RedeemCodeCardOpensItsPanelAndTheRightCodeGivesItsCrystalsOnce()
    {
        var folder = NewPlayer("Kod1");
        const string redeem = "Canvas/Panels/Redeem code/Redeem code(Clone)/";
        Tap(ShopButton);
        Tap(Shop + "Redeem code");
        // "PGA" is a wrong code: the Polish error is shown and no crystals are given.
        Simulation.Type(redeem + "InputField", "PGA");
        Tap(redeem + "Confirm");
        Assert.Contains("Kod jest nieprawidłowy.", Simulation.Texts(redeem + "Enter code"));
        Assert.Equal(45, Player.Instance.crystals);

        // The code the game's own check compares with.
        Simulation.Type(redeem + "InputField", (string)typeof(RedeemCode).GetField("code", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
        Tap(redeem + "Confirm");
        // The right code adds 1000 crystals to the start's 45 and hides the redeem card.
        Assert.Equal(1045, Player.Instance.crystals);
        Assert.False(Active(Shop + "Redeem code"));
        Simulation.Quit();

        GameSession.Start(folder, "Game");
        Tap(ShopButton);
        // The card stays hidden and the crystals stay at 1045 after a restart, so a code cannot be
        // used a second time.
        Assert.False(Active(Shop + "Redeem code"));
        Assert.Equal(1045, Player.Instance.crystals);
    }

    [Fact]
    public void LeftMenuSlidesOutAndBackAndTheRightMenuStaysOnAWideScreen()
    {
        NewPlayer("Menu1");
        var left = Simulation.Find("Canvas/Menu/Left menu").transform;
        float x = left.localPosition.x;

        Tap("Canvas/Menu/Left menu visible button");
        // The visible button slides the left menu 74.5 units to the left and makes its buttons
        // non-interactable while it is hidden.
        Assert.Equal(x - 74.5f, left.localPosition.x);
        Assert.False(Interactable("Canvas/Menu/Left menu/Production button"));
        Assert.False(Active("Canvas/Menu/Left menu visible button"));
        Tap("Canvas/Menu/Left menu hidden button");
        // The hidden button restores the exact position and interactivity.
        Assert.Equal(x, left.localPosition.x);
        Assert.True(Interactable("Canvas/Menu/Left menu/Production button"));
        // On the simulated screen the right menu has no toggle button, so it stays shown.
        Assert.False(Active("Canvas/Menu/Right menu button"));
    }

    [Fact]
    public void CameraZoomsInFiveStepsAndBackAndScrollsByDragWithinItsLimits()
    {
        NewPlayer("Kamera1");
        var camera = Camera.main;
        float size = camera.orthographicSize;

        // Six taps are one more than the five zoom steps. The total change of 2.5 shows that the
        // extra tap is ignored at the limit, and zooming out the same number of times restores the
        // start size.
        for (int i = 0; i < 6; i++)
        {
            Tap("Canvas/Zoom in button");
        }
        Assert.Equal(size - 2.5f, camera.orthographicSize);
        for (int i = 0; i < 6; i++)
        {
            Tap("Canvas/Zoom out button");
        }
        Assert.Equal(size, camera.orthographicSize);
        Simulation.Run(10f);
        // After ten seconds the camera rests between -4.5 - 7.45 = -11.95 and 0.1 along x.
        Assert.InRange(camera.transform.localPosition.x, -4.5f - 7.45f, 0.1f);

        // A finger drag moves the camera against the finger (0.01 a pixel), up to its limit.
        float x = camera.transform.localPosition.x;
        Simulation.Drag(new Vector2(1000, 500), new Vector2(1100, 500));
        // A 100-pixel drag to the right moves the camera 100 * 0.01 = 1 unit to the left; the
        // comparison is to two decimal places.
        Assert.Equal(x - 1f, camera.transform.localPosition.x, 2);
        Simulation.Drag(new Vector2(1900, 500), new Vector2(100, 500));
        // An 1800-pixel drag to the left would move the camera 18 units to the right, but it stops
        // at the limit of 0.1.
        Assert.Equal(0.1f, camera.transform.localPosition.x, 2);
    }

    [Fact]
    public void TopBarShowsMoneyCrystalsAndFansAsDisplayedAmountFormatsThem()
    {
        NewPlayer("Pasek1");
        // A new player's top bar reads the city, a FREE label, 10000 money as 10.00K, 45 crystals
        // and 0 fans, in hierarchy order.
        Assert.Equal(new[] { "Forest", "FREE", "<sprite name=\"Money\"> 10.00K", "<sprite name=\"Currency\"> 45", "<sprite name=\"Fans\"> 0" }, Simulation.Texts("Canvas/Top bar"));

        Player.SetMoney(1999);
        Player.SetCrystals(12345);
        Player.SetFans(1999);

        // 1999 money shows as 1.99K, which truncates rather than rounds. Crystals (12345 to 12K)
        // and fans (1999 to 1.9K) keep fewer decimals.
        Assert.Equal("<sprite name=\"Money\"> 1.99K", Simulation.Texts("Canvas/Top bar/money").Single());
        Assert.Equal("<sprite name=\"Currency\"> 12K", Simulation.Texts("Canvas/Top bar/crystals").Single());
        Assert.Equal("<sprite name=\"Fans\"> 1.9K", Simulation.Texts("Canvas/Top bar/fans").Single());
    }

    [Fact]
    public void AnalyticsGetTheParametersValuesAndWhereTheCrystalShopWasOpenedFrom()
    {
        // The logged-event list is taken before registration, so the events of the tutorial's
        // first step are included.
        var events = Firebase.Analytics.FirebaseAnalytics.LoggedEvents;
        NewPlayer("Analityka1");
        // The tutorial's first step goes with its name.
        Assert.Contains(events, e => e.Name == "Tutorial_Complete" && (string)e.Parameters.Single().Value == TutorialStep.EnteringNick.ToString());

        Tap(ShopButton);
        // Escape closes the crystal shop opened from the top bar, so the next opening comes from
        // another source.
        Simulation.PressKey(KeyCode.Escape);
        Simulation.Run(1f);
        Tap("Canvas/Menu/Left menu/Bonuses button");
        // 110 crystals are more than the player has: the shop opens from the bonuses panel.
        Tap("Canvas/Panels/Bonuses/Panel container(Clone)/Mask/Content/Bonus 17/Buy");

        // Only the shop-opening events are kept, and their order must match the order in which the
        // shop was opened.
        Assert.Equal(new[] { "Crystals_panel_opened_by_top_bar_button", "Crystals_panel_opened_by_bonuses_panel" },
            events.Select(e => e.Name).Where(name => name.StartsWith("Crystals_panel_opened")));
    }

    [Fact]
    public void TimeInSquareBracketsKeepsTheDays()
    {
        // 125 seconds is 2 minutes 5 seconds, and both are padded to two digits. 90000 seconds
        // shows as 25 hours and 87120 as 24h12m, so hours are not folded into days.
        Assert.Equal("[45s]", DisplayedLeftTime.WithSquareBrackets(45));
        Assert.Equal("[02m05s]", DisplayedLeftTime.WithSquareBrackets(125));
        Assert.Equal("[25h00m00s]", DisplayedLeftTime.WithSquareBrackets(90000));
        Assert.Equal("[24h12m00s]", DisplayedLeftTime.WithSquareBrackets(86400 + 720));
    }
}
