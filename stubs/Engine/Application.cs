// Stand-in for UnityEngine.Application (an Android device) with RuntimePlatform, NetworkReachability, SystemLanguage.
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        WindowsEditor = 7,
        Android = 11
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public enum SystemLanguage
    {
        English = 10,
        Polish = 30
    }

    public static class Application
    {
        /// <summary>
        /// Always Android; Unity reports the platform it actually runs on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

        public static string persistentDataPath { get { return Simulation.PersistentDataPath; } }

        public static string streamingAssetsPath { get { return Path.Combine(Simulation.PersistentDataPath, "StreamingAssets"); } }

        /// <summary>
        /// Fixed here; Unity gives the version from the player settings.
        /// </summary>
        public static string version { get { return "1.0"; } }

        public static int targetFrameRate { get; set; } = -1;

        public static NetworkReachability internetReachability
        {
            get { return Simulation.InternetReachable ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable; }
        }

        public static void OpenURL(string url)
        {
            Simulation.OpenedUrls.Add(url);
        }

        // Unity sends OnApplicationQuit as the app closes.
        public static void Quit()
        {
            Simulation.Quit();
        }
    }
}
