// Stand-in for the Unity engine (not Unity's code): application, screen, time, input, logging,
// PlayerPrefs and resources, as the scripts call them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using UnityStandIn;

namespace UnityEngine
{
    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        /// <summary>From UNITY_PERSISTENT_DATA_PATH, else a folder under the user's home.</summary>
        public static string persistentDataPath => Folder("UNITY_PERSISTENT_DATA_PATH", "persistent");

        /// <summary>From UNITY_STREAMING_ASSETS_PATH, else a folder under the user's home.</summary>
        public static string streamingAssetsPath => Folder("UNITY_STREAMING_ASSETS_PATH", "streaming");

        static string Folder(string variable, string fallback)
        {
            string path = Environment.GetEnvironmentVariable(variable);
            if (string.IsNullOrEmpty(path))
                path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".jalviza", fallback);
            Directory.CreateDirectory(path);
            return path;
        }

        public static NetworkReachability internetReachability =>
            System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable() ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;

        /// <summary>Ends the frame loop after this frame; OnApplicationQuit goes to every active script.</summary>
        public static void Quit() => Engine.RequestQuit();
    }

    public enum ScreenOrientation { LandscapeLeft }

    public struct Resolution
    {
        public int width, height;
        public int refreshRate;
    }

    /// <summary>A plain display: a short fixed list of modes; SetResolution changes the window.</summary>
    public static class Screen
    {
        static readonly Resolution[] modes =
        {
            Mode(1024, 768), Mode(1280, 720), Mode(1280, 800), Mode(1366, 768), Mode(1600, 900), Mode(1920, 1080),
        };

        static Resolution Mode(int w, int h) => new Resolution { width = w, height = h, refreshRate = 60 };

        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        public static bool fullScreen { get; set; }
        public static float dpi => 96f;
        public static ScreenOrientation orientation => ScreenOrientation.LandscapeLeft;
        public static Resolution[] resolutions => modes.ToArray();
        public static Resolution currentResolution => modes[modes.Length - 1];

        public static void SetResolution(int w, int h, bool fullscreen)
        {
            bool changed = w != width || h != height;
            width = w;
            height = h;
            fullScreen = fullscreen;
            if (changed) Engine.Broadcast("OnRectTransformDimensionsChange");
        }
    }

    public static class Time
    {
        public static float time => Engine.ScaledTime;
        public static float deltaTime => Engine.DeltaTime;
        public static float timeScale { get; set; } = 1f;
        public static float realtimeSinceStartup => Engine.RealTime;
    }

    public enum KeyCode { None = 0, Tab = 9, Escape = 27 }

    /// <summary>A key is down for the one frame after the device's key command.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);

        internal static void Press(KeyCode key) => down.Add(key);

        internal static void EndFrame() => down.Clear();
    }

    /// <summary>Logs go to stderr, so the device's screen on stdout stays readable.</summary>
    public static class Debug
    {
        public static void Log(object message) => Write("", message);
        public static void Log(object message, Object context) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogWarning(object message, Object context) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogError(object message, Object context) => Write("Error: ", message);
        public static void LogFormat(string format, params object[] args) => Write("", string.Format(format, args));
        public static void LogException(Exception exception) => Write("Exception: ", exception);

        static void Write(string prefix, object message)
        {
            lock (typeof(Debug)) Console.Error.WriteLine(prefix + message);
        }
    }

    public static class SystemInfo
    {
        /// <summary>Stable per machine and user.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                string seed = Environment.MachineName + "/" + Environment.UserName;
                if (File.Exists("/etc/machine-id")) seed += "/" + File.ReadAllText("/etc/machine-id").Trim();
                return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(seed))).ToLowerInvariant();
            }
        }
    }

    /// <summary>Kept as JSON in a file in persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        static string loadedFrom;
        static Dictionary<string, string> values = new Dictionary<string, string>();

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, string> Values
        {
            get
            {
                if (loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    values = File.Exists(loadedFrom) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(loadedFrom)) : new Dictionary<string, string>();
                }
                return values;
            }
        }

        public static void SetString(string key, string value) => Values[key] = value;

        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out string v) ? v : defaultValue;

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void DeleteKey(string key) => Values.Remove(key);

        public static void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
    }

    /// <summary>Stands in for a Resources folder: the start registers what may be loaded by name.</summary>
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            Object asset = Engine.FindResource(path);
            if (asset is T found) return found;
            if (asset is GameObject go && typeof(Component).IsAssignableFrom(typeof(T))) return go.GetComponent<T>();
            return null;
        }
    }
}
