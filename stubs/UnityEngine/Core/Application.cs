// Stand-in for UnityEngine.Application, SystemInfo, Screen and Cursor (a desktop player).
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20, PS4 = 25, XboxOne = 27, tvOS = 31, Switch = 32 }
    public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18 }
    public enum DeviceType { Unknown, Handheld, Console, Desktop }
    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }
    public enum CursorMode { Auto, ForceSoftware }

    public static partial class Application
    {
        internal static string Root
        {
            get
            {
                var env = Environment.GetEnvironmentVariable("HEADAPP_ROOT");
                if (!string.IsNullOrEmpty(env)) return env;
                var dir = Path.GetDirectoryName(typeof(Application).Assembly.Location);
                foreach (var start in new[] { dir, Environment.CurrentDirectory })
                    for (var d = start; !string.IsNullOrEmpty(d); d = Path.GetDirectoryName(d))
                        if (Directory.Exists(Path.Combine(d, "001_Assets"))) return d;
                return dir;
            }
        }
        public static string persistentDataPath
        {
            get
            {
                var env = Environment.GetEnvironmentVariable("HEADAPP_DATA");
                var p = !string.IsNullOrEmpty(env) ? env : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".headapp");
                try { Directory.CreateDirectory(p); } catch { }
                return p;
            }
        }
        /// <summary>
        /// Always reports a Windows player whatever the host system is, unlike Unity, which reports
        /// the platform it runs on.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.WindowsPlayer;
        public static string version => "1.0";
        /// <summary>
        /// The language comes from an environment variable, matched to the enum names without
        /// regard to case, and falls back to English; Unity reads the operating system's language
        /// instead.
        /// </summary>
        public static SystemLanguage systemLanguage => Enum.TryParse<SystemLanguage>(Environment.GetEnvironmentVariable("HEADAPP_LANGUAGE") ?? "", true, out var l) ? l : SystemLanguage.English;
        public static bool QuitRequested { get; internal set; }
        public static void OpenURL(string url) { Console.Out.WriteLine("OpenURL: " + url); Console.Out.Flush(); }
        public static void Quit() => Quit(0);
        /// <summary>
        /// The exit code is ignored and the process keeps running; the first call only sets
        /// QuitRequested and broadcasts OnApplicationQuit, and later calls do nothing, whereas
        /// Unity shuts the player down.
        /// </summary>
        public static void Quit(int exitCode)
        {
            if (QuitRequested) return;
            QuitRequested = true;
            Engine.Broadcast("OnApplicationQuit");
        }
    }

    public static partial class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get
            {
                var f = Path.Combine(Application.persistentDataPath, "device-id.txt");
                try
                {
                    if (File.Exists(f)) { var s = File.ReadAllText(f).Trim(); if (s.Length > 0) return s; }
                    using (var sha = SHA1.Create())
                    {
                        var h = sha.ComputeHash(Encoding.UTF8.GetBytes(Application.persistentDataPath + "|" + Guid.NewGuid()));
                        var id = BitConverter.ToString(h).Replace("-", "").ToLowerInvariant();
                        File.WriteAllText(f, id);
                        return id;
                    }
                }
                catch { return "0000000000000000000000000000000000000000"; }
            }
        }
        public static string operatingSystem => "Windows 10  (10.0.0) 64bit";
        public static string deviceModel => "HeadApp Player";
        public static string deviceName => Environment.MachineName;
        public static DeviceType deviceType => DeviceType.Desktop;
        public static int systemMemorySize => 8192;
        public static int graphicsMemorySize => 1024;
        public static int maxTextureSize => 16384;
    }

    public partial struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public static partial class Screen
    {
        static int s_W = 1920, s_H = 1080;
        public static int width => s_W;
        public static int height => s_H;
        public static float dpi => 96f;
        public static bool fullScreen { get; set; } = true;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static int sleepTimeout { get; set; }
        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080, refreshRate = 60 };
        public static void SetResolution(int w, int h, bool full) { s_W = w; s_H = h; fullScreen = full; }
        public static void SetResolution(int w, int h, bool full, int refresh) => SetResolution(w, h, full);
        public static void SetResolution(int w, int h, FullScreenMode mode) { s_W = w; s_H = h; fullScreenMode = mode; fullScreen = mode != FullScreenMode.Windowed; }
        internal static void Reset() { s_W = 1920; s_H = 1080; }
    }
    public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

    public static partial class Cursor
    {
        public static Texture2D CurrentTexture { get; private set; }
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode mode) { CurrentTexture = texture; }
    }
}
