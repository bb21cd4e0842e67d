/*
 * Syncs SaveGame's encrypted blob with one Google Play Games saved-game file. Saving and loading
 * both need an authenticated local user and a working connection, then open the file with
 * longest-playtime conflict resolution. Saving uploads SaveGame.PrepareEncryptedData with the time
 * played as metadata; sign-in reads the file and caches its bytes, marking a save as available
 * when it holds a non-empty auth token. Load then merges a few local values into the cached data,
 * hands it to SaveGame.LoadSaveGameFromCloud, discards the SaveGame object and reloads the Game
 * scene.
 */
using System;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SaveGameCloud : Singleton<SaveGameCloud>
{
    /// <summary>
    /// Refreshed after each successful open-for-write or read; true only when the blob holds a
    /// non-empty AUTH_TOKEN.
    /// </summary>
    [HideInInspector] public bool saveGameIsAvailable;
    
    private const string _GENERAL_ERROR = "Unable to save/load game to GooglePlayGames: {0}";
    private const string _CLOUD_SAVE_FILE_NAME = "savegame.dat";

    /// <summary>
    /// The last blob written or read; Load needs it set, since it decodes these bytes.
    /// </summary>
    private byte[] data;
    
    protected SaveGameCloud(){}
    
    public static void Save()
    {
        PrepareCloudOperation(SavingProcess);
    }

    public void OnSignIn()
    {
        PrepareCloudOperation(LoadingProcess);
    }

    /// <summary>
    /// Only exceptions thrown while the callback starts are caught and logged; failures inside
    /// later Play Games callbacks go through the status handlers instead.
    /// </summary>
    private static void PrepareCloudOperation(UnityEngine.Events.UnityAction callback)
    {
        if (!Social.localUser.authenticated)
        {
            Debug.LogWarning(string.Format(_GENERAL_ERROR, "not authenticated"));
            return;
        }

        InternetConnectionChecker.CheckConnection(isConnectionOk =>
        {
            if (!isConnectionOk)
            {
                Debug.LogWarning(string.Format(_GENERAL_ERROR, "no connection to the Internet"));
                return;
            }

            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogWarning(string.Format(_GENERAL_ERROR, e));
            }
        });
    }
    
    private static void SavingProcess()
    {
        ISavedGameClient savedGame = PlayGamesPlatform.Instance.SavedGame;
        // Conflicts keep the copy with the longest playtime, which is why the written metadata
        // carries SaveGame.GetTimePlayed.
        savedGame.OpenWithAutomaticConflictResolution(_CLOUD_SAVE_FILE_NAME, DataSource.ReadNetworkOnly, ConflictResolutionStrategy.UseLongestPlaytime, OnSavedGameOpenedForWriting);
    }

    private static void LoadingProcess()
    {
        ISavedGameClient savedGame = PlayGamesPlatform.Instance.SavedGame;
        savedGame.OpenWithAutomaticConflictResolution(_CLOUD_SAVE_FILE_NAME, DataSource.ReadNetworkOnly, ConflictResolutionStrategy.UseLongestPlaytime, OnSavedGameOpenedForReading);
    }
    
    private static void OnSavedGameOpenedForWriting(SavedGameRequestStatus status, ISavedGameMetadata game)
    {
        if (status != SavedGameRequestStatus.Success)
        {
            ErrorSavingGameToCloud(status);
            return;
        }

        ISavedGameClient savedGame = PlayGamesPlatform.Instance.SavedGame;

        SavedGameMetadataUpdate.Builder builder = new SavedGameMetadataUpdate.Builder()
            .WithUpdatedDescription("Saved at " + DateTime.Now)
            .WithUpdatedPlayedTime(SaveGame.GetTimePlayed());
        SavedGameMetadataUpdate updatedMetadata = builder.Build();

        byte[] data = SaveGame.PrepareEncryptedData();
        savedGame.CommitUpdate(game, updatedMetadata, data, OnSavedGameWritten);

        // The just-uploaded bytes are decoded at once to refresh availability, without waiting for
        // OnSavedGameWritten.
        var saveGameData = SaveGame.Instance.GetSaveGameData(Convert.ToBase64String(data));
        SaveGameCloud.Instance.data = data;
        SaveGameCloud.Instance.saveGameIsAvailable = saveGameData.dictionary.ContainsKey(SaveKeyName.AUTH_TOKEN) &&
                                                     !string.IsNullOrEmpty((string) saveGameData.dictionary[SaveKeyName.AUTH_TOKEN]);
    }

    private static void OnSavedGameWritten(SavedGameRequestStatus status, ISavedGameMetadata game)
    {
        if (status != SavedGameRequestStatus.Success)
        {
            ErrorSavingGameToCloud(status);
            return;
        }

        SettingsPanel.Instance.OnSaveSucces();
    }

    private static void OnSavedGameOpenedForReading(SavedGameRequestStatus status, ISavedGameMetadata game)
    {
        if (status != SavedGameRequestStatus.Success)
        {
            ErrorLoadingGameFromCloud(status);
            return;
        }

        ISavedGameClient savedGame = PlayGamesPlatform.Instance.SavedGame;
        savedGame.ReadBinaryData(game, OnSavedGameDataRead);
    }

    private static void OnSavedGameDataRead(SavedGameRequestStatus status, byte[] data)
    {
        // An empty file counts as a failed load.
        if (status != SavedGameRequestStatus.Success || data.Length == 0)
        {
            ErrorLoadingGameFromCloud(status);
            return;
        }

        var saveGameData = SaveGame.Instance.GetSaveGameData(Convert.ToBase64String(data));
        SaveGameCloud.Instance.data = data;
        SaveGameCloud.Instance.saveGameIsAvailable = saveGameData.dictionary.ContainsKey(SaveKeyName.AUTH_TOKEN) &&
                                                     !string.IsNullOrEmpty((string) saveGameData.dictionary[SaveKeyName.AUTH_TOKEN]);
        
        // The cloud-loading panel is offered only on the Register scene.
        if (SceneManager.GetActiveScene().name == "Register")
        {
            LoginManager.Instance.ShowLoadingFromCloudPanel();
        }
    }

    public void Load()
    {
        // Local values are read before the cloud data replaces them, so they can be merged back
        // in.
        string thisCompany = Player.Instance.company;
        string leaveCompany = SaveGame.GetString(SaveKeyName.LEAVE_COMPANY);
        string takingOverCompany = SaveGame.GetString(SaveKeyName.TAKING_OVER_COMPANY);
        string detectionOfCheating = SaveGame.GetString(SaveKeyName.DETECTION_OF_CHEATING);
        string settings = SaveGame.GetString(SaveKeyName.SETTINGS);

        var saveGameData = SaveGame.Instance.GetSaveGameData(Convert.ToBase64String(data));

        // The cloud company is kept only when this device has none and the cloud has a non-empty
        // one; otherwise the local company, leave and take-over values overwrite the cloud ones.
        bool takeCompanyFromCloud = string.IsNullOrEmpty(thisCompany)
                       && saveGameData.dictionary.ContainsKey(SaveKeyName.COMPANY)
                       && !string.IsNullOrEmpty((string) saveGameData.dictionary[SaveKeyName.COMPANY]);
        if (!takeCompanyFromCloud)
        {
            SaveData(SaveKeyName.COMPANY, thisCompany, saveGameData);
            SaveData(SaveKeyName.LEAVE_COMPANY, leaveCompany, saveGameData);
            SaveData(SaveKeyName.TAKING_OVER_COMPANY, takingOverCompany, saveGameData);
        }

        // Local cheating-detection and settings values always override the cloud ones when they
        // are non-empty.
        SaveData(SaveKeyName.DETECTION_OF_CHEATING, detectionOfCheating, saveGameData);
        SaveData(SaveKeyName.SETTINGS, settings, saveGameData);

        data = SaveGame.PrepareEncryptedData(saveGameData);

        SaveGame.Instance.LoadSaveGameFromCloud(data);
  
        // LoadSaveGameFromCloud left the in-memory dictionary empty; destroying the SaveGame
        // object discards it before the scene reload.
        Destroy(SaveGame.Instance.gameObject);

        SceneManager.LoadScene("Game");
        Player.Instance.Load();

        StartCoroutine(Player.Instance.TryToLoadCompanyNameFromServer());
    }

    /// <summary>
    /// A null or empty local value leaves the cloud entry unchanged; otherwise it adds or replaces
    /// it.
    /// </summary>
    private static void SaveData(string key, string data, SaveGameData saveGameData)
    {
        if (!string.IsNullOrEmpty(data))
        {
            if (!saveGameData.dictionary.ContainsKey(key))
            {
                saveGameData.dictionary.Add(key, data);
            }
            else
            {
                saveGameData.dictionary[key] = data;
            }
        }
    }

    private static void ErrorSavingGameToCloud(SavedGameRequestStatus status)
    {
        SettingsPanel.Instance.OnSaveError();
    }

    private static void ErrorLoadingGameFromCloud(SavedGameRequestStatus status)
    {
        // Logs the status and then reports the failure to the settings panel.
        Debug.LogWarning("Error loading game from GooglePlayGames cloud. Status: " + status);
        SettingsPanel.Instance.OnLoadError();
    }
}
