// Stand-in for UnityEngine.SystemInfo: describes this machine (no graphics device).
using System;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum DeviceType
    {
        Unknown = 0,
        Handheld = 1,
        Console = 2,
        Desktop = 3
    }

    public sealed class SystemInfo
    {
        public static DeviceType deviceType
        {
            // Always Desktop in this stub, while Unity reports the kind of device the player runs
            // on.
            get { return DeviceType.Desktop; }
        }

        public static string deviceModel
        {
            get { return Environment.MachineName; }
        }

        public static string operatingSystem
        {
            get { return RuntimeInformation.OSDescription; }
        }

        public static string graphicsDeviceName
        {
            get { return "Null Device"; }
        }

        public static string graphicsDeviceVendor
        {
            get { return "None"; }
        }

        public static string graphicsDeviceVersion
        {
            get { return "NULL 1.0 [1.0]"; }
        }

        public static int graphicsMemorySize
        {
            get { return 0; }
        }
    }
}
