/*
 * Builds the game scene's menu layer in code rather than in the editor. RegisterMenuViews gives
 * Resources.Register one setup callback per panel path; each callback adds components to the
 * object it receives and fills its lists from children found with Child. Counts such as languages,
 * stands, workers and boxes are read inside the callbacks, so they are read from the singletons
 * when a callback runs, not when it is registered. BuildMenus creates the scene's manager objects
 * and attaches a panel component to each child of the canvas's "Panels" object. It then binds the
 * menu, top-bar and offer buttons to those panels, so the panels must exist before the buttons
 * that capture them. The helpers at the end build pay, store and plain buttons and set serialized
 * fields by reflection.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Production_line.OfflineIncome;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public static partial class GameScene
{
    /// <summary>
    /// Product ids of the crystal packs, in the order of the offer cards (BuyingCrystalsPanel maps
    /// a card to its amount by sibling index).
    /// </summary>
    static readonly string[] crystalPackProductIds = { "250crystals", "850crystals", "2000crystals", "5000crystals", "12000crystals", "35000crystals" };

    /// <summary>
    /// Scientists' figures at the lab; one more shows with each hired scientist.
    /// </summary>
    const int scientistFigures = 5;

    /// <summary>
    /// Only registers callbacks. Each callback's body runs when Resources invokes it for its path,
    /// so the singletons read inside must exist by then, not at registration.
    /// </summary>
    static void RegisterMenuViews()
    {
        // A row per perk; each line of its text is one effect with its number.
        Resources.Register("Panels/Human resources/Explanation of perks panel", panel =>
        {
            // Flat pairs of values: the even index names the row under "Mask/Content", and the
            // next index is the text for that row's "Information" child.
            string[] perks =
            {
                "Dokładny", "Dokładność do 20\nSzybkość do 10\nSiła do 10",
                "Szybki", "Dokładność do 10\nSzybkość do 20\nSiła do 10",
                "Silny", "Dokładność do 10\nSzybkość do 10\nSiła do 20",
                "Lojalny", "Dokładność do 10\nSzybkość do 10\nSiła do 10\nPensja nie rośnie po szkoleniu",
                "Emeryt", "Dokładność do 10\nSzybkość do 10\nSiła do 0",
                "Wybitny", "Dokładność do 20\nSzybkość do 20\nSiła do 20\nDostępne szkolenia: 5"
            };
            // Steps by two so that i lands on a row name and i + 1 on its text. With six perks the
            // array has 12 entries and the loop runs for i = 0, 2, …, 10.
            for (int i = 0; i < perks.Length; i += 2)
            {
                // The text component is added here rather than looked up, so the row's
                // "Information" child is expected to have none beforehand.
                Child(panel, "Mask/Content/" + perks[i] + "/Information").AddComponent<TextMeshProUGUI>().text = perks[i + 1];
            }
        });
        // The report can be sent once a description is written.
        Resources.Register("Panels/Settings/Report problem", panel => Child(panel, "Report problem").AddComponent<Button>().interactable = false);
        // The loop starts at 1 because the slots are named "Language 1", "Language 2" and so on;
        // with three languages it visits "Language 1" to "Language 3".
        Resources.Register("Panels/Settings/Panel container", panel =>
        {
            // One slot for each language, filled by position.
            for (int i = 1; i <= Singleton<Settings>.Instance.languages.Count; i++)
            {
                Child(panel, "Languages container/Language " + i);
            }
        });

        // Builds the staff overview: a pay button for training points plus one worker row per
        // stand and one for the maintenance person.
        Resources.Register("Panels/Human resources/All workers", panel =>
        {
            // Only the pay button is built here; the returned PayButton is not kept.
            AddPayButton(panel, "BuyTrainingPointsButton");
            // A container for each stand, in stand order, and the last for the maintenance person.
            for (int i = 1; i <= Singleton<ProductionController>.Instance.numberOfStands; i++)
            {
                WorkerContainer(Child(panel, "Mask/Content/Stand " + i));
            }
            // Stands are named from 1 to numberOfStands. The maintenance row comes after them and
            // is not counted in numberOfStands, so with 4 stands there are 5 rows.
            WorkerContainer(Child(panel, "Mask/Content/Maintenance person"));
        });

        // The animator is added before the worker slots. The count of slots comes from the
        // recruitment panel's own workers value.
        Resources.Register("Panels/Human resources/Recruitment Department", panel =>
        {
            panel.AddComponent<Animator>();
            for (int i = 1; i <= Singleton<RecruitmentDepartmentPanel>.Instance.workers; i++)
            {
                Child(panel, "Workers/Worker " + i);
            }
        });

        // Car ids here start at 0 and run to CarTable.Count - 1, so the first container is "Car
        // 0".
        Resources.Register("Panels/Production/All cars", panel =>
        {
            // A container for each car, in car id order.
            for (int id = 0; id < Car.CarTable.Count; id++)
            {
                Child(panel, "Mask/Content/Car " + id);
            }
        });

        Resources.Register("Panels/Scientists/Panel container", panel =>
        {
            // The two pay buttons are looked up by name under the panel, and only their Button is
            // stored in the UI.
            ScientistsPanelUI ui = panel.AddComponent<ScientistsPanelUI>();
            ui.hireScientist = AddPayButton(panel, "Hire scientist").Button;
            ui.reduceTime = AddPayButton(panel, "Reduce time").Button;
        });

        // Registers four row templates, for eras with 3, 4, 5 and 6 upgrades, which the quick
        // upgrades panel copies into "Mask/Content".
        Resources.Register("Panels/Quick upgrades/Panel container", panel =>
        {
            QuickUpgradePanelUI ui = panel.AddComponent<QuickUpgradePanelUI>();
            ui.eraContainersParent = Child(panel, "Mask/Content");
            ui.eraContainer3UpgradesPrefab = EraContainer(panel, 3);
            ui.eraContainer4UpgradesPrefab = EraContainer(panel, 4);
            ui.eraContainer5UpgradesPrefab = EraContainer(panel, 5);
            ui.eraContainer6UpgradesPrefab = EraContainer(panel, 6);
        });

        Resources.Register("Panels/Piggy bank/Panel container", panel =>
        {
            PiggyBankPanelUI ui = panel.AddComponent<PiggyBankPanelUI>();
            // Store buttons carry the product id they buy; the piggy bank uses "piggybank".
            ui.buy = AddIAPButton(panel, "Buy", "piggybank");
        });

        // Builds one BoxUI per possible box. Each BoxUI stores its box image, its time background
        // and its hour text.
        Resources.Register("Panels/Raw materials/Panel container", panel =>
        {
            RawMaterialsPanelUI ui = panel.AddComponent<RawMaterialsPanelUI>();
            ui.boxes = new List<BoxUI>();
            // Boxes are numbered from 1 to RawMaterials.maxBoxes, the same count the offline
            // income panel uses for its own boxes.
            for (int i = 1; i <= RawMaterials.maxBoxes; i++)
            {
                BoxUI box = Child(panel, "Boxes/Box " + i).AddComponent<BoxUI>();
                box.box = Child(box.gameObject, "Box").GetComponent<Image>();
                box.timeBackground = Child(box.gameObject, "Time background");
                box.hourText = Child(box.gameObject, "Hour text");
                // A new player owns the first box only.
                box.box.gameObject.SetActive(i == 1);
                box.timeBackground.SetActive(i == 1);
                box.hourText.SetActive(i == 1);
                ui.boxes.Add(box);
            }
            // The second box is bought with in-game currency through a pay button, while all boxes
            // together are bought through the store with the "allboxes" product.
            ui.buySecondBoxButton = AddPayButton(panel, "Buy second box").Button;
            ui.buyAllBoxesButton = AddIAPButton(panel, "Buy all boxes", "allboxes");
            // The store offer for all boxes starts hidden.
            ui.buyAllBoxesButton.gameObject.SetActive(false);
        });

        Resources.Register("Panels/Buying crystals/Panel container", panel =>
        {
            BuyingCrystalsPanelUI ui = panel.AddComponent<BuyingCrystalsPanelUI>();
            // The ad offer is filled from objects that are already there: its amount text and its
            // Buy button are looked up, not added.
            ui.adOffer = new CrystalsOfferUI
            {
                amountOfCrystals = Child(panel, "Ad offer/Amount of crystals").GetComponent<TextMeshProUGUI>(),
                buy = Child(panel, "Ad offer/Buy").GetComponent<Button>()
            };
            ui.adOfferWaitTime = Child(panel, "Ad offer/Wait time").GetComponent<TextMeshProUGUI>();
            // The wait time text starts hidden.
            ui.adOfferWaitTime.gameObject.SetActive(false);
            // Offer cards are numbered from 1 and product ids from 0, so "Offer 1" gets
            // "250crystals" and "Offer 6" gets "35000crystals". Adding a pack means adding both a
            // card and an id at the same position.
            for (int i = 0; i < crystalPackProductIds.Length; i++)
            {
                AddIAPButton(Child(panel, "Offers container/Offer " + (i + 1)), "Buy", crystalPackProductIds[i]);
            }
            // The error message starts hidden.
            Child(panel, "Error message").SetActive(false);
        });

        Resources.Register("Panels/Great offer/Panel container", panel =>
        {
            // Both price labels are legacy UI Text components, and both are set to the same fixed
            // string.
            GreatOfferPanelUI ui = panel.AddComponent<GreatOfferPanelUI>();
            // The store prices of the two offers bundled here.
            ui.priceCrystals = Child(panel, "Price crystals").GetComponent<Text>();
            ui.priceCrystals.text = "10,00 zł";
            ui.priceBoxes = Child(panel, "Price boxes").GetComponent<Text>();
            ui.priceBoxes.text = "10,00 zł";
            // The bundle is bought through the store with the "greatoffer" product.
            ui.buy = AddIAPButton(panel, "Buy", "greatoffer");
        });

        Resources.Register("Panels/Express line/Panel container", panel => panel.AddComponent<ExpressLinePanelUI>());
    }

    /// <summary>
    /// Must run before BuildRewards, which finds the Menu built here under the same canvas.
    /// AddComponent on a new, active GameObject runs the component's Awake and OnEnable
    /// immediately, so these managers start in the order they are listed.
    /// </summary>
    static void BuildMenus(GameObject canvas)
    {
        // They take the loaded save in OnEnable, before any other part of the scene starts.
        new GameObject("Player").AddComponent<Player>();
        new GameObject("ApiManager").AddComponent<ApiManager>();
        new GameObject("PanelManager").AddComponent<PanelManager>();
        new GameObject("PanelAnimation").AddComponent<PanelAnimation>();
        // Sounds outlives the scene, so a later load of the scene keeps the first one.
        if (UnityEngine.Object.FindObjectOfType<Sounds>() == null)
        {
            new GameObject("Sounds").AddComponent<Sounds>();
        }
        new GameObject("AppearanceOfText").AddComponent<AppearanceOfText>();
        new GameObject("Flags").AddComponent<Flags>();
        new GameObject("Settings").AddComponent<Settings>();
        new GameObject("HumanResources").AddComponent<HumanResources>();
        // Built after the managers and before the panels, so the QuickUpgrades object exists
        // before the quick upgrades panel is attached.
        BuildQuickUpgrades();

        // The containers the panels are shown in.
        GameObject panels = Child(canvas, "Panels");
        Child(panels, "Loading").AddComponent<Loading>();
        Child(panels, "No internet connection").AddComponent<NoInternetConnection>();
        Child(panels, "Problem with server").AddComponent<ProblemWithServer>();
        Child(panels, "Congratulations").AddComponent<Congratulations>();
        Child(panels, "Map").AddComponent<MapPanel>();
        // The components that buttons further down bind to are kept in locals; every other panel
        // component is only attached.
        SettingsPanel settingsPanel = Child(panels, "Settings").AddComponent<SettingsPanel>();
        Child(panels, "Leaving game").AddComponent<LeavingGame>();
        Child(panels, "Report problem").AddComponent<ReportProblem>();
        Child(panels, "Report problem result").AddComponent<ReportProblemResultPanel>();
        Child(panels, "All workers").AddComponent<AllWorkersPanel>();
        Child(panels, "Recruitment department").AddComponent<RecruitmentDepartmentPanel>();
        Child(panels, "Dismiss").AddComponent<DismissPanel>();
        Child(panels, "Training").AddComponent<TrainingPanel>();
        Child(panels, "Explanation of perks").AddComponent<ExplanationOfPerksPanel>();
        Child(panels, "Production").AddComponent<ProductionPanel>();
        Child(panels, "Scientists").AddComponent<ScientistsPanel>();
        QuickUpgradesPanel quickUpgradesPanel = Child(panels, "Quick upgrades").AddComponent<QuickUpgradesPanel>();
        Child(panels, "Piggy bank").AddComponent<PiggyBankPanel>();
        Child(panels, "Raw materials").AddComponent<RawMaterials>();
        BuyingCrystalsPanel buyingCrystalsPanel = Child(panels, "Buying crystals").AddComponent<BuyingCrystalsPanel>();
        GreatOfferPanel greatOfferPanel = Child(panels, "Great offer").AddComponent<GreatOfferPanel>();
        ExpressLinePanel expressLinePanel = Child(panels, "Express line").AddComponent<ExpressLinePanel>();

        GameObject menuObject = Child(canvas, "Menu");
        Menu menu = menuObject.AddComponent<Menu>();
        menu.leftMenu = Child(menuObject, "Left menu");
        menu.rightMenu = Child(menuObject, "Right menu");
        // Seven left-menu buttons. The ones given null keep whatever listeners their Button
        // already has, and get none from here.
        menu.leftMenuButtons = new List<Button>
        {
            AddButton(menu.leftMenu, "Human resources button", menu.HumanResourcesButton),
            AddButton(menu.leftMenu, "Production button", menu.ProductionButton),
            AddButton(menu.leftMenu, "Quick upgrades button", () => quickUpgradesPanel.ShowPanel(true)),
            AddButton(menu.leftMenu, "Raw materials button", menu.RawMaterialsButton),
            AddButton(menu.leftMenu, "Bonuses button", menu.BonusesButton),
            AddButton(menu.leftMenu, "Map button", menu.MapButton),
            AddButton(menu.leftMenu, "Company button", null)
        };
        // Seven right-menu buttons. The list order is the order BuildRewards copies into the
        // tutorial's disabled buttons.
        menu.rightMenuButtons = new List<Button>
        {
            AddButton(menu.rightMenu, "Tasks button", menu.TasksButton),
            AddButton(menu.rightMenu, "Achievements button", menu.AchievementsButton),
            AddButton(menu.rightMenu, "Daily login button", menu.DailyLoginButton),
            AddButton(menu.rightMenu, "Mailbox button", menu.MailboxButton),
            AddButton(menu.rightMenu, "Settings button", settingsPanel.ShowPanel),
            AddButton(menu.rightMenu, "Ranking button", null),
            AddButton(menu.rightMenu, "Fans duel button", null)
        };
        // The hidden and visible left-menu buttons both call MoveLeftPanel. Only the visible one
        // starts active, so at any time one of the pair shows.
        menu.leftMenuHiddenButton = AddButton(menuObject, "Left menu hidden button", menu.MoveLeftPanel).gameObject;
        menu.leftMenuHiddenButton.SetActive(false);
        menu.leftMenuVisibleButton = AddButton(menuObject, "Left menu visible button", menu.MoveLeftPanel).gameObject;
        // Shown only on screens where the menus start hidden.
        menu.rightMenuButton = AddButton(menuObject, "Right menu button", menu.MoveRightPanel).gameObject;
        menu.rightMenuButton.SetActive(false);

        GameObject topBarObject = Child(canvas, "Top bar");
        TopBar topBar = topBarObject.AddComponent<TopBar>();
        AddButton(topBarObject, "Crystals container/Buy button image", buyingCrystalsPanel.Show);
        // The "City" child has to hold both a Button and a TextMeshProUGUI: the click opens the
        // prestige panel, and the text component is stored as the prestige label.
        topBar.prestige = AddButton(topBarObject, "City", () => Singleton<Prestige>.Instance.ShowStatePanel(true)).GetComponent<TextMeshProUGUI>();
        topBar.newAreaIsAvailable = AddButton(topBarObject, "New area is available", () => Singleton<Prestige>.Instance.CloseNewAreaIsAvailableMessage());
        // The message that a new area is available starts hidden.
        topBar.newAreaIsAvailable.gameObject.SetActive(false);

        // Two listeners are added to the same button. UnityEvent calls runtime listeners in the
        // order they were added, so FreeCrystalsButtonWasPressed runs before FreeCrystals.
        Button freeCrystals = AddButton(topBarObject, "Free crystals button", buyingCrystalsPanel.FreeCrystalsButtonWasPressed);
        freeCrystals.onClick.AddListener(buyingCrystalsPanel.FreeCrystals);
        // The panel's fields are set by reflection, so the field names must match the ones
        // declared on BuyingCrystalsPanel or one of its base classes.
        SetField(buyingCrystalsPanel, "freeCrystals", freeCrystals);
        SetField(buyingCrystalsPanel, "freeCrystalsText", Child(freeCrystals.gameObject, "Text").GetComponent<TextMeshProUGUI>());

        GameObject freeCrystalsBoxObject = Child(canvas, "Free crystals box");
        FreeCrystalsBox freeCrystalsBox = freeCrystalsBoxObject.AddComponent<FreeCrystalsBox>();
        // The box's own button calls its Collect method.
        SetField(freeCrystalsBox, "button", AddButton(freeCrystalsBoxObject, "Box", freeCrystalsBox.Collect));

        GameObject greatOfferObject = Child(canvas, "Great offer");
        GreatOffer greatOffer = greatOfferObject.AddComponent<GreatOffer>();
        // The great offer's button opens the great offer panel.
        SetField(greatOffer, "panelButton", AddButton(greatOfferObject, "Button", greatOfferPanel.ShowPanel));

        GameObject expressLineObject = Child(canvas, "Express line");
        ExpressLine expressLine = expressLineObject.AddComponent<ExpressLine>();
        // The express line stores the button's GameObject, not the Button itself.
        SetField(expressLine, "button", AddButton(expressLineObject, "Button", expressLinePanel.ShowPanel).gameObject);
        GameObject counter = Child(expressLineObject, "Counter");
        // The countdown starts hidden; its "Time left" text is found under it.
        counter.SetActive(false);
        SetField(expressLine, "counter", counter);
        SetField(expressLine, "timeLeftText", Child(counter, "Time left").GetComponent<TextMeshProUGUI>());

        GameObject offersObject = Child(canvas, "Our new games offer");
        OurNewGamesOffer offers = offersObject.AddComponent<OurNewGamesOffer>();
        // Two Android offers and no iOS offers. Each offer gets the id "newGame1" or "newGame2"
        // from its 1-based position.
        NewGameOffer[] androidOffers = new NewGameOffer[2];
        for (int i = 0; i < androidOffers.Length; i++)
        {
            GameObject offerObject = Child(offersObject, "Offer " + (i + 1));
            androidOffers[i] = offerObject.AddComponent<NewGameOffer>();
            androidOffers[i].offerID = "newGame" + (i + 1);
            androidOffers[i].offerHyperLink = "https://play.google.com/store/apps";
            // The offer object must already carry a Button, because GetComponent is used here
            // rather than AddComponent.
            offerObject.GetComponent<Button>().onClick.AddListener(androidOffers[i].ClickOnOffer);
            // Each offer shows when its day comes.
            offerObject.SetActive(false);
        }
        SetField(offers, "androidOffers", androidOffers);
        SetField(offers, "iosOffers", new NewGameOffer[0]);
    }

    /// <summary>
    /// The research upgrades: an icon for each type, and the crystal that flies to the piggy bank.
    /// </summary>
    static void BuildQuickUpgrades()
    {
        // The crystal template is hidden and given to QuickUpgrades as a prefab for its currency
        // animation.
        QuickUpgrades quickUpgrades = new GameObject("QuickUpgrades").AddComponent<QuickUpgrades>();
        GameObject crystal = Child(quickUpgrades.gameObject, "Crystal");
        crystal.SetActive(false);
        SetField(quickUpgrades, "_currencyAnimationImagePrefab", crystal.AddComponent<CurrencyAnimationImage>());
        quickUpgrades.upgradeSprites = new List<UpgradeSprite>();
        // Adds one entry per QuickUpgradeType value, in the ascending order Enum.GetValues
        // returns. Only each entry's upgrade field is set here.
        foreach (QuickUpgradeType type in Enum.GetValues(typeof(QuickUpgradeType)))
        {
            quickUpgrades.upgradeSprites.Add(new UpgradeSprite { upgrade = type });
        }
    }

    /// <summary>
    /// The lab: the scientists' figures and a model for each car to research (car ids from 1).
    /// </summary>
    static void BuildScientists()
    {
        GameObject lab = new GameObject("Scientists");
        Scientists scientists = lab.AddComponent<Scientists>();
        List<GameObject> figures = new List<GameObject>();
        // Five figures, named "Scientist 1" to "Scientist 5". This list is stored in the field
        // named "cars".
        for (int i = 1; i <= scientistFigures; i++)
        {
            figures.Add(Child(lab, "Scientist " + i));
        }
        List<GameObject> developedCars = new List<GameObject>();
        // Starts at id 1, so a CarTable with 4 entries gives hidden models "Car 1" to "Car 3",
        // which are stored in "developedCar".
        for (int id = 1; id < Car.CarTable.Count; id++)
        {
            GameObject car = Child(lab, "Car " + id);
            car.SetActive(false);
            developedCars.Add(car);
        }
        SetField(scientists, "cars", figures);
        SetField(scientists, "developedCar", developedCars);
    }

    /// <summary>
    /// A worker's row in the staff panel; the employed part shows once a worker is hired.
    /// </summary>
    static void WorkerContainer(GameObject container)
    {
        Child(container, "No worker");
        // A worker's row starts with the employed part hidden.
        Child(container, "Worker employed").SetActive(false);
    }

    /// <summary>
    /// An era's row of quick upgrades, a template the panel copies.
    /// </summary>
    static GameObject EraContainer(GameObject panel, int upgrades)
    {
        // The name is built from the count, so 4 gives "Era container 4 upgrades" with children
        // "Upgrade 1" to "Upgrade 4".
        GameObject container = Child(panel, "Era container " + upgrades + " upgrades");
        EraContainerUI era = container.AddComponent<EraContainerUI>();
        era.upgrades = new List<QuickUpgradeUI>();
        for (int i = 1; i <= upgrades; i++)
        {
            QuickUpgradeUI upgrade = Child(container, "Upgrade " + i).AddComponent<QuickUpgradeUI>();
            // Each upgrade's Buy button is a pay button, and only its Button is kept.
            upgrade.buy = AddPayButton(upgrade.gameObject, "Buy").Button;
            era.upgrades.Add(upgrade);
        }
        // Returns the row's GameObject, which the caller stores as a template for the panel to
        // copy.
        return container;
    }

    /// <summary>
    /// A button that charges money or crystals, with its price in a "Text" child.
    /// </summary>
    internal static PayButton AddPayButton(GameObject parent, string name)
    {
        GameObject button = Child(parent, name);
        Child(button, "Text").GetComponent<TextMeshProUGUI>();
        // The PayButton is added to the named child, and that component is returned.
        return button.AddComponent<PayButton>();
    }

    /// <summary>
    /// A button that buys a store product.
    /// </summary>
    internal static IAPButton AddIAPButton(GameObject parent, string name, string productId)
    {
        IAPButton button = Child(parent, name).AddComponent<IAPButton>();
        // The product id is set right after the component is added.
        button.productId = productId;
        return button;
    }

    /// <summary>
    /// A button with the handler the scene binds to it (none if null).
    /// </summary>
    internal static Button AddButton(GameObject parent, string name, UnityAction onClick)
    {
        // The child must already have a Button. The button is returned even when no handler is
        // added.
        Button button = Child(parent, name).GetComponent<Button>();
        if (onClick != null)
        {
            button.onClick.AddListener(onClick);
        }
        return button;
    }

    /// <summary>
    /// Sets a serialized field the inspector would set, private ones too (also a base class's).
    /// </summary>
    internal static void SetField(object target, string field, object value)
    {
        // Walks from the runtime type up through its base types. GetField on a derived type does
        // not return a base class's private fields even with NonPublic, so each level is searched
        // on its own.
        for (Type type = target.GetType(); type != null; type = type.BaseType)
        {
            // DeclaredOnly limits each lookup to the fields of that one type. If a subclass
            // declares a field with the same name as a base-class field, the subclass's field is
            // the one set.
            System.Reflection.FieldInfo info = type.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
            if (info != null)
            {
                // SetValue needs a value the field's type can accept; for example, a boxed int
                // fits an int field.
                info.SetValue(target, value);
                return;
            }
        }
        // Reached only when no type in the chain declares the field, so a misspelled name fails
        // here rather than being ignored.
        throw new MissingFieldException(target.GetType().Name, field);
    }
}
