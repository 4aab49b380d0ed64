// Stand-in for UnityEngine.Application, Screen and SystemInfo: the player's settings read from this machine.
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public enum DeviceType
    {
        Unknown,
        Handheld,
        Console,
        Desktop
    }

    public static class Application
    {
        private static string dataPath;

        public static string persistentDataPath
        {
            get { return dataPath ??= DefaultDataPath(); }
            internal set { dataPath = value; }
        }

        public static string version { get; set; } = (Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(1, 0, 0)).ToString(3);

        public static string buildGUID
        {
            get { return (Assembly.GetEntryAssembly() ?? typeof(Application).Assembly).ManifestModule.ModuleVersionId.ToString("N"); }
        }

        public static int targetFrameRate { get; set; } = -1;

        public static NetworkReachability internetReachability
        {
            get
            {
                if (UnityHost.Reachability.HasValue)
                {
                    return UnityHost.Reachability.Value;
                }
                return NetworkInterface.GetIsNetworkAvailable() ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
            }
        }

        /// <summary>
        /// Unity's Quit closes the player; this stub only saves PlayerPrefs and sets a flag on the
        /// host.
        /// </summary>
        public static void Quit()
        {
            PlayerPrefs.Save();
            UnityHost.QuitRequested = true;
        }

        /// <summary>
        /// Unity opens the URL through the platform; this stub only prints it and records it on the
        /// host.
        /// </summary>
        public static void OpenURL(string url)
        {
            Console.Out.WriteLine("OpenURL: " + url);
            UnityHost.LastOpenedUrl = url;
        }

        internal static string DefaultDataPath()
        {
            string fromEnvironment = Environment.GetEnvironmentVariable("PURPLE_DATA_PATH");
            if (!string.IsNullOrEmpty(fromEnvironment))
            {
                return fromEnvironment;
            }
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PurplePlayer");
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;

        public static int height { get; set; } = 1080;

        public static bool fullScreen { get; set; } = true;
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get
            {
                string machineId = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
                return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(machineId))).ToLowerInvariant();
            }
        }

        public static DeviceType deviceType
        {
            // Always Desktop here, unlike Unity, which reports the type of the running device.
            get { return DeviceType.Desktop; }
        }
    }
}
