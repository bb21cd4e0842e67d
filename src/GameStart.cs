/*
 * Creates each scene's objects in code instead of from scene files. Register hands the scene names
 * and Build to SceneManager, and registers GameScene's views. Build chooses by scene name which
 * GameObjects and components to create, and it wires the Register scene's cloud-load button.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The game's start: the scenes in build order, and for each the objects the scene holds, with
/// what the inspector sets on them.
/// </summary>
public static class GameStart
{
    /// <summary>
    /// Build matches these exact strings; a name with no case creates nothing.
    /// </summary>
    public static readonly string[] scenes = { "Splash", "Loading", "Register", "Game" };

    public static void Register()
    {
        SceneManager.SetSceneBuilder(scenes, Build);
        GameScene.RegisterViews();
    }

    static void Build(string scene)
    {
        switch (scene)
        {
            case "Splash":
                new GameObject("Splash").AddComponent<Splash>();
                break;
            case "Loading":
                new GameObject("Loading").AddComponent<GameLoadingController>();
                new GameObject("SaveGame").AddComponent<SaveGame>();
                break;
            case "Register":
                var login = new GameObject("Canvas").AddComponent<LoginManager>();
                // The panel is looked up by name under the new Canvas, and its Load child gets a
                // Button that calls LoadDataFromCloud.
                login.loadingFromCloud = login.transform.Find("loadingFromCloud").gameObject;
                login.loadingFromCloud.transform.Find("Load").gameObject.AddComponent<Button>().onClick.AddListener(login.LoadDataFromCloud);
                login.loadingFromCloud.SetActive(false);
                new GameObject("GooglePlayGamesController").AddComponent<GooglePlayGamesController>();
                // SaveGame is created here as in Loading, so each scene has its own.
                new GameObject("SaveGame").AddComponent<SaveGame>();
                new GameObject("Player").AddComponent<Player>();
                new GameObject("ApiManager").AddComponent<ApiManager>();
                break;
            case "Game":
                GameScene.Build();
                break;
        }
    }
}
