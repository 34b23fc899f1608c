using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Asset listing every UI sprite; UIKit loads it from Resources ("SpriteList") and looks sprites up
/// by name. Sprites kept under Resources/Sprites are found as well. Init must run before GetSprite.
/// </summary>
public class SpriteList : ScriptableObject
{
    public List<Sprite> sprites = new List<Sprite>();

    Dictionary<string, Sprite> spritesByName;
    HashSet<string> reportedMissing;

    /// <summary>
    /// Builds the name lookup; a listed sprite wins over a Resources/Sprites one of the same name.
    /// </summary>
    public void Init()
    {
        spritesByName = new Dictionary<string, Sprite>();
        reportedMissing = new HashSet<string>();
        foreach (Sprite sprite in Resources.LoadAll<Sprite>("Sprites")) {
            spritesByName[sprite.name] = sprite;
        }
        if (sprites != null) {
            foreach (Sprite sprite in sprites) {
                if (sprite != null) {
                    spritesByName[sprite.name] = sprite;
                }
            }
        }
    }

    /// <summary>
    /// Null for a name the list lacks; each missing name is logged once.
    /// </summary>
    public Sprite GetSprite(string name)
    {
        Sprite sprite;
        if (name != null && spritesByName.TryGetValue(name, out sprite)) {
            return sprite;
        }
        if (reportedMissing.Add(name ?? string.Empty)) {
            Debug.LogError("Sprite not in the sprite list: " + name);
        }
        return null;
    }
}
