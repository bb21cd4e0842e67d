using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;

[RequireComponent(typeof(Animator))]
public class StandAppearance : MonoBehaviour
{
    [HideInInspector] public GameObject timerContainer;
    [HideInInspector] public GameObject buildingAndUpgradingAnimationContainer;
    public SpriteRenderer buildingAppearance;
    public GameObject createStandButton;
    public GameObject upgradeButton;
    public GameObject workButton;
    public GameObject timer; // punkt w ktorym stworzony bedzie licznik (tu bedzie widoczny)
    public GameObject graphics;
    public GameObject repairButton;
    public StandAndStorehouseProgressbar progressbar;
    public Stand stand;
    public GameObject buildingAndUpgradingContainer; // miejsce animacji budowania/ulepszania
    public QuickButtons quickButtons;
    public GameObject lamp;
    public List<GameObject> lampPositions;
    public WorkerAnimation workerAnimation;

    [Header("Subassembly progress")]
    public Image subassemblyProgressImage;
    public float minRange;
    public float maxRange;
    private Text timeLeft;
    private Animator buildingAndUpgradingAnimator;
    private float updateFrequency = 1; // jesli updatuje sie za duzo razy na minute
                                       //wymaga update to tu mozna zmienic (wtedy musimy tez uwzglednic to w FindAllTimeBasedResource w StandController)
    private Animator _animator;
    private TextMeshProUGUI skipCrystalsButtonText;

    void Start()
    {
        _animator = GetComponent<Animator>();

        StartCoroutine(VisualizeStateAndUpdateAppearanceInNextFrame());
    }

    /// <summary>
    /// Runs one frame after Start so the quick buttons read the stand's updated level and price;
    /// state and appearance must be refreshed together here.
    /// </summary>
    private IEnumerator VisualizeStateAndUpdateAppearanceInNextFrame() // muszą byc razem inaczej button w quick buttons nie odczyta dobrze poziomu i price (nie zdążyłoby sie zaktualizowac)
    {
        yield return null;

        VisualizeState(true);
        UpdateAppearance();
    }

    // true -> updatuje przyciski
    public void VisualizeState(bool updateQuickButtons = true)
    {
        switch(stand.state)
        {
            case StandState.Hidden:
                HiddenOrBuildingState();

                break;

            case StandState.Available:
                createStandButton.SetActive(true);
                upgradeButton.SetActive(false);
                workButton.SetActive(false);
                graphics.SetActive(false);

                break;

            case StandState.Building:
                HiddenOrBuildingState();
                InstantiateBuildingAndUpgradingAnimation();

                break;

            case StandState.Upgrading:
                HiddenOrBuildingState();
                InstantiateBuildingAndUpgradingAnimation();

                break;

            case StandState.Ready:
                ReadyProductionOrNoMaterialsState();

                break;

            case StandState.Production:
                ReadyProductionOrNoMaterialsState();

                break;

            case StandState.NoMaterials:
                ReadyProductionOrNoMaterialsState();

                break;
        }

        if(updateQuickButtons)
        {
            UpdateQuickButtons();
        }

        UpdateLamp();
        SetRepairButtonActive();
    }

    public void UpdateQuickButtons()
    {
        if(stand.state == StandState.NoMaterials)
        {
            ShowQuickButtons();
        }
        else 
        {
            HideQuickButtons();
        }
    }

    private void UpdateLamp()
    {
        // The lamp is shown only for states where the stand exists and is not under construction.
        lamp.SetActive(!(stand.state == StandState.Available ||
            stand.state == StandState.Hidden ||
            stand.state == StandState.Building || 
            stand.state == StandState.Upgrading
        ));

        string greenPulse = "green pulse";
        string greenYellowFlash = "green yellow flash";
        string redPulse = "red pulse";
        string redFlash = "red flash";

        // Clear every lamp flag first so only one animation stays active after a state change.
        _animator.SetBool(greenPulse, false);
        _animator.SetBool(greenYellowFlash, false);
        _animator.SetBool(redPulse, false);
        _animator.SetBool(redFlash, false);

        // Checks run in priority order: normal work, then broken, then the maintenance warning,
        // then no materials. Only the first match lights the lamp.
        if(stand.state == StandState.Production || stand.state == StandState.Ready) // stan normalny
        {
            _animator.SetBool(greenPulse, true);
        }
        else if(stand.state == StandState.Broken) // repair
        {
            _animator.SetBool(redFlash, true);
        }
        else if(stand.StandWillSoonRequireMaintenance()) // yellow
        {
            _animator.SetBool(greenYellowFlash, true);
        }
        else if(stand.state == StandState.NoMaterials) // brak materialow
        {
            _animator.SetBool(redPulse, true);
        }
    }
    
