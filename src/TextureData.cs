using UnityEngine;

/// <summary>
/// The slot one material's textures take in a TextureAtlas. x, y, width and height are in atlas
/// pixels; rect is the same slot in 0..1 atlas UV space (set when the atlas is built), which
/// Geometry.UpdateUVs maps the model's own 0..1 UVs into.
/// </summary>
public class TextureData
{
    public int x;
    public int y;
    public int width;
    public int height;
    public Rect rect;
}
