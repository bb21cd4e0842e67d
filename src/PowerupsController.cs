using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Controls powerups. Stores all possible positions of the powerups and chooses random ones
/// </summary>
public class PowerupsController : Singleton<PowerupsController>
{
    // Debugging constants
    public static bool isTestingMode = false;

    private const float _MIN_TESTING_TIMEOUT = 10f;
    private const float _MAX_TESTING_TIMEOUT = 15f;

    private const string _TESTING_MODE_WARNING =
        "Powerups are using shortened testing show up timeouts. Be sure to change " +
        "`PowerupsController.isTestingMode` to `false` before building APK.";

    public static Vector2 initialPosition = new Vector2(-10, 0);
    
    [SerializeField] private Transform _planePowerupsContainer;
    [SerializeField] private Transform _gnomePowerupsContainer;
    [SerializeField] private Transform _kitePowerupsContainer;
    [SerializeField] private Transform _roePowerupsContainer;

    [SerializeField] private Transform _gnomePositionsContainer;
    [SerializeField] private Transform _kitePositionsContainer;
    [SerializeField] private Transform _roePositionsContainer;

    [SerializeField]
    private List<PlanePowerup> manyPlanes;
    private const string countdownAnimation = "Countdown";
    private DateTime manyPlanesCoroutineStarted;
    private const float minManyPlanesCoroutineWaitTime = 120.0f;
    private const float chancesForManyPlanes = 0.25f;

    private readonly List<PlanePowerup> _planePowerups = new List<PlanePowerup>();
    private readonly List<GnomePowerup> _gnomePowerups = new List<GnomePowerup>();
    private readonly List<KitePowerup> _kitePowerups = new List<KitePowerup>();
    private readonly List<RoePowerup> _roePowerups = new List<RoePowerup>();

    private readonly WaitForSeconds planeStartFrequency = new WaitForSeconds(0.1f);
    private readonly WaitForSeconds manyPlanesAnimationDelay = new WaitForSeconds(3.0f);

    public static readonly List<Transform> gnomePositions = new List<Transform>();
    public static readonly List<Transform> kitePositions = new List<Transform>();
    public static readonly List<Transform> roePositions = new List<Transform>();

    private bool _isPrepared;

    protected PowerupsController()
    {
    }

    private void Awake()
    {
        FindPowerupsPositions();
        FindPowerups();
    }

    private void FindPowerupsPositions()
    {
        gnomePositions.Clear();
        kitePositions.Clear();
        roePositions.Clear();

        foreach (Transform positionTransform in _gnomePositionsContainer) {
            gnomePositions.Add(positionTransform);
        }

        foreach (Transform positionTransform in _kitePositionsContainer) {
            kitePositions.Add(positionTransform);
        }

        foreach (Transform positionTransform in _roePositionsContainer) {
            roePositions.Add(positionTransform);
        }
    }

    private void FindPowerups()
    {
        foreach (Transform powerupTransform in _planePowerupsContainer) {
            _planePowerups.Add(powerupTransform.GetComponent<PlanePowerup>());
        }

        foreach (Transform powerupTransform in _gnomePowerupsContainer) {
            _gnomePowerups.Add(powerupTransform.GetComponent<GnomePowerup>());
        }

        foreach (Transform powerupTransform in _kitePowerupsContainer) {
            _kitePowerups.Add(powerupTransform.GetComponent<KitePowerup>());
        }

        foreach (Transform powerupTransform in _roePowerupsContainer) {
            _roePowerups.Add(powerupTransform.GetComponent<RoePowerup>());
        }
    }

    private void Start()
    {
        if (SaveGame.IsGameLoaded()) {
            Prepare();
        }
    }

    public bool CanShowManyPlanesCoroutine()
    {
        return UnityEngine.Random.value < chancesForManyPlanes && 
            (Player.DateTimeUtcNow() - manyPlanesCoroutineStarted).TotalSeconds > minManyPlanesCoroutineWaitTime;
    }

    public IEnumerator ShowManyPlanes(UnityEngine.Events.UnityAction onFinished)
    {
        manyPlanesCoroutineStarted = Player.DateTimeUtcNow();
        ShowPlaneCountdownAnimation();
        
        yield return manyPlanesAnimationDelay;

        for (int planeIndex = 0; planeIndex < manyPlanes.Count; ++planeIndex) {
            PlanePowerup plane = manyPlanes[planeIndex];
            plane.Prepare();

            yield return planeStartFrequency;
        }

        onFinished();
    }

    void ShowPlaneCountdownAnimation()
    {
        var animation = GameObject.Instantiate(
            Resources.Load(countdownAnimation),
            PanelManager.Instance.transform) as GameObject;
        animation.transform.SetAsFirstSibling();
    }

    private void OnEnable()
    {
        EventManager.AddListener("quickUpgradesLoadingCompleted", Prepare);
        EventManager.AddListener<string>("powerupHidden", OnPowerupHidden);
        EventManager.AddListener<string, string>("powerupClicked", OnPowerupClicked);
    }

    private void OnDisable()
    {
        EventManager.RemoveListener("quickUpgradesLoadingCompleted", Prepare);
        EventManager.RemoveListener<string>("powerupHidden", OnPowerupHidden);
        EventManager.RemoveListener<string, string>("powerupClicked", OnPowerupClicked);
    }

