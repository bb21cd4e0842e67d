/*
 * Configures Google Play Games with saved games enabled, then activates it as the Social platform
 * and tries to sign in. Sign-in only runs on Android, skips a user who is already authenticated
 * and waits for a positive connection check. A successful sign-in is passed to
 * SaveGameCloud.OnSignIn.
 */
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.Events;

public class GooglePlayGamesController : Singleton<GooglePlayGamesController>
{
    /// <summary>
    /// A protected constructor stops other code from creating instances with new; the singleton
    /// supplies the instance.
    /// </summary>
    protected GooglePlayGamesController() { }
    void Start()
    {
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
            .EnableSavedGames()
            .Build();
        PlayGamesPlatform.DebugLogEnabled = true;
        PlayGamesPlatform.InitializeInstance(config);
        // Activate must come after InitializeInstance so Social.localUser uses the configured Play
        // Games client.
        PlayGamesPlatform.Activate();

        SignIn();
    }

    private static void SignIn()
    {
        if (Application.platform != RuntimePlatform.Android) return;

        if (Social.localUser.authenticated) return;

        InternetConnectionChecker.CheckConnection(isOnline =>
        {
            if (!isOnline) return;

            Social.localUser.Authenticate(authenticated =>
            {
                if (!authenticated)
                {
                    Debug.LogWarning("Error GooglePlayGames authentication");
                }
                else
                {
                    Singleton<SaveGameCloud>.Instance.OnSignIn();
                }
            });
        });
    }
}
