using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using ZalsaRix.Fbx;

/// <summary>
/// The Backbone's store of finished models, their textures and materials. Textures are read from
/// the Models folders (next to the FBX files that name them) and keyed by file name; models come
/// from the FBXImporter through CombineTextures, which packs their textures into atlases, remaps
/// their UVs, gives each geometry its material sets and files the model under its id.
/// </summary>
public class MeshStore : MonoBehaviour
{
    static readonly string[] TextureExtensions = new string[] { "*.png", "*.jpg" };
    static readonly string[] MaterialSetIds = new string[] { Geometry.Standard, Geometry.UI, Geometry.UIMaskable };
    const int FilesPerFrame = 20;

    public Dictionary<string, FBXModel> fbxModelById = new Dictionary<string, FBXModel>();
    public List<Material> materialList = new List<Material>();

    private Dictionary<string, Texture2D> textureByName = new Dictionary<string, Texture2D>();
    private List<TextureAtlas> atlases = new List<TextureAtlas>();
    private Dictionary<string, Dictionary<MaterialData.MaterialKey, Material>> materialByKeyBySet = new Dictionary<string, Dictionary<MaterialData.MaterialKey, Material>>();
    private Dictionary<DynamicMaterialProps, Material> dynamicMaterials = new Dictionary<DynamicMaterialProps, Material>();
    private Texture2D missingTexture;

    public IEnumerator LoadVanillaTextures()
    {
        List<Texture2D> textures = new List<Texture2D>();
        yield return ReadAllTexturesIn(Backbone.GAME_DATA_PATH, textures, e => Debug.LogException(e));
        StoreTextures(textures);
    }

