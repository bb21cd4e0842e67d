/*
 * Keeps the game's saved state as a string-keyed dictionary in memory and mirrors every key into
 * its own PlayerPrefs entry, named "savegame " plus the key, holding the value as an
 * invariant-culture string, JSON-encoded and passed through XORCipher.Encrypt. On Start, LoadGame
 * first converts an older single blob (base64 of CryptographyClass-encrypted BinaryFormatter
 * output under "savegame") into per-key entries, then rebuilds the dictionary from every
 * SaveKeyName constant, choosing each value's type by its key. Save updates memory and PlayerPrefs
 * at once but defers PlayerPrefs.Save to a batching coroutine unless an instant commit is forced,
 * as on pause or quit. The whole dictionary can also be exported as an encrypted blob, and a blob
 * from the cloud is brought back in through the same conversion path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Firebase.Crashlytics;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using Modules.Helpers;

/// <summary>
/// Every public const string here is a save key; GetAllFields finds them by reflection, so a new
/// constant is loaded and deleted along with the rest. Their values must be distinct, because
/// loading adds each one with dictionary.Add, which throws on a duplicate key.
/// </summary>
public class SaveKeyName
{
    public const string NICK = "nick";
    public const string COUNTRY_CODE = "countryCode";
    public const string COMPANY = "company";
    public const string DATE_TIME = "dateTime";
    public const string START_OR_COLLECTED_OF_DAYS_ACHIEVEMENT_DATE_TIME = "startOrCollectedOfDaysAchievementDateTime";
    public const string AUTH_TOKEN = "authToken";
    public const string SAVED_AT = "savedAt";
    public const string TIME_PLAYED = "timePlayed";
    public const string MONEY = "money";
    public const string EARNED_MONEY = "earnedMoney";
    public const string EARNED_MONEY_CURRENT_PRESTIGE = "earnedMoneyCurrentPrestige";
    public const string CRYSTALS = "crystals";
    public const string FANS = "fans";
    public const string PRESTIGE = "prestige";
    public const string PERCENT_OF_INCREASE_PRICE_OF_CARS = "percentOfIncreasePriceOfCars";
    public const string KITE_BONUS_TIME_LEFT = "kiteBonusTimeLeft";
    public const string ROE_BONUS_TIME_LEFT = "roeBonusTimeLeft";
    public const string LAST_KITE_POWERUP_ID = "lastKitePowerupId";
    public const string LAST_ROE_POWERUP_ID = "lastRoePowerupId";
    public const string BONUSES = "bonuses";
    public const string MAILBOX = "mailbox";
    public const string DAILY_LOGIN = "dailyLogin";
    public const string TASKS = "tasks";
    public const string PRODUCTION_CONTROLLER = "productionController";
    public const string STOREHOUSE = "storehouse";
    public const string ERA = "era";
    public const string HUMAN_RESOURCES = "humanResources";
    public const string PRODUCTION = "production";
    public const string PARKING = "parking";
    public const string CAR_SELLER = "carSeller";
    public const string SUBASSEMBLIES = "subassemblies";
    public const string MERCHANT = "merchant";
    public const string TUTORIAL = "tutorial";
    public const string HAS_NEGATIVE_AMOUNT_OF_MONEY = "hasNegativeAmountOfMoney";
    public const string BANKRUPTCY = "bankruptcy";
    public const string ACHIEVEMENTS = "achievements";
    public const string COMPANY_CHAT = "companyChat";
    public const string SETTINGS = "settings";
    public const string COMPANY_TASKS = "companyTasks";
    public const string LEAVE_COMPANY = "leaveCompany";
    public const string COUNTRIES_NAMES = "countriesNames";
    public const string COMPANY_MEMBERS = "companyMembers";
    public const string TAKING_OVER_COMPANY = "takingOverCompany";
    public const string DETECTION_OF_CHEATING = "detectionOfCheating";
    public const string REPORT_PROBLEM = "reportProblem";
    public const string REDEEM_CODE = "redeemCode";
    public const string EVENTS_MANAGER = "eventsManager";
    public const string OFFLINE_INCOME_MANAGER = "offlineIncomeManager";
    public const string NOTIFICATIONS = "NOTIFICATIONS";
    public const string QUICK_UPGRADES = "quickUpgrades";
    public const string BUYING_CRYSTALS = "buyingCrystals";
    public const string RAW_MATERIALS = "rawMaterials";
    public const string GREAT_OFFER = "greatOffer";
    public const string SCIENTISTS = "scientists";
    public const string PRESTIGE_INFORMATION = "prestigeInformation";

    public static List<FieldInfo> GetAllFields()
    {
        // The filter keeps const fields only: they are literal and not readonly, so any static
        // readonly field is left out.
        return new SaveKeyName()
            .GetType()
            .GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)
            .Where(field => field.IsLiteral && !field.IsInitOnly)
            .ToList();
    }
}

/// <summary>
/// Marked Serializable so that BinaryFormatter can write the whole dictionary as one blob; values
/// are boxed objects, and Get&lt;T&gt; casts against their runtime types.
/// </summary>
[Serializable]
public class SaveGameData
{
    public Dictionary<string, object> dictionary = new Dictionary<string, object>();
}

public class SaveGame : Singleton<SaveGame>
{
    /// <summary>
    /// Used as a PlayerPrefs key: when it is present but no nick entry exists, LoadGame reports the
    /// mismatch to Crashlytics.
    /// </summary>
    public const string ON_NICK_WAS_SAVED = "Nick was saved";

    private const string _GAME_NOT_LOADED_EXCEPTION = "Trying to access save game value before save game is loaded.";
    private const string _DESERIALIZING_ERROR = "Error deserializing saved game.";
    private const string _WRONG_VALUE_TYPE = "The value type you're trying to get ({0}) differs from the one stored in the SaveGame ({1}).";
    private const string _SAVE_GAME_KEY = "savegame";
    /// <summary>
    /// A deferred commit waits the commit frequency minus the time since the last commit, but never
    /// less than this; for example, 2 s after a commit it waits 3 s, and 10 s after it waits 0.5 s.
    /// </summary>
    private const float _DEFAULT_COMMIT_TIMEOUT_SEC = 0.5f;
    private const int _COMMIT_FREQUENCY_SEC = 5;

    /// <summary>
    /// Used only for the single-blob format (export, cloud and conversion); the per-key PlayerPrefs
    /// entries are JSON text instead.
    /// </summary>
    private readonly System.Runtime.Serialization.Formatters.Binary.BinaryFormatter _binaryFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter
    {
        SurrogateSelector = GetSurrogateSelector()
    };

    /// <summary>
    /// Replaced on load, on clear, and left empty by DeleteAllKeys; all static accessors go through
    /// Instance to reach it.
    /// </summary>
    private SaveGameData _saveGameData = new SaveGameData();
    /// <summary>
    /// True only when a save existed at load; a fresh player stays false.
    /// </summary>
    private bool _gameLoaded;
    /// <summary>
    /// Guards against starting a second commit coroutine while one is pending.
    /// </summary>
    private bool _waitingToCommit;
    /// <summary>
    /// Time played as stored at load; GetTimePlayed adds the time since _loadedAt to it.
    /// </summary>
    private TimeSpan _previousGameSessionTimePlayed;
    private DateTime _loadedAt;
    /// <summary>
    /// Starts at DateTime's default, so the first PrepareCommit sees a very large gap and waits
    /// only the 0.5 s minimum.
    /// </summary>
    private DateTime _lastSaveDateTime;
    private IEnumerator _waitingToCommitCoroutine;

    /// <summary>
    /// Defaults to false, so Commit does not write SAVED_AT until some caller sets this.
    /// </summary>
    public static bool canSaveSavedAt;

    protected SaveGame(){}

    void Start()
    {
        LoadGame();
    }

    #region static methods
    public static bool IsGameLoaded()
    {
        return Instance._gameLoaded;
    }

    /// <summary>
    /// UpdateKey changes the dictionary and the PlayerPrefs entry immediately; the flag only
    /// chooses whether PlayerPrefs.Save runs now or after the batching delay.
    /// </summary>
    public static void Save<T>(string key, T value, bool forceInstantCommit = false)
    {
        UpdateKey(key, value);

        if (forceInstantCommit)
        {
            Instance.ForceInstantCommit();
        }
        else
        {
            Instance.PrepareCommit();
        }
    }

    public static void SaveString(string key, string value, bool forceInstantCommit = false)
    {
        Save(key, value, forceInstantCommit);
    }

    public static void SaveInt(string key, int value, bool forceInstantCommit = false)
    {
        Save(key, value, forceInstantCommit);
    }

    public static void SaveLong(string key, long value, bool forceInstantCommit = false)
    {
        Save(key, value, forceInstantCommit);
    }

    public static void SaveUlong(string key, ulong value, bool forceInstantCommit = false)
    {
        Save(key, value, forceInstantCommit);
    }

    /// <summary>
    /// Money is passed on as base64 of the Big_Integer bytes; UpdateKey turns it back into a
    /// Big_Integer for the dictionary only for keys IsBig_IntegerType accepts, and for any other
    /// key the dictionary keeps the base64 string.
    /// </summary>
    public static void SaveBig_Integer(string key, Big_Integer value, bool forceInstantCommit = false)
    {
        Save(key, Convert.ToBase64String(value.getBytes()), forceInstantCommit);
    }

    public static void SaveBool(string key, bool value, bool forceInstantCommit = false)
    {
        Save(key, value, forceInstantCommit);
    }

    public static void SaveFloat(string key, float value, bool forceInstantCommit = false)
    {
        Save(key, value, forceInstantCommit);
    }

    public static void SaveTimeSpan(string key, TimeSpan value, bool forceInstantCommit = false)
    {
        // After a reload only TIME_PLAYED comes back as a TimeSpan; TryToAddDictionaryItem reads
        // other unlisted keys as strings.
        Save(key, value, forceInstantCommit);
    }

    /// <summary>
    /// Unboxes the stored object with a direct cast, so T must match the stored runtime type
    /// exactly: CRYSTALS is loaded as a long, so GetInt(CRYSTALS) lands in the InvalidCastException
    /// branch and throws with both type names. A missing key returns defaultValue.
    /// </summary>
    public static T Get<T>(string key, T defaultValue = default(T))
    {
        try
        {
            return (T) Instance._saveGameData.dictionary[key];
        }
        catch (KeyNotFoundException)
        {
            return defaultValue;
        }
        catch (InvalidCastException)
        {
            var valueType = defaultValue.GetType();
            var savedType = Instance._saveGameData.dictionary[key].GetType();

            throw new Exception(string.Format(_WRONG_VALUE_TYPE, valueType, savedType));
        }
    }

    public static string GetString(string key, string defaultValue = null)
    {
        return Get(key, defaultValue);
    }

    public static int GetInt(string key, int defaultValue = 0)
    {
        return Get(key, defaultValue);
    }

    public static long GetLong(string key, long defaultValue = 0L)
    {
        return Get(key, defaultValue);
    }

    public static ulong GetUlong(string key, ulong defaultValue = 0L)
    {
        return Get(key, defaultValue);
    }

    /// <summary>
    /// Money keys hold Big_Integer objects in memory, both after a load and after SaveBig_Integer,
    /// so this cast matches for them.
    /// </summary>
    public static Big_Integer GetBig_Integer(string key, Big_Integer defaultValue )
    {
        return Get(key, defaultValue);
    }
    
    public static bool GetBool(string key, bool defaultValue = false)
    {
        return Get(key, defaultValue);
    }

    public static float GetFloat(string key, float defaultValue = 0f)
    {
        return Get(key, defaultValue);
    }

    public static TimeSpan GetTimeSpan(string key, TimeSpan defaultValue = new TimeSpan())
    {
        return Get(key, defaultValue);
    }

    /// <summary>
    /// PlayerPrefs.DeleteAll removes every PlayerPrefs entry, not only the save keys, before the
    /// dictionary is reset and the Game scene and player are reloaded.
    /// </summary>
    public static void ClearSavedGame()
    {
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();

        Instance._saveGameData = new SaveGameData();

        SceneManager.LoadScene("Game");
        Player.Instance.Load();
    }

    /// <summary>
    /// Adds the time since this session's load to the time stored at load; for example, 2 h stored
    /// plus 30 min since loading gives 2 h 30 min. A default argument means "now".
    /// </summary>
    public static TimeSpan GetTimePlayed(DateTime currentTime = default(DateTime))
    {
        if (currentTime == default(DateTime))
        {
            currentTime = Player.DateTimeUtcNow();
        }

        var timeFromLastLoad = currentTime - Instance._loadedAt;
        return Instance._previousGameSessionTimePlayed + timeFromLastLoad;
    }
    #endregion

    /// <summary>
    /// Whether a save exists is judged solely by the per-key nick entry.
    /// </summary>
    private static bool SaveGameExists()
    {
        return PlayerPrefs.HasKey($"{_SAVE_GAME_KEY} {SaveKeyName.NICK}");
    }
    
    /// <summary>
    /// For money keys, value must be the base64 string SaveBig_Integer produces; any other type
    /// makes `value as string` null and FromBase64String throws.
    /// </summary>
    private static void UpdateKey<T>(string key, T value)
    {
        if (Instance.IsBig_IntegerType(key))
        {
            Instance._saveGameData.dictionary[key] = new Big_Integer(Convert.FromBase64String(value as string));
        }
        else
        {
            Instance._saveGameData.dictionary[key] = value;   
        }
        
        // Every value, whatever its type, is stored as a JSON string literal of its
        // invariant-culture text; TryToAddDictionaryItem parses it back by key.
        PlayerPrefs.SetString($"{_SAVE_GAME_KEY} {key}", XORCipher.Encrypt(JsonConvert.SerializeObject(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture))));
    }

    /// <summary>
    /// Removes the key from memory and from PlayerPrefs but does not flush; the next commit writes
    /// the removal to disk.
    /// </summary>
    public void Remove(string key)
    {
        _saveGameData.dictionary.Remove(key);
        PlayerPrefs.DeleteKey($"{_SAVE_GAME_KEY} {key}");
    }
    
    private void LoadGame()
    {
        // Conversion runs first so that SaveGameExists can see the per-key nick entry written from
        // an old blob.
        if (ShouldImportDataFromSinglePlayerPrefs())
        {
            ImportDataFromSinglePlayerPrefs();
        }
        
        if (SaveGameExists())
        {
            _saveGameData = GetSaveGameDataFromPlayerPrefs();

            if (_saveGameData.dictionary == null)
            {
                _saveGameData.dictionary = new Dictionary<string, object>();
                // The dictionary is reset before throwing, so later Get calls find defaults
                // instead of a null dictionary; _loadedAt and the completion event are skipped in
                // this case.
                throw new Exception(_DESERIALIZING_ERROR);
            }

            _gameLoaded = true;
            // Defaults to a zero TimeSpan when TIME_PLAYED was never written.
            _previousGameSessionTimePlayed = Get<TimeSpan>(SaveKeyName.TIME_PLAYED);
        }
        else
        {
            _gameLoaded = false;

            if (PlayerPrefs.HasKey(ON_NICK_WAS_SAVED))
            {
                Crashlytics.LogException(new Exception("Nick was not read from memory." +
                                                       PlayerPrefs.GetString(ON_NICK_WAS_SAVED, string.Empty)));
            }
        }

        // Both branches set the load time and fire the event, which tells listeners that the
        // dictionary is ready to read.
        _loadedAt = Player.DateTimeUtcNow();
        EventManager.TriggerEvent("saveGameLoadingCompleted");
    }

    /// <summary>
    /// Writes each blob entry in the per-key format but leaves the in-memory dictionary and the
    /// blob key untouched; LoadGame reads the entries back afterwards. The next launch skips this
    /// step only if the blob held a nick entry.
    /// </summary>
    private void ImportDataFromSinglePlayerPrefs()
    {
        string dataString = PlayerPrefs.GetString(_SAVE_GAME_KEY);
        SaveGameData saveGameData = GetSaveGameData(dataString);

        foreach (var keyValuePair in saveGameData.dictionary)
        {
            PlayerPrefs.SetString($"{_SAVE_GAME_KEY} {keyValuePair.Key}", XORCipher.Encrypt(JsonConvert.SerializeObject(Convert.ToString(keyValuePair.Value, System.Globalization.CultureInfo.InvariantCulture))));
        }

        PlayerPrefs.Save();
    }

    private bool ShouldImportDataFromSinglePlayerPrefs()
    {
        // A blob exists but no per-key nick entry does, which covers both a first run after an
        // older save and the state LoadSaveGameFromCloud leaves behind.
        return PlayerPrefs.HasKey(_SAVE_GAME_KEY) && !PlayerPrefs.HasKey($"{_SAVE_GAME_KEY} nick");
    }
    
    /// <summary>
    /// Reverses PrepareEncryptedData: base64 text, then CryptographyClass.Decrypt, then
    /// BinaryFormatter. SaveGameCloud also uses it to inspect blobs without loading them.
    /// </summary>
    public SaveGameData GetSaveGameData(string dataString)
    {
        var encryptedData = Convert.FromBase64String(dataString);
        var data = CryptographyClass.Decrypt(encryptedData);

        var stream = new MemoryStream(data);
        return (SaveGameData) _binaryFormatter.Deserialize(stream);
    }

    /// <summary>
    /// Keys that are absent or empty in PlayerPrefs are left out of the dictionary, so Get returns
    /// their defaults.
    /// </summary>
    public SaveGameData GetSaveGameDataFromPlayerPrefs()
    {
        var saveGameData = new SaveGameData();
        saveGameData.dictionary = new Dictionary<string, object>();

        var keys = new SaveKeyName();
        var fields = SaveKeyName.GetAllFields();

        foreach (FieldInfo field in fields)
        {
            TryToAddDictionaryItem(saveGameData, Convert.ToString(field.GetValue(keys)));
        }

        return saveGameData;
    }

    /// <summary>
    /// The stored text carries no type, so the target type comes from the key; anything not listed
    /// is read back as a string.
    /// </summary>
    private void TryToAddDictionaryItem(SaveGameData saveGameData, string key)
    {
        string value = XORCipher.Decrypt(PlayerPrefs.GetString($"{_SAVE_GAME_KEY} {key}"));
        
        if (!string.IsNullOrEmpty(value))
        {
            if (key.Equals(SaveKeyName.SAVED_AT))
            {
                saveGameData.dictionary.Add(key, JsonConvert.DeserializeObject<DateTime>(value));
            }
            else if (key.Equals(SaveKeyName.TIME_PLAYED))
            {
                saveGameData.dictionary.Add(key, JsonConvert.DeserializeObject<TimeSpan>(value));
            }
            else if (IsBig_IntegerType(key))
            {
                // Money saved as plain digits, for example "1500", is read as a ulong; otherwise
                // the value is taken as base64 Big_Integer bytes.
                string unquotedValue = value.Replace("\"", string.Empty);
                if (unquotedValue.All(char.IsDigit))
                {
                    try
                    {
                        saveGameData.dictionary.Add(key, new Big_Integer(JsonConvert.DeserializeObject<ulong>(value.Replace("\"", string.Empty))));
                    }
                    catch
                    {
                        // A digit string too large for ulong, or one that fails to parse, loads as
                        // zero money.
                        saveGameData.dictionary.Add(key, new Big_Integer(0));
                    }
                }
                else
                {
                    saveGameData.dictionary.Add(key, new Big_Integer(Convert.FromBase64String(JsonConvert.DeserializeObject<string>(value))));
                }
            }
            else if (key.Equals(SaveKeyName.CRYSTALS) || key.Equals(SaveKeyName.FANS))
            {
                saveGameData.dictionary.Add(key, JsonConvert.DeserializeObject<long>(value));
            }
            else if (key.Equals(SaveKeyName.PRESTIGE))
            {
                saveGameData.dictionary.Add(key, JsonConvert.DeserializeObject<int>(value));
            }
            else if (key.Equals(SaveKeyName.PERCENT_OF_INCREASE_PRICE_OF_CARS)
                     || (key.Equals(SaveKeyName.KITE_BONUS_TIME_LEFT))
                     || (key.Equals(SaveKeyName.ROE_BONUS_TIME_LEFT)))
            {
                saveGameData.dictionary.Add(key, JsonConvert.DeserializeObject<float>(value));
            }
            else if (key.Equals(SaveKeyName.HAS_NEGATIVE_AMOUNT_OF_MONEY))
            {
                saveGameData.dictionary.Add(key, JsonConvert.DeserializeObject<bool>(value));
            }
            else
            {
                saveGameData.dictionary.Add(key, JsonConvert.DeserializeObject<string>(value));
            }
        }
    }
    /// <summary>
    /// Only these three money keys are held as Big_Integer in memory.
    /// </summary>
    private bool IsBig_IntegerType(string key)
    {
        return key.Equals(SaveKeyName.MONEY)
               || key.Equals(SaveKeyName.EARNED_MONEY)
               || key.Equals(SaveKeyName.EARNED_MONEY_CURRENT_PRESTIGE);
    }

    private void PrepareCommit()
    {
        // A pending commit already covers later saves, because UpdateKey wrote them into
        // PlayerPrefs before this call.
        if (_waitingToCommit)
        {
            return;
        }

        var now = Player.DateTimeUtcNow();
        // Duration makes the gap absolute, so a clock that moved backwards by 3 s counts as 3 s
        // elapsed and gives a 2 s wait.
        var timeFromLastCommit = (now - _lastSaveDateTime).Duration().TotalSeconds;
        var secondsToWait = _COMMIT_FREQUENCY_SEC - (float) timeFromLastCommit;
        secondsToWait = Math.Max(secondsToWait, _DEFAULT_COMMIT_TIMEOUT_SEC);

        _waitingToCommitCoroutine = WaitingToCommitCoroutine(secondsToWait);
        StartCoroutine(_waitingToCommitCoroutine);
    }

    public void ForceInstantCommit()
    {
        // Stopping the coroutine skips its final line, so the flag is cleared here to let later
        // saves schedule a commit again.
        if (_waitingToCommit)
        {
            StopCoroutine(_waitingToCommitCoroutine);
            _waitingToCommit = false;
        }

        Commit();
    }

    /// <summary>
    /// TIME_PLAYED (and SAVED_AT when allowed) go through UpdateKey, so memory and PlayerPrefs both
    /// get the stamp before the flush to disk.
    /// </summary>
    private void Commit()
    {
        var now = Player.DateTimeUtcNow();
        _lastSaveDateTime = now;

        UpdateKey(SaveKeyName.TIME_PLAYED, GetTimePlayed(now));
        if (canSaveSavedAt)
        {
            UpdateKey(SaveKeyName.SAVED_AT, now);
        }

        PlayerPrefs.Save();
    }

    private void SaveEncryptedDataToPlayerPrefs(byte[] encryptedData)
    {
        PlayerPrefs.SetString(_SAVE_GAME_KEY, Convert.ToBase64String(encryptedData));

        PlayerPrefs.Save();
    }

    /// <summary>
    /// Deleting the nick entry here makes ShouldImportDataFromSinglePlayerPrefs true, which
    /// LoadSaveGameFromCloud relies on.
    /// </summary>
    private void DeleteAllKeys()
    {
        var keys = new SaveKeyName();
        var fields = SaveKeyName.GetAllFields();

        foreach (FieldInfo field in fields)
        {
            PlayerPrefs.DeleteKey($"{_SAVE_GAME_KEY} {Convert.ToString(field.GetValue(keys))}");
        }
        
        _saveGameData.dictionary.Clear();
    }

    public static string GetSaveGameData()
    {
        return Convert.ToBase64String(PrepareEncryptedData());
    }

    /// <summary>
    /// With no argument, exports the live dictionary; SaveGameCloud passes a merged copy instead.
    /// </summary>
    public static byte[] PrepareEncryptedData(SaveGameData saveGameData = null)
    {
        if (saveGameData == null)
        {
            saveGameData = Instance._saveGameData;
        }

        var serializedData = new MemoryStream();
        Instance._binaryFormatter.Serialize(serializedData, saveGameData);
        byte[] data = serializedData.ToArray();

        return CryptographyClass.Encrypt(data);
    }

    /// <summary>
    /// Waits in scaled game time through WaitForSeconds, then commits and clears the pending flag.
    /// </summary>
    private IEnumerator WaitingToCommitCoroutine(float secondsToWait)
    {
        _waitingToCommit = true;
        yield return new WaitForSeconds(secondsToWait);
        Commit();
        _waitingToCommit = false;
    }

    void OnApplicationQuit()
    {
        OnPauseOrQuit();
    }

    void OnApplicationPause(bool isPaused)
    {
        // Pausing flushes the save; resuming only cancels notifications.
        if (isPaused)
        {
            OnPauseOrQuit();
        }
        else
        {
            NotificationManager.CancelAll();
        }
    }

    void OnPauseOrQuit()
    {
        var currentScene = SceneManager.GetActiveScene().name;
        // Outside the Game scene nothing is flushed here.
        if (!currentScene.Equals("Game"))
        {
            return;
        }

        // These run before ForceInstantCommit, so anything they pass to Save is included in this
        // flush.
        Player.Instance.SaveAchievements(Achievements.Instance.data);

        Notifications.Instance.Set();

        ForceInstantCommit();
    }

    /// <summary>
    /// Registers the Vector3 and Vector2 surrogate classes so BinaryFormatter can handle those
    /// types inside the blob.
    /// </summary>
    private static System.Runtime.Serialization.SurrogateSelector GetSurrogateSelector()
    {
        var surrogateSelector = new System.Runtime.Serialization.SurrogateSelector();

        var vector3SS = new Vector3SerializationSurrogate();
        var vector2SS = new Vector2SerializationSurrogate();
        surrogateSelector.AddSurrogate(typeof(Vector3),
            new System.Runtime.Serialization.StreamingContext(
                System.Runtime.Serialization.StreamingContextStates.All), vector3SS);
        surrogateSelector.AddSurrogate(typeof(Vector2),
            new System.Runtime.Serialization.StreamingContext(
                System.Runtime.Serialization.StreamingContextStates.All), vector2SS);

        return surrogateSelector;
    }

    /// <summary>
    /// Returns the seconds between the last SAVED_AT and now, using server time when ApiManager has
    /// it and device UTC otherwise; for example, a save made five minutes ago gives 300.
    /// </summary>
    public int GetOfflineTime()
    {
        DateTime savedAt = Get<DateTime>(SaveKeyName.SAVED_AT);

        // No save time stored means no offline time.
        if (savedAt == default(DateTime))
        {
            return 0;
        }

        try
        {
            int resultInSeconds =
                Convert.ToInt32((((ApiManager.Instance.serverDateTime.HasValue
                    ? ApiManager.Instance.serverDateTime.Value
                    : DateTime.UtcNow) - savedAt)).TotalSeconds);
            // A clock behind the save time gives 0 instead of a negative value.
            if (resultInSeconds < 0)
            {
                return 0;
            }

            return resultInSeconds;
        }
        catch
        {
            return 0;
        }
    }

    /// <summary>
    /// Returns how many seconds of the earnings bonus were left at save time; for example, a bonus
    /// ending 90 s after SAVED_AT gives 90. It is not clamped, so a bonus that ended before the
    /// save gives a negative result.
    /// </summary>
    public int GetBonusToEarningsTime()
    {
        DateTime savedAt = Get<DateTime>(SaveKeyName.SAVED_AT);
        if (savedAt == default(DateTime) || Bonuses.Instance.timeWhenBonusToEarningsWillFinish == default(DateTime))
        {
            return 0;
        }

        try
        {
            TimeSpan bonusTimeLeftAtSave = (Bonuses.Instance.timeWhenBonusToEarningsWillFinish - savedAt);
            return Convert.ToInt32(bonusTimeLeftAtSave.TotalSeconds);
        }
        catch
        {
            return 0;
        }
    }

    /// <summary>
    /// The order matters: the blob is written under the old single key, the per-key entries are
    /// removed, then the blob is converted back into per-key entries and flushed. The in-memory
    /// dictionary is left empty.
    /// </summary>
    public void LoadSaveGameFromCloud(byte[] data)
    {
        SaveEncryptedDataToPlayerPrefs(data);
        DeleteAllKeys();
        ImportDataFromSinglePlayerPrefs();
    }
}
