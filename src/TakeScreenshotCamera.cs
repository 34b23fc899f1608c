using System.Collections;
using System.IO;
using UnityEngine;

/// <summary>
/// On the world camera: when enabled, grabs the next rendered frame (the world without the UI) at
/// the end of the frame, then disables itself. captureNewThumb makes a save-game thumbnail in
/// currentThumb; captureSaveScreen names a PNG file to write the frame to.
/// </summary>
public class TakeScreenshotCamera : MonoBehaviour
{
    public const int ThumbWidth = 480;

    public bool captureNewThumb;
    public Texture2D currentThumb;
    public string captureSaveScreen;

    private bool capturing;

    /// <summary>
    /// The screenshots folder in the user data folder, made when first asked for.
    /// </summary>
    public static string Path
    {
        get
        {
            string path = Backbone.USER_DATA_PATH + "Screenshots/";
            Directory.CreateDirectory(path);
            return path;
        }
    }

    private void Update()
    {
        if (capturing)
        {
            return;
        }
        if (!captureNewThumb && captureSaveScreen == null)
        {
            enabled = false;
            return;
        }
        capturing = true;
        StartCoroutine(CaptureAtEndOfFrame());
    }

    private IEnumerator CaptureAtEndOfFrame()
    {
        yield return new WaitForEndOfFrame();
        int width = Screen.width;
        int height = Screen.height;
        Texture2D shot = new Texture2D(width, height, TextureFormat.RGB24, false);
        shot.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        shot.Apply();
        if (captureSaveScreen != null)
        {
            try
            {
                File.WriteAllBytes(captureSaveScreen, shot.EncodeToPNG());
            }
            catch (System.Exception e)
            {
                Debug.LogException(new System.Exception("Could not write screenshot " + captureSaveScreen, e));
            }
            captureSaveScreen = null;
        }
        if (captureNewThumb)
        {
            if (currentThumb != null)
            {
                Destroy(currentThumb);
            }
            currentThumb = Shrink(shot, ThumbWidth);
            captureNewThumb = false;
        }
        Destroy(shot);
        capturing = false;
        enabled = false;
    }

    /// <summary>
    /// Nearest-pixel copy at width pixels across, keeping the aspect ratio.
    /// </summary>
    private static Texture2D Shrink(Texture2D source, int width)
    {
        width = Mathf.Min(width, source.width);
        int height = Mathf.Max(1, source.height * width / source.width);
        Color[] from = source.GetPixels();
        Color[] to = new Color[width * height];
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                to[y * width + x] = from[(y * source.height / height) * source.width + x * source.width / width];
            }
        }
        Texture2D thumb = new Texture2D(width, height, TextureFormat.RGB24, false);
        thumb.SetPixels(to);
        thumb.Apply();
        return thumb;
    }
}
