// Stand-in for UnityEngine.Analytics: the switches the game turns off; nothing is collected.
namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static bool initializeOnStartup { get; set; } = true;
        public static bool enabled { get; set; } = true;
        public static bool limitUserTracking { get; set; }
        public static bool deviceStatsEnabled { get; set; } = true;
    }

    public static class PerformanceReporting
    {
        public static bool enabled { get; set; } = true;
    }
}
