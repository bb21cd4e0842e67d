/*
 * Holds the player's balances (money, crystals, fans, prestige) and the saved state of every game
 * subsystem, and persists each to SaveGame under its own key. After SaveGame signals
 * "saveGameLoadingCompleted", Load reads every key back, falling back to a fresh object when a key
 * is absent. Static setters are the single write path for balances: each updates the field, raises
 * an event, saves, optionally refreshes the TopBar and pushes the value through ApiManager.
 * Prestige and bankruptcy reset the factory by deleting its save keys, so the next Load starts
 * those subsystems from defaults. A coroutine advances an in-game clock faster than real time and
 * saves it while the "Game" scene is active.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Firebase.Crashlytics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

/// <summary>
/// Other code reaches this through Singleton&lt;Player&gt;.Instance or Instance, and the static
/// members below do the same, so a Player instance must exist before any of them is called.
/// </summary>
public class Player : Singleton<Player>
{
    [HideInInspector] public string nick;
    [HideInInspector] public string countryCode;
    [HideInInspector] public string company;
    [HideInInspector] public BonusesData bonusesData;
    [HideInInspector] public MailboxData mailboxData;
    [HideInInspector] public DailyLoginData dailyLoginData;
    [HideInInspector] public TasksData tasksData;
    [HideInInspector] public ProductionControllerData productionControllerData;
    [HideInInspector] public StorehouseData storehouseData;
    [HideInInspector] public EraData eraData;
    [HideInInspector] public HumanResourcesData humanResourcesData;
    [HideInInspector] public ProductionData productionData;
    [HideInInspector] public ParkingData parkingData;
    [HideInInspector] public CarSellerData carSellerData;
    [HideInInspector] public SubassembliesData subassembliesData;
    [HideInInspector] public MerchantData merchantData;
    [HideInInspector] public DateTime dateTime;
    [HideInInspector] public DateTime startOrCollectedOfDaysAchievementDateTime;
    [HideInInspector] public TutorialData tutorialData;
    [HideInInspector] public BankruptcyData bankruptcyData;
    [HideInInspector] public AchievementsData achievementsData;
    [HideInInspector] public SettingsData settingsData;
    [HideInInspector] public DetectionOfCheatingData detectionOfCheatingData;
    [HideInInspector] public ReportProblemData reportProblemData;
    [HideInInspector] public RedeemCodeData redeemCodeData;
    [HideInInspector] public OfflineIncomeManagerData offlineIncomeManagerData;
    [HideInInspector] public NotificationsData notificationsData;
    [HideInInspector] public QuickUpgradesData quickUpgradesData;
    [HideInInspector] public BuyingCrystalsData buyingCrystalsData;
    [HideInInspector] public RawMaterialsData rawMaterialsData;
    [HideInInspector] public GreatOfferData greatOfferData;
    [HideInInspector] public ScientistsData scientistsData;
    [HideInInspector] public PrestigeInformationData prestigeInformationData;
    /// <summary>
    /// Game-time speed factor: one real second advances dateTime by this many seconds, both in the
    /// clock coroutine and in AddOflineTime.
    /// </summary>
    [HideInInspector] public float acceleration = 4.0f;
    /// <summary>
    /// Holds the magnitude of the balance only; when _hasNegativeAmountOfMoney is true the player
    /// is in debt by this amount. For example, money 200 with the flag set means minus 200.
    /// </summary>
    [SerializeField] private Big_Integer _money;
    [SerializeField] private Big_Integer _earnedMoney;
    /// <summary>
    /// Money earned since the last prestige or bankruptcy, both of which set it back to 0;
    /// _earnedMoney is the lifetime total and is never lowered here.
    /// </summary>
    [SerializeField] private Big_Integer _earnedMoneyCurrentPrestige;
    [SerializeField] private long _crystals;
    [SerializeField] private long _fans;
    [SerializeField] private int _prestige;
    [SerializeField] private float _percentOfIncreasePriceOfCars;
    /// <summary>
    /// Sign flag for _money; SetMoney saves it next to the money value, so callers change it before
    /// calling SetMoney.
    /// </summary>
    [SerializeField] private bool _hasNegativeAmountOfMoney;
    /// <summary>
    /// Starting balances handed out on registration; bankruptcy reuses startMoney but leaves
    /// crystals alone.
    /// </summary>
    private ulong startMoney = 10000;
    private long startCrystals = 45;
    /// <summary>
    /// Set by the first UpdateDateTime run and never cleared, so Load and OnRegistered can both
    /// start the coroutine and only one clock loop runs.
    /// </summary>
    private bool wasUpdateDateTimeCouroutineStarted;
    /// <summary>
    /// Added to UTC now by DateTimeUtcNow; this class only reads it.
    /// </summary>
    public static double serverTimeOffsetInSeconds;
    /// <summary>
    /// True only while OnPrestigeAdded runs SetMoney(0), so code that runs inside that call, such
    /// as a moneyAmountChanged handler, can read it.
    /// </summary>
    [HideInInspector] public bool moneyWillBeReset;
    /// <summary>
    /// Real seconds between clock ticks, computed in Start.
    /// </summary>
    private float updateDateTimeFrequency;
    /// <summary>
    /// Piggy-bank crystals carried across a factory reset: ResetFactory stores them here before
    /// deleting the quickUpgrades key, and Load passes them to the new QuickUpgradesData and sets
    /// this back to 0. The value lives only in memory.
    /// </summary>
    private int _collectedPiggyBankCrystals;

    /// <summary>
    /// Protected so code outside derived classes cannot create instances with new.
    /// </summary>
    protected Player() { }

    public Big_Integer money { get { return _money; } }
    public Big_Integer earnedMoney { get { return _earnedMoney; } }
    public Big_Integer earnedMoneyCurrentPrestige { get { return _earnedMoneyCurrentPrestige; } }
    public long crystals { get { return _crystals; } }
    public long fans { get { return _fans; } }
    public int prestige { get { return _prestige; } }
    public float percentOfIncreasePriceOfCars { get { return _percentOfIncreasePriceOfCars; } }
    public bool hasNegativeAmountOfMoney { get { return _hasNegativeAmountOfMoney; } }

    private void Start()
    {
        // With acceleration 4 this gives 60 / 4 = 15 real seconds per tick. Each tick adds 4 * 15
        // = 60 game seconds, so one game minute passes every 15 real seconds.
        float timeInMinute = 60.0f;
        updateDateTimeFrequency = timeInMinute / acceleration;
    }

    private void OnEnable()
    {
        // Subscriptions are paired with the removals in OnDisable, so a disabled Player no longer
        // reloads or handles registration.
        EventManager.AddListener("saveGameLoadingCompleted", Load);
        EventManager.AddListener<string, string>("registered", OnRegistered);
    }

    private void OnDisable()
    {
        EventManager.RemoveListener("saveGameLoadingCompleted", Load);
        EventManager.RemoveListener<string, string>("registered", OnRegistered);
    }

    /// <summary>
    /// Rebuilds all in-memory state from SaveGame; it runs when the save-loading event fires. For
    /// each subsystem a null string, meaning the key was never saved or was removed by
    /// ResetFactory, yields a new default object. This is how a reset subsystem starts over.
    /// </summary>
    public void Load()
    {
        nick = SaveGame.GetString("nick");
        countryCode = SaveGame.GetString("countryCode");
        company = SaveGame.GetString("company");
        // Money and its sign flag are restored separately; together they give the signed balance.
        _money = SaveGame.GetBig_Integer("money", 0);
        _hasNegativeAmountOfMoney = SaveGame.GetBool("hasNegativeAmountOfMoney");
        _earnedMoney = SaveGame.GetBig_Integer("earnedMoney", 0);
        _earnedMoneyCurrentPrestige = SaveGame.GetBig_Integer("earnedMoneyCurrentPrestige", 0);
        _crystals = SaveGame.GetLong("crystals");
        _fans = SaveGame.GetLong("fans");
        _prestige = SaveGame.GetInt("prestige");
        _percentOfIncreasePriceOfCars = SaveGame.GetFloat("percentOfIncreasePriceOfCars");

        string bonusesString = SaveGame.GetString("bonuses");
        bonusesData = bonusesString != null ? JsonConvert.DeserializeObject<BonusesData>(bonusesString) : new BonusesData();

        string mailboxString = SaveGame.GetString("mailbox");
        mailboxData = mailboxString != null ? JsonConvert.DeserializeObject<MailboxData>(mailboxString) : new MailboxData();

        // No fallback here: when the key is missing, dailyLoginData keeps whatever it held before
        // this call.
        string dailyLoginString = SaveGame.GetString("dailyLogin");
        if (dailyLoginString != null)
        {
            dailyLoginData = JsonConvert.DeserializeObject<DailyLoginData>(dailyLoginString);
        }

        string tasksString = SaveGame.GetString("tasks");
        // Missing tasks and era data yield default(T) rather than a new instance.
        tasksData = tasksString != null ? JsonConvert.DeserializeObject<TasksData>(tasksString) : default(TasksData);

        string productionControllerString = SaveGame.GetString("productionController");
        productionControllerData = productionControllerString != null ? JsonConvert.DeserializeObject<ProductionControllerData>(productionControllerString) : new ProductionControllerData();

        string storehouseString = SaveGame.GetString("storehouse");
        storehouseData = storehouseString != null ? JsonConvert.DeserializeObject<StorehouseData>(storehouseString) : new StorehouseData();

        string eraString = SaveGame.GetString("era");
        eraData = eraString != null ? JsonConvert.DeserializeObject<EraData>(eraString) : default(EraData);

        string humanResourcesString = SaveGame.GetString("humanResources");
        // Also treats the literal text "null" as missing, since deserializing that text would not
        // produce an object.
        humanResourcesData = humanResourcesString != null && humanResourcesString != "null" ? JsonConvert.DeserializeObject<HumanResourcesData>(humanResourcesString) : new HumanResourcesData();

        string productionDataString = SaveGame.GetString("production");
        // ObjectCreationHandling.Replace makes Json.NET replace collections the ProductionData
        // constructor already filled instead of adding the saved items to them.
        productionData = productionDataString != null ? JsonConvert.DeserializeObject<ProductionData>(productionDataString, new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace }) : new ProductionData();

        string parkingDataString = SaveGame.GetString("parking");
        parkingData = parkingDataString != null ? JsonConvert.DeserializeObject<ParkingData>(parkingDataString) : new ParkingData();

        string carSellerString = SaveGame.GetString("carSeller");
        carSellerData = carSellerString != null ? JsonConvert.DeserializeObject<CarSellerData>(carSellerString) : new CarSellerData();

        string subassembliesDataString = SaveGame.GetString("subassemblies");
        subassembliesData = subassembliesDataString != null ? JsonConvert.DeserializeObject<SubassembliesData>(subassembliesDataString) : new SubassembliesData();

        string merchantString = SaveGame.GetString("merchant");
        merchantData = merchantString != null ? JsonConvert.DeserializeObject<MerchantData>(merchantString) : new MerchantData();

        string dateTimeString = SaveGame.GetString("dateTime");
        // A missing clock starts at the device's local time. The clock coroutine is started here,
        // and a second start from OnRegistered exits at once because of the started flag.
        dateTime = dateTimeString != null ? JsonConvert.DeserializeObject<DateTime>(dateTimeString) : DateTime.Now;
        StartCoroutine(UpdateDateTime(0.5f));

        string startOrCollectedOfDaysAchievementDateTimeString = SaveGame.GetString("startOrCollectedOfDaysAchievementDateTime");
        // Reference point for the Days achievement; it defaults to now, so the day count starts at
        // 0.
        startOrCollectedOfDaysAchievementDateTime = startOrCollectedOfDaysAchievementDateTimeString != null ? JsonConvert.DeserializeObject<DateTime>(startOrCollectedOfDaysAchievementDateTimeString) : DateTime.Now;

        string tutorialString = SaveGame.GetString("tutorial");
        tutorialData = tutorialString != null ? JsonConvert.DeserializeObject<TutorialData>(tutorialString) : new TutorialData();

        string bankruptcyString = SaveGame.GetString("bankruptcy");
        bankruptcyData = bankruptcyString != null ? JsonConvert.DeserializeObject<BankruptcyData>(bankruptcyString) : new BankruptcyData();

        string achievementsString = SaveGame.GetString("achievements");
        achievementsData = achievementsString != null ? JsonConvert.DeserializeObject<AchievementsData>(achievementsString) : new AchievementsData();

        string settingsString = SaveGame.GetString("settings");
        settingsData = settingsString != null ? JsonConvert.DeserializeObject<SettingsData>(settingsString) : new SettingsData();

        string detectionOfCheatingString = SaveGame.GetString("detectionOfCheating");
        detectionOfCheatingData = detectionOfCheatingString != null ? JsonConvert.DeserializeObject<DetectionOfCheatingData>(detectionOfCheatingString) : new DetectionOfCheatingData();

        string reportProblemString = SaveGame.GetString("reportProblem");
        reportProblemData = reportProblemString != null ? JsonConvert.DeserializeObject<ReportProblemData>(reportProblemString) : new ReportProblemData();

        string redeemCodeString = SaveGame.GetString("redeemCode");
        redeemCodeData = redeemCodeString != null ? JsonConvert.DeserializeObject<RedeemCodeData>(redeemCodeString) : new RedeemCodeData();

        string offlineIncomeManagerString = SaveGame.GetString("offlineIncomeManager");
        offlineIncomeManagerData = offlineIncomeManagerString != null ? JsonConvert.DeserializeObject<OfflineIncomeManagerData>(offlineIncomeManagerString) : new OfflineIncomeManagerData();

        string notificationsString = SaveGame.GetString("NOTIFICATIONS");
        notificationsData = notificationsString != null ? JsonConvert.DeserializeObject<NotificationsData>(notificationsString) : new NotificationsData();

        string quickUpgradesString = SaveGame.GetString("quickUpgrades");
        quickUpgradesData = quickUpgradesString != null ? JsonConvert.DeserializeObject<QuickUpgradesData>(quickUpgradesString) : new QuickUpgradesData();
        // A positive value means ResetFactory just ran. The piggy-bank crystals saved there are
        // put into the fresh quick-upgrade data and cleared, so they are applied once.
        if (_collectedPiggyBankCrystals > 0)
        {
            quickUpgradesData.Init(_collectedPiggyBankCrystals);
            _collectedPiggyBankCrystals = 0;
        }

        string buyingCrystalsString = SaveGame.GetString("buyingCrystals");
        buyingCrystalsData = buyingCrystalsString != null ? JsonConvert.DeserializeObject<BuyingCrystalsData>(buyingCrystalsString) : new BuyingCrystalsData();

        string rawMaterialsString = SaveGame.GetString("rawMaterials");
        rawMaterialsData = rawMaterialsString != null ? JsonConvert.DeserializeObject<RawMaterialsData>(rawMaterialsString) : new RawMaterialsData();

        string greatOfferString = SaveGame.GetString("greatOffer");
        greatOfferData = greatOfferString != null ? JsonConvert.DeserializeObject<GreatOfferData>(greatOfferString) : new GreatOfferData();

        string scientistsString = SaveGame.GetString("scientists");
        scientistsData = scientistsString != null ? JsonConvert.DeserializeObject<ScientistsData>(scientistsString) : new ScientistsData();

        string prestigeInformationString = SaveGame.GetString("prestigeInformation");
        prestigeInformationData = prestigeInformationString != null ? JsonConvert.DeserializeObject<PrestigeInformationData>(prestigeInformationString) : new PrestigeInformationData();

        // Runs after all loading so the lifetime total is adjusted from the values just read.
        UpdateEarnedMoney();

        // Attaches the player's nick to Crashlytics crash reports.
        Crashlytics.SetCustomKey("username", nick);
    }

    /// <summary>
    /// Keeps lifetime earnings at least as large as current-prestige earnings and any value stored
    /// in PlayerPrefs under "TotalCoins". It changes only the in-memory field; the raised value is
    /// saved the next time SetEarnedMoney runs. For example, earned 500 with TotalCoins "900"
    /// becomes 900.
    /// </summary>
    private void UpdateEarnedMoney()
    {
        if (_earnedMoneyCurrentPrestige > _earnedMoney)
        {
            _earnedMoney = _earnedMoneyCurrentPrestige;
        }

        if (PlayerPrefs.HasKey("TotalCoins"))
        {
            // Convert.ToUInt64 throws on text that is not a non-negative integer, and that would
            // stop Load here.
            var totalCoinsOld = Convert.ToUInt64(PlayerPrefs.GetString("TotalCoins", "0"));
            if(totalCoinsOld > _earnedMoney)
            {
                _earnedMoney = totalCoinsOld;
            }
        }
    }

    /// <summary>
    /// Must be started with StartCoroutine. After a one-second wait it requests the company by
    /// nick, and the callback stores company_name in memory and in SaveGame. Nothing is retried if
    /// the request never calls back.
    /// </summary>
    public IEnumerator TryToLoadCompanyNameFromServer()
    {
        yield return new WaitForSeconds(1f);
        
        Singleton<ApiManager>.Instance.GetPlayersCompany(nick, (JObject playersData) =>
        {
            var response = JsonConvert.DeserializeObject<PlayerJSON>(playersData.ToString(Formatting.None));
            company = response.company_name;

            SaveGame.SaveString("company", company);
        });
    }

    /// <summary>
    /// Endless loop that advances the game clock. While the active scene is "Game" it adds one tick
    /// of game time, saves it and reports whole elapsed game days to the Days achievement. In other
    /// scenes the clock stands still but the loop keeps waiting.
    /// </summary>
    private IEnumerator UpdateDateTime(float delay)
    {
        if (wasUpdateDateTimeCouroutineStarted)
        {
            yield break;
        }

        wasUpdateDateTimeCouroutineStarted = true;

        yield return new WaitForSeconds(delay);
        while (true)
        {
            if (SceneManager.GetActiveScene().name == "Game")
            {
                dateTime = dateTime.AddSeconds(acceleration * updateDateTimeFrequency);
                SaveDateTime();

                // The day count is rounded down: 2.7 days since the reference date reports 2.
                Singleton<Achievements>.Instance.SetAmountForAchievement(Convert.ToInt64(Mathf.FloorToInt((float)(dateTime - startOrCollectedOfDaysAchievementDateTime).TotalDays)), AchievementType.Days);
            }

            yield return new WaitForSeconds(updateDateTimeFrequency);
        }
    }

    /// <summary>
    /// Credits time spent offline at the game speed. For example, 3600 real seconds with
    /// acceleration 4 moves the clock forward 14400 seconds, which is 4 game hours.
    /// </summary>
    public void AddOflineTime(long secondsOffline)
    {
        dateTime = dateTime.AddSeconds(secondsOffline * acceleration);
        SaveDateTime();
    }

    /// <summary>
    /// Ignores registrations without a nick. Otherwise it stores the nick, sets the starting
    /// balances without refreshing the TopBar, restarts the clock and the Days reference at now,
    /// and saves both.
    /// </summary>
    private void OnRegistered(string nick_, string authToken)
    {
        if (string.IsNullOrEmpty(nick_))
        {
            return;
        }

        nick = nick_;
        SaveGame.SaveString("nick", nick_);

        SetMoney(startMoney, false);
        SetCrystals(startCrystals, false);
        dateTime = DateTime.Now;
        startOrCollectedOfDaysAchievementDateTime = dateTime;

        // Has no effect if Load already started the clock loop; the clock then continues from the
        // dateTime just set.
        StartCoroutine(UpdateDateTime(0.5f));

        SaveDateTime();
        SaveStartOrCollectedOfDaysAchievementDateTime();

        // Also records the nick in PlayerPrefs under a separate key from the SaveGame one.
        PlayerPrefs.SetString("Nick was saved", nick);

        Crashlytics.SetCustomKey("username", nick);
    }

    /// <summary>
    /// The order matters. Money and current-prestige earnings are zeroed and the factory is reset
    /// first, then the rewards are credited. Because AddMoney also adds to both earnings totals,
    /// the money reward counts toward the new prestige's earnings.
    /// </summary>
    public void OnPrestigeAdded(ulong moneyReward, long crystalsReward, float percentReward)
    {
        moneyWillBeReset = true;
        SetMoney(0, false);
        moneyWillBeReset = false;

        SetEarnedMoneyCurrentPrestige(0);
        Singleton<Scientists>.Instance.OnResetFactory();
        ResetFactory();

        // Each call suppresses the payment animation of the next AddMoney or AddCrystals, so the
        // rewards appear without the usual popup.
        Singleton<PaymentAnimation>.Instance.DoNotShowNextAnimation();
        AddMoney(moneyReward);

        Singleton<PaymentAnimation>.Instance.DoNotShowNextAnimation();
        AddCrystals(crystalsReward, AnalyticsEvents.SourceOfCrystalEarnings.Prestige);
        AddPercentOfIncreasePriceOfCars(percentReward);
    }

    /// <summary>
    /// Bankruptcy resets money to the starting amount, clears current-prestige earnings and fans,
    /// and deletes the saved prestige level, then resets the factory. Crystals and lifetime
    /// earnings are left unchanged. The in-memory _prestige is not changed here; only the saved
    /// copy is removed.
    /// </summary>
    public void OnBankruptcy()
    {
        SetMoney(startMoney, false);
        SetEarnedMoneyCurrentPrestige(0);
        SetFans(0);
        Singleton<SaveGame>.Instance.Remove("prestige");
        Singleton<Scientists>.Instance.OnResetFactory();
        ResetFactory();
    }

    /// <summary>
    /// Deletes the save keys of factory subsystems, so the next Load recreates them as defaults.
    /// The in-memory data objects stay until then. Raw materials are deleted only when RawMaterials
    /// says so.
    /// </summary>
    private void ResetFactory()
    {
        Singleton<Bonuses>.Instance.ResetNonPermanentBonuses();
        
        Singleton<SaveGame>.Instance.Remove("tasks");
        Singleton<SaveGame>.Instance.Remove("productionController");
        Singleton<SaveGame>.Instance.Remove("storehouse");
        Singleton<SaveGame>.Instance.Remove("era");
        Singleton<SaveGame>.Instance.Remove("humanResources");
        Singleton<SaveGame>.Instance.Remove("production");
        Singleton<SaveGame>.Instance.Remove("parking");
        Singleton<SaveGame>.Instance.Remove("carSeller");
        Singleton<SaveGame>.Instance.Remove("subassemblies");
        Singleton<SaveGame>.Instance.Remove("prestigeInformation");

        if (Singleton<RawMaterials>.Instance.ShouldResetData())
        {
            Singleton<SaveGame>.Instance.Remove("rawMaterials");
        }

        // Read before the quickUpgrades key is removed so the piggy-bank crystals survive the
        // reset; Load applies them.
        _collectedPiggyBankCrystals = quickUpgradesData.collectedCrystals;
        Singleton<SaveGame>.Instance.Remove("quickUpgrades");

        // Saved immediately so the bankruptcy panel can be shown again later, while the rest of
        // the bankruptcy data is kept.
        bankruptcyData.panelWasShown = false;
        SaveBankruptcy(bankruptcyData);

        // Only the saved flag is removed; the in-memory flag is left as it was.
        Singleton<SaveGame>.Instance.Remove("hasNegativeAmountOfMoney");
    }

    /// <summary>
    /// Price increases from prestige rewards add up. For example, 0.05 then 0.1 gives 0.15.
    /// </summary>
    private void AddPercentOfIncreasePriceOfCars(float percentReward)
    {
        _percentOfIncreasePriceOfCars += percentReward;
        SaveGame.SaveFloat("percentOfIncreasePriceOfCars", _percentOfIncreasePriceOfCars);
    }

    /// <summary>
    /// The single write path for money. It stores the value, raises moneyAmountChanged, saves the
    /// amount and the current sign flag, updates the TopBar if asked, and pushes the value to the
    /// server.
    /// </summary>
    public static void SetMoney(Big_Integer value, bool updateTopBar = true)
    {
        Singleton<Player>.Instance._money = value;
        EventManager.TriggerEvent("moneyAmountChanged");
        SaveGame.SaveBig_Integer("money", Singleton<Player>.Instance._money);
        SaveGame.SaveBool("hasNegativeAmountOfMoney", Instance.hasNegativeAmountOfMoney);

        if (updateTopBar) Singleton<TopBar>.Instance.UpdateMoney();
        Singleton<ApiManager>.Instance.SavePlayersMoney();
    }

    /// <summary>
    /// Takes the absolute value because _money stores only the magnitude; the caller sets the sign
    /// flag. For example, -200 is stored as 200.
    /// </summary>
    public static void SetMoney(long value, bool updateTopBar = true)
    {
        SetMoney(Convert.ToUInt64(Math.Abs(value)), updateTopBar);
    }

    /// <summary>
    /// Saves and uploads lifetime earnings but raises no event and does not touch the TopBar.
    /// </summary>
    public static void SetEarnedMoney(Big_Integer value)
    {
        Singleton<Player>.Instance._earnedMoney = value;
        SaveGame.SaveBig_Integer("earnedMoney", Singleton<Player>.Instance._earnedMoney);
        Singleton<ApiManager>.Instance.SavePlayersEarnedMoney();
    }

    /// <summary>
    /// Saved locally only; unlike the other setters it does not upload to the server.
    /// </summary>
    public static void SetEarnedMoneyCurrentPrestige(Big_Integer value)
    {
        Singleton<Player>.Instance._earnedMoneyCurrentPrestige = value;
        SaveGame.SaveBig_Integer("earnedMoneyCurrentPrestige", Singleton<Player>.Instance._earnedMoneyCurrentPrestige);
    }

    public static void SetCrystals(long value, bool updateTopBar = true)
    {
        Singleton<Player>.Instance._crystals = value;
        EventManager.TriggerEvent("crystalsAmountChanged");
        SaveGame.SaveLong("crystals", Singleton<Player>.Instance._crystals);

        if (updateTopBar) Singleton<TopBar>.Instance.UpdateCrystals();
        Singleton<ApiManager>.Instance.SavePlayersCrystals();
    }

    public static void SetFans(long value)
    {
        Singleton<Player>.Instance._fans = value;
        // Unlike money and crystals, this event passes the new fan count as an argument.
        EventManager.TriggerEvent("fansAmountChanged", Singleton<Player>.Instance._fans);
        SaveGame.SaveLong("fans", Singleton<Player>.Instance._fans);

        Singleton<TopBar>.Instance.UpdateFans();
        Singleton<ApiManager>.Instance.SavePlayersFans();
    }

    /// <summary>
    /// Both prestige setters end in OnPrestigeWasChanged, which saves, updates the TopBar, adds 1
    /// to the Prestige achievement and uploads.
    /// </summary>
    public static void AddPrestige()
    {
        Singleton<Player>.Instance._prestige++;
        OnPrestigeWasChanged();
    }

    public static void SetPrestige(int prestige)
    {
        Singleton<Player>.Instance._prestige = prestige;
        OnPrestigeWasChanged();
    }

    private static void OnPrestigeWasChanged()
    {
        SaveGame.SaveInt("prestige", Singleton<Player>.Instance._prestige);
        Singleton<TopBar>.Instance.UpdatePrestige();
        // Adds exactly 1 per call, even if SetPrestige moved the value by more than one or lowered
        // it.
        Singleton<Achievements>.Instance.AddAmountToAchievement(1, AchievementType.Prestige);
        Singleton<ApiManager>.Instance.SavePlayersPrestige();
    }

    // MONEY
    public static void AddMoney(ulong value, float animYPosOffset = 0f)
    {
        SetEarnedMoney(Singleton<Player>.Instance._earnedMoney + value);
        SetEarnedMoneyCurrentPrestige(Singleton<Player>.Instance._earnedMoneyCurrentPrestige + value);

        if (!Singleton<Player>.Instance.hasNegativeAmountOfMoney)
        {
            SetMoney(Singleton<Player>.Instance._money + value);
        }
        else
        {
            long newMoneyValue = Convert.ToInt64(Singleton<Player>.Instance._money) - Convert.ToInt64(value);
            if (newMoneyValue <= 0)
            {
                // Cleared before SetMoney so the saved sign flag matches the new positive or zero
                // balance; a result of exactly 0 also ends the debt.
                Singleton<Player>.Instance._hasNegativeAmountOfMoney = false;
                SetMoney(newMoneyValue);
            }
            else
            {
                SetMoney(Singleton<Player>.Instance._money - value);
            }
        }

        // The animation and the Money achievement use the full credited amount, not the net change
        // after repaying debt.
        Singleton<PaymentAnimation>.Instance.Show(Convert.ToInt64(value), Sprites.moneySprite, false, animYPosOffset);
        Singleton<Achievements>.Instance.AddAmountToAchievement(Convert.ToInt64(value), AchievementType.Money);
    }

    /// <summary>
    /// Convert.ToUInt64 throws OverflowException for a negative value, so these overloads accept
    /// only amounts of zero or more.
    /// </summary>
    public static void AddMoney(long value, float animYPosOffset = 0f)
    {
        AddMoney(Convert.ToUInt64(value), animYPosOffset);
    }

    public static void AddMoney(int value)
    {
        AddMoney(Convert.ToUInt64(value), 0f);
    }

    /// <summary>
    /// A coroutine: it must be run with StartCoroutine, and it credits the money after the delay.
    /// </summary>
    public static IEnumerator AddMoney(float delay, long value)
    {
        yield return new WaitForSeconds(delay);
        AddMoney(value, 0f);
    }

    /// <summary>
    /// Always succeeds and refreshes the TopBar; the crystals are added to the Crystals achievement
    /// as earned.
    /// </summary>
    public static void AddCrystals(long value, AnalyticsEvents.SourceOfCrystalEarnings sourceOfCrystalEarnings)
    {
        SetCrystals(Singleton<Player>.Instance._crystals + value, true);
        Singleton<PaymentAnimation>.Instance.Show(value, Sprites.crystalsSprite, false);
        Singleton<Achievements>.Instance.AddAmountToAchievement(value, AchievementType.Crystals);
    }

    /// <summary>
    /// Charges money even when the player cannot pay, moving into or deeper into debt. If the
    /// player is not in debt and has 100, charging 300 gives 100 - 300 = -200, stored as 200 with
    /// the flag set. If already in debt by 200, charging 300 raises the debt to 200 + 300 = 500.
    /// </summary>
    public static void SubtractMoney(ulong value)
    {
        bool hadNegativeMoney = Singleton<Player>.Instance._hasNegativeAmountOfMoney;
        if (!HasEnoughMoney(value))
        {
            // Set before SetMoney so the saved flag marks the new balance as a debt.
            Singleton<Player>.Instance._hasNegativeAmountOfMoney = true;
            long existingMoney = Convert.ToInt64(Singleton<Player>.Instance._money);
            long valueToSubstract = Convert.ToInt64(value);
            long multiplier;
            if (hadNegativeMoney)
            {
                multiplier = 1;
            }
            else
            {
                multiplier = -1;
            }
            
            SetMoney(existingMoney + valueToSubstract * multiplier);
        }
        else
        {
            SetMoney(Singleton<Player>.Instance._money - value);
        }

        Singleton<PaymentAnimation>.Instance.Show(Convert.ToInt64(value), Sprites.moneySprite, true);
    }

    public static void SubtractMoney(int value)
    {
        SubtractMoney(Convert.ToUInt64(value));
    }

    public static void SubtractMoney(long value)
    {
        SubtractMoney(Convert.ToUInt64(value));
    }

    /// <summary>
    /// Unlike money, crystals can never go below zero here: when there are too few it returns false
    /// and changes nothing.
    /// </summary>
    public static bool SubtractCrystals(long value)
    {
        if (!HasEnoughCrystals(value)) return false;
        SetCrystals(Singleton<Player>.Instance._crystals - value);
        Singleton<PaymentAnimation>.Instance.Show(value, Sprites.crystalsSprite, true);
        return true;
    }

    /// <summary>
    /// Waits one frame and then subtracts; the success result is discarded, so callers cannot tell
    /// whether it happened.
    /// </summary>
    public static IEnumerator SubtractCrystalsInNextFrame(long value)
    {
        yield return null;
        SubtractCrystals(value);
    }

    public static bool SubtractCrystals(ulong value)
    {
        return SubtractCrystals(Convert.ToInt64(value));
    }

    /// <summary>
    /// Always false while in debt, whatever amount is asked for or held.
    /// </summary>
    public static bool HasEnoughMoney(Big_Integer value)
    {
        return !Instance.hasNegativeAmountOfMoney && HasEnough(Singleton<Player>.Instance.money, value);
    }

    public static bool HasEnoughCrystals(long value)
    {
        return HasEnough(Singleton<Player>.Instance._crystals, value);
    }

    public static bool HasEnoughFans(long value)
    {
        return HasEnough(Singleton<Player>.Instance._fans, value);
    }

    private static bool HasEnough(Big_Integer baseValue, Big_Integer value)
    {
        return baseValue >= value;
    }

    private static bool HasEnough(long baseBalue, long value)
    {
        return baseBalue >= value;
    }

    public int GetPrestige()
    {
        return _prestige;
    }

    /// <summary>
    /// Returns level 0 for a bonus with no stored level; lookups use the bonus title as the key.
    /// </summary>
    public int GetBonusLevel(Bonus bonus)
    {
        if (bonusesData.bonusesWithLevels.Keys.Contains(bonus.title))
        {
            return bonusesData.bonusesWithLevels[bonus.title];
        }
        return 0;
    }

    /// <summary>
    /// Returns new DateTime(), which is DateTime.MinValue, when the bonus has no end date.
    /// </summary>
    public DateTime GetBonusEndDate(Bonus bonus)
    {
        if (bonusesData.bonusesWithEndDate.Keys.Contains(bonus.title))
        {
            return bonusesData.bonusesWithEndDate[bonus.title];
        }
        return new DateTime();
    }

    // --- Save helpers ---

    public void SaveBonuses(BonusesData bonusesData)
    {
        // Each save helper serializes its argument to JSON under the same key Load reads, so a key
        // renamed in one place must be renamed in both.
        SaveGame.SaveString("bonuses", JsonConvert.SerializeObject(bonusesData));
    }

    public void SaveMailbox(MailboxData mailboxData)
    {
        SaveGame.SaveString("mailbox", JsonConvert.SerializeObject(mailboxData));
    }

    public void SaveDailyLogin(DailyLoginData dailyLoginData)
    {
        SaveGame.SaveString("dailyLogin", JsonConvert.SerializeObject(dailyLoginData));
    }

    public void SaveTasks(TasksData taskData)
    {
        SaveGame.SaveString("tasks", JsonConvert.SerializeObject(taskData));
    }

    /// <summary>
    /// Inserts or replaces the stand in ProductionController's live data and then saves that whole
    /// object. This Player's productionControllerData field, which GetStandData reads, is not
    /// updated.
    /// </summary>
    public void SaveStand(int standNumber, StandData standData)
    {
        if (Singleton<ProductionController>.Instance.data.stands.ContainsKey(standNumber))
        {
            Singleton<ProductionController>.Instance.data.stands[standNumber] = standData;
        }
        else
        {
            Singleton<ProductionController>.Instance.data.stands.Add(standNumber, standData);
        }

        SaveGame.SaveString("productionController", JsonConvert.SerializeObject(Singleton<ProductionController>.Instance.data));
    }

    public void SaveProductionController(ProductionControllerData productionControllerData)
    {
        SaveGame.SaveString("productionController", JsonConvert.SerializeObject(productionControllerData));
    }

    /// <summary>
    /// Stands without saved data get a new StandData whose state comes from ProductionController's
    /// default for that stand number.
    /// </summary>
    public StandData GetStandData(int standNumber)
    {
        if (productionControllerData.stands.ContainsKey(standNumber))
        {
            return productionControllerData.stands[standNumber];
        }
        else
        {
            return new StandData { state = Singleton<ProductionController>.Instance.GetDefaultStandState(standNumber) };
        }
    }

    public void SaveStorehouse(StorehouseData storehouse)
    {
        SaveGame.SaveString("storehouse", JsonConvert.SerializeObject(storehouse));
    }

    /// <summary>
    /// The storehouse is keyed by stand number; a stand with no entry has 0 raw materials.
    /// </summary>
    public int GetRawMaterialQuantity(int standNumber)
    {
        if (storehouseData.rawMaterials.ContainsKey(standNumber))
        {
            return storehouseData.rawMaterials[standNumber];
        }
        return 0;
    }

    public void SaveEra(EraData eraData)
    {
        SaveGame.SaveString("era", JsonConvert.SerializeObject(eraData));
    }

    /// <summary>
    /// Saves the static HumanResources.data; the overload below saves a given object under the same
    /// key.
    /// </summary>
    public static void SaveHumanResources()
    {
        SaveGame.SaveString("humanResources", JsonConvert.SerializeObject(HumanResources.data));
    }

    public void SaveHumanResources(HumanResourcesData humanResourcesData)
    {
        SaveGame.SaveString("humanResources", JsonConvert.SerializeObject(humanResourcesData));
    }

    public void SaveProduction(ProductionData productionData)
    {
        SaveGame.SaveString("production", JsonConvert.SerializeObject(productionData));
    }

    public void SaveParking(ParkingData parkingData)
    {
        SaveGame.SaveString("parking", JsonConvert.SerializeObject(parkingData));
    }

    public void SaveCarSeller(CarSellerData carSellerData)
    {
        SaveGame.SaveString("carSeller", JsonConvert.SerializeObject(carSellerData));
    }

    public void SaveMerchant(MerchantData merchantData)
    {
        SaveGame.SaveString("merchant", JsonConvert.SerializeObject(merchantData));
    }

    public void SaveSubassemblies(SubassembliesData subassembliesData)
    {
        SaveGame.SaveString("subassemblies", JsonConvert.SerializeObject(subassembliesData));
    }

    /// <summary>
    /// Saves the current game clock; the clock coroutine calls this on every tick.
    /// </summary>
    private void SaveDateTime()
    {
        SaveGame.SaveString("dateTime", JsonConvert.SerializeObject(dateTime));
    }

    public void SaveStartOrCollectedOfDaysAchievementDateTime()
    {
        SaveGame.SaveString("startOrCollectedOfDaysAchievementDateTime", JsonConvert.SerializeObject(startOrCollectedOfDaysAchievementDateTime));
    }

    /// <summary>
    /// Saves the given time without changing the dateTime field, so while the clock runs the next
    /// tick overwrites it with the field's value.
    /// </summary>
    public void SaveDateTime(DateTime dateTime)
    {
        SaveGame.SaveString("dateTime", JsonConvert.SerializeObject(dateTime));
    }

    public void SaveTutorial(TutorialData tutorialData)
    {
        SaveGame.SaveString("tutorial", JsonConvert.SerializeObject(tutorialData));
    }

    public void SaveBankruptcy(BankruptcyData bankruptcyData)
    {
        SaveGame.SaveString("bankruptcy", JsonConvert.SerializeObject(bankruptcyData));
    }

    public void SaveAchievements(AchievementsData achievementsData)
    {
        SaveGame.SaveString("achievements", JsonConvert.SerializeObject(achievementsData));
    }

    public void SaveSettings(SettingsData settingsData)
    {
        SaveGame.SaveString("settings", JsonConvert.SerializeObject(settingsData));
    }

    public void SaveDetectionOfCheating(DetectionOfCheatingData detectionOfCheatingData)
    {
        SaveGame.SaveString("detectionOfCheating", JsonConvert.SerializeObject(detectionOfCheatingData));
    }

    public void SaveReportProblem(ReportProblemData reportProblemData)
    {
        SaveGame.SaveString("reportProblem", JsonConvert.SerializeObject(reportProblemData));
    }

    public void SaveRedeemCode(RedeemCodeData redeemCodeData)
    {
        SaveGame.SaveString("redeemCode", JsonConvert.SerializeObject(redeemCodeData));
    }

    public void SaveOfflineIncomeManager(OfflineIncomeManagerData offlineIncomeManagerData)
    {
        SaveGame.SaveString("offlineIncomeManager", JsonConvert.SerializeObject(offlineIncomeManagerData));
    }

    public void SaveNotifications(NotificationsData notificationsData)
    {
        // The key is upper case, matching the key Load reads.
        SaveGame.SaveString("NOTIFICATIONS", JsonConvert.SerializeObject(notificationsData));
    }

    public void SaveQuickUpgrades(QuickUpgradesData quickUpgradesData)
    {
        SaveGame.SaveString("quickUpgrades", JsonConvert.SerializeObject(quickUpgradesData));
    }

    public void SaveBuyingCrystals(BuyingCrystalsData buyingCrystalsData)
    {
        SaveGame.SaveString("buyingCrystals", JsonConvert.SerializeObject(buyingCrystalsData));
    }

    public void SaveRawMaterials(RawMaterialsData rawMaterialsData)
    {
        SaveGame.SaveString("rawMaterials", JsonConvert.SerializeObject(rawMaterialsData));
    }

    public void SaveGreatOffer(GreatOfferData greatOfferData)
    {
        SaveGame.SaveString("greatOffer", JsonConvert.SerializeObject(greatOfferData));
    }

    public void SaveScientists(ScientistsData scientistsData)
    {
        SaveGame.SaveString("scientists", JsonConvert.SerializeObject(scientistsData));
    }

    public void SavePrestigeInformationData(PrestigeInformationData prestigeInformationData)
    {
        SaveGame.SaveString("prestigeInformation", JsonConvert.SerializeObject(prestigeInformationData));
    }

    /// <summary>
    /// Returns the current UTC time shifted by the server offset. For example, an offset of -2.5
    /// gives a time 2.5 seconds earlier than the device's UTC clock.
    /// </summary>
    public static DateTime DateTimeUtcNow()
    {
        return DateTime.UtcNow.AddSeconds(serverTimeOffsetInSeconds);
    }
}
