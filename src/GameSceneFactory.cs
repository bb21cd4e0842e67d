/*
 * Builds the factory half of the Game scene in code. It makes the pooled animation objects, the
 * stand and building panels, the storehouse and its raw materials, the parking roads and car, the
 * line controllers, the five stands, the car-body line and the maintenance paths. Each object gets
 * its components and is wired to the others through direct field assignments and button listeners.
 * The stands, the body's route and the maintenance paths line up only because they all read
 * positions from lineWaypoints through lineIndexOfStand.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class GameScene
{
    /// <summary>
    /// The factory's views (timer, building animations, parking graphics, stand panels) hold only
    /// engine parts, so the blanks serve for them.
    /// </summary>
    static void RegisterFactoryViews()
    {
    }

    /// <summary>
    /// The production line and its world. Objects are made in the order their Start needs each
    /// other: storehouse and raw materials before the car prices, the parking before the line, the
    /// stands before the car bodies.
    /// </summary>
    static void BuildFactory(GameObject canvas)
    {
        // Adds a new Button on each call, so an object is wired through it only once.
        void OnClick(GameObject button, UnityEngine.Events.UnityAction action)
        {
            button.AddComponent<Button>().onClick.AddListener(action);
        }
        // A progress bar of a stand or the storehouse, shown only while work goes on.
        StandAndStorehouseProgressbar Progressbar(GameObject owner)
        {
            var progressbar = Child(owner, "Progressbar").AddComponent<StandAndStorehouseProgressbar>();
            // Hidden until the owner turns it on for work in progress.
            progressbar.gameObject.SetActive(false);
            return progressbar;
        }

        // Pooled copies of the payment text and the currency icon go under these canvases; the
        // rain of money keeps its own canvas across scene loads.
        new GameObject("Canvas below UI");
        new GameObject("Canvas above UI");
        // The rain-of-money canvas is made and found here but never stored; RainOfMoneyAnimation
        // sits on its child.
        Child(new GameObject("Rain of money canvas"), "Rain of money").AddComponent<RainOfMoneyAnimation>();

        var paymentAnimation = new GameObject("PaymentAnimation").AddComponent<PaymentAnimation>();
        var paymentPrefab = Child(paymentAnimation.gameObject, "Payment");
        Child(paymentPrefab, "Text").AddComponent<TMPro.TextMeshProUGUI>();
        // The payment prefab stays inactive; only its pooled copies are shown.
        paymentPrefab.SetActive(false);
        SetField(paymentAnimation, "_paymentAnimationPrefab", paymentPrefab.AddComponent<PaymentAnimationPooledObject>());

        var earnings = new GameObject("EarningsAnimatorManager").AddComponent<EarningsAnimatorManager>();
        var currencyImage = Child(earnings.gameObject, "Currency");
        currencyImage.SetActive(false);
        SetField(earnings, "_currencyAnimationImagePrefab", currencyImage.AddComponent<CurrencyAnimationImage>());
        // Money and crystals get different settings: money uses 100 per step with at most 8
        // images, crystals 1 per step with at most 6.
        SetField(earnings, "_currencyAnimDataList", new List<CurrencyAnimData>
        {
            new CurrencyAnimData { typeOfAnimation = CurrencyAnimType.Money, animationDestination = Child(earnings.gameObject, "Money destination").transform, currencyPerStep = 100, maxCurrencyImages = 8 },
            new CurrencyAnimData { typeOfAnimation = CurrencyAnimType.Crystals, animationDestination = Child(earnings.gameObject, "Crystals destination").transform, currencyPerStep = 1, maxCurrencyImages = 6 }
        });

        Child(canvas, "Combo").AddComponent<Combo>();
        // Both panels are made before the buttons below, whose listeners reference them.
        var standPanel = Child(canvas, "Panels/Build or upgrade stand").AddComponent<BuildOrUpgradeStandPanel>();
        var buildingPanel = Child(canvas, "Panels/Upgrade parking or storehouse").AddComponent<UpgradeParkingOrStorehouse>();

        var factory = new GameObject("Factory");

        // Storehouse, with one raw material per stand: their prices make the cars' prices.
        var storehouse = Child(factory, "Storehouse").AddComponent<Storehouse>();
        // Left of the line's first waypoint at (-8, 2), where car bodies start.
        storehouse.transform.position = new Vector3(-9f, 2f, 0f);
        var storehouseAppearance = storehouse.gameObject.AddComponent<StorehouseAppearance>();
        storehouse.appearance = storehouseAppearance;
        storehouseAppearance.storehouse = storehouse;
        storehouseAppearance.storehouseProgressbar = Progressbar(storehouse.gameObject);
        storehouseAppearance.positions = new List<GameObject> { Child(storehouse.gameObject, "20"), Child(storehouse.gameObject, "35"), Child(storehouse.gameObject, "48") };
        OnClick(storehouseAppearance.upgradeButton = Child(storehouse.gameObject, "upgradeButton"), buildingPanel.ShowUpgradeStorehousePanel);
        int[] rawMaterialPrices = { 10, 15, 20, 25, 30 };
        for (int number = 1; number <= 5; number++)
        {
            var rawMaterial = Child(storehouse.gameObject, "Raw material " + number).AddComponent<RawMaterial>();
            rawMaterial.number = number;
            // Raw material n gets the (n-1)th price; for example, material 3 costs 20.
            rawMaterial.price = rawMaterialPrices[number - 1];
        }

        new GameObject("Production").AddComponent<Production>();

        // Parking: the roads the cars drive along, by the ids RoutesTracer names.
        new GameObject("RoutesTracer").AddComponent<RoutesTracer>();
        var parking = Child(factory, "Parking").AddComponent<Parking>();
        var driver = parking.gameObject.AddComponent<ParkingDriver>();
        driver.waypoints = new List<Waypoint>();
        driver.parkingSpots = new List<Waypoint>();
        var roads = Child(parking.gameObject, "Waypoints");
        // Each waypoint records how many children its parent has at that moment as sortingIndex.
        // It is flagged as a parking spot only when the list passed in is driver.parkingSpots; a
        // null list adds it to neither list.
        Waypoint AddWaypoint(GameObject parent, string id, float x, float y, List<Waypoint> list)
        {
            var waypoint = Child(parent, id).AddComponent<Waypoint>();
            waypoint.id = id;
            waypoint.transform.position = new Vector3(x, y, 0f);
            waypoint.sortingIndex = parent.transform.childCount;
            waypoint.isParkingSpot = list == driver.parkingSpots;
            list?.Add(waypoint);
            return waypoint;
        }
        // At (6, -2), the same point as the line's last waypoint, so finished cars leave the line
        // where the roads begin.
        var init = AddWaypoint(roads, "init", 6f, -2f, driver.waypoints);
        AddWaypoint(roads, "pass", 7f, -2f, driver.waypoints);
        AddWaypoint(roads, "entrance", 8f, -2f, driver.waypoints);
        AddWaypoint(roads, "waypoint00", 8.5f, -1f, driver.waypoints);
        AddWaypoint(roads, "waypoint19", 8.5f, 0f, driver.waypoints);
        AddWaypoint(roads, "waypoint20", 8.5f, 1f, driver.waypoints);
        // Lane one: waypoints 1 to 10, spots 1 to 10 above them and 11 to 18 below waypoints 2 to 9.
        for (int i = 1; i <= 10; i++)
        {
            // For example, waypoint01 sits at x 9.6 with parkingSpot01 above it at y 1.8, and
            // waypoint10 sits at x 15.
            AddWaypoint(roads, "waypoint" + i.ToString("00"), 9f + 0.6f * i, 1f, driver.waypoints);
            AddWaypoint(roads, "parkingSpot" + i.ToString("00"), 9f + 0.6f * i, 1.8f, driver.parkingSpots);
        }
        for (int spot = 11; spot <= 18; spot++)
        {
            // Spot 11 lands at x 10.2 under waypoint02, and spot 18 at x 14.4 under waypoint09.
            AddWaypoint(roads, "parkingSpot" + spot, 9f + 0.6f * (spot - 9), 0.2f, driver.parkingSpots);
        }
        // Lane two: waypoints 11 to 18, spots 19 to 26 above them and 27 to 34 below.
        for (int i = 11; i <= 18; i++)
        {
            // Waypoint11 sits at x 9.6 and waypoint18 at x 13.8, on y -1.5.
            AddWaypoint(roads, "waypoint" + i, 9f + 0.6f * (i - 10), -1.5f, driver.waypoints);
        }
        for (int spot = 19; spot <= 34; spot++)
        {
            // Spot 19 lands at (9.6, -0.7) and spot 26 at (13.8, -0.7) above lane two; spot 27
            // restarts at (9.6, -2.3) and spot 34 ends at (13.8, -2.3) below it.
            AddWaypoint(roads, "parkingSpot" + spot, 9f + 0.6f * (spot - (spot <= 26 ? 18 : 26)), spot <= 26 ? -0.7f : -2.3f, driver.parkingSpots);
        }
        AddWaypoint(roads, "waypoint21", 16f, 1f, driver.waypoints);
        AddWaypoint(roads, "waypoint22", 16f, -1.5f, driver.waypoints);
        AddWaypoint(roads, "waypoint23", 16f, -3f, driver.waypoints);
        AddWaypoint(roads, "exit", 15f, -4f, driver.waypoints);
        AddWaypoint(roads, "halfway_exit", 11f, -4f, driver.waypoints);
        // Kept only in awayWaypoint, outside both lists, so it is neither a road nor a spot.
        driver.awayWaypoint = AddWaypoint(roads, "away", 7f, -4f, null);
        // In the spot list like the others, and also flagged as underground.
        driver.undergroundParkingSpot = AddWaypoint(roads, "underground", 4f, -6f, driver.parkingSpots);
        driver.undergroundParkingSpot.isUndergroundParkingSpot = true;
        // The turns down to the underground parking look different by parking level; only the
        // active set is driven along.
        string[] turnIds = { "underground_turn_1", "underground_turn_2", "underground_turn_2_0", "underground_turn_2_1", "underground_turn_2_2", "underground_turn_3", "underground_turn_4", "underground_turn_5", "underground_turn_5_1", "underground_turn_6", "underground_turn_7" };
        var undergroundTurns = new List<GameObject>();
        // Each of the five sets gets all eleven turn ids, from (6, -2.5) down to (3, -5.5). Every
        // copy goes into driver.waypoints, so that list holds five waypoints per turn id; each set
        // starts inactive.
        foreach (string turns in new[] { "Underground turns level smaller than 9", "Underground turns level 9", "Underground turns level 10", "Underground turns level smaller than 18", "Underground turns level bigger than 18" })
        {
            var container = Child(parking.gameObject, turns);
            for (int i = 0; i < turnIds.Length; i++)
            {
                AddWaypoint(container, turnIds[i], 6f - 0.3f * i, -2.5f - 0.3f * i, driver.waypoints);
            }
            container.SetActive(false);
            undergroundTurns.Add(container);
        }
        // The indexes follow the order of the names in the loop above, so the two must change
        // together.
        parking.undergroundTurnsLevelSmallerThan9 = undergroundTurns[0];
        parking.undergroundTurnsLevel9 = undergroundTurns[1];
        parking.undergroundTurnsLevel10 = undergroundTurns[2];
        parking.undergroundTurnsLevelSmallerThan18 = undergroundTurns[3];
        parking.undergroundTurnsLevelBiggerThan18 = undergroundTurns[4];
        parking.parkingCars = new List<ParkingCar>();
        parking.carsContainer = Child(parking.gameObject, "Cars");
        // The car every new one is copied from waits at the start of the roads.
        var car = Child(parking.gameObject, "Car").AddComponent<ParkingCar>();
        // The prefab starts at init, and copies made from it inherit that source waypoint.
        car.transform.position = init.transform.position;
        car.sourceWaypoint = init;
        parking.carPrefab = car.gameObject;
        var parkingAppearance = parking.gameObject.AddComponent<ParkingAppearance>();
        parking.appearance = parkingAppearance;
        parkingAppearance.parking = parking;
        parkingAppearance.carsContainer = parking.carsContainer;
        var parkingProgressbar = Child(parking.gameObject, "Parking progressbar").AddComponent<ParkingProgressbar>();
        parkingProgressbar.gameObject.SetActive(false);
        parkingAppearance.parkingProgressbar = parkingProgressbar;
        // Opens the parking upgrade on the same panel that the storehouse button uses.
        OnClick(parkingAppearance.upgradeButton = Child(parking.gameObject, "upgradeButton"), buildingPanel.ShowUpgradeParkingPanel);

        var productionController = new GameObject("ProductionController").AddComponent<ProductionController>();
        // Quality control is the line's turn point 8 in the stand comment above; this object only
        // holds the reference.
        productionController.qualityControl = Child(factory, "Quality control");

        new GameObject("QualityControlStand").AddComponent<QualityControlStand>();
        new GameObject("CarSeller").AddComponent<CarSeller>();

        // The five stands: frame, suspension, engine, upholstery, body. The line's waypoints run
        // from the storehouse through the stands (1, 3, 4, 5, 7), its turns (2, 6) and quality
        // control (8) to the parking (9).
        Vector2[] lineWaypoints = { new Vector2(-8f, 2f), new Vector2(-6f, 2f), new Vector2(-4f, 2f), new Vector2(-4f, 0f), new Vector2(-2f, 0f), new Vector2(0f, 0f), new Vector2(2f, 0f), new Vector2(2f, -2f), new Vector2(4f, -2f), new Vector2(6f, -2f) };
        string[] names = { "rama", "zawieszenie", "silnik", "tapicerka", "karoseria" };
        string[] descriptions =
        {
            "Tutaj spawana jest rama pojazdu, na której powstaje cała reszta.",
            "Tutaj do ramy montowane jest zawieszenie wraz z kołami.",
            "Tutaj montowany jest silnik i układ napędowy.",
            "Tutaj powstaje wnętrze pojazdu: fotele i tapicerka.",
            "Tutaj zakładana i lakierowana jest karoseria."
        };
        string[] workerAnimations = { "frame", "suspension", "engine", "upholstery", "body" };
        // These arrays are read at number - 1. For example, stand 3 gets "silnik", 900 seconds, a
        // price of 50000 and lineWaypoints[4], (-2, 0).
        float[] buildingTimes = { 60f, 300f, 900f, 1800f, 3600f };
        int[] buildingPrices = { 5000, 15000, 50000, 150000, 400000 };
        int[] lineIndexOfStand = { 1, 3, 4, 5, 7 };
        for (int number = 1; number <= 5; number++)
        {
            var standObject = Child(factory, "Stand " + number);
            standObject.transform.position = lineWaypoints[lineIndexOfStand[number - 1]];
            var stand = standObject.AddComponent<Stand>();
            stand.number = number;
            stand.standName = names[number - 1];
            stand.description = descriptions[number - 1];
            stand.buildingTimeInSeconds = buildingTimes[number - 1];
            stand.buildingPrice = buildingPrices[number - 1];
            stand.durabilityMinAddedAfterUpgrade = 5;
            stand.clicksToRepair = 10;
            // The same repair and upgrade constants for every stand.
            stand.accuracyAddedAfterUpgrade = 3;
            var appearance = standObject.AddComponent<StandAppearance>();
            stand.appearance = appearance;
            appearance.stand = stand;
            appearance.minRange = 0f;
            appearance.maxRange = 1f;
            appearance.progressbar = Progressbar(standObject);
            appearance.lampPositions = new List<GameObject>();
            for (int i = 0; i < 5; i++)
            {
                // Five lamp points per stand, found under the names "0" to "4" in "Lamp
                // positions".
                appearance.lampPositions.Add(Child(Child(standObject, "Lamp positions"), i.ToString()));
            }
            var workerAnimation = Child(standObject, "Worker").AddComponent<WorkerAnimation>();
            workerAnimation.animationName = workerAnimations[number - 1];
            // Stands 2 and 4 face the other way.
            workerAnimation.flipX = number % 2 == 0;
            appearance.workerAnimation = workerAnimation;
            var quickButtons = Child(standObject, "Quick buttons").AddComponent<QuickButtons>();
            quickButtons.stand = stand;
            // Hidden until the stand shows them.
            quickButtons.gameObject.SetActive(false);
            appearance.quickButtons = quickButtons;
            // The stand variable is declared inside the loop, so each lambda captures its own
            // stand, not the last one.
            OnClick(appearance.createStandButton = Child(standObject, "createStandButton"), () => standPanel.ShowBuildPanel(stand));
            OnClick(appearance.upgradeButton = Child(standObject, "upgradeButton"), () => standPanel.ShowUpgradePanel(stand));
            OnClick(appearance.repairButton = Child(standObject, "repairButton"), stand.Repair);
            // The stand works on a press; the press is held until it is let go.
            appearance.workButton = Child(standObject, "workButton");
            var press = new EventTrigger.Entry { eventID = EventTriggerType.PointerDown };
            press.callback.AddListener(data => stand.OnTap(true));
            // On a press, OnTap(true) runs before TapByPlayer, in the order the listeners were
            // added.
            press.callback.AddListener(data => stand.TapByPlayer());
            var release = new EventTrigger.Entry { eventID = EventTriggerType.PointerUp };
            release.callback.AddListener(data => stand.OnTap(false));
            var trigger = appearance.workButton.AddComponent<EventTrigger>();
            trigger.triggers.Add(press);
            trigger.triggers.Add(release);
        }

        // The car bodies come after the stands: a body restored from the save goes to its stand.
        var subassemblies = new GameObject("Subassemblies").AddComponent<Subassemblies>();
        subassemblies.subassembliesContainer = Child(factory, "Car bodies").transform;
        var line = Child(factory, "Line");
        var body = Child(subassemblies.gameObject, "Car body").AddComponent<Subassembly>();
        body.waypoints = new List<Transform>();
        for (int i = 0; i < lineWaypoints.Length; i++)
        {
            var waypoint = Child(line, "Waypoint " + i).transform;
            waypoint.position = lineWaypoints[i];
            // The body follows all ten line points in order, from the storehouse side to the
            // parking entrance.
            body.waypoints.Add(waypoint);
        }
        body.transform.position = lineWaypoints[0];
        // Six empty sprite slots that pair by index with the six flip flags below; the four
        // skipped-stand slots are empty too.
        body.spritesFullCarUpgrade = new List<Sprite>(new Sprite[6]);
        body.flipXFullCarUpgrade = new List<bool> { false, true, false, false, false, true };
        body.spritesWhenStandWasSkipped = new List<Sprite>(new Sprite[4]);
        body.speed = 1.2f;
        body.spriteRenderer = Child(body.gameObject, "spriteRenderer").GetComponent<SpriteRenderer>();
        // The template body is invisible; it is only the source for copies.
        body.spriteRenderer.enabled = false;
        subassemblies.subassemblyPrefab = body.gameObject;

        new GameObject("Era").AddComponent<Era>();
        // Placed on the storehouse, created after Era.
        Child(storehouse.gameObject, "Forklift").AddComponent<Forklift>();

        // The maintenance person walks the office path and the paths between the office and the
        // stands; a path between two stands runs from the higher stand to the lower.
        var maintenance = Child(factory, "Maintenance person").AddComponent<MaintenancePerson>();
        var paths = Child(factory, "Maintenance paths");
        var office = Child(paths, "Office path");
        maintenance.officePath = new List<GameObject>();
        for (int i = 0; i < 3; i++)
        {
            var point = Child(office, i.ToString());
            // Office points at x -7, -6 and -5 on y -4; the third point starts every office path
            // below.
            point.transform.position = new Vector3(-7f + i, -4f, 0f);
            maintenance.officePath.Add(point);
        }
        maintenance.pathContainers = new List<GameObject>();
        // Fifteen paths in all: for each stand, one from the office and one to every lower stand.
        // They are added in the order Office - Stand 1, Office - Stand 2, Stand 2 - Stand 1,
        // Office - Stand 3, and so on.
        for (int to = 1; to <= 5; to++)
        {
            for (int from = 0; from < to; from++)
            {
                var path = Child(paths, (from == 0 ? "Office" : "Stand " + to) + " - Stand " + (from == 0 ? to : from));
                // A path that starts at a stand starts one unit below that stand's line point.
                Vector3 start = from == 0 ? office.transform.GetChild(2).position : (Vector3)lineWaypoints[lineIndexOfStand[to - 1]] - new Vector3(0f, 1f, 0f);
                Vector3 end = (Vector3)lineWaypoints[lineIndexOfStand[(from == 0 ? to : from) - 1]] - new Vector3(0f, 1f, 0f);
                Child(path, "0").transform.position = start;
                // Each path is an L: along x on the start's height, then along y to the end. For
                // example, "Stand 3 - Stand 1" runs (-2, -1), (-6, -1), (-6, 1).
                Child(path, "1").transform.position = new Vector3(end.x, start.y, 0f);
                Child(path, "2").transform.position = end;
                maintenance.pathContainers.Add(path);
            }
        }
    }
}
