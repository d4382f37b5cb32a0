// Stand-in for Unity's ScreenCapture: nothing is rendered, so a capture is a blank (black) image of the screen's size.
using System.IO;

namespace UnityEngine
{
    public static partial class ScreenCapture
    {
        public enum StereoScreenCaptureMode { LeftEye = 1, RightEye = 2, BothEyes = 3 }
        public static void CaptureScreenshot(string filename) => CaptureScreenshot(filename, 1);
        public static void CaptureScreenshot(string filename, int superSize)
        {
            var tex = CaptureScreenshotAsTexture(superSize);
            try
            {
                // The PNG is written at once, inside this call, whereas Unity writes the file
                // after the frame has finished rendering.
                var full = Path.GetFullPath(filename);
                var dir = Path.GetDirectoryName(full);
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                File.WriteAllBytes(full, tex.EncodeToPNG());
            }
            catch (System.Exception e) { Debug.LogError("Failed to store screen shot (" + filename + "): " + e.Message); }
        }
        public static void CaptureScreenshot(string filename, StereoScreenCaptureMode stereoCaptureMode) => CaptureScreenshot(filename, 1);
        public static Texture2D CaptureScreenshotAsTexture() => CaptureScreenshotAsTexture(1);
        public static Texture2D CaptureScreenshotAsTexture(int superSize)
        {
            int s = superSize < 1 ? 1 : superSize;
            return Texture2D.Filled(Screen.width * s, Screen.height * s, new Color32(0, 0, 0, 255), "");
        }
        public static Texture2D CaptureScreenshotAsTexture(StereoScreenCaptureMode stereoCaptureMode) => CaptureScreenshotAsTexture(1);
    }
}
