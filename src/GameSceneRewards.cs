/*
 * Builds the rewards and side systems of the game scene in the same way as the menus.
 * RegisterRewardViews gives Resources.Register the setup callbacks for the task, achievement,
 * daily login, bonus, offline income, power-up and prestige views, and for the power-up
 * animations. BuildRewards creates the manager for each system next to its panel under "Panels"
 * and binds the few buttons outside the panels. It depends on BuildMenus having built the Menu,
 * because the tutorial copies the menu's button lists. BuildPowerups sets up each power-up's
 * timing and bonus by reflection through one local helper, and Points lays out the world positions
 * power-ups and the sheikh use.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class GameScene
{
    /// <summary>
    /// Callbacks read counts from Tasks, DailyLogin and Bonuses when they run, so those singletons
    /// must exist by then.
    /// </summary>
    static void RegisterRewardViews()
    {
        // The tasks to choose from, filled by position.
        Resources.Register("Panels/Tasks/Select task", panel =>
        {
            // Task slots are numbered from 1 up to numberOfTasksToSelectFrom.
            for (int i = 1; i <= Singleton<Tasks>.Instance.numberOfTasksToSelectFrom; i++)
            {
                Child(panel, "Tasks/Task " + i);
            }
        });

        Resources.Register("Panels/Achievements/Achievement unlocked animation", animation => animation.AddComponent<AchievementUnlockedAnimation>());

        // One slot for each daily reward, in reward order.
        Resources.Register("Panels/Daily login/Panel container", panel =>
        {
            // One slot per entry in the rewards array, named "Day 1" onward; with seven rewards
            // the last one is "Day 7".
            for (int i = 1; i <= Singleton<DailyLogin>.Instance.rewards.Length; i++)
            {
                Child(panel, "Rewards/Day " + i);
            }
        });

        // A container for each bonus, in the order of the bonus list; the one bought by an ad
        // follows the ad's availability.
        Resources.Register("Panels/Bonuses/Panel container", panel =>
        {
            List<Bonus> bonuses = Singleton<Bonuses>.Instance.bonuses;
            for (int i = 0; i < bonuses.Count; i++)
            {
                // Bonus i in the list maps to the container named "Bonus i+1", so bonuses[0]
                // drives "Bonus 1".
                GameObject buy = Child(panel, "Mask/Content/Bonus " + (i + 1) + "/Buy");
                buy.AddComponent<ButtonSound>();
                // Every Buy button gets a click sound, and only those whose price type is
                // Advertisement also get an AdButton.
                if (bonuses[i].priceType == BonusPriceType.Advertisement)
                {
                    buy.AddComponent<AdButton>();
                }
            }
        });

        Resources.Register("Panels/Offline income/Panel container", panel =>
        {
            OfflineIncomePanelUI ui = panel.AddComponent<OfflineIncomePanelUI>();
            ui.boxes = new List<BoxUI>();
            // Unlike the raw materials panel, only the BoxUI components are added here; none of
            // their parts are assigned.
            for (int i = 1; i <= RawMaterials.maxBoxes; i++)
            {
                ui.boxes.Add(Child(panel, "Boxes/Box " + i).AddComponent<BoxUI>());
            }
        });

        // The power-up info view and the double power-up view both get the same PowerupInfoPanel
        // component.
        Resources.Register("Panels/Powerups/Powerup info", panel => panel.AddComponent<PowerupInfoPanel>());
        Resources.Register("Panels/Powerups/Double powerup", panel => panel.AddComponent<PowerupInfoPanel>());

        // The cities are copied from these rows.
        Resources.Register("Panels/Prestige/State panel", panel =>
        {
            // Each of the three rows gets the UI component for its own city state.
            PrestigeStatePanelUI ui = panel.AddComponent<PrestigeStatePanelUI>();
            ui.unlockedCityUIPrefab = Child(panel, "Mask/Content/Unlocked city").AddComponent<UnlockedCityUI>();
            ui.unlockingCityUIPrefab = Child(panel, "Mask/Content/Unlocking city").AddComponent<UnlockingCityUI>();
            ui.lockedCityUIPrefab = Child(panel, "Mask/Content/Locked city").AddComponent<LockedCityUI>();
        });

        // The merchant is tapped to hear his offer.
        Resources.Register("Animations/Mechant animation", animation => Child(animation, "Merchant"));

        // Planes and gnomes pay on a tap; a plane is turned to its flight by its sprite.
        foreach (string powerup in new[] { "Plane", "Fast plane", "Gnome" })
        {
            // The lambda runs once per registered path. It checks the received object's name
            // rather than the loop variable, so the gnome branch applies only when that object is
            // named "Gnome".
            Resources.Register("Animations/" + powerup, animation =>
            {
                animation.AddComponent<SpriteRenderer>();
                PowerupClickable clickable = animation.AddComponent<PowerupClickable>();
                // The Button's click goes to the clickable's Click method.
                animation.AddComponent<Button>().onClick.AddListener(clickable.Click);
                if (animation.name == "Gnome")
                {
                    // The crystal the gnome throws, copied for each one.
                    animation.AddComponent<Animator>();
                    GameObject crystal = Child(animation, "Crystal");
                    // The crystal is hidden, and its GnomeCurrencyAnimation is added before it is
                    // hidden.
                    crystal.AddComponent<GnomeCurrencyAnimation>();
                    crystal.SetActive(false);
                }
            });
        }
        Resources.Register("Countdown", countdown => countdown.AddComponent<PlaneCountdown>());
    }

    /// <summary>
    /// Must run after BuildMenus, because it looks up the Menu and the menu buttons' animators
    /// under the same canvas.
    /// </summary>
    static void BuildRewards(GameObject canvas)
    {
        GameObject panels = Child(canvas, "Panels");

        new GameObject("Tasks").AddComponent<Tasks>();
        Child(panels, "Tasks").AddComponent<TasksPanel>();

        new GameObject("Achievements").AddComponent<Achievements>();
        AchievementsPanel achievementsPanel = Child(panels, "Achievements").AddComponent<AchievementsPanel>();
        // The achievements and daily login panels each get the Animator of their right-menu
        // button, found by its path under the canvas.
        achievementsPanel.menuPulseAnimator = Child(canvas, "Menu/Right menu/Achievements button").GetComponent<Animator>();

        new GameObject("DailyLogin").AddComponent<DailyLogin>();
        DailyLoginPanel dailyLoginPanel = Child(panels, "Daily login").AddComponent<DailyLoginPanel>();
        dailyLoginPanel.menuPulseAnimator = Child(canvas, "Menu/Right menu/Daily login button").GetComponent<Animator>();

        // The x2 earnings offer shows its time left, and its button leads to the bonus.
        new GameObject("Bonuses").AddComponent<Bonuses>();
        BonusesPanel bonusesPanel = Child(panels, "Bonuses").AddComponent<BonusesPanel>();
        GameObject bonusToEarnings = Child(canvas, "Bonus to earnings");
        SetField(bonusesPanel, "bonusToEarningsContainer", bonusToEarnings);
        // The button calls FocusWindowOnBonus with Bonuses.bonusToEarnings, and the button's
        // GameObject is stored.
        SetField(bonusesPanel, "bonusToEarningsButton", AddButton(bonusToEarnings, "Button", () => bonusesPanel.FocusWindowOnBonus(Bonuses.bonusToEarnings)).gameObject);

        // The new mail button shows while there are unread messages.
        new GameObject("Mailbox").AddComponent<Mailbox>();
        MailboxPanel mailboxPanel = Child(panels, "Mailbox").AddComponent<MailboxPanel>();
        // The new mail button is looked up directly under the canvas, and its click calls
        // Show(true) on the mailbox panel.
        mailboxPanel.showPanelButton = AddButton(canvas, "New mail button", () => mailboxPanel.Show(true)).gameObject;

        Child(canvas, "Merchant").AddComponent<Merchant>();
        Child(panels, "Merchant offer").AddComponent<MerchantPanel>();

        // The menus are hidden while the offline income is counted.
        OfflineIncomeManager offlineIncomeManager = new GameObject("OfflineIncomeManager").AddComponent<OfflineIncomeManager>();
        // Only the "Menu" and "Top bar" objects are in the list.
        offlineIncomeManager.hiddenGameObjects = new List<GameObject> { Child(canvas, "Menu"), Child(canvas, "Top bar") };
        Child(panels, "Offline income").AddComponent<OfflineIncomePanel>();

        new GameObject("Notifications").AddComponent<Notifications>();

        BuildPowerups(canvas, panels);

        // The sheikh walks in when the factory can be sold; a tap on him shows the offer.
        Prestige prestige = Child(panels, "Prestige").AddComponent<Prestige>();
        GameObject sheikhObject = new GameObject("Sheikh");
        Sheikh sheikh = sheikhObject.AddComponent<Sheikh>();
        // A three-point path for the sheikh. The sheikh's object is placed on the first point, so
        // he starts at (-4, -4.5).
        sheikh.path = Points(new GameObject("Sheikh path"), new Vector2(-4f, -4.5f), new Vector2(-1f, -4f), new Vector2(1.5f, -4.5f));
        sheikhObject.transform.position = sheikh.path[0].position;
        EventTrigger.Entry tap = new EventTrigger.Entry { eventID = EventTriggerType.PointerClick };
        // A pointer click on the sheikh opens the prestige state panel.
        tap.callback.AddListener(data => prestige.ShowStatePanel(true));
        sheikhObject.AddComponent<EventTrigger>().triggers.Add(tap);

        new GameObject("Bankruptcy").AddComponent<Bankruptcy>();
        Child(panels, "Bankruptcy").AddComponent<BankruptcyPanel>();

        // The menus wait until the first stand is built, unless the tutorial is skipped.
        GameObject tutorialObject = Child(canvas, "Tutorial");
        Tutorial tutorial = tutorialObject.AddComponent<Tutorial>();
        // Finds the Menu that BuildMenus built; if that has not run, menu is null and the copies
        // below fail.
        Menu menu = canvas.GetComponentInChildren<Menu>();
        // A new list is made, so the tutorial's list is separate from the menu's; it ends up
        // holding the 7 left buttons and then the 7 right buttons.
        tutorial.disabledButtons = new List<Button>(menu.leftMenuButtons);
        tutorial.disabledButtons.AddRange(menu.rightMenuButtons);
        // The list of disabled button images starts empty.
        tutorial.disabledButtonImages = new List<Image>();
        tutorial.skipButton = AddButton(tutorialObject, "Skip button", tutorial.Skip).gameObject;
        // The skip button calls Skip and starts hidden.
        tutorial.skipButton.SetActive(false);

        Child(panels, "Redeem code").AddComponent<RedeemCode>();

        // Each of these managers gets its own new GameObject and starts on creation, in this
        // order.
        new GameObject("DetectionOfCheating").AddComponent<DetectionOfCheating>();
        new GameObject("RefundFromApi").AddComponent<RefundFromApi>();
        new GameObject("Ads").AddComponent<Ads>();
        new GameObject("ShowHideGameObject").AddComponent<ShowHideGameObject>();
        new GameObject("TransformWorldPositionToRectTransformPosition").AddComponent<TransformWorldPositionToRectTransformPosition>();
        new GameObject("Testing").AddComponent<Testing>();
        new GameObject("CrashlyticsInit").AddComponent<CrashlyticsInit>();
        new GameObject("AppsFlyerInit").AddComponent<AppsFlyerInit>();
        new GameObject("GooglePlayGamesController").AddComponent<GooglePlayGamesController>();
        new GameObject("DisableLockingScreen").AddComponent<DisableLockingScreen>();
        new GameObject("FPSInit").AddComponent<FPSInit>();
        // These outlive the scene, so a later load of the scene keeps the first ones.
        if (Object.FindObjectOfType<FacebookManager>() == null)
        {
            new GameObject("FacebookManager").AddComponent<FacebookManager>();
        }
        if (Object.FindObjectOfType<Invoker>() == null)
        {
            new GameObject("Invoker").AddComponent<Invoker>();
        }
    }

    /// <summary>
    /// The power-ups, hidden until their time comes, and the places they show at. Planes and
    /// gnomes pay on a tap; a tap on a kite or a roe first offers its bonus doubled for an ad.
    /// </summary>
    static void BuildPowerups(GameObject canvas, GameObject panels)
    {
        GameObject powerups = new GameObject("Powerups");
        PowerupsController controller = powerups.AddComponent<PowerupsController>();
        // The double power-up panel is created first, because the kite and roe buttons below
        // capture it.
        DoublePowerup doublePowerup = Child(panels, "Double powerup").AddComponent<DoublePowerup>();

        // Local helper shared by every power-up. It takes a child of the container, hides it,
        // gives it its id, which is its name, and sets its display duration and frequency range by
        // reflection.
        T AddPowerup<T>(GameObject container, string name, int displayDuration, int frequencyMin, int frequencyMax) where T : DefaultPowerup
        {
            GameObject powerupObject = Child(container, name);
            powerupObject.SetActive(false);
            T powerup = powerupObject.AddComponent<T>();
            powerup.powerupId = name;
            SetField(powerup, "displayDuration", displayDuration);
            SetField(powerup, "frequencyMin", frequencyMin);
            SetField(powerup, "frequencyMax", frequencyMax);
            // Only kites and roes get a Button. Its click calls doublePowerup.ShowPanel with that
            // same power-up.
            if (powerup is KitePowerup || powerup is RoePowerup)
            {
                powerupObject.AddComponent<Button>().onClick.AddListener(() => doublePowerup.ShowPanel(powerup));
            }
            return powerup;
        }

        // The last plane is the fast one, the super plane.
        GameObject planes = Child(powerups, "Planes");
        // The regular plane uses a multiplier of 5, while the fast plane uses
        // PlanePowerup.maxBonusMultiplier and is also flagged as fast; both use the same timing
        // values.
        SetField(AddPowerup<PlanePowerup>(planes, "Plane", 0, 45, 91), "_bonusMultiplier", 5);
        PlanePowerup fastPlane = AddPowerup<PlanePowerup>(planes, "Fast plane", 0, 45, 91);
        SetField(fastPlane, "_bonusMultiplier", PlanePowerup.maxBonusMultiplier);
        SetField(fastPlane, "_isFastPlane", true);
        // The controller gets the planes' container transform.
        SetField(controller, "_planePowerupsContainer", planes.transform);

        // A flight of planes, each tapped on its own.
        List<PlanePowerup> manyPlanes = new List<PlanePowerup>();
        GameObject flight = Child(powerups, "Many planes");
        // Five planes, "Plane 1" to "Plane 5". Each is marked as one of the many planes, uses the
        // smallest multiplier and frequency values 0 and 2.
        for (int i = 1; i <= 5; i++)
        {
            PlanePowerup plane = AddPowerup<PlanePowerup>(flight, "Plane " + i, 0, 0, 2);
            plane.isOneOfManyPlanes = true;
            SetField(plane, "_bonusMultiplier", PlanePowerup.minBonusMultiplier);
            manyPlanes.Add(plane);
        }
        // The controller gets the many-planes list directly, not a container.
        SetField(controller, "manyPlanes", manyPlanes);

        GameObject gnomes = Child(powerups, "Gnomes");
        // One gnome, with _bonusCrystals set to 3.
        SetField(AddPowerup<GnomePowerup>(gnomes, "Gnome", 8, 120, 241), "_bonusCrystals", 3);
        SetField(controller, "_gnomePowerupsContainer", gnomes.transform);

        // A kite and a roe for each bonus they give, for a minute.
        string[] kiteBonuses = { "Tańsza rozbudowa budynków o 20%", "Tańsze surowce o 20%", "Podwójna siła kliknięć" };
        // Parallel to kiteBonuses: the loop runs to the descriptions' length and reads this array
        // at the same index, so both arrays must have the same length.
        float[] kiteFactors = { 0.8f, 0.8f, 2f };
        GameObject kites = Child(powerups, "Kites");
        for (int i = 0; i < kiteBonuses.Length; i++)
        {
            // The index is cast to the enum, so KitePowerupType values 0, 1 and 2 must match the
            // order of the entries. At i = 2 the kite is (KitePowerupType)2 with factor 2.
            KitePowerupType type = (KitePowerupType)i;
            // The object name uses the enum's name, for example "Kite " followed by the member's
            // name. A value with no member would show as its number.
            KitePowerup kite = AddPowerup<KitePowerup>(kites, "Kite " + type, 10, 90, 181);
            kite.kitePowerupType = type;
            kite.bonusDescription = kiteBonuses[i];
            kite.bonusFactor = kiteFactors[i];
            // Every kite bonus lasts 60.
            kite.duration = 60;
        }
        SetField(controller, "_kitePowerupsContainer", kites.transform);

        // Four roe bonuses, and they follow the same rules as the kites: the two arrays are read
        // at the same index, and roe i has type (RoePowerupType)i, so i = 2 gets factor 1.5.
        string[] roeBonuses = { "Szybsza produkcja samochodów o 20%", "Szybsza sprzedaż samochodów o 20%", "Droższe samochody o 50%", "Natychmiastowa sprzedaż samochodów" };
        float[] roeFactors = { 0.8f, 0.8f, 1.5f, 1f };
        GameObject roes = Child(powerups, "Roes");
        for (int i = 0; i < roeBonuses.Length; i++)
        {
            RoePowerupType type = (RoePowerupType)i;
            RoePowerup roe = AddPowerup<RoePowerup>(roes, "Roe " + type, 10, 90, 181);
            roe.roePowerupType = type;
            roe.bonusDescription = roeBonuses[i];
            roe.bonusFactor = roeFactors[i];
            roe.duration = 60;
        }
        SetField(controller, "_roePowerupsContainer", roes.transform);

        // Each call builds three points and passes the first point's parent to the controller, so
        // it needs at least one position.
        SetField(controller, "_gnomePositionsContainer", Points(Child(powerups, "Gnome positions"), new Vector2(-6f, -3f), new Vector2(-2f, -3.5f), new Vector2(3f, -3f))[0].parent);
        SetField(controller, "_kitePositionsContainer", Points(Child(powerups, "Kite positions"), new Vector2(-5f, 3f), new Vector2(0f, 3.5f), new Vector2(5f, 3f))[0].parent);
        SetField(controller, "_roePositionsContainer", Points(Child(powerups, "Roe positions"), new Vector2(-7f, -1f), new Vector2(0f, -4f), new Vector2(6f, -1f))[0].parent);

        // The running bonuses show their time left; a tap tells what they give.
        GameObject bonusesObject = Child(canvas, "Powerup bonuses");
        PowerupBonuses powerupBonuses = bonusesObject.AddComponent<PowerupBonuses>();
        powerupBonuses.panelsContainer = Child(panels, "Powerup info").transform;
        // The kite and roe bonus buttons both start hidden; their clicks open the matching
        // information panel.
        powerupBonuses.kitePanel = AddButton(bonusesObject, "Kite bonus", powerupBonuses.ShowKiteInformationPanel).gameObject;
        powerupBonuses.kitePanel.SetActive(false);
        // Both time-left labels are legacy UI Text components, found by name under their panel.
        powerupBonuses.kitePanelTimeLeft = Child(powerupBonuses.kitePanel, "Time left").GetComponent<Text>();
        powerupBonuses.roePanel = AddButton(bonusesObject, "Roe bonus", powerupBonuses.ShowRoeInformationPanel).gameObject;
        powerupBonuses.roePanel.SetActive(false);
        powerupBonuses.roePanelTimeLeft = Child(powerupBonuses.roePanel, "Time left").GetComponent<Text>();
    }

    /// <summary>
    /// Points in the world, children of the container, in the order given.
    /// </summary>
    static Transform[] Points(GameObject container, params Vector2[] positions)
    {
        // One point for each position, named by its index "0", "1" and so on, so the names follow
        // the order of the arguments.
        Transform[] points = new Transform[positions.Length];
        for (int i = 0; i < positions.Length; i++)
        {
            points[i] = Child(container, i.ToString()).transform;
            // A Vector2 becomes the world position with z set to 0.
            points[i].position = positions[i];
        }
        return points;
    }
}