    /// <summary>
    /// Reads every .png and .jpg under basePath/Models/ (all depths) into textures named after their
    /// file name, e.g. "rock.png". Unreadable files are reported through onException and skipped.
    /// </summary>
    public IEnumerator ReadAllTexturesIn(string basePath, List<Texture2D> textures, Action<Exception> onException)
    {
        List<string> files = new List<string>();
        string modelPath = basePath + "Models/";
        try
        {
            if (Directory.Exists(modelPath))
            {
                foreach (string pattern in TextureExtensions)
                {
                    files.AddRange(Directory.GetFiles(modelPath, pattern, SearchOption.AllDirectories));
                }
            }
        }
        catch (Exception ex)
        {
            onException(new Exception("Error encountered reading texture files. \n" + ex.Message, ex));
        }

        for (int i = 0; i < files.Count; i++)
        {
            try
            {
                Texture2D texture = new Texture2D(2, 2);
                if (!texture.LoadImage(File.ReadAllBytes(files[i])))
                {
                    throw new Exception("Not a readable image.");
                }
                texture.name = files[i].Replace('\\', '/').TrimBeforeFinalSlash();
                textures.Add(texture);
            }
            catch (Exception e)
            {
                onException(new Exception("Error loading texture: " + files[i] + "\n" + e.Message, e));
            }
            // Gives the loading screen a frame now and then.
            if (i % FilesPerFrame == FilesPerFrame - 1)
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// A later texture with the same file name replaces the earlier one, so mods override vanilla.
    /// </summary>
    public void StoreTextures(List<Texture2D> textures)
    {
        foreach (Texture2D t in textures)
        {
            textureByName[t.name] = t;
        }
    }

    private Texture2D GetTexture(string name)
    {
        Texture2D texture;
        if (name != null && textureByName.TryGetValue(name, out texture))
        {
            return texture;
        }
        Debug.LogWarning("Missing texture " + name + ", using a blank one.");
        if (missingTexture == null)
        {
            missingTexture = new Texture2D(4, 4);
            missingTexture.name = "missing";
        }
        return missingTexture;
    }

    /// <summary>
    /// Finishes every model of the importer and files it under its id (a later model with the same
    /// id replaces the earlier one). Runs once after all models and textures, vanilla and mods, are
    /// read.
    /// </summary>
    public IEnumerator CombineTextures(Dictionary<string, FBXModel> models)
    {
        // 1. Every material gets an atlas slot for its textures.
        var slots = new List<KeyValuePair<FBXModel, TextureData[]>>();
        foreach (FBXModel model in models.Values)
        {
            TextureData[] tds = new TextureData[model.materialList.Count];
            for (int m = 0; m < model.materialList.Count; m++)
            {
                tds[m] = AddToAtlas(model.materialList[m]);
            }
            slots.Add(new KeyValuePair<FBXModel, TextureData[]>(model, tds));
        }
        yield return null;

        // 2. The atlases are drawn and the slots get their UV rects.
        foreach (TextureAtlas atlas in atlases)
        {
            atlas.Build(GetTexture);
            yield return null;
        }

        // 3. UVs move into the slots, and each geometry gets its materials per set.
        int counter = 0;
        foreach (var kvp in slots)
        {
            FBXModel model = kvp.Key;
            try
            {
                for (int m = 0; m < model.materialList.Count; m++)
                {
                    MaterialData md = model.materialList[m];
                    if (md.textureKey.textureByType.Count > 0)
                    {
                        UpdateUVs(model, m, kvp.Value[m]);
                    }
                    foreach (string setId in MaterialSetIds)
                    {
                        model.AssignFinalMaterial(setId, GetMaterial(setId, md), md, m);
                    }
                }
                model.Finish();
                fbxModelById[model.id] = model;
            }
            catch (Exception e)
            {
                Debug.LogException(new Exception("Error finishing model " + model.id, e));
            }
            if (++counter % FilesPerFrame == 0)
            {
                yield return null;
            }
        }
    }

    private TextureData AddToAtlas(MaterialData md)
    {
        if (md.textureKey == null)
        {
            md.textureKey = new MaterialData.TextureKey();
        }
        int width = 1;
        int height = 1;
        foreach (ZalsaRix.Fbx.Texture t in md.textureKey.textureByType.Values)
        {
            Texture2D source = GetTexture(t.path);
            width = Mathf.Max(width, source.width);
            height = Mathf.Max(height, source.height);
        }
        foreach (TextureAtlas atlas in atlases)
        {
            if (atlas.Accepts(md))
            {
                TextureData td = atlas.GetOrAdd(md.textureKey, width, height);
                if (td != null)
                {
                    md.textureAtlas = atlas;
                    return td;
                }
            }
        }
        TextureAtlas newAtlas = new TextureAtlas(new HashSet<string>(md.textureKey.textureByType.Keys), md.diffuseHasAlpha);
        atlases.Add(newAtlas);
        md.textureAtlas = newAtlas;
        return newAtlas.GetOrAdd(md.textureKey, width, height);
    }

    /// <summary>
    /// Works on the geometries directly, through their own list of model material numbers, so
    /// models read back from the binary cache (which keep no model nodes) are remapped as well.
    /// </summary>
    private void UpdateUVs(FBXModel model, int materialNumber, TextureData td)
    {
        foreach (Geometry g in model.geometries)
        {
            for (int i = 0; i < g.geometryMatNumberByModelMatNumber.Count; i++)
            {
                if (g.geometryMatNumberByModelMatNumber[i] == materialNumber)
                {
                    g.UpdateUVs(i, td);
                }
            }
        }
    }

    /// <summary>
    /// Materials are shared between all materials with equal MaterialKeys (colours, atlas, texture
    /// types, alpha, unshaded). Alpha materials carry "Transparent" in their name, which turns
    /// shadows off for their geometry and keeps their fade copies in the transparent queue.
    /// </summary>
    private Material GetMaterial(string setId, MaterialData md)
    {
        Dictionary<MaterialData.MaterialKey, Material> materialByKey;
        if (!materialByKeyBySet.TryGetValue(setId, out materialByKey))
        {
            materialByKey = new Dictionary<MaterialData.MaterialKey, Material>();
            materialByKeyBySet[setId] = materialByKey;
        }
        Material material;
        if (materialByKey.TryGetValue(md.materialKey, out material))
        {
            return material;
        }
        string shader = setId != Geometry.Standard ? "UI/Default" : md.unshaded ? "Unlit/Texture" : "Standard";
        material = new Material(Shader.Find(shader));
        material.name = setId + (md.unshaded ? "Unshaded" : "") + (md.diffuseHasAlpha ? "Transparent" : "") + materialList.Count;
        material.color = md.color;
        material.SetColor("_EmissionColor", md.emissive);
        if (md.diffuseHasAlpha)
        {
            material.renderQueue = 3000;
            ZalsaRix.Fbx.Texture diffuse;
            float cutoff;
            Dictionary<string, float> cutoffs = Backbone.instance.store.parameters.alphaCutoffByTexture;
            if (cutoffs != null && md.textureKey.textureByType.TryGetValue("DiffuseColor", out diffuse)
                && cutoffs.TryGetValue(diffuse.path, out cutoff))
            {
                material.SetFloat("_Cutoff", cutoff);
            }
        }
        foreach (var kvp in md.textureAtlas.textureByType)
        {
            material.SetTexture(GetTextureProperty(kvp.Key), kvp.Value);
        }
        materialByKey[md.materialKey] = material;
        materialList.Add(material);
        return material;
    }

    private static string GetTextureProperty(string textureType)
    {
        switch (textureType)
        {
            case "DiffuseColor": return "_MainTex";
            case "NormalMap": return "_BumpMap";
            case "EmissiveColor": return "_EmissionMap";
            default: return "_" + textureType;
        }
    }

    /// <summary>
    /// A copy of the base material with the hue shift, the replacement textures (looked up by file
    /// name) and desaturation applied; equal props return the same copy until
    /// ClearDynamicMaterials.
    /// </summary>
    public Material GetDynamicMaterial(DynamicMaterialProps props)
    {
        Material material;
        if (dynamicMaterials.TryGetValue(props, out material))
        {
            return material;
        }
        material = new Material(props.baseMaterial);
        material.name = props.baseMaterial.name + "-d" + dynamicMaterials.Count;
        material.SetFloat("_HueShift", props.hueShift);
        if (props.mainTexture != null)
        {
            material.SetTexture("_MainTex", GetTexture(props.mainTexture));
        }
        if (props.patternTexture != null)
        {
            material.SetTexture("_PatternTex", GetTexture(props.patternTexture));
        }
        material.SetFloat("_Saturation", props.desaturated ? 0f : 1f);
        dynamicMaterials[props] = material;
        return material;
    }

    public void ClearDynamicMaterials()
    {
        foreach (Material m in dynamicMaterials.Values)
        {
            Destroy(m);
        }
        dynamicMaterials.Clear();
    }

    /// <summary>
    /// Drops every model, texture, atlas and material, before the whole game data is reloaded.
    /// </summary>
    public void ClearStore()
    {
        ClearDynamicMaterials();
        fbxModelById.Clear();
        foreach (Material m in materialList)
        {
            Destroy(m);
        }
        materialList.Clear();
        materialByKeyBySet.Clear();
        foreach (TextureAtlas atlas in atlases)
        {
            atlas.Destroy();
        }
        atlases.Clear();
        foreach (Texture2D t in textureByName.Values)
        {
            Destroy(t);
        }
        textureByName.Clear();
    }
}
