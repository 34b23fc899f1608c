/*
 * Captures a set number of frames of the running scene as PNG files with transparency. Start makes
 * a fresh output folder and two orthographic cameras that copy the world camera's pose, one
 * clearing to black and one to white. Update then starts a Capture coroutine each frame; each one
 * renders both views, works out per-pixel alpha from their difference and writes one file. Once
 * the frame count is reached, Capture sets done and LateUpdate frees the textures and cameras,
 * resets the capture frame rate and removes the component.
 */
using System.Collections;
using System.IO;
using UnityEngine;

public class AnimationToPNG : MonoBehaviour
{
  public string animationName = string.Empty;
  public string folder = "PNG_Animations";
  public int frameRate = 1;
  public int framesToCapture = 1;
  public float pixelsToWorldUnit = 150f;
  private Camera whiteCam;
  private Camera blackCam;
  private bool useRenderTexture;
  private int videoframe;
  private float originaltimescaleTime;
  private bool done;
  private bool readyToCapture;
  private float cameraSize;
  private Texture2D texb;
  private Texture2D texw;
  private Texture2D outputtex;
  private RenderTexture blackCamRenderTexture;
  private RenderTexture whiteCamRenderTexture;
  private string realFolder = string.Empty;

  public void Start()
  {
    // With a Pro license each camera renders into its own RenderTexture; otherwise both cameras
    // share the screen, split into left and right halves by the rects set below.
    this.useRenderTexture = Application.HasProLicense();
    // Fixes game time to advance 1/frameRate seconds per rendered frame, so saved frames are
    // evenly spaced however long each capture takes.
    Time.captureFramerate = this.frameRate;
    this.realFolder = this.folder;
    int suffix = 1;
    // Earlier output is never overwritten: if "PNG_Animations" exists the loop tries
    // "PNG_Animations1", then "PNG_Animations2", and so on until a name is free.
    while (Directory.Exists(this.realFolder))
    {
      this.realFolder = this.folder + suffix;
      ++suffix;
    }
    Directory.CreateDirectory(this.realFolder);
    // Kept so Capture can restore it after pausing time.
    this.originaltimescaleTime = Time.timeScale;
    // This reduces to Screen.height / (2 * pixelsToWorldUnit); a 1080-pixel-high screen at 150
    // pixels per unit gives 3.6.
    this.cameraSize = (float) Screen.width / ((float) Screen.width / (float) Screen.height * 2f * this.pixelsToWorldUnit);
    GameObject blackCamObject = new GameObject("Black Camera");
    blackCamObject.transform.position = Backbone.instance.worldCamera.cameraInstance.transform.position;
    blackCamObject.transform.eulerAngles = Backbone.instance.worldCamera.cameraInstance.transform.eulerAngles;
    this.blackCam = blackCamObject.AddComponent<Camera>();
    this.blackCam.backgroundColor = Color.black;
    this.blackCam.orthographic = true;
    this.blackCam.orthographicSize = this.cameraSize;
    this.blackCam.orthographicSize = Backbone.instance.worldCamera.cameraInstance.orthographicSize;
    // The MainCamera tag makes Camera.main return the black camera while capturing.
    this.blackCam.tag = "MainCamera";
    GameObject whiteCamObject = new GameObject("White Camera");
    whiteCamObject.transform.position = Backbone.instance.worldCamera.cameraInstance.transform.position;
    whiteCamObject.transform.eulerAngles = Backbone.instance.worldCamera.cameraInstance.transform.eulerAngles;
    this.whiteCam = whiteCamObject.AddComponent<Camera>();
    this.whiteCam.backgroundColor = Color.white;
    this.whiteCam.orthographic = true;
    this.whiteCam.orthographicSize = Backbone.instance.worldCamera.cameraInstance.orthographicSize;
    // Split-screen layout, with black on the left and white on the right; GetTex2D and the pixel
    // loop in Capture rely on it.
    if (!this.useRenderTexture)
    {
      this.blackCam.rect = new Rect(0.0f, 0.0f, 0.5f, 1f);
      this.whiteCam.rect = new Rect(0.5f, 0.0f, 0.5f, 1f);
    }
    this.readyToCapture = true;
  }

  private void Update()
  {
    if (this.done || !this.readyToCapture)
      return;
    // A new coroutine starts every frame until done is set; each one writes at most one frame.
    this.StartCoroutine(this.Capture());
  }

  private void LateUpdate()
  {
    if (!this.done)
      return;
    UnityEngine.Object.DestroyImmediate(this.texb);
    UnityEngine.Object.DestroyImmediate(this.texw);
    UnityEngine.Object.DestroyImmediate(this.outputtex);
    if (this.useRenderTexture)
    {
      // Each camera is detached and the active target cleared before its render texture is
      // destroyed, so nothing still points at the freed texture.
      this.whiteCam.targetTexture = null;
      RenderTexture.active = null;
      UnityEngine.Object.DestroyImmediate(this.whiteCamRenderTexture);
      UnityEngine.Object.Destroy(this.whiteCam.gameObject);
      this.blackCam.targetTexture = null;
      RenderTexture.active = null;
      UnityEngine.Object.DestroyImmediate(this.blackCamRenderTexture);
      UnityEngine.Object.Destroy(this.blackCam.gameObject);
    }
    else
    {
      UnityEngine.Object.Destroy(this.whiteCam.gameObject);
      UnityEngine.Object.Destroy(this.blackCam.gameObject);
    }
    // Zero returns Unity to normal real-time frame timing.
    Time.captureFramerate = 0;
    this.done = false;
    UnityEngine.Object.Destroy(this);
  }

