// Stand-in for Unity: Application — paths, platform (the Windows player), level loading (scenes are what the
// host registered with PlayerLoop.RegisterScene), Quit (seen by the host as PlayerLoop.quitRequested) and the
// log callback.
using System;
using System.Globalization;

namespace UnityEngine
{
    public sealed partial class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        internal static int sLoadedLevel;
        internal static string sLoadedLevelName = "";

        /// <summary>
        /// Gives the application's base directory without its trailing separator, unlike a Unity
        /// Windows player, where dataPath is the folder named after the executable with _Data
        /// appended.
        /// </summary>
        public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
        public static string persistentDataPath { get { return PlayerLoop.persistentDataPath; } }
        public static string streamingAssetsPath { get { return AppContext.BaseDirectory + "StreamingAssets"; } }
        /// <summary>
        /// Always WindowsPlayer, whatever system runs the code; Unity reports the platform that is
        /// actually running.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.WindowsPlayer; } }
        public static bool isEditor { get { return PlayerLoop.isEditor; } }
        /// <summary>
        /// Always true, even when isEditor is true; in the Unity editor this is false outside play
        /// mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }
        public static bool runInBackground { get; set; }
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;

        public static int loadedLevel { get { return sLoadedLevel; } }
        public static string loadedLevelName { get { return sLoadedLevelName; } }
        public static bool isLoadingLevel { get { return PlayerLoop.sLoads.Count > 0; } }

        public static AsyncOperation LoadLevelAsync(string levelName) { return PlayerLoop.QueueLevel(levelName, false); }
        public static void LoadLevel(string name) { PlayerLoop.QueueLevel(name, true); }

        // Inside a frame the quit happens at its end (OnApplicationQuit then); called by the host, at once.
        public static void Quit()
        {
            PlayerLoop.quitRequested = true;
            if (!PlayerLoop.sInFrame) PlayerLoop.SendQuit();
        }

        public static SystemLanguage systemLanguage
        {
            get
            {
                CultureInfo c = CultureInfo.CurrentUICulture;
                if (c.TwoLetterISOLanguageName == "zh") return c.Name.Contains("Hant") || c.Name.EndsWith("TW") || c.Name.EndsWith("HK") ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
                string english = c.Parent != null && c.Parent.Name != "" ? c.Parent.EnglishName : c.EnglishName;
                if (c.Name == "") return SystemLanguage.English;
                return Enum.TryParse(english.Split(' ')[0], out SystemLanguage l) ? l : SystemLanguage.Unknown;
            }
        }

        internal static void Notify(string condition, string stackTrace, LogType type)
        {
            LogCallback cb = logMessageReceived;
            if (cb == null) return;
            foreach (LogCallback h in cb.GetInvocationList())
            {
                try { h(condition, stackTrace, type); }
                catch (Exception e) { Console.WriteLine("Exception in a log callback: " + e); }
            }
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, OSXDashboardPlayer = 4, WindowsWebPlayer = 5,
        WindowsEditor = 7, IPhonePlayer = 8, PS3 = 9, XBOX360 = 10, Android = 11, LinuxPlayer = 13, WebGLPlayer = 17,
        WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20, WP8Player = 21, PSP2 = 24, PS4 = 25, PSM = 26, XboxOne = 27,
    }

    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian,
        Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish,
        Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown,
    }
}
