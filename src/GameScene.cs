/*
 * Scene root that owns render-side helpers: lazily added fade and transformation managers, a
 * visual debugger, object pools keyed by spec id, and one point mesh per point type. The Animate
 * methods create visual objects for changes, animate them with fades, shrinks or stretches, and
 * then hand them to the model thread through callbacks before the tool that began the change is
 * notified. Clear tears down pools, child objects, pending animations, atmosphere sounds and point
 * meshes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameScene : BaseGameObject
{
  private FadeManager _fadeManager;
  private TransformationManager _transformationManager;
  private VisualDebugger _visualDebugger;
  private int _GameTimeID;
  private Dictionary<string, MonoPool> monoPools = new Dictionary<string, MonoPool>();
  public Dictionary<PointType, PointMesh> pointMeshByType = new Dictionary<PointType, PointMesh>();
  public VOCollectionManager voCollectionManager = new VOCollectionManager();

  /// <summary>
  /// Added to this GameObject on first access, so all callers share one instance; the same holds
  /// for transformationManager.
  /// </summary>
  public FadeManager fadeManager
  {
    get
    {
      if (this._fadeManager == null)
        this._fadeManager = this.gameObject.AddComponent<FadeManager>();
      return this._fadeManager;
    }
  }

  public TransformationManager transformationManager
  {
    get
    {
      if (this._transformationManager == null)
        this._transformationManager = this.gameObject.AddComponent<TransformationManager>();
      return this._transformationManager;
    }
  }

  public VisualDebugger visualDebugger
  {
    get
    {
      if (this._visualDebugger == null)
        this._visualDebugger = new VisualDebugger();
      return this._visualDebugger;
    }
  }

  private void Start()
  {
    // Caches the shader property ID that UpdateValues writes.
    this._GameTimeID = Shader.PropertyToID("_GameTime");
    this.CreatePointMesh(PointType.Ecology, 1.2f, 0.45f);
    this.CreatePointMesh(PointType.Science, 1.2f, 0.45f);
    this.CreatePointMesh(PointType.Prestige, 3.6f, 3.214f);
    this.CreatePointMesh(PointType.NegPrestige, 3.6f, 3.214f);
  }

  private void CreatePointMesh(PointType type, float height, float duration)
  {
    GameObject gameObject = new GameObject();
    gameObject.name = type.ToString() + "PointMesh";
    PointMesh pointMesh = gameObject.AddComponent<PointMesh>();
    // Resource names are derived from the type name; Ecology gives object "EcologyPointMesh",
    // material "EcologyMaterial" and sound "ecologyGainSound".
    pointMesh.Setup(type.ToString() + "Material", height, duration, type.ToString().ToLowerInvariant() + "GainSound", 1.5f, 0.5f);
    this.pointMeshByType[type] = pointMesh;
  }

  private MonoPool GetMonoPool(ObjectSpec spec)
  {
    MonoPool monoPool;
    string id = spec.id;
    // One pool per spec id, created on first request and reused afterwards.
    if (!this.monoPools.TryGetValue(id, out monoPool))
    {
      monoPool = new MonoPool(spec);
      this.monoPools[id] = monoPool;
    }
    return monoPool;
  }

  internal void SetPointFloatOff(bool b)
  {
    foreach (PointMesh pointMesh in this.pointMeshByType.Values)
      pointMesh.SetVisible(b);
  }

  public VisualObject GetInstance(ObjectSpec spec) => this.GetMonoPool(spec).GetInstance();

  public void RecycleMono(VisualObject vo)
  {
    if (vo == null)
    {
      Debug.LogError("Error: vo should not be null.");
    }
    else
    {
      // Audio is stopped, muted and unregistered from the sound manager before the object returns
      // to its pool.
      if (vo.HasAudioSource())
      {
        vo.audioSource.Pause();
        vo.audioSource.Stop();
        vo.audioSource.volume = 0.0f;
        BaseGameObject.backbone.soundManager.RemoveAtmosphereSource(vo.audioSource);
      }
      // A pool for vo.voId must already exist, because the dictionary indexer throws on a missing
      // key.
      this.monoPools[vo.voId].ReturnToPool(vo);
    }
  }

  internal void Clear()
  {
    this.visualDebugger.ResetHighlights();
    // Pools are dropped and every child destroyed, so later GetInstance calls build fresh pools.
    this.monoPools.Clear();
    foreach (Transform child in this.transform)
      UnityEngine.Object.Destroy(child.gameObject);
    this.fadeManager.Clear();
    this.transformationManager.Clear();
    BaseGameObject.backbone.soundManager.ClearAtmosphereSources();
    foreach (PointMesh pointMesh in this.pointMeshByType.Values)
      pointMesh.Clear();
    this.voCollectionManager.Clear();
  }

  /// <summary>
  /// New tiles, new walls and the addRemoveWall walls fade in over 0.4 s. Then removeWallsVOs and
  /// the addRemoveWall walls shrink out over 1 s. After that, those transient walls are recycled
  /// and the removed walls hidden, the model thread assigns the new objects, and CarveTool is told
  /// on the render thread that placing has finished.
  /// </summary>
  public void AnimateInTiles(
    List<Coord> newTiles,
    List<Coord> newWalls,
    List<Coord> addRemoveWall,
    List<Coord> removeWalls,
    List<VisualObject> removeWallsVOs)
  {
    List<VisualObject> newTilesVO = new List<VisualObject>();
    List<VisualObject> newWallsVO = new List<VisualObject>();
    List<VisualObject> addRemoveWalls = new List<VisualObject>();
    List<VisualObject> VOsToFadeIn = new List<VisualObject>();
    // Both specs must exist in the store, since the dictionary indexer throws otherwise.
    ObjectSpec tileSpec = Backbone.instance.store.allObjectSpecs["tile"];
    ObjectSpec wallSpec = Backbone.instance.store.allObjectSpecs["wall"];
    foreach (Coord newTile in newTiles)
    {
      VisualObject instance = VisualObject.CreateVOAt(tileSpec, newTile);
      instance.transform.position = newTile.ToVector();
      newTilesVO.Add(instance);
      VOsToFadeIn.Add(instance);
    }
    foreach (Coord newWall in newWalls)
    {
      VisualObject instance = VisualObject.CreateVOAt(wallSpec, newWall);
      instance.transform.position = newWall.ToVector();
      newWallsVO.Add(instance);
      VOsToFadeIn.Add(instance);
    }
    foreach (Coord coord in addRemoveWall)
    {
      VisualObject instance = VisualObject.CreateVOAt(wallSpec, coord);
      instance.transform.position = coord.ToVector();
      addRemoveWalls.Add(instance);
      VOsToFadeIn.Add(instance);
    }
    this.fadeManager.FadeIn(VOsToFadeIn, 0.4f, () =>
    {
      List<VisualObject> VOsToShrink = new List<VisualObject>(removeWallsVOs);
      VOsToShrink.AddRange(addRemoveWalls);
      this.transformationManager.ShrinkOut(VOsToShrink, 1f, () =>
      {
        foreach (VisualObject visualObject in addRemoveWalls)
          visualObject.Recycle();
        foreach (VisualObject visualObject in removeWallsVOs)
          visualObject.gameObject.SetActive(false);
        ModelThread.Do(() =>
        {
          // newTilesVO and newWallsVO are in the same order as newTiles and newWalls, because each
          // object was created while walking its coordinate list.
          ModelThread.model.CreateNewTilesAndWallsAssignVisuals(newTiles, newWalls, removeWalls, newTilesVO, newWallsVO);
          RenderThread.Do(() => CarveTool.instance.FinishedPlace());
        });
      });
    });
  }

  /// <summary>
  /// Exposes the render clock to shaders as the global _GameTime.
  /// </summary>
  internal void UpdateValues() => Shader.SetGlobalFloat(this._GameTimeID, RenderThread.renderTime);

  /// <summary>
  /// Walls stretch in over 1 s. The addRemoveWalls instances are added into the caller's
  /// vosToAnimateAway set, then fade out over 0.4 s with its other objects, are recycled, and
  /// WallTool is notified. The model thread gets addWalls, whose vo fields now hold the new
  /// objects, as soon as the stretch ends, without waiting for the fade.
  /// </summary>
  public void AnimateInWalls(
    HashSet<CoordVisualObject> addWalls,
    HashSet<Coord> addRemoveWalls,
    HashSet<VisualObject> vosToAnimateAway)
  {
    List<VisualObject> VOsToAnimate = new List<VisualObject>();
    ObjectSpec objectSpec = Backbone.instance.store.allObjectSpecs["wall"];
    foreach (CoordVisualObject addWall in addWalls)
    {
      VisualObject instance = VisualObject.CreateVOAt(objectSpec, addWall.c);
      instance.transform.position = addWall.c.ToVector();
      addWall.vo = instance;
      VOsToAnimate.Add(instance);
    }
    foreach (Coord addRemoveWall in addRemoveWalls)
    {
      VisualObject instance = VisualObject.CreateVOAt(objectSpec, addRemoveWall);
      instance.transform.position = addRemoveWall.ToVector();
      VOsToAnimate.Add(instance);
      vosToAnimateAway.Add(instance);
    }
    this.transformationManager.StretchIn(VOsToAnimate, 1f, () =>
    {
      this.fadeManager.FadeOut(vosToAnimateAway, 0.4f, () =>
      {
        foreach (VisualObject visualObject in vosToAnimateAway)
          visualObject.Recycle();
        WallTool.instance.FinishedPlace();
      });
      ModelThread.Do(() => ModelThread.model.AssignVisualObjectsToWalls(addWalls));
    });
  }

  internal void AnimateInPlaceable(
    Coord coord,
    ObjectData o,
    int angle,
    Model.PlaceInfo placeInfo)
  {
    VisualObject vo = VisualObject.CreateVOAt(o.GetSpec(), coord);
    o.Do<VisualObject>(Events.EditVisualObject, vo);
    if (o.sound != null)
      o.sound.PlayPlaceSound(vo);
    Vector3 offset = new Vector3();
    // Objects that cannot be hosted on the floor are shifted by ImmobileData.HalfOffset.
    if (!o.GetSpec().hosting.CanBeHostedOnFloor())
      offset = ImmobileData.HalfOffset;
    // Raised to the floor height and turned by angle degrees about the vertical axis.
    vo.transform.position = coord.ToVector() + new Vector3(0.0f, placeInfo.floorHeight, 0.0f) + offset;
    vo.transform.localEulerAngles = new Vector3(0.0f, angle, 0.0f);
    this.transformationManager.StretchIn(new List<VisualObject>()
    {
      vo
    }, 0.76f, () => ModelThread.Do(() =>
    {
      // The object may have been removed during the 0.76 s stretch; if so, the visual is recycled
      // on the render thread instead of being assigned.
      if (o.isAlive)
      {
        o.AssignToGameScene(vo);
        o.PostAssignToGameScene();
        o.PostAssignToGameScene2();
      }
      else
        RenderThread.Do(() => vo.Recycle());
    }));
  }

  /// <summary>
  /// Instantiates a debug prefab under the debugger's parent and records it so the debugger can
  /// destroy it later.
  /// </summary>
  public T CreateDebugObject<T>(T prefab) where T : MonoBehaviour
  {
    T obj = UnityEngine.Object.Instantiate<T>(prefab);
    obj.gameObject.transform.SetParent(this.visualDebugger.parent.transform);
    this.visualDebugger.toDestroy.Add(obj);
    return obj;
  }
}
