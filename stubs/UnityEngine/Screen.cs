// Stand-in for Unity: Screen, Resolution, SleepTimeout, Cursor, QualitySettings, SystemInfo. Plain: they hold the
// values set on them (the screen is 1920x1080 until SetResolution); SystemInfo reports this machine, with no
// graphics device (as Unity's null device).
using System;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public partial struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
    }

    public sealed partial class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public sealed partial class Screen
    {
        static int sWidth = 1920, sHeight = 1080;
        public static int width { get { return sWidth; } }
        public static int height { get { return sHeight; } }
        public static bool fullScreen { get; set; } = true;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        static Resolution Res(int w, int h) { return new Resolution { width = w, height = h, refreshRate = 60 }; }

        // The full-screen modes of a 1920x1080 display, smallest first, as Unity lists them.
        public static Resolution[] resolutions
        {
            get { return new[] { Res(640, 480), Res(800, 600), Res(1024, 768), Res(1280, 720), Res(1366, 768), Res(1600, 900), Res(1920, 1080) }; }
        }

        /// <summary>
        /// Always 1920x1080 at 60 Hz, whatever SetResolution sets, unlike Unity, which reports the
        /// display's actual mode.
        /// </summary>
        public static Resolution currentResolution { get { return Res(1920, 1080); } }

        public static void SetResolution(int width, int height, bool fullscreen) { SetResolution(width, height, fullscreen, 0); }
        /// <summary>
        /// preferredRefreshRate is ignored and width and height change at once, unlike Unity, which
        /// uses the rate where the display offers it and switches only when the current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
        {
            sWidth = width; sHeight = height; fullScreen = fullscreen;
        }
    }

    public sealed partial class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public enum AnisotropicFiltering { Disable = 0, Enable = 1, ForceEnable = 2 }
    public enum BlendWeights { OneBone = 1, TwoBones = 2, FourBones = 4 }
    public enum ShadowProjection { CloseFit = 0, StableFit = 1 }

    public sealed partial class QualitySettings : Object
    {
        public static int masterTextureLimit { get; set; }
        public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;
        public static float lodBias { get; set; } = 1f;
        public static BlendWeights blendWeights { get; set; } = BlendWeights.TwoBones;
        public static bool softVegetation { get; set; } = true;
        public static int pixelLightCount { get; set; } = 4;
        public static bool realtimeReflectionProbes { get; set; } = true;
        public static int shadowCascades { get; set; } = 4;
        public static float shadowDistance { get; set; } = 150f;
        public static ShadowProjection shadowProjection { get; set; } = ShadowProjection.StableFit;
        public static int particleRaycastBudget { get; set; } = 4096;
        public static int antiAliasing { get; set; }
        public static int vSyncCount { get; set; } = 1;
    }

    public sealed partial class SystemInfo
    {
        public static string operatingSystem { get { return RuntimeInformation.OSDescription + (Environment.Is64BitOperatingSystem ? " 64bit" : ""); } }
        public static string processorType { get { return RuntimeInformation.ProcessArchitecture.ToString(); } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20); } }
        public static string graphicsDeviceName { get { return "Null Device"; } }
        public static string graphicsDeviceVendor { get { return "Unity Technologies"; } }
        public static int graphicsDeviceID { get { return 0; } }
        public static int graphicsDeviceVendorID { get { return 0; } }
        public static int graphicsMemorySize { get { return 0; } }
        public static int graphicsShaderLevel { get { return 0; } }
        public static int graphicsPixelFillrate { get { return -1; } }
    }
}
