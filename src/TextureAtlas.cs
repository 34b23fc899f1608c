using System;
using System.Collections.Generic;
using UnityEngine;
using ZalsaRix.Fbx;

/// <summary>
/// Combines the textures of many materials into one texture per texture type (e.g. one
/// "DiffuseColor" atlas), so materials that differ only in their textures can share one material.
/// Slots are packed in shelves (rows) of at most MaxSize pixels; a material's textures of every
/// type share the same slot. Materials with equal TextureKeys share a slot.
/// </summary>
public class TextureAtlas
{
    public const int MaxSize = 4096;

    public HashSet<string> textureTypes;
    public bool hasAlpha;
    public Dictionary<string, Texture2D> textureByType = new Dictionary<string, Texture2D>();

    private List<KeyValuePair<MaterialData.TextureKey, TextureData>> slots = new List<KeyValuePair<MaterialData.TextureKey, TextureData>>();
    private int shelfX;
    private int shelfY;
    private int shelfHeight;
    private int usedWidth;

    public TextureAtlas(HashSet<string> textureTypes, bool hasAlpha)
    {
        this.textureTypes = textureTypes;
        this.hasAlpha = hasAlpha;
    }

    public bool Accepts(MaterialData md)
    {
        return hasAlpha == md.diffuseHasAlpha && textureTypes.SetEquals(md.textureKey.textureByType.Keys);
    }

    /// <summary>
    /// The slot for key: an existing one when an equal key was added before, otherwise a new slot
    /// of width x height. Null when the atlas has no room left.
    /// </summary>
    public TextureData GetOrAdd(MaterialData.TextureKey key, int width, int height)
    {
        foreach (var slot in slots)
        {
            if (slot.Key.Equals(key))
            {
                return slot.Value;
            }
        }
        if (shelfX + width > MaxSize)
        {
            shelfY += shelfHeight;
            shelfX = 0;
            shelfHeight = 0;
        }
        if (width > MaxSize || shelfY + height > MaxSize)
        {
            // An empty atlas always takes its first texture, clipped, so an oversized texture
            // still gets a slot.
            if (slots.Count > 0)
            {
                return null;
            }
            width = Mathf.Min(width, MaxSize);
            height = Mathf.Min(height, MaxSize);
        }
        TextureData td = new TextureData() { x = shelfX, y = shelfY, width = width, height = height };
        shelfX += width;
        shelfHeight = Mathf.Max(shelfHeight, height);
        usedWidth = Mathf.Max(usedWidth, shelfX);
        slots.Add(new KeyValuePair<MaterialData.TextureKey, TextureData>(key, td));
        return td;
    }

    /// <summary>
    /// Makes the combined texture of each type, copies every slot's source texture into it, and
    /// sets each slot's rect in 0..1 atlas space. getTexture finds a source texture by file name.
    /// </summary>
    public void Build(Func<string, Texture2D> getTexture)
    {
        int width = Mathf.Max(usedWidth, 1);
        int height = Mathf.Max(shelfY + shelfHeight, 1);
        foreach (var slot in slots)
        {
            TextureData td = slot.Value;
            td.rect = new Rect((float)td.x / width, (float)td.y / height, (float)td.width / width, (float)td.height / height);
        }
        foreach (string type in textureTypes)
        {
            Texture2D atlas = new Texture2D(width, height, TextureFormat.RGBA32, false);
            atlas.name = "atlas_" + type + (hasAlpha ? "_alpha" : "");
            foreach (var slot in slots)
            {
                Texture2D source = getTexture(slot.Key.textureByType[type].path);
                TextureData td = slot.Value;
                int w = Mathf.Min(source.width, td.width);
                int h = Mathf.Min(source.height, td.height);
                atlas.SetPixels(td.x, td.y, w, h, source.GetPixels(0, 0, w, h));
            }
            atlas.Apply();
            textureByType[type] = atlas;
        }
    }

    public void Destroy()
    {
        foreach (Texture2D t in textureByType.Values)
        {
            UnityEngine.Object.Destroy(t);
        }
        textureByType.Clear();
    }
}
