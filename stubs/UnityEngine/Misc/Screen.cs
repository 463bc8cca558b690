// Stand-in for the Unity engine: the screen (a 1920x1080 display) and screenshots (a blank PNG).
using System.IO;
namespace UnityEngine
{
    public enum FullScreenMode { FullScreenWindow = 1, Windowed = 3 }

    public struct Resolution
    {
        public int width, height;
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static FullScreenMode fullScreenMode = FullScreenMode.FullScreenWindow;
        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080 };
        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1280, height = 720 }, new Resolution { width = 1280, height = 800 },
            new Resolution { width = 1600, height = 900 }, new Resolution { width = 1920, height = 1080 },
        };
        /// <summary>
        /// Applied at once here, while Unity applies the switch when the current frame is finished.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
        }
    }

    public static class ScreenCapture
    {
        // A 1x1 transparent PNG.
        static readonly byte[] s_blankPng = System.Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");
        /// <summary>
        /// superSize is ignored here, while Unity scales the capture by it.
        /// </summary>
        public static void CaptureScreenshot(string filename, int superSize = 1)
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(filename));
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(filename, s_blankPng);
        }
    }
}
