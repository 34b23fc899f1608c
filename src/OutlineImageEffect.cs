/*
 * Draws only the objects on a numbered Outline layer into an offscreen texture with a replacement
 * shader, then blits that texture through a blur material onto the screen, passing the camera's
 * scene image in as _SceneTex. Start must run before the first OnRenderImage, because the frame
 * pass uses the hidden camera Start creates. TempRT tracks the source size and is released on
 * disable.
 */
using UnityEngine;

public class OutlineImageEffect : MonoBehaviour
{
    public int outlineNumber;

    #region member variables
    
    private Camera AttachedCamera;
    public Shader DrawSimple;
    private Camera TempCam;
    public RenderTexture TempRT;
    public Material blitBlurMaterial = null;
    public Material blitDirectMaterial = null;
    #endregion

    #region MonoBehaviour
    void Start()
    {
        AttachedCamera = GetComponent<Camera>();
        var go = new GameObject();
        TempCam = go.AddComponent<Camera>();
        // Disabled so it renders only when called from OnRenderImage.
        TempCam.enabled = false;
        go.name = "OutlineCamera (Inactive)";
        go.transform.SetParent(transform);
    }
    void OnRenderImage(RenderTexture source, RenderTexture destination) {
        // Render the temporary render target.
        TempCam.CopyFrom(AttachedCamera);
        TempCam.clearFlags = CameraClearFlags.SolidColor;
        // Black clear leaves colour only where outlined objects are drawn.
        TempCam.backgroundColor = Color.black;
        // For example, outlineNumber 2 selects the layer named Outline2.
        TempCam.cullingMask = 1 << LayerMask.NameToLayer("Outline" + outlineNumber);

        if (TempRT == null)
        {
            Debug.Log("Creating render texture with size: "+source.width+"x"+source.height);
            TempRT = new RenderTexture(source.width, source.height, 0, RenderTextureFormat.ARGB32);
        }
        else if (TempRT.width != source.width || TempRT.height != source.height)
        {
            Debug.Log("Recreating render texture with size: " + source.width + "x" + source.height);
            TempRT.Release();
            TempRT = new RenderTexture(source.width, source.height, 0, RenderTextureFormat.ARGB32);
        }
        TempCam.targetTexture = TempRT;
        // An empty replacement tag draws every visible object with DrawSimple.
        TempCam.RenderWithShader(DrawSimple, string.Empty);
        blitBlurMaterial.SetTexture("_SceneTex", source );// input scene background or pic
        Graphics.Blit(TempRT, destination, blitBlurMaterial);
    }
    #endregion 


    private void OnDisable ()
    {
        if (TempRT != null)
        {
            TempRT.Release();
        }
        TempRT = null;
    }
}
