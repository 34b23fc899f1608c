/*
 * Routes each VisualObject call to the HighlightableVOCollection named by that VO's voCollection
 * string, so VOs with the same name share one mesh. Any method can create a collection on first
 * use, including RemoveVO and HideVO, and collections stay in the map once created. Clear and
 * ShadowSettingUpdated visit every existing collection.
 */
using ZalsaRix.Fbx;
using System.Collections.Generic;
using System;
using UnityEngine;

/** Keeps track of all VOCollections. */
public class VOCollectionManager{

    private Dictionary<string, HighlightableVOCollection> collections = new Dictionary<string, HighlightableVOCollection>();

    private HighlightableVOCollection GetCollection(VisualObject vo){
        HighlightableVOCollection collection;
        if(collections.TryGetValue(vo.voCollection, out collection)){
            return collection;
        }
        // The new collection gets its own GameObject named after the key. Its shadow detail level
        // comes from the first VO that asks for it, and later VOs do not change it.
        collection = new GameObject { name = vo.voCollection + "_voCollection" }.AddComponent<HighlightableVOCollection>();
        collection.SetShadowDetailLevel(vo.spec.fbx.shadowDetailLevel);

        collections[vo.voCollection] = collection;
        return collection;
    }

    public void InitVO(VisualObject vo, string materialSetId){
        GetCollection(vo).InitVO(vo, materialSetId, vo.spec);
    }

    public void InitTileVO(VisualObject vo, string materialSetId){
        GetCollection(vo).InitTileVO(vo, materialSetId, vo.spec);
    }

    /// <summary>
    /// Passes a null test, which the collection treats as matching every geometry name.
    /// </summary>
    public void SetDynamicProperties(VisualObject vo, float hueShift, string mainTexture, string patternTexture, bool desaturated){
        GetCollection(vo).SetDynamicPropertiesIfGeometryNameSatisfies(vo, null, hueShift, mainTexture, patternTexture, desaturated);
    }

    public void SetDynamicPropertiesIfGeometryNameSatisfies(VisualObject vo, Func<string, bool> satisfies, 
        float hueShift, string mainTexture, string patternTexture, bool desaturated){
        GetCollection(vo).SetDynamicPropertiesIfGeometryNameSatisfies(vo, satisfies, hueShift, mainTexture, patternTexture, desaturated);
    }

    public void UpdateVO(VisualObject vo, bool forceDraw){
        GetCollection(vo).UpdateVO(vo, forceDraw);
    }

    public void AddVO(VisualObject vo){
        GetCollection(vo).AddVO(vo);
    }

    public void RemoveVO(VisualObject vo){
        GetCollection(vo).RemoveVO(vo);
    }

    public void HideVO(VisualObject vo){
        GetCollection(vo).HideVO(vo);
    }

    public void SelectMeshes(VisualObject vo, FBXSpec.SelectMesh selectMesh, List<int> parameterNumbers, List<int> randomNumbers, List<int> randomTextureNumbers){
        GetCollection(vo).SelectMeshes(vo, selectMesh, parameterNumbers, randomNumbers, randomTextureNumbers);
    }

    /// <summary>
    /// Empties each collection but keeps the objects and their map entries, so later VOs reuse
    /// them.
    /// </summary>
    internal void Clear(){
        foreach(HighlightableVOCollection collection in collections.Values){
            collection.ClearEverything();
        }
    }

    internal void Highlight(VisualObject vo, int n){
        GetCollection(vo).HighlightVO(vo, n);
    }

    internal void Unhighlight(VisualObject vo){
        GetCollection(vo).UnhighlightVO(vo);
    }

    internal void SwitchToFadeMaterials(VisualObject vo, HashSet<FadeManager.MaterialValue> fadeMats){
        GetCollection(vo).SwitchToFadeMaterials(vo, fadeMats);
    }

    internal void SwitchToDefaultMaterials(VisualObject vo){
        GetCollection(vo).SwitchToDefaultMaterials(vo);
    }

    internal void ShadowSettingUpdated(){
        foreach(HighlightableVOCollection voCollection in collections.Values){
            voCollection.ShadowSettingUpdated();
        }
    }

}
