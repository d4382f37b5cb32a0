/*
 * Renders the attached camera into an offscreen texture of resWidth by resHeight and saves it as a
 * timestamped PNG under persistentDataPath/screenshots. The K key or a call to TakeHiResShot
 * triggers the capture.
 */
using UnityEngine;
using System.IO;

public class HighResScreenshots : MonoBehaviour
{
    public int resWidth = 1024;
    public int resHeight = 768;
	private bool takeHiResShot;

	public static string ScreenShotName(int width, int height) 
	{
		// Names have one-second resolution, so two shots taken in the same second write to the
		// same file.
		return string.Format("{0}/screenshots/screen_{1}x{2}_{3}.png", 
                             Application.persistentDataPath, 
                             width, height, 
                             System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
	}

	public void TakeHiResShot() 
	{
		takeHiResShot = true;
	}

	void LateUpdate() 
	{ 
		takeHiResShot |= Input.GetKeyDown("k");
		if (takeHiResShot) 
		{
			try 
			{
				RenderTexture rt = new RenderTexture(resWidth, resHeight, 24);
				GetComponent<Camera>().targetTexture = rt;
				UnityEngine.Texture2D screenShot = new UnityEngine.Texture2D(resWidth, resHeight, UnityEngine.TextureFormat.RGB24, false);
				GetComponent<Camera>().Render();
				// ReadPixels copies from the active render texture, so it must be set after
				// rendering and before reading.
				RenderTexture.active = rt;
				screenShot.ReadPixels(new Rect(0, 0, resWidth, resHeight), 0, 0);
				GetComponent<Camera>().targetTexture = null;
				RenderTexture.active = null; // added to avoid errors
				Destroy(rt);
				byte[] bytes = screenShot.EncodeToPNG();
				string filename = ScreenShotName(resWidth, resHeight);
				Directory.CreateDirectory(Path.GetDirectoryName(filename));
				System.IO.File.WriteAllBytes(filename, bytes);
				Debug.Log(string.Format("Took screenshot to: {0}", filename));
			}
			finally
			{
				// Clearing the flag in finally stops a failing capture from retrying every frame.
				takeHiResShot = false;
			}
		}
	}
}
