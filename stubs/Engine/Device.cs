// Stand-in for UnityEngine.Screen, SleepTimeout, SystemInfo and QualitySettings: a fixed 1920x1080 device.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get { return 1920; } }

        public static int height { get { return 1080; } }

        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Unity reports the running device's system here, but this stub returns one fixed string.
        /// </summary>
        public static string operatingSystem { get { return "Android OS 10 / API-29"; } }

        public static string deviceModel { get { return "Headless device"; } }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }
}
