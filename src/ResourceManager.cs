/*
 * Loads every prefab, sprite, material, music clip and texture under fixed Resources folders into
 * dictionaries keyed by asset name, then serves lookups and prefab instances by name. Init must
 * run before any other method, because the dictionaries are created only there. A name that is not
 * present makes the dictionary indexers throw KeyNotFoundException.
 */
using UnityEngine;
using System.Collections.Generic;

public class ResourceManager : BaseGameObject
{
    Dictionary<string, GameObject> prefabs;
    public Dictionary<string, Sprite> spriteByName;
    public Dictionary<string, Material> materialByName;
    public Dictionary<string, AudioClip> musicByName;
    public Dictionary<string, Texture2D> textureByName;

    public void       Init()
    {
        // The untyped LoadAll returns plain Objects, so each entry is cast to GameObject below.
        var rawPrefabs = Resources.LoadAll("Prefabs/", typeof(GameObject));
        prefabs = new Dictionary<string, GameObject>();

        foreach (var rawPrefab in rawPrefabs)
        {
            var prefab = (GameObject)rawPrefab;
            // Assets with the same name overwrite each other, so the last one loaded wins.
            prefabs[prefab.name] = prefab;
        }

        Sprite[] rawSprites = Resources.LoadAll<Sprite>("Sprites/");
        spriteByName = new Dictionary<string, Sprite>();

        foreach (var rawSprite in rawSprites)
        {
            spriteByName[rawSprite.name] = rawSprite;
        }

        Material[] rawMaterials = Resources.LoadAll<Material>("Materials/");
        materialByName = new Dictionary<string, Material>();

        foreach (var rawMaterial in rawMaterials)
        {
            materialByName[rawMaterial.name] = rawMaterial;
        }

        AudioClip[] rawMusics = Resources.LoadAll<AudioClip>("Music/");
        musicByName = new Dictionary<string, AudioClip>();
        foreach (var rawMusic in rawMusics)
        {
            musicByName[rawMusic.name] = rawMusic;
        }

        Texture2D[] rawTextures = Resources.LoadAll<Texture2D>("Textures/");
        textureByName = new Dictionary<string, Texture2D>();
        foreach (var rawTexture in rawTextures)
        {
            textureByName[rawTexture.name] = rawTexture;
        }
    }

    internal Texture2D GetCursor(string v) {
        return textureByName[v];
    }

    public T CreatePrefab<T>()
    {
        // The prefab must be named exactly as the type's ToString text, which includes the
        // namespace for a namespaced type; GetComponent<T> gives null if the instance lacks T.
        return GameObject.Instantiate(prefabs[typeof(T).ToString()]).GetComponent<T>();
    }

    public T CreatePrefab<T>(string id)
    {
        return GameObject.Instantiate(prefabs[id]).GetComponent<T>();
    }

    public GameObject CreatePrefabGameObject(string id)
    {
        return GameObject.Instantiate(prefabs[id]);
    }
}