  private IEnumerator Capture()
  {
    if (this.videoframe < this.framesToCapture)
    {
      // Frames are named by Time.frameCount padded to four digits; for example, frame 37 of
      // animation "walk" becomes "walk0037.png" inside realFolder.
      string filename = $"{this.realFolder}/" + this.animationName + $"{Time.frameCount:D04}" + ".png";
      // Game time is frozen while this frame is read back and is restored only after the PNG has
      // been written.
      Time.timeScale = 0.0f;
      yield return new WaitForEndOfFrame();
      // Textures from the previous capture are released before new ones are made.
      if (this.texb != null)
        UnityEngine.Object.Destroy(this.texb);
      if (this.texw != null)
        UnityEngine.Object.Destroy(this.texw);
      if (this.outputtex != null)
        UnityEngine.Object.Destroy(this.outputtex);
      if (this.useRenderTexture)
      {
        RenderTexture.active = null;
        if (this.blackCamRenderTexture != null)
          UnityEngine.Object.DestroyImmediate(this.blackCamRenderTexture);
        if (this.whiteCamRenderTexture != null)
          UnityEngine.Object.DestroyImmediate(this.whiteCamRenderTexture);
        this.blackCamRenderTexture = new RenderTexture(Screen.width, Screen.height, 24, RenderTextureFormat.ARGB32);
        this.whiteCamRenderTexture = new RenderTexture(Screen.width, Screen.height, 24, RenderTextureFormat.ARGB32);
        this.blackCam.targetTexture = this.blackCamRenderTexture;
        this.blackCam.Render();
        // ReadPixels in GetTex2D copies from RenderTexture.active, so each render texture is made
        // active just before it is read.
        RenderTexture.active = this.blackCamRenderTexture;
        this.texb = this.GetTex2D(true);
        this.whiteCam.targetTexture = this.whiteCamRenderTexture;
        this.whiteCam.Render();
        RenderTexture.active = this.whiteCamRenderTexture;
        this.texw = this.GetTex2D(true);
      }
      else
      {
        // On the shared screen, texb holds the whole screen with both views, while texw holds only
        // the left half; the loop below reads both views out of texb.
        this.texb = this.GetTex2D(true);
        this.texw = this.GetTex2D(false);
      }
      if (this.texw && this.texb)
      {
        int width = Screen.width;
        int height = Screen.height;
        // Split-screen output is half the screen width, matching one camera's viewport.
        if (!this.useRenderTexture)
          width /= 2;
        this.outputtex = new Texture2D(width, height, TextureFormat.ARGB32, false);
        for (int y = 0; y < this.outputtex.height; ++y)
        {
          for (int x = 0; x < this.outputtex.width; ++x)
          {
            float whiteMinusBlack;
            if (this.useRenderTexture)
            {
              // Only red is compared. A pixel with coverage a and colour c shows a*c over black
              // and a*c + (1 - a) over white, so white minus black equals 1 - a.
              whiteMinusBlack = this.texw.GetPixel(x, y).r - this.texb.GetPixel(x, y).r;
            }
            else
            {
              whiteMinusBlack = this.texb.GetPixel(x + width, y).r - this.texb.GetPixel(x, y).r;
            }
            float alpha = 1f - whiteMinusBlack;
            // Dividing by alpha undoes the darkening from the black background. For example,
            // half-covered red reads 0.5 over black and 1.0 over white, giving alpha 0.5 and red
            // 0.5 / 0.5 = 1. An alpha of zero maps to clear rather than dividing by zero.
            Color color = alpha == 0f ? Color.clear : this.texb.GetPixel(x, y) / alpha;
            color.a = alpha;
            this.outputtex.SetPixel(x, y, color);
          }
        }
        byte[] pngData = this.outputtex.EncodeToPNG();
        File.WriteAllBytes(filename, pngData);
        // Time resumes, and the frame counts, only once the file is on disk.
        Time.timeScale = this.originaltimescaleTime;
        ++this.videoframe;
      }
    }
    else
    {
      Debug.Log("Complete! " + this.videoframe + " videoframes rendered (0 indexed)");
      this.done = true;
    }
  }

  /// <summary>
  /// Copies a screen-sized region from the active render target, or the screen when none is set,
  /// starting at the bottom-left corner. When renderAll is false it copies only the left half.
  /// </summary>
  private Texture2D GetTex2D(bool renderAll)
  {
    int width = Screen.width;
    int height = Screen.height;
    if (!renderAll)
      width /= 2;
    Texture2D tex2D = new Texture2D(width, height, TextureFormat.ARGB32, false);
    tex2D.ReadPixels(new Rect(0.0f, 0.0f, width, height), 0, 0);
    tex2D.Apply();
    return tex2D;
  }
}