    private void ReadyProductionOrNoMaterialsState() // to samo pokazuje sie w przypadku ready/noMaterials/production
    {
        createStandButton.SetActive(false);
        upgradeButton.SetActive(true);
        workButton.SetActive(true);

        graphics.SetActive(true);
    }

    private void HiddenOrBuildingState() // to samo pokazuje sie w przypadku hidden/building
    {
        createStandButton.SetActive(false);
        upgradeButton.SetActive(false);
        workButton.SetActive(false);
        graphics.SetActive(false);
    }

    public void UpdateAppearance() // update wyglądu stanowiska po ulepszaniu lub stworzeniu
    {
        // The sprite is indexed by level, so the stand's sprite sheet must hold at least maxLevel
        // sprites; at maxLevel the sprite is left as it was.
        if(stand.level < stand.maxLevel) // nie update przy level == maxLevel (zmiana na pudełka od level == maxLevel + 1)
        {
            Sprite[] sprites = Resources.LoadAll<Sprite>("Sprites/Stands/stand " + stand.number); // załadujemy sprite dla danego stanowiska (mogą się różnić w zależności od stanowiska)
            buildingAppearance.sprite = sprites[stand.level];
        }
        SetLampPosition();
    }

    private void SetLampPosition()
    {
        const int amountOfLevelsForSprite = 5; // sprite lampy zmienia się co 5 poziomów
        // Lamp position index steps every 5 levels counted from level+1. Example: levels 0-3 use
        // index 0, levels 4-8 use index 1, so lampPositions needs an entry for each step up to the
        // top level.
        lamp.transform.position = lampPositions[(stand.level + 1)/ amountOfLevelsForSprite].transform.position;     
    }

    // stworzenie timera
    private void InstantiateTimer() // szybkie skakanie po pozostałym czasie - buy currency
    {
        timerContainer = (GameObject)Instantiate(Resources.Load("Build or upgrade timer"), timer.transform);

        var inProgress = timerContainer.transform.Find("Frame/In progress").GetComponent<TextMeshProUGUI>();
        if(stand.buildingInProgress) // sprawdzamy, czy trwa budowa czy nadal czy ulepszanie
        {
            inProgress.text = LocalizationManager.GetTextTranslation("Trwa budowa:");
        }
        else if(stand.upgradingInProgress)
        {
            inProgress.text = LocalizationManager.GetTextTranslation("Trwa modernizacja:");
        }

        timeLeft = timerContainer.transform.Find("Frame/Time").GetComponent<Text>(); // znajdz napis z pozostałym czasem  
        // PRZYCISKI

        // Skip currency button
        var skipCurrencyButton = timerContainer.transform.Find("Skip currency button").GetComponent<Button>();
        skipCurrencyButton.onClick.AddListener(() =>
        {
	        stand.SkipUpgradeTime();
	    });
        skipCrystalsButtonText = skipCurrencyButton.transform.Find("Skip").GetComponent<TextMeshProUGUI>();
        // Build skips are priced by stand number and upgrade skips by the target level (level +
        // 1). The price must be set before SetSkipCrystalsButtonText(0) uses it.
        stand.skipCrystalsMaxPrice = stand.buildingInProgress ? UpgradeTimeAndPrice.Instance.AmountOfCrystalsToSkipBuildOfStand(stand.number) 
        : UpgradeTimeAndPrice.Instance.AmountOfCrystalsToSkipUpgradeOfStand(stand.level + 1);

        // A new PayButton is added each time a timer is created, and the stand keeps only the
        // latest one for pricing the skip.
        stand.payButton = skipCurrencyButton.gameObject.AddComponent<PayButton>();

        SetSkipCrystalsButtonText(0);
        StartCoroutine(stand.payButton.UpdateSetInteractable(PayButtonType.Crystals, updateFrequency));

        // Reduce by 45% button - (subtract by a certain percentage) odejmij o pewien procent
        var reduceByPercentageButton = timerContainer.transform.Find("Reduce by 45% button").GetComponent<Button>(); 
        reduceByPercentageButton.onClick.AddListener(() =>
        {
            Ads.Instance.ShowAd(() =>
            {
                stand.ReduceUpgradeTime();

                AnalyticsEvents.EventsManagerMethods.OnAdWasWatched("Budowanie/rozbudowa stanowiska - skróć");
            });
	    });
    }
     