    private void Prepare()
    {
        if (_isPrepared) {
            return;
        }

        _isPrepared = true;

        PrepareNextPlanePowerup();
        PrepareNextGnomePowerup();
        PowerupBonuses.Prepare();

        // do not want to show two powerups at one moment
        if (!PowerupBonuses.kiteBonusIsActive) {
            PrepareNextKitePowerup();
        }

        if (!PowerupBonuses.roeBonusIsActive) {
            PrepareNextRoePowerup();
        }
    }

    private void OnPowerupClicked(string powerupName, string powerupId)
    {
        DefaultPowerup powerup = FindPowerupById(powerupName, powerupId);
        powerup.OnPowerupClick();
    }

    private DefaultPowerup FindPowerupById(string powerupName, string powerupId)
    {
        switch (powerupName) {
            case "Plane":
            case "Fast plane":
                return _planePowerups.FirstOrDefault(p => p.powerupId == powerupId);
            case "Gnome":
                return _gnomePowerups.FirstOrDefault(p => p.powerupId == powerupId);
            case "Kite":
                return _kitePowerups.FirstOrDefault(p => p.powerupId == powerupId);
            case "Roe":
                return _roePowerups.FirstOrDefault(p => p.powerupId == powerupId);
            default:
                return null;
        }
    }

    private void OnPowerupHidden(string powerupName)
    {
        switch (powerupName) {
            case "Plane":
                PrepareNextPlanePowerup();
                break;
            case "Fast plane":
                PrepareNextPlanePowerup();
                break;
            case "Kite":
                PrepareNextKitePowerup();
                break;
            case "Roe":
                PrepareNextRoePowerup();
                break;
            case "Gnome":
                PrepareNextGnomePowerup();
                break;
        }
    }

    private void PrepareNextPlanePowerup()
    {
        bool spawnSuper = UnityEngine.Random.Range(0, 100f) < 33 + QuickUpgrades.Instance.GetUpgrade(QuickUpgradeType.SuperPlaneChances);

        PlanePowerup plane = spawnSuper ?
            _planePowerups.Last() :
            _planePowerups[UnityEngine.Random.Range(0, _planePowerups.Count - 1)];

        plane.Prepare();
    }

    private void PrepareNextGnomePowerup()
    {
        int powerupIndex = UnityEngine.Random.Range(0, _gnomePowerups.Count);
        GnomePowerup gnome = _gnomePowerups[powerupIndex];

        gnome.Prepare();
    }

    private void PrepareNextKitePowerup()
    {
        int powerupIndex = UnityEngine.Random.Range(0, _kitePowerups.Count);
        KitePowerup kite = _kitePowerups[powerupIndex];

        kite.Prepare();
    }

    private void PrepareNextRoePowerup()
    {
        int powerupIndex = UnityEngine.Random.Range(0, _roePowerups.Count);
        RoePowerup roe = _roePowerups[powerupIndex];

        roe.Prepare();
    }

    public static KitePowerup GetKitePowerupById(string powerupId)
    {
        foreach (KitePowerup powerup in Instance._kitePowerups) {
            if (powerup.powerupId == powerupId) {
                return powerup;
            }
        }

        return null;
    }

    public static RoePowerup GetRoePowerupById(string powerupId)
    {
        foreach (RoePowerup powerup in Instance._roePowerups) {
            if (powerup.powerupId == powerupId) {
                return powerup;
            }
        }

        return null;
    }

    public static float GetRandomTestingTimeout()
    {
#if ENABLE_LOG
        Debug.LogWarning(_TESTING_MODE_WARNING);
#endif

        return UnityEngine.Random.Range(_MIN_TESTING_TIMEOUT, _MAX_TESTING_TIMEOUT);
    }

    public float GetFasterCarsProductionFactor()
    {
        return RoePowerup.fasterCarsProductionPowerupIsOn ?
            1f - Mathf.Abs(1 - _roePowerups.FirstOrDefault(powerup => powerup.roePowerupType == RoePowerupType.FasterCarsProduction)
            .bonusFactor) : 1f;
    }

    public float GetFasterCarsSellingFactor()
    {
        return RoePowerup.fasterCarsSellingPowerupIsOn ?
            1f - Mathf.Abs(1 - _roePowerups.FirstOrDefault(powerup => powerup.roePowerupType == RoePowerupType.FasterCarsSelling)
            .bonusFactor) : 1f;
    }

    public float GetMoreExpensiveCarsFactor()
    {
        return RoePowerup.moreExpensiveCarsPowerupIsOn ?
            _roePowerups.FirstOrDefault(powerup => powerup.roePowerupType == RoePowerupType.MoreExpensiveCars)
            .bonusFactor : 1f;
    }

    public float GetCheaperBuildingsUpgradeFactor()
    {
        return KitePowerup.cheaperBuildingsUpgradePowerupIsOn ?
            1f - Mathf.Abs(1 - _kitePowerups.FirstOrDefault(powerup => powerup.kitePowerupType == KitePowerupType.CheaperBuildingsUpgrade)
            .bonusFactor) : 1f;
    }

    public float GetCheaperRawMaterialsFactor()
    {
        return KitePowerup.cheaperRawMaterialsPowerupIsOn ?
            1f - Mathf.Abs(1 - _kitePowerups.FirstOrDefault(powerup => powerup.kitePowerupType == KitePowerupType.CheaperRawMaterials)
            .bonusFactor) : 1f;
    }

    public float GetHigherTapPowerFactor()
    {
        return KitePowerup.higherTapPowerPowerupIsOn ?
            _kitePowerups.FirstOrDefault(powerup => powerup.kitePowerupType == KitePowerupType.HigherTapPower)
            .bonusFactor - 1f : 0f;
    }
}
