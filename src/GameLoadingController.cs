/*
 * Chooses where to go after the save game finishes loading, when the "saveGameLoadingCompleted"
 * event fires. With no nick and no old data, it opens the Register scene. With no nick but old
 * data, it imports that data, registers the stored nick with the server and then loads the Game
 * scene, whatever the server answers. With a nick, it syncs the server time and then loads the
 * Game scene.
 */
using System.Collections;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameLoadingController : MonoBehaviour
{
    private void Start()
    {
        Testing.OnGameWasStarted();
    }

    /// <summary>
    /// The listener is removed in OnDisable so the event cannot call into a disabled or destroyed
    /// controller.
    /// </summary>
    private void OnEnable()
    {
        EventManager.AddListener("saveGameLoadingCompleted", OnSaveGameLoaded);
    }

    private void OnDisable()
    {
        EventManager.RemoveListener("saveGameLoadingCompleted", OnSaveGameLoaded);
    } 

    private void OnSaveGameLoaded()
    {
        string nick = SaveGame.GetString("nick");
        string authToken = SaveGame.GetString("authToken");

        bool nickIsDefined = !string.IsNullOrEmpty(nick);
        bool oldDataIsAvailable = ImportData.IsOldDataAvailable();

        if (!nickIsDefined && !oldDataIsAvailable)
        {
            SceneManager.LoadScene("Register");
        }
        else if (!nickIsDefined && oldDataIsAvailable)
        {
            // Registration uses the nick kept in PlayerPrefs by the old data, not the empty
            // SaveGame nick.
            ImportData.LoadOldData(() =>
            {
                Singleton<ApiManager>.Instance.Register(PlayerPrefs.GetString("Nick"), true,
                    (json) =>
                    {
                        JToken parsedJson = JObject.Parse(json.ToString());
                        // An answer without an "auth_token" leaves authToken empty, so no token is
                        // stored but the game still loads.
                        authToken = (string)parsedJson.SelectToken("auth_token");

                        bool auth_tokenIsDefined = !string.IsNullOrEmpty(authToken);

                        if (auth_tokenIsDefined)
                        {
                            Singleton<ApiManager>.Instance.SetAuthToken(XORCipher.Encrypt(authToken));
                        }

                        // All three callbacks commit the save immediately before the scene switch,
                        // so the imported data is written first.
                        Singleton<SaveGame>.Instance.ForceInstantCommit();
                        StartCoroutine(LoadGameSceneInNextFrame());
                    }
                    , () =>
                    {
                        Singleton<SaveGame>.Instance.ForceInstantCommit();
                        StartCoroutine(LoadGameSceneInNextFrame());
                    }
                    , (error) =>
                    {
                        Singleton<SaveGame>.Instance.ForceInstantCommit();
                        StartCoroutine(LoadGameSceneInNextFrame());
                    }
                );
            });
        }
        else
        {
            Singleton<ApiManager>.Instance.SetServerTime(() =>
            {
                StartCoroutine(LoadGameSceneInNextFrame());
            });
        }
    }

    /// <summary>
    /// Defers the scene load by one frame so it does not happen inside the calling callback.
    /// </summary>
    private IEnumerator LoadGameSceneInNextFrame()
    {
        yield return null;
        SceneManager.LoadScene("Game");
    }
}
