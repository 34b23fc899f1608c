/*
 * Shows a Texture2D through a RawImage and takes ownership of it, so assigning a new texture
 * destroys the previous one.
 */
using UnityEngine;
using UnityEngine.UI;
public class RawImageWrapper : UIObject{
  public RawImage image;
  Texture2D tex;

  public override void CreateUI(){
    Pivot(UIAnchor.Center);
    image = gameObject.AddComponent<RawImage>();
    image.color = Color.white;
  }

  public override void Style(){
  }

  /// <summary>
  /// A width of 0 uses the texture's pixel size; otherwise the height keeps the aspect ratio, so a
  /// 200x100 texture at width 50 gets height 25.
  /// </summary>
  public RawImageWrapper Texture(Texture2D tex, float width = 0){
    CleanUp();
    this.tex = tex;
    this.image.texture = tex;
    if(width == 0){
      PreferredWidth(tex.width);
      PreferredHeight(tex.height);
    } else {
      FixedWidth(width);
      FixedHeight((float) tex.height / tex.width * width);
    }
    return this;
  }

  internal void CleanUp(){
    // Destroys whatever texture the RawImage holds, so a texture passed to Texture ends its life
    // here when replaced or cleaned up.
    if(this.image.texture != null){
      Object.Destroy(this.image.texture);
      this.image.texture = null;
      tex = null;
    }
  }

  internal Texture2D GetTexture(){
    return tex;
  }
}
