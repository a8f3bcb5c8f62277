// Stand-in for UnityEngine.Application: the data folder from the SBR2_DATA_DIR setting and the
// log callback; OpenURL only logs; the rest is plain state.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;

        /// <summary>Sends a log line to the handlers; like Unity, an exception in a handler is only written out.</summary>
        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            try
            {
                logMessageReceived?.Invoke(condition, stackTrace, type);
                logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
            }
            catch (Exception e) { Console.WriteLine("Exception in a log handler: " + e); }
        }

        /// <summary>A new run starts without the log handlers of the objects the last one destroyed (as a fresh player does).</summary>
        internal static void ResetLogHandlers() { logMessageReceived = null; logMessageReceivedThreaded = null; }

        /// <summary>The folder behind persistentDataPath and PlayerPrefs: SBR2_DATA_DIR, else a folder under the user's home.</summary>
        public static string persistentDataPath
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("SBR2_DATA_DIR");
                if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".sbr2");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
        public static bool isPlaying => true;
        public static bool isMobilePlatform => false;
        public static int targetFrameRate { get; set; } = -1;
        public static bool isQuitting { get; private set; }
        public static event Action quitting;

        /// <summary>Opens nothing: the stand-in only logs the address.</summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);

        public static void Quit() => Quit(0);
        public static void Quit(int exitCode)
        {
            if (isQuitting) return;
            isQuitting = true;
            EngineLoop.ApplicationQuit();
            quitting?.Invoke();
        }
    }
}