    // do update budynku - budujemy - update co updateFrequency sek (używamy koreutny bo obsługa licznika wymaga update co sekundę ale budynek powinien być updatowany rzadziej)
    public IEnumerator UpdateBuildingUI() 
    {      
        InstantiateTimer(); // skip timer

        UpdateBuildingTimeLeft(); // update pozostywający w licznku
        // Half an interval of delay lines the UI ticks up with the building ticks and gives the
        // animation time to appear.
        yield return new WaitForSeconds(updateFrequency / 2.0f); // dodatkwoy czas na wykreowanie animacji budowy(dzieki temu update zacznie sie w tym samym czasie co faktyczne budowanie sie) - potrzebne dla animacji (mogą nie trwać tyle co zaplanowalismy - jesli zmiana predkosci)
        // The loop below drives buildingAndUpgradingAnimator, which exists only after
        // InstantiateBuildingAndUpgradingAnimation runs, so wait until it has been created.
        while(buildingAndUpgradingAnimator == null) // czekamy aż stworzy nam się animacja
        {
            yield return null;
        }
        while (stand.buildingTimePassed < stand.finalBuildingTimeInSeconds)
        {
            UpdateBuildingTimeLeft();
            SetSkipCrystalsButtonText(stand.buildingTimePassed / stand.finalBuildingTimeInSeconds);
            UpdateBuildingAndUpgradingAnimation(stand.buildingTimePassed, stand.finalBuildingTimeInSeconds);
            yield return new WaitForSeconds(updateFrequency);
        }
    }

    private void SetSkipCrystalsButtonText(float progress) 
    {
        // Price scales with remaining work and is kept between 1 and the max price. Example: max
        // 40, progress 0.3 gives ceil(0.7*40)=28; near completion it never drops below 1.
        stand.payButton.price = Convert.ToUInt64(Mathf.Clamp(Mathf.CeilToInt((1.0f - progress) * stand.skipCrystalsMaxPrice), 1, stand.skipCrystalsMaxPrice));

        skipCrystalsButtonText.text = LocalizationManager.GetTextTranslation("Pomiń") + " " + stand.payButton.price.ToString() + " " + Sprites.crystalsSprite; 
    }

    public void UpdateBuildingTimeLeft() // potrzebne w innych podklasach
    {
        float buildingTimeLeft = stand.finalBuildingTimeInSeconds - stand.buildingTimePassed;
        if(timeLeft != null)
        {
            timeLeft.text = DisplayedLeftTime.WithoutSquareBrackets(buildingTimeLeft);
        }
    }

    public IEnumerator DestroyTimerContainer()
    {
        // When there is no timer, wait one frame before calling Destroy.
        if(timerContainer == null)
        {
            yield return null;
        }

        Destroy(timerContainer);
    }

