// Stand-in for UnityEngine.SystemInfo: the device the stand-in runs on, as .NET reports it.
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string deviceModel => RuntimeInformation.OSArchitecture + " " + RuntimeInformation.FrameworkDescription;
        public static string operatingSystem => RuntimeInformation.OSDescription;
    }
}
