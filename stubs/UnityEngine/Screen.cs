// Stand-in for UnityEngine.Screen, Resolution and Display: a fixed 1920x1080 window whose size SetResolution changes.
using System;

namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }

        public override string ToString()
        {
            return width + " x " + height + " @ " + refreshRate + "Hz";
        }
    }

    public sealed class Screen
    {
        static int s_width = 1920;
        static int s_height = 1080;
        static bool s_fullScreen;

        public static int width
        {
            get { return s_width; }
        }

        public static int height
        {
            get { return s_height; }
        }

        public static bool fullScreen
        {
            get { return s_fullScreen; }
            set { s_fullScreen = value; }
        }

        public static Resolution currentResolution
        {
            // Fixed here, while Unity reports the monitor's current mode.
            get { return Make(1920, 1080); }
        }

        public static Resolution[] resolutions
        {
            get { return new Resolution[] { Make(1280, 720), Make(1366, 768), Make(1600, 900), Make(1920, 1080) }; }
        }

        static Resolution Make(int w, int h)
        {
            Resolution r = new Resolution();
            r.width = w;
            r.height = h;
            r.refreshRate = 60;
            return r;
        }

        /// <summary>
        /// Applied at once here; Unity switches when the current frame is finished.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            s_width = width;
            s_height = height;
            s_fullScreen = fullscreen;
        }
    }

    public sealed class Display
    {
        public static Display[] displays = new Display[] { new Display() };

        public int renderingWidth
        {
            get { return Screen.width; }
        }

        public int renderingHeight
        {
            get { return Screen.height; }
        }

        public int systemWidth
        {
            get { return 1920; }
        }

        public int systemHeight
        {
            get { return 1080; }
        }
    }
}