    // do update budynku - ulepszamy - update co updateFrequency sek 
    public IEnumerator UpdateUpgradingUI()
    {
        InstantiateTimer(); // skip timer

        UpdateUpgradingTimeLeft(); // update pozostywający w licznku

        HideProgressbar();
        workerAnimation.StopWorkingAnimation();

        yield return new WaitForSeconds(updateFrequency/2.0f); // dodatkwoy czas na wykreowanie animacji budowy(dzięki temu update zacznie się w tym samym czasie co faktyczne budowanie sie) - potrzebne dla animacji (mogą nie trwać tyle co zaplanowaliśmy - jeśli zmiana predkosci)
        while(buildingAndUpgradingAnimator == null) // czekamy aż stworzy nam się animacja
        {
            yield return null;
        }
        while (stand.upgradingTimePassed < stand.upgradingTimeInSeconds)
        {
            UpdateUpgradingTimeLeft();
            SetSkipCrystalsButtonText(stand.upgradingTimePassed / stand.upgradingTimeInSeconds);
            UpdateBuildingAndUpgradingAnimation(stand.upgradingTimePassed, stand.upgradingTimeInSeconds);

            yield return new WaitForSeconds(updateFrequency); 
        }
    }

    public void UpdateSubassemblyProgress(float progress)
    {
        // Progress 0..1 is mapped into the minRange..maxRange part of the image fill.
        subassemblyProgressImage.fillAmount = Mathf.Lerp(minRange,maxRange,progress);
    }

    public void UpdateUpgradingTimeLeft() // potrzebne wewnątrz podklas
    {
        float UpgradingTimeLeft = stand.upgradingTimeInSeconds - stand.upgradingTimePassed;
        if(timeLeft != null)
        {
            timeLeft.text = DisplayedLeftTime.WithoutSquareBrackets(UpgradingTimeLeft);
        }
    }
    
    public void SetRepairButtonActive() // potrzebne wewnątrz podklas
    {
        bool standWillSoonRequireMaintenance = stand.StandWillSoonRequireMaintenance();

        repairButton.SetActive(standWillSoonRequireMaintenance);

        // The tutorial is offered only when the repair icon is shown and the production controller
        // allows tutorials.
        if(standWillSoonRequireMaintenance && Singleton<ProductionController>.Instance.canShowTutorial) // tutorial pojawi sie w przypadku pierwszego wystąpienia ikonki repair
        {
            Singleton<Tutorial>.Instance.TryToShow(TutorialStep.RepairOfStand);
        }
    }

    public void ShowProgressbar() // potrzebne wewnątrz podklas
    {
        progressbar.gameObject.SetActive(true);
    }

    public void HideProgressbar() // potrzebne wewnątrz podklas
    {
        progressbar.NormalSprites();
        progressbar.SetValue(0);
        progressbar.gameObject.SetActive(false);
    }


    // animacja budowy i ulepszania
    public void InstantiateBuildingAndUpgradingAnimation() // zmiany fazy i instantiate animacji
    {
        buildingAndUpgradingAnimationContainer = (GameObject)Instantiate(Resources.Load("Animations/Building and upgrading stand animator"), buildingAndUpgradingContainer.transform); 

        buildingAndUpgradingAnimator = buildingAndUpgradingAnimationContainer.GetComponent<Animator>();
    }

    public void UpdateBuildingAndUpgradingAnimation(float timePassed, float totalTime)
    {
        const int maxPhaseOfTheBuildingAnimation = 3;
        // Phase runs 1..3 while timePassed is below totalTime. Example: totalTime 90, timePassed
        // 45 gives floor(45/30)+1 = 2. At timePassed == totalTime it would be 4, but the loops
        // stop before that.
        int currentPhase = (int)Mathf.Floor(timePassed / (totalTime / maxPhaseOfTheBuildingAnimation)) + 1;
        buildingAndUpgradingAnimator.SetInteger("phase", currentPhase);
    }

    public void ShowQuickButtons()
    {
        quickButtons.Show();
    }

    public void HideQuickButtons()
    {
        quickButtons.Hide();
    }

    public IEnumerator PlayPerfectSubassemblyAnimation()
    {
        // The flag is pulsed for 0.1 s so the animator can pick up the trigger, then reset so it
        // can play again.
        var nameOfAnimationParameter = "perfect subassembly";
        _animator.SetBool(nameOfAnimationParameter, true);

        float delay = 0.1f;
        yield return new WaitForSeconds(delay);

        _animator.SetBool(nameOfAnimationParameter, false);
    }
}
