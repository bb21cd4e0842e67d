/*
 * Builds the production screens: a scrolling list with one container per car, and an upgrades
 * panel for the chosen car. ShowAllCarsPanel asks PanelManager for the list, and for each car
 * InformationInCarContainer destroys the state containers that do not match the car's status and
 * fills the one that is left. From a developed car the player opens ShowUpgradesOfCarPanel, which
 * stores the car in Production.selectedCar and builds six upgrade rows through UpgradeOfCarValue.
 * Buying a row raises its level, charges money or crystals and asks PanelManager to refresh the
 * panel. The slider and label of a car in development are kept in fields, so that
 * UpdateDevelopment can update them later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Production_line.OfflineIncome;
using static AnalyticsEvents.EventsManagerMethods;

public class ProductionPanel : Singleton<ProductionPanel> {
    /// <summary>
    /// A parameterless action that adds one upgrade level. The Production Add...Level methods bound
    /// to it take no car argument, so the upgrades panel sets Production.selectedCar before it
    /// binds them.
    /// </summary>
    private delegate void AddLevelDelegate();


    /// <summary>
    /// Set at runtime by InformationInCarContainer from the container of the car in development,
    /// which is why it is hidden from the inspector.
    /// </summary>
    [HideInInspector]
    public TextMeshProUGUI pointsAdded;

    /// <summary>
    /// The canvas group of the points-adding animation in the in-progress container; pointsAdded is
    /// its Points child.
    /// </summary>
    [HideInInspector]
    public CanvasGroup pointsAddingAnimation;


    /// <summary>
    /// Stays null until a car with DevelopmentInProgress is laid out. UpdateDevelopment checks only
    /// this field before it writes both this field and pointsLeft.
    /// </summary>
    private Slider developmentProgress;
    private TextMeshProUGUI pointsLeft;


    /// <summary>
    /// Car ids whose flash has already played. The list lives as long as this component, so
    /// rebuilding the car list does not flash the same car again.
    /// </summary>
    private List<int> carsForWhichFlashAnimationWasShown = new List<int>();
    /// <summary>
    /// Ids of upgrades bought since the last build, each made of the title and the crystal flag.
    /// When the rebuilt upgrades panel finds an id, it removes it and pulses that row's bonus once.
    /// </summary>
    private List<string> upgradesForWhichPulseWillBeShown = new List<string>();


    /// <summary>
    /// Name of the Animator bool parameter that starts the one-off pulse.
    /// </summary>
    private string pulseNotLoopAnimation = "Pulse not loop";
    private string skipButtonName = "SkipDevelopmentTimeButton";


    private float updateFrequency = 1f;


    /// <summary>
    /// showAnimation goes to ShowPanel twice: once as the open animation, and once in the last
    /// position, where ShowUpgradesOfCarPanel passes its sendEvent flag.
    /// </summary>
    public void ShowAllCarsPanel(bool showAnimation) {
        PanelManager.Instance.ShowPanel(gameObject, "Produkcja", Background.Large, Panel.AllCars, showAnimation, Direction.Left, panel => {
            panel.transform.Find("TechnologiesButton").GetComponent<Button>().onClick.AddListener(OpenTechnologiesPanel);
            panel.transform.Find("Scientists button").GetComponent<Button>().onClick.AddListener(() => {
                PanelManager.Instance.TryToClosePanel(Panel.AllCars);
                ScientistsPanel.Instance.ShowPanel();
            });

            GameObject content = panel.transform.Find("Mask/Content").gameObject;

            // SetScrollRect runs as a coroutine on this component, so the StopAllCoroutines in the
            // refresh callback also stops it.
            StartCoroutine(PanelManager.Instance.SetScrollRect(Panel.AllCars,
                panel.transform.Find("Mask").GetComponent<ScrollRect>()));


            // The child index under Content must match the car id: car id 2 fills the third child.
            foreach (CarInformation carInformation in Production.Instance.cars) {
                InformationInCarContainer(carInformation,
                    content.transform.GetChild(carInformation.id).gameObject);
            }

            // Called after the loop, when developmentProgress and pointsLeft already point at this
            // list's in-progress container.
            Scientists.Instance.UpdateProgressInProductionPanel();
        }, panel => {
            // Refresh callback. It stops this component's coroutines, then closes the list and
            // shows it again without animation, so every container is rebuilt from the current car
            // state.
            StopAllCoroutines();

            PanelManager.Instance.TryToClosePanel(Panel.AllCars);
            ShowAllCarsPanel(false);
        },
        null, null,
        () => {
            // Hides the production tutorial step that the delayed call at the end of this method
            // may show.
            Tutorial.Instance.TryToHide(TutorialStep.Production);
        }, false, false, false, showAnimation);

        // The tutorial coroutine also runs on this component, so a refresh that calls
        // StopAllCoroutines cancels a show that is still waiting.
        StartCoroutine(Tutorial.Instance.TryToShowWithDelay(TutorialStep.Production));
    }

    /// <summary>
    /// In the calls shown, sendEvent is true when the panel is opened from a car's Upgrades button.
    /// It is false when the refresh callback reopens the panel.
    /// </summary>
    private void ShowUpgradesOfCarPanel(CarInformation carInformation, bool sendEvent = true) {
        PanelManager.Instance.ShowPanel(gameObject, "Produkcja", Background.Large, Panel.UpgradesOfCar, false,
            null, panel => {
                // Stored before any row is built, because the Add...Level methods take no car and
                // the purchase handler reads the car name from selectedCar.
                Production.Instance.selectedCar = carInformation;
                CarInformation selectedCarInformation = Production.Instance.selectedCar;

                panel.transform.Find("Title").GetComponent<TextMeshProUGUI>().text =
                    LocalizationManager.GetTextTranslation("Ulepszenia") + " " +
                    Production.Instance.GetHumanizedCarType(carInformation);

                #region MONEY

                // Car value, project development and construction time are each priced by
                // GetPriceOfMoneyUpgrade at their own level. They keep the default hasMaxLevel
                // true, so they cost money and stop at maxUpgradeOfCarLevel.
                long carValuePrice = Production.Instance.GetPriceOfMoneyUpgrade(selectedCarInformation,
                    selectedCarInformation.carValueLevel);
                GameObject carValue = panel.transform.Find("Car value").gameObject;
                AddLevelDelegate addCarValueLevel = Production.Instance.AddCarValueLevel;
                UpgradeOfCarValue(carValue, carInformation.carValueLevel, "Wartość samochodu poziom", "+",
                    carValuePrice, addCarValueLevel);

                long projectDevelopmentPrice = Production.Instance.GetPriceOfMoneyUpgrade(selectedCarInformation,
                    selectedCarInformation.projectDevelopmentLevel);
                GameObject projectDevelopment = panel.transform.Find("Project development").gameObject;
                AddLevelDelegate addProjectDevelopmentPointsLevel =
                    Production.Instance.AddProjectDevelopmentLevel;
                UpgradeOfCarValue(projectDevelopment, carInformation.projectDevelopmentLevel,
                    "Dopracowanie projektu poziom", "+", projectDevelopmentPrice, addProjectDevelopmentPointsLevel);

                long carConstructionTimePrice =
                    Production.Instance.GetPriceOfMoneyUpgrade(selectedCarInformation,
                        selectedCarInformation.carConstructionTimeLevel);
                GameObject carConstructionTime = panel.transform.Find("Car construction time").gameObject;
                AddLevelDelegate addCarConstructionTimeLevel = Production.Instance.AddCarConstructionTimeLevel;
                // The "-" sign shows a reduction, so level 2 reads "-10%" with the default 5 per
                // level.
                UpgradeOfCarValue(carConstructionTime, carInformation.carConstructionTimeLevel,
                    "Czas budowy samochodu poziom", "-", carConstructionTimePrice, addCarConstructionTimeLevel);

                
                // The crystal construction-time row has its own level and price. It passes
                // hasMaxLevel false, so it has no cap and is paid in crystals. Its step per level
                // is GetUpgradeOfCarPercentForLevel(true), rounded by Convert.ToInt32 to the
                // nearest integer with ties to even, so 2.5 becomes 2.
                long carConstructionTimeCrystalsPrice =
                    Production.Instance.GetPriceOfCarConstructionTimeCrystalsUpgrade(
                        selectedCarInformation.carConstructionTimePaidWithCrystalsLevel);
                GameObject carConstructionTimeCrystals = panel.transform.Find("Car construction time crystals").gameObject;
                AddLevelDelegate addCarConstructionTimePaidWithCrystalsLevel = Production.Instance.AddCarConstructionTimePaidWithCrystalsLevel;
                // This row reuses the money row's title key, but its pulse id still differs
                // because the id ends with the crystal flag.
                UpgradeOfCarValue(carConstructionTimeCrystals, carInformation.carConstructionTimePaidWithCrystalsLevel,
                    "Czas budowy samochodu poziom", "-", carConstructionTimeCrystalsPrice, addCarConstructionTimePaidWithCrystalsLevel, false,
                    Convert.ToInt32(Production.Instance.GetUpgradeOfCarPercentForLevel(true)));
                #endregion

                #region CRYSTALS

                // Sell price and sell time pass hasMaxLevel false, so they are paid in crystals,
                // have no cap and use the default 5 per level.
                long carInformationSellPricePrice =
                    Production.Instance.GetPriceOfSellPriceUpgrade(selectedCarInformation.sellPriceLevel);
                GameObject sellPrice = panel.transform.Find("Sell price").gameObject;
                AddLevelDelegate addSellPriceLevel = Production.Instance.AddSellPriceLevel;
                UpgradeOfCarValue(sellPrice, carInformation.sellPriceLevel, "Cena sprzedaży poziom", "+",
                    carInformationSellPricePrice, addSellPriceLevel, false);

                long sellTimePrice =
                    Production.Instance.GetPriceOfSellTimeUpgrade(selectedCarInformation.sellTimeLevel);
                GameObject sellTime = panel.transform.Find("Sell time").gameObject;
                AddLevelDelegate addSellTimeLevel = Production.Instance.AddSellTimeLevel;
                UpgradeOfCarValue(sellTime, carInformation.sellTimeLevel, "Czas sprzedaży poziom", "-", sellTimePrice,
                    addSellTimeLevel, false);
                #endregion

                // Closing the upgrades panel reopens the car list without animation.
                panel.transform.Find("Close button").GetComponent<Button>().onClick.AddListener(() => {
                    PanelManager.Instance.TryToClosePanel(Panel.UpgradesOfCar);
                    ShowAllCarsPanel(false);
                });
            }, panel => {
                // Refresh callback. It rebuilds the panel from Production.selectedCar and passes
                // sendEvent false.
                PanelManager.Instance.TryToClosePanel(Panel.UpgradesOfCar);
                ShowUpgradesOfCarPanel(Production.Instance.selectedCar, false);
            },
            null, null,
            null, false, false, false, sendEvent);
    }




    /// <summary>
    /// Each prefab container has four state children: Prestige, Development available, Development
    /// in progress and Developed. Every branch destroys Prestige and keeps only the child that
    /// matches carStatus. Any status other than the first two is treated as developed.
    /// </summary>
    private void InformationInCarContainer(CarInformation carInformation, GameObject container) {
        float hour = 3600f;
        float million = 1000000f;

        float developmentTimeInSeconds = Production.Instance.timeOfDevelopment[carInformation.id] * hour *
                                         QuickUpgrades.Instance.GetUpgrade(QuickUpgradeType.CarDevelopmentTime);
        if (Testing.Instance != null && Testing.Instance.shorterTime) {
            developmentTimeInSeconds = 5;
        }

        long developmentPrice = Convert.ToInt64(Production.Instance.priceOfDevelopment[carInformation.id] * million *
                                                QuickUpgrades.Instance.GetUpgrade(QuickUpgradeType.CarDevelopmentPrice));

        GameObject prestigeContainer = container.transform.Find("Prestige").gameObject;
        GameObject developmentAvailableContainer = container.transform.Find("Development available").gameObject;
        GameObject developmentInProgressContainer = container.transform.Find("Development in progress").gameObject;
        GameObject developedContainer = container.transform.Find("Developed").gameObject;

        if (carInformation.carStatus == CarStatus.CanBeDeveloped) {
            Destroy(prestigeContainer);
            Destroy(developmentInProgressContainer);
            Destroy(developedContainer);

            // Only the first car in Production.cars that is still CanBeDeveloped shows its
            // picture; later cars keep the padlock and hide the image. First cannot throw here,
            // because this car itself matches the condition.
            bool isFirstCarThatCanBeDeveloped = carInformation == Production.Instance.cars.First(car => car.carStatus == CarStatus.CanBeDeveloped);
            if (isFirstCarThatCanBeDeveloped) {
                developmentAvailableContainer.transform.Find("Padlock").gameObject.SetActive(false);

                developmentAvailableContainer.transform.Find("Image/Car image").GetComponent<Image>().sprite =
                    Production.Instance.GetCarSprite(carInformation.id);
            }
            else {
                developmentAvailableContainer.transform.Find("Image").gameObject.SetActive(false);
            }

            developmentAvailableContainer.transform.Find("Information/Car type").GetComponent<TextMeshProUGUI>()
                .text = LocalizationManager.GetTextTranslation("Typ:") + " " +
                        Production.Instance.GetHumanizedCarType(carInformation);
        } else if (carInformation.carStatus == CarStatus.DevelopmentInProgress) {
            Destroy(prestigeContainer);
            Destroy(developmentAvailableContainer);
            Destroy(developedContainer);

            //Development in progress
            developmentInProgressContainer.transform.Find("Unlocking car").GetComponent<TextMeshProUGUI>().text =
                LocalizationManager.GetTextTranslation("Odblokowywanie samochodu:") + " " +
                Production.Instance.GetHumanizedCarType(carInformation);

            // These fields are replaced on every build, so they always point at the in-progress
            // container laid out most recently.
            developmentProgress = developmentInProgressContainer.transform.Find("Points left").GetComponent<Slider>();
            pointsLeft = developmentInProgressContainer.transform.Find("Points left/Points")
                .GetComponent<TextMeshProUGUI>();

            developmentInProgressContainer.transform.Find("Image/Car image").GetComponent<Image>().sprite =
                Production.Instance.GetCarSprite(carInformation.id);

            // The public animation fields are also filled from this container.
            pointsAddingAnimation = developmentInProgressContainer.transform.Find("Adding points animation")
                .GetComponent<CanvasGroup>();
            pointsAdded =
                pointsAddingAnimation.transform.Find("Points").GetComponent<TextMeshProUGUI>();
        }
        else {
            Destroy(prestigeContainer);
            Destroy(developmentAvailableContainer);
            Destroy(developmentInProgressContainer);


            //Developed
            developedContainer.transform.Find("Image/Car image").GetComponent<Image>().sprite =
                Production.Instance.GetCarSprite(carInformation.id);


            GameObject informationContainer = developedContainer.transform.Find("Information").gameObject;
            informationContainer.transform.Find("Car type").GetComponent<TextMeshProUGUI>().text =
                LocalizationManager.GetTextTranslation("Typ:") + " " +
                Production.Instance.GetHumanizedCarType(carInformation);

            List<int> minimumFeaturesInformation = new List<int>();
            foreach (KeyValuePair<CarParams, int> feature in carInformation.features) {
                if (feature.Key != CarParams.Money) {
                    minimumFeaturesInformation.Add(feature.Value);
                }
            }
            
            // Shows the range from MinPrice to MaxPrice, each formatted by DisplayedAmount,
            // followed by the money sprite.
            informationContainer.transform.Find("Selling price").GetComponent<TextMeshProUGUI>().text =
                LocalizationManager.GetTextTranslation("Cena sprzedaży:") + " " +
                DisplayedAmount.GetDisplayedAmount(carInformation.MinPrice()) + " - " +
                DisplayedAmount.GetDisplayedAmount(carInformation.MaxPrice()) + Sprites.moneySprite;

            developedContainer.transform.Find("Buttons/Upgrades").GetComponent<Button>().onClick.AddListener(() => {
                PanelManager.Instance.TryToClosePanel(Panel.AllCars);
                ShowUpgradesOfCarPanel(carInformation);
            });

            Button ongoingProductionButton = developedContainer.transform.Find("Buttons/Manufactured").GetComponent<Button>();
            
            // The car now in production keeps its Production on marker and a disabled button
            // labelled as produced. Every other developed car keeps Production off and gets a
            // clickable produce button.
            if (Production.Instance.currentlyManufacturedCar == carInformation) {
                Destroy(developedContainer.transform.Find("Production off").gameObject);

                ongoingProductionButton.interactable = false;
                ongoingProductionButton.transform.Find("Text").GetComponent<TextMeshProUGUI>().text =
                    LocalizationManager.GetTextTranslation("Produkowany");
            }
            else {
                Destroy(developedContainer.transform.Find("Production on").gameObject);

                ongoingProductionButton.interactable = true;
                ongoingProductionButton.transform.Find("Text").GetComponent<TextMeshProUGUI>().text =
                    LocalizationManager.GetTextTranslation("Produkuj");

                
                // Picking a car makes it the produced car and refreshes the list, so the buttons
                // are built again for the new choice.
                ongoingProductionButton.onClick.AddListener((() =>
                {
                    Production.Instance.SetCurrentlyManufacturedCar(carInformation);
                    PanelManager.Instance.TryToRefreshPanel(Panel.AllCars);
                }));
            }

            // Runs only for developed cars, so a car flashes the first time it appears as
            // developed.
            FlashAnimation(carInformation.id, developedContainer);
        }
    }

    /// <summary>
    /// Enables the flash animator the first time a developed car is shown, unless its id is in
    /// carsThatDoNotNeedToBeDiscovered. The id is recorded before the animator starts, so later
    /// rebuilds skip it.
    /// </summary>
    private void FlashAnimation(int carId, GameObject developedCarContainer) {
        if (!carsForWhichFlashAnimationWasShown.Contains(carId) &&
            !Production.Instance.carsThatDoNotNeedToBeDiscovered.Contains(carId)) {
            carsForWhichFlashAnimationWasShown.Add(carId);
            developedCarContainer.transform.Find("Image/Flash").GetComponent<Animator>().enabled = true;
        }
    }

    /// <summary>
    /// hasMaxLevel also picks the currency: money upgrades have a level cap, while crystal upgrades
    /// (hasMaxLevel false) never show MAX. The bonus shown is percent × level, e.g. 5 × 3 gives
    /// "+15%".
    /// </summary>
    private void UpgradeOfCarValue(GameObject container, int level, string title, string sign, long price,
        AddLevelDelegate AddLevel, bool hasMaxLevel = true, int upgradeOfCarPercentForLevel = 5) {
        bool priceInCrystals = !hasMaxLevel;

        // The title shows the level the purchase will reach: at level 0 it reads the title
        // followed by 1.
        container.transform.Find("Information/Title").GetComponent<TextMeshProUGUI>().text =
            LocalizationManager.GetTextTranslation(title) + " " + (level + 1);

        GameObject currentBonus = container.transform.Find("Current bonus/Percent").gameObject;
        // Level 0 shows no bonus text; with sign "-" and 5 per level, level 2 shows "-10%".
        currentBonus.GetComponent<Text>().text = level > 0 ? sign + (upgradeOfCarPercentForLevel * level) + "%" : string.Empty;

        // Appending the bool gives the title followed by " True" for a crystal row, so two rows
        // with the same title keep separate pulse ids.
        string upgradeId = title + " " + priceInCrystals;
        if (upgradesForWhichPulseWillBeShown.Contains(upgradeId)) {
            upgradesForWhichPulseWillBeShown.Remove(upgradeId);
            StartPulseNotLoopAnimation(currentBonus.GetComponent<Animator>());
        }



        Button upgradeButton = container.transform.Find("Upgrade").GetComponent<Button>();
        TextMeshProUGUI textInUpgradeButton = upgradeButton.transform.Find("Text").GetComponent<TextMeshProUGUI>();

        // The cap applies only to rows with hasMaxLevel true. At or above maxUpgradeOfCarLevel the
        // button reads MAX and gets no click handler.
        if (hasMaxLevel && level >= Production.Instance.maxUpgradeOfCarLevel) {
            textInUpgradeButton.text = LocalizationManager.GetTextTranslation("MAX");
            upgradeButton.interactable = false;
        }
        else {
            textInUpgradeButton.text = DisplayedAmount.GetDisplayedAmount(price) +
                                       (priceInCrystals ? Sprites.crystalsSprite : Sprites.moneySprite);

            // The handler marks the row for a pulse, adds the level, charges the price and then
            // refreshes. The id must be added before the refresh so the rebuilt row finds it. The
            // price charged is the one captured when the row was built.
            upgradeButton.onClick.AddListener(() => {
                upgradesForWhichPulseWillBeShown.Add(upgradeId);

                AddLevel();
                if (priceInCrystals) {
                    Player.SubtractCrystals(price);
                }
                else {
                    Player.SubtractMoney(price);
                }

                //Refresh panel
                PanelManager.Instance.TryToRefreshPanel(Panel.UpgradesOfCar);


                //Extras
                Sounds.Instance.PlaySound(SoundName.CarUpgradeBought);

                // Spaces are removed from the car name, so each event name contains no spaces from
                // the car.
                string humanizedCarType = Production.Instance.GetHumanizedCarType(Production.Instance.selectedCar).Replace(" ", string.Empty);
                // The event name is the title with "poziom" removed, then Crystals or Money, then
                // the car name.
                OnUpgradeOfCarWasBought(title.Replace("poziom", string.Empty) + (priceInCrystals ? "Crystals" : "Money") + " " + humanizedCarType);
                CarUpgraded(humanizedCarType + "_" + AnalyticsEvents.EventsManager.ReplaceSpaceWithUnderscoreAndRemovePolishCharacters(title));
            });

            // A PayButton is added with the same currency and price as the click handler, each
            // time the row is built.
            PayButton payButton = upgradeButton.gameObject.AddComponent<PayButton>();
            payButton.SetTypeAndPrice(priceInCrystals ? PayButtonType.Crystals : PayButtonType.Money, price);
        }
    }

    private void StartPulseNotLoopAnimation(Animator animator) {
        animator.SetBool(pulseNotLoopAnimation, true);
    }

    private void OpenTechnologiesPanel() {
        // Opens the bonuses panel focused on one bonus, given by its key.
        BonusesPanel.Instance.FocusWindowOnBonus("Szybsza sprzedaż samochodów - permanentnie");
    }

    /// <summary>
    /// Does nothing until an in-progress container has been laid out. Unity's null check also
    /// treats a destroyed slider as null.
    /// </summary>
    public void UpdateDevelopment(float progress, string points) {
        if (developmentProgress != null) {
            developmentProgress.value = progress;
            pointsLeft.text = points;
        }
    }
}
