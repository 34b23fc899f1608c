/*
 * Builds and drives the visible model for one game object as a Unity component. The Assign methods
 * fill the child MeshController array from a plain FBX model, a tiled FBX layout or a prefab. When
 * a voCollection is set, most calls are forwarded to the scene's voCollectionManager instead and
 * no child meshes are built. Material swaps, animation, shadows, sizing and collider fitting fan
 * out over that array, which must be re-read from the children whenever meshes are added or
 * destroyed. Each mesh's animation-finished event is relayed to the assigned ObjectData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalsaRix.Fbx;
using UnityEngine;

public class VisualObject : MonoBehaviour
{
    /// <summary>
    /// One controller per sub-mesh child. It is null until a model is assigned and after
    /// DestroyExistingMeshes, and stays null on the collection path, so methods that loop over it
    /// return early when voCollection is set.
    /// </summary>
    MeshController[] meshControllers;

    SubCollider _boxCollider;
    AudioSource _audioSource;

    /// <summary>
    /// Copies made by DuplicateMeshes, tracked here so ClearDuplicates destroys exactly these and
    /// not the model's own meshes.
    /// </summary>
    HashSet<MeshController> duplicateMeshes = new HashSet<MeshController>();

    internal MeshController[] GetMeshControllers()
    {
        return meshControllers;
    }

    /// <summary>
    /// Adds a SubCollider to this game object the first time it is read, so even a read-only caller
    /// such as GetMaxStickOutXZY creates the component.
    /// </summary>
    public SubCollider boxCollider
    {
        get
        {
            if (_boxCollider == null)
            {
                _boxCollider = gameObject.AddComponent<SubCollider>();
            }
            return _boxCollider;
        }
    }

    /// <summary>
    /// Built on first read as a child object with the global world-sound settings. playOnAwake is
    /// off, so the source stays silent until a sound is played through it.
    /// </summary>
    public AudioSource audioSource
    {
        get
        {
            if (_audioSource == null)
            {
                GameObject go = new GameObject();
                go.name = "AudioSource";
                go.transform.SetParent(transform);
                // Reads the centre from spec, so spec must be assigned before the first read.
                go.transform.localPosition = spec.Get<Vector3>(EventsSpec.GetCenter);
                _audioSource = go.AddComponent<AudioSource>();
                _audioSource.spatialBlend = SingletonPrefab<Backbone>.instance.store.parameters.worldSoundSpatialBlend;
                _audioSource.dopplerLevel = SingletonPrefab<Backbone>.instance.store.parameters.worldSoundDopplerLevel;
                _audioSource.minDistance = SingletonPrefab<Backbone>.instance.store.parameters.defaultMinDistance;
                _audioSource.maxDistance = SingletonPrefab<Backbone>.instance.store.parameters.defaultMaxDistance;
                _audioSource.spread = SingletonPrefab<Backbone>.instance.store.parameters.spread;
                _audioSource.playOnAwake = false;
            }
            return _audioSource;
        }
    }

    /// <summary>
    /// Checks for a source without creating one, unlike reading audioSource.
    /// </summary>
    internal bool HasAudioSource()
    {
        return _audioSource != null;
    }

    public ObjectSpec spec;

    public string voCollection;

    public string voId { get { return spec.id; } }

    public string debugString;

    public bool usingCanvasRenderer;

    /// <summary>
    /// Null means default materials; "desaturate" or "fade" names the override now applied.
    /// SwitchToDefaultMaterials does nothing while this is null.
    /// </summary>
    string currentShader;

    /// <summary>
    /// Set handed to every mesh during desaturation; each material in it is destroyed by
    /// CleanUpMaterials.
    /// </summary>
    HashSet<Material> tempMaterials;

    string materialSetId;

    /// <summary>
    /// Meshes registered through AddExtraMesh; ClearExtraMeshes strips them from meshControllers
    /// and destroys them.
    /// </summary>
    HashSet<MeshController> extraMeshes;

    private bool onScreen = true;

    /// <summary>
    /// True once any sub-mesh built by CreateSubMesh reported animations; nothing shown here sets
    /// it back to false. It decides whether the object registers with meshControllerManager.
    /// </summary>
    private bool hasAnimation;

    /// <summary>
    /// Collider diagonal, floored at minZoomOutHideSize by UpdateColliderBounds, rescaled by
    /// SetSize and forced to 1000 by SetIsGhost.
    /// </summary>
    public float roughSize;

    public float GetRoughSize()
    {
        return roughSize;
    }

    /// <summary>
    /// Collection objects are handed to the manager. Otherwise every controller switches and
    /// currentShader becomes "fade", so a later SwitchToDefaultMaterials restores the defaults. No
    /// temporary materials are recorded on this path.
    /// </summary>
    internal void SwitchToFadeMaterials(HashSet<FadeManager.MaterialValue> fadeMats)
    {
        if (voCollection != null)
        {
            SingletonPrefab<Backbone>.instance.gameScene.voCollectionManager.SwitchToFadeMaterials(this, fadeMats);
            return;
        }

        if (meshControllers == null)
        {
            return;
        }

        foreach (MeshController meshController in meshControllers)
        {
            meshController.SwitchToFadeMaterials(fadeMats);
        }
        currentShader = "fade";
    }

    public bool dirtynessNotZero;

    /// <summary>
    /// The game object this visual stands for. It receives OnAnimationFinished and SizeUpdated
    /// events.
    /// </summary>
    ObjectData o;

    public void AssignObjectData(ObjectData o)
    {
        this.o = o;
        if (o != null)
        {
            debugString = o.name;
        }
        else
        {
            debugString = string.Empty;
        }
    }

    internal ObjectData GetAssignedObjectData()
    {
        return o;
    }

    /// <summary>
    /// On the collection path the manager is called with hue shift 0, no textures and the final
    /// flag set. Otherwise the method returns if already desaturated and builds a fresh
    /// tempMaterials set while skipping controllers marked destroyed.
    /// </summary>
    public void SwitchToDesaturatedMaterials()
    {
        if (voCollection != null)
        {
            SingletonPrefab<Backbone>.instance.gameScene.voCollectionManager.SetDynamicProperties(this, 0f, null, null, true);
            return;
        }

        if (meshControllers == null)
        {
            return;
        }

        if (currentShader == "desaturate")
        {
            return;
        }

        // Restoring defaults first, for example after a fade, resets currentShader and destroys
        // any earlier temporary materials before new ones are made.
        if (currentShader != null)
        {
            SwitchToDefaultMaterials();
        }

        tempMaterials = new HashSet<Material>();
        foreach (MeshController meshController in meshControllers)
        {
            if (!meshController.destroyed)
            {
                meshController.SwitchToDesaturatedMaterial(tempMaterials, usingCanvasRenderer);
            }
        }
        currentShader = "desaturate";
    }

    /// <summary>
    /// Scales every axis by the x scale, which assumes uniform scaling: size (2,1,2) at scale 1.5
    /// gives (3,1.5,3).
    /// </summary>
    internal Vector3 GetMaxStickOutXZY()
    {
        return boxCollider.size * transform.localScale.x;
    }

    /// <summary>
    /// Live controllers restore their own materials. CleanUpMaterials then frees the temporary ones
    /// and sets currentShader back to null.
    /// </summary>
    public void SwitchToDefaultMaterials()
    {
        if (voCollection != null)
        {
            SingletonPrefab<Backbone>.instance.gameScene.voCollectionManager.SwitchToDefaultMaterials(this);
            return;
        }

        if (meshControllers == null)
        {
            return;
        }

        if (currentShader == null)
        {
            return;
        }

        foreach (MeshController meshController in meshControllers)
        {
            if (!meshController.destroyed)
            {
                meshController.SwitchToDefaultMaterials(usingCanvasRenderer);
            }
        }
        CleanUpMaterials();
    }

    /// <summary>
    /// Called before meshes are rebuilt as well as when defaults are restored.
    /// </summary>
    private void CleanUpMaterials()
    {
        if (tempMaterials != null)
        {
            foreach (Material s in tempMaterials)
            {
                Destroy(s);
            }
            tempMaterials = null;
        }
        currentShader = null;
    }

    /// <summary>
    /// Tiled specs are passed on before any state here is reset; that route sets its own canvas
    /// flag but not materialSetId. Otherwise old meshes and temporary materials are cleared first,
    /// and then the object either registers with the collection manager or builds one controller
    /// per geometry. Canvas rendering uses unit scale instead of the spec's scale.
    /// </summary>
    internal void AssignFBXModel(ObjectSpec spec, string materialSetId, bool useCanvasRenderer)
    {
        this.spec = spec;
        if (spec.fbx.tileFbx != null)
        {
            AssignTileFBXModel(spec, materialSetId, useCanvasRenderer);
            return;
        }
        usingCanvasRenderer = useCanvasRenderer;
        this.materialSetId = materialSetId;
        DestroyExistingMeshes();
        CleanUpMaterials();

        // The collection id is read only for non-canvas rendering; a canvas object keeps whatever
        // voCollection it already had.
        if (!useCanvasRenderer)
        {
            voCollection = spec.fbx.voCollection;
        }

        if (voCollection != null)
        {
            SingletonPrefab<Backbone>.instance.gameScene.voCollectionManager.InitVO(this, materialSetId);
        }
        else
        {
            FBXModel fbxModel = spec.fbx.GetFbxModel();
            meshControllers = new MeshController[fbxModel.geometries.Count];
            for (int i = 0; i < fbxModel.geometries.Count; i++)
            {
                meshControllers[i] =
                    CreateSubMesh(fbxModel.geometries[i], spec.Get<Vector3>(EventsSpec.GetModelOffset),
                    useCanvasRenderer ? Vector3.one : spec.Get<Vector3>(EventsSpec.GetScaleVector), useCanvasRenderer,
                    materialSetId);
                meshControllers[i].OnAnimationFinished += OnAnimationFinished;
            }
        }
    }

    /// <summary>
    /// Registers when the override is true, or when it is null and some sub-mesh had animations. An
    /// override of false never registers, and canvas objects never do.
    /// </summary>
    public void AddToVisualObjectManagerIfAppropriate(bool? animationOverride)
    {
        if (!usingCanvasRenderer)
        {
            if ((animationOverride == null && hasAnimation) ||
                (animationOverride != null && animationOverride.Value))
            {
                SingletonPrefab<Backbone>.instance.meshControllerManager.AddVisualObject(this);
            }
        }
    }


    /// <summary>
    /// Mirrors AddToVisualObjectManagerIfAppropriate. OnDestroy removes the object from the manager
    /// without these checks.
    /// </summary>
    public void RemoveFromVisualObjectManagerIfAppropriate(bool? animationOverride)
    {
        if (!usingCanvasRenderer)
        {
            if ((animationOverride == null && hasAnimation) ||
                (animationOverride != null && animationOverride.Value))
            {
                SingletonPrefab<Backbone>.instance.meshControllerManager.RemoveVisualObject(this);
            }
        }
    }

    /// <summary>
    /// Works in two passes over the tile keys. The first sums geometry count times coordinate count
    /// to size the array, and the second builds each controller. Example: key 'a' at 3 coordinates
    /// with a 2-geometry model, plus key 'b' at 1 coordinate with 1 geometry, gives 7 controllers.
    /// The collection path returns before any existing meshes are destroyed.
    /// </summary>
    internal void AssignTileFBXModel(ObjectSpec spec, string materialSetId, bool useCanvasRenderer)
    {
        if (!useCanvasRenderer)
        {
            voCollection = spec.fbx.voCollection;
        }

        if (voCollection != null)
        {
            SingletonPrefab<Backbone>.instance.gameScene.voCollectionManager.InitTileVO(this, materialSetId);
            return;
        }

        FBXSpec.TileFBX tileFBX = spec.fbx.tileFbx;

        usingCanvasRenderer = useCanvasRenderer;
        DestroyExistingMeshes();
        CleanUpMaterials();

        FBXModel fbxModel;
        int geometries = 0;
        foreach (char k in tileFBX.Keys)
        {
            try
            {
                // Only the first lookup turns a missing id into an exception naming the model. By
                // the second pass every key has already been looked up once.
                fbxModel = SingletonPrefab<Backbone>.instance.meshStore.fbxModelById[tileFBX[k].fbx];
            }
            catch (KeyNotFoundException)
            {
                throw new Exception("Could not find tileFbx model named {0}".Insert(tileFBX[k].fbx));
            }
            var coords = tileFBX.map.GetCoords(0, k, null);
            foreach (Coord c in coords)
            {
                geometries += fbxModel.geometries.Count;
            }
        }
        meshControllers = new MeshController[geometries];

        int meshCounter = 0;
        foreach (char k in tileFBX.Keys)
        {
            FBXSpec.TileFBX.Tile tile = tileFBX[k];
            fbxModel = SingletonPrefab<Backbone>.instance.meshStore.fbxModelById[tile.fbx];
            var coords = tileFBX.map.GetCoords(0, k, null);
            foreach (Coord c in coords)
            {
                foreach (Geometry g in fbxModel.geometries)
                {
                    // Each geometry is placed at its tile coordinate at unit scale.
                    meshControllers[meshCounter] = CreateSubMesh(g, c.ToVector(), Vector3.one, useCanvasRenderer, materialSetId);
                    // Prepends the tile's Y rotation to the mesh's own rotation.
                    meshControllers[meshCounter].transform.localRotation = Quaternion.Euler(0, tile.angle, 0) * meshControllers[meshCounter].transform.localRotation;
                    // Adds the rotated translation minus the unrotated one, so the geometry's
                    // offset also turns with the tile. For example, translation (1,0,0) at angle
                    // 90 adds (-1,0,-1).
                    meshControllers[meshCounter].transform.localPosition += -g.translation + (Quaternion.Euler(0, tile.angle, 0) * g.translation);
                    meshControllers[meshCounter].OnAnimationFinished += OnAnimationFinished;
                    meshCounter++;
                }
            }
        }
    }

    /// <summary>
    /// Keeps numbered copies of the named meshes: copy i is named meshName plus i and sits at
    /// positions[i] (x, y, z and a Y angle). upTo counts all instances including the original. With
    /// upTo 3 and countFirst false, upTo becomes 2 and copies 0 and 1 exist beside the untouched
    /// original. With countFirst true, index 0 moves and renames the original and copies 1 and 2
    /// are made. Copies at or above the limit are destroyed, and a null meshNames means every
    /// geometry.
    /// </summary>
    internal void DuplicateMeshes(string[] meshNames, float[][] positions, int upTo, bool countFirst = false)
    {
        if (spec.fbx == null)
        {
            Debug.LogWarning("Warning, " + voId + ": DuplicateMeshes doesn't work with non-fbx models.");
            return;
        }

        if (!countFirst)
        {
            upTo--;
        }

        FBXModel fbxModel = spec.fbx.GetFbxModel();
        if (meshNames == null)
        {
            meshNames = new string[fbxModel.geometries.Count];
            for (int i = 0; i < meshNames.Length; i++)
            {
                meshNames[i] = fbxModel.geometries[i].name;
            }
        }

        for (int i = 0; i < positions.Length; i++)
        {
            bool exists = false;
            foreach (MeshController m in meshControllers)
            {
                foreach (string meshName in meshNames)
                {
                    // A copy below the limit is kept as it is. Otherwise it is destroyed
                    // immediately rather than with Destroy, so the refresh that follows no longer
                    // finds it among the children.
                    if (m.name == (meshName + i))
                    {
                        exists = true;
                        if (i < upTo)
                        {
                            break;
                        }
                        duplicateMeshes.Remove(m);
                        DestroyImmediate(m.gameObject);
                        RefreshMeshControllers();
                        break;
                    }
                }
                // Appending "0" to the original lets later calls match it as meshName+0 instead of
                // moving and renaming it again.
                if (countFirst && i == 0 && meshNames.Contains(m.name))
                {
                    m.gameObject.name += i;
                    m.transform.localPosition = new Vector3(positions[i][0], positions[i][1], positions[i][2]);
                    m.transform.localEulerAngles = new Vector3(0, positions[i][3]);
                    exists = true;
                }
            }
            if (!exists && i < upTo)
            {
                foreach (Geometry g in fbxModel.geometries)
                {
                    if (meshNames.Contains(g.name))
                    {
                        MeshController meshController =
                            CreateSubMesh(g, spec.Get<Vector3>(EventsSpec.GetModelOffset),
                            spec.Get<Vector3>(EventsSpec.GetScaleVector), usingCanvasRenderer, materialSetId);
                        // Copies are made without shadows and are named with their index so later
                        // calls can find them.
                        meshController.SetShadowsActive(false);
                        meshController.gameObject.name += i;
                        meshController.transform.localPosition = new Vector3(positions[i][0], positions[i][1], positions[i][2]);
                        meshController.transform.localEulerAngles = new Vector3(0, positions[i][3]);
                        meshController.OnAnimationFinished += OnAnimationFinished;
                        duplicateMeshes.Add(meshController);
                    }
                }
            }
        }

        // New copies join meshControllers only through this refresh. A second refresh runs one
        // frame later in a coroutine owned by Backbone.
        RefreshMeshControllers();
        SingletonPrefab<Backbone>.instance.StartCoroutine(Utility.DoInOneFrame(() => { RefreshMeshControllers(); }));
    }

    /// <summary>
    /// Every controller gets the same flag; collection objects ignore the call.
    /// </summary>
    internal void SetCanBeHidden(bool cannotBeHidden)
    {
        if (voCollection != null)
        {
            return;
        }
        foreach (MeshController mc in meshControllers)
        {
            mc.SetCanBeHidden(cannotBeHidden);
        }
    }

    /// <summary>
    /// Copies are destroyed immediately so the refresh drops them from meshControllers.
    /// </summary>
    internal void ClearDuplicates()
    {
        foreach (MeshController m in duplicateMeshes)
        {
            DestroyImmediate(m.gameObject);
        }
        duplicateMeshes.Clear();
        RefreshMeshControllers();
    }

    private void OnAnimationFinished()
    {
        if (o != null)
        {
            o.Do(Events.OnAnimationFinished);
        }
    }

    /// <summary>
    /// Sets the canvas flag, so the object never registers with meshControllerManager and
    /// UpdateColliderBounds skips mesh measuring. The prefab's scale is read before SetParent,
    /// whose default keeps world scale, and written back so the prefab keeps its own local scale.
    /// </summary>
    internal void AssignPrefabModel(ObjectSpec spec)
    {
        usingCanvasRenderer = true;

        DestroyExistingMeshes();
        CleanUpMaterials();
        this.spec = spec;
        this.name = spec.id;
        GameObject go = SingletonPrefab<Backbone>.instance.resourceManager.CreatePrefabGameObject(spec.prefab.name);
        var localScale = go.transform.localScale;
        go.transform.SetParent(transform);
        go.transform.localPosition = Vector3.zero;
        go.transform.localEulerAngles = Vector3.zero;
        go.transform.localScale = localScale;
        // Each MeshRenderer in the prefab gets a MeshController. The array is then collected
        // including inactive children.
        foreach (var meshRenderer in go.GetComponentsInChildren<MeshRenderer>())
        {
            MeshController mc = meshRenderer.gameObject.AddComponent<MeshController>();
            mc.SetupPrefab();
            mc.SetVisualObject(this);
        }
        meshControllers = GetComponentsInChildren<MeshController>(true);
    }

    internal void SetupPrefab()
    {
        meshControllers = GetComponentsInChildren<MeshController>(true);
    }

    /// <summary>
    /// Takes one of three routes. Container specs put one bound on the root collider and each
    /// further bound on a new child SubCollider, after destroying the old child ones. Collection
    /// objects copy the FBX angle-zero bounds. Otherwise mesh bounds are measured with scale and
    /// rotation briefly reset to identity, then restored.
    /// </summary>
    public void UpdateColliderBounds()
    {
        if (o != null && o.GetSpec().container != null &&
            o.GetSpec().container.useContainersForColliders)
        {
            foreach (var sc in transform.GetComponentsInChildren<SubCollider>())
            {
                if (sc.gameObject != gameObject)
                {
                    Destroy(sc.gameObject);
                }
            }

            bool first = true;
            foreach (var b in o.GetSpec().container.CycleBounds())
            {
                if (first)
                {
                    boxCollider.enabled = true;
                    boxCollider.SetBounds(b);
                    first = false;
                }
                else
                {
                    GameObject extra = new GameObject();
                    var sc = extra.AddComponent<SubCollider>();
                    extra.name = "SubCollider";
                    extra.transform.parent = transform;
                    extra.transform.localPosition = Vector3.zero;
                    extra.transform.localEulerAngles = Vector3.zero;
                    sc.SetBounds(b);
                }
            }
            return;
        }

        if (voCollection != null)
        {
            if (spec.fbx != null)
            {
                Bounds bounds = spec.fbx.angleZeroBounds;
                boxCollider.enabled = true;
                boxCollider.center = bounds.center;
                boxCollider.size = bounds.size;
                roughSize = Mathf.Max(boxCollider.size.magnitude, Parameters.values.minZoomOutHideSize);
            }
            return;
        }

        if (meshControllers == null || meshControllers.Length == 0 || usingCanvasRenderer)
        {
            return;
        }

        Vector3 scale = transform.localScale;
        Vector3 rotation = transform.eulerAngles;
        transform.localScale = Vector3.one;
        transform.eulerAngles = Vector3.zero;
        // Starts from the first controller whether or not it is active or marked destroyed, so its
        // bounds are always included.
        Bounds finalBounds = meshControllers[0].GetBounds();
        foreach (MeshController m in meshControllers)
        {
            if (!m.destroyed && m.gameObject.activeInHierarchy)
            {
                Bounds newBounds = m.GetBounds();
                finalBounds.Encapsulate(newBounds);
            }
        }
        boxCollider.enabled = true;
        // Turns the world centre into an offset from this object's position, undoing
        // localRotation.
        boxCollider.center =
            Quaternion.Inverse(transform.localRotation) *
            (finalBounds.center - transform.position);
        // Rotating a size can flip signs, hence the absolute values. If localRotation were 90
        // degrees about Y, size (2,1,4) would come out as (-4,1,2) and be stored as (4,1,2).
        Vector3 correctSize = Quaternion.Inverse(transform.localRotation) * finalBounds.size;
        correctSize.x = Mathf.Abs(correctSize.x);
        correctSize.y = Mathf.Abs(correctSize.y);
        correctSize.z = Mathf.Abs(correctSize.z);
        boxCollider.size = correctSize;
        transform.localScale = scale;
        transform.eulerAngles = rotation;
        // Diagonal length floored: a size of (3,4,0) gives 5 unless minZoomOutHideSize is larger.
        roughSize = Mathf.Max(correctSize.magnitude, Parameters.values.minZoomOutHideSize);

        // Lifts the collider's bottom to 0.25 while its top stays put, then narrows x and z by
        // 0.45 each. Example: centre y 1 and height 2 give a bottom of 0, so height becomes 1.75
        // and centre 1.125, which puts the bottom at 0.25 and keeps the top at 2.
        if (o != null && o.GetSpec().fbx != null && o.GetSpec().fbx.adjustColliderForPaintingUnder)
        {
            var floorOfAvatar = boxCollider.center.y - boxCollider.size.y / 2.0f;
            var desiredFloorOfAvatarFromFloor = 0.25f;
            var achievableFloorOfAvatarFromFloor = desiredFloorOfAvatarFromFloor - floorOfAvatar;
            boxCollider.size = boxCollider.size.SetY(boxCollider.size.y - achievableFloorOfAvatarFromFloor);
            boxCollider.center = boxCollider.center.SetY(boxCollider.center.y + achievableFloorOfAvatarFromFloor / 2.0f);
            boxCollider.size = boxCollider.size.SetX(boxCollider.size.x - 0.45f).SetZ(boxCollider.size.z - 0.45f);
        }
    }

    /// <summary>
    /// Logs an error naming both ids if the geometry lacks the material set, then looks it up
    /// anyway. The new child is parented to this transform.
    /// </summary>
    private MeshController CreateSubMesh(Geometry g, Vector3 modelOffset, Vector3 scaleVector,
        bool useCanvasRenderer, string materialSetId)
    {
        if (!g.materialSetById.ContainsKey(materialSetId))
        {
            Debug.LogError("Error: materialSetId {0} not in geometry {1} material sets.".Insert(materialSetId, g.name));
        }

        GameObject go = new GameObject();
        go.transform.parent = transform;
        MeshController mc = go.AddComponent<MeshController>();
        mc.SetVisualObject(this);
        mc.AssignMeshData(g, modelOffset, scaleVector, useCanvasRenderer, g.materialSetById[materialSetId]);
        hasAnimation = hasAnimation || mc.hasAnimations;
        return mc;
    }

    /// <summary>
    /// Collection objects ignore animation requests. Otherwise every controller receives the same
    /// data.
    /// </summary>
    internal void DoAnimation(AnimationData animationData)
    {
        if (voCollection != null)
        {
            return;
        }
        for (int i = 0; i < meshControllers.Length; i++)
        {
            meshControllers[i].DoAnimation(animationData);
        }
    }

    internal void SetIsGhost()
    {
        roughSize = 1000f;
    }

    /// <summary>
    /// With no mesh names, the whole object is scaled uniformly and roughSize is rescaled: 6 at
    /// scale 2 becomes 3, then 4.5 at size 1.5. With names, only matching controllers are resized,
    /// with an optional scale transform, and the collider is refitted.
    /// </summary>
    internal void SetSize(float size, string[] scaleTheseMeshes, FBXSpec.ScaleTransform scaleTransform)
    {
        if (scaleTheseMeshes == null)
        {
            roughSize /= transform.localScale.x;
            transform.localScale = Vector3.one * size;
            roughSize *= size;
        }
        else
        {
            foreach (string name in scaleTheseMeshes)
            {
                for (int i = 0; i < meshControllers.Length; i++)
                {
                    if (meshControllers[i].name == name)
                    {
                        meshControllers[i].SetSize(size);
                        if (scaleTransform != null)
                        {
                            meshControllers[i].SetScaleTransform(scaleTransform, size);
                        }
                    }
                }
            }

            UpdateColliderBounds();
        }
        // Copied to a local so the queued call uses the object assigned now, even if
        // AssignObjectData changes o before the model thread runs it.
        ObjectData aliveObjectData = o;
        if (aliveObjectData != null && aliveObjectData.isAlive)
        {
            ModelThread.Do(() => { aliveObjectData.Do(Events.SizeUpdated); });
        }
    }

    /// <summary>
    /// Collection objects skip this and leave the flag unchanged. Otherwise the flag records
    /// whether the last value was non-zero.
    /// </summary>
    internal void SetDirtyness(float dirtyness)
    {
        if (voCollection != null)
        {
            return;
        }
        if (dirtyness != 0.0f)
        {
            dirtynessNotZero = true;
        }
        else
        {
            dirtynessNotZero = false;
        }

        for (int i = 0; i < meshControllers.Length; i++)
        {
            meshControllers[i].SetDirtyness(dirtyness);
        }
    }

    /// <summary>
    /// Destroys every child, not only meshes; this includes the audio source child and any extra
    /// SubColliders. Controllers are flagged first because Destroy waits until the end of the
    /// frame, and methods here skip flagged controllers in the meantime.
    /// </summary>
    private void DestroyExistingMeshes()
    {
        foreach (Transform t in transform)
        {
            MeshController mc = t.GetComponent<MeshController>();
            if (mc != null)
            {
                mc.destroyed = true;
            }
            Destroy(t.gameObject);
        }
        meshControllers = null;
    }

    internal void SetDynamicProperties(float hueShift, string mainTexture, string patternTexture)
    {
        if (voCollection != null)
        {
            SingletonPrefab<Backbone>.instance.gameScene.voCollectionManager.SetDynamicProperties(this, hueShift, mainTexture, patternTexture, false);
            return;
        }
        foreach (MeshController meshController in meshControllers)
        {
            if (!meshController.destroyed)
            {
                meshController.SetDynamicProperties(hueShift, mainTexture, patternTexture, false);
            }
        }
    }

    internal void SetDynamicPropertiesIfGeometryNameSatisfies(Func<string, bool> satisfies, int hueShift, string mainTexture, string patternTexture)
    {
        if (voCollection != null)
        {
            SingletonPrefab<Backbone>.instance.gameScene.voCollectionManager.SetDynamicPropertiesIfGeometryNameSatisfies(this, satisfies, hueShift, mainTexture, patternTexture, false);
            return;
        }
        foreach (MeshController meshController in GetMeshControllers())
        {
            if (satisfies(meshController.name))
            {
                // The hueShift argument is passed on as in the collection path.
                meshController.SetDynamicProperties(hueShift, mainTexture, patternTexture, false);
            }
        }
    }

    /// <summary>
    /// Turns off shadow casting on every controller whose name matches, not just the first.
    /// </summary>
    internal void DisableShadow(string v)
    {
        if (voCollection != null)
        {
            return;
        }
        for (int i = 0; i < meshControllers.Length; i++)
        {
            if (meshControllers[i].name == v)
            {
                meshControllers[i].meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
        }
    }

    internal void DisableAllShadows()
    {
        if (voCollection != null)
        {
            return;
        }
        for (int i = 0; i < meshControllers.Length; i++)
        {
            meshControllers[i].meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }
    }

    /// <summary>
    /// Looping sounds always play. Others play only when the listener is within maxDistance;
    /// squared lengths are compared, so a maxDistance of 20 allows a squared distance up to 400.
    /// Reading audioSource here creates the source even when nothing plays, and the sound's type is
    /// overwritten.
    /// </summary>
    internal void PlaySound(SoundData data)
    {
        if (data.loop ||
            (transform.position - SingletonPrefab<Backbone>.instance.worldCamera.cameraListener.transform.position).sqrMagnitude <= audioSource.maxDistance * audioSource.maxDistance)
        {
            data.Type("atmosphereVolume");
            SingletonPrefab<Backbone>.instance.soundManager.PlaySoundAtSource(data, audioSource);
        }
    }

    /// <summary>
    /// Unlike CreateVO, this activates the object, places it at the coordinate when one is given,
    /// sets its Y angle and only then runs the edit event.
    /// </summary>
    public static VisualObject CreateVOAt(ObjectSpec spec, Coord c = null, int angle = 0)
    {
        VisualObject vo = spec.Get<VisualObject>(EventsSpec.CreateVO);
        vo.gameObject.SetActive(true);
        if (c != null)
        {
            vo.transform.position = c.ToVector();
        }
        vo.transform.localEulerAngles = new Vector3(0f, angle);
        spec.Do(EventsSpec.EditVisualObject, vo);
        return vo;
    }

    public static VisualObject CreateVO(ObjectSpec spec)
    {
        VisualObject vo = spec.Get<VisualObject>(EventsSpec.CreateVO);
        spec.Do(EventsSpec.EditVisualObject, vo);
        return vo;
    }

    /// <summary>
    /// Compares the id the other spec gives for its visual with this object's spec id.
    /// </summary>
    public bool Matches(ObjectSpec spec)
    {
        return spec.Get<string>(EventsSpec.GetVOID) == voId;
    }

    internal void SetShadowsActive(bool value)
    {
        if (voCollection != null)
        {
            return;
        }
        foreach (MeshController mc in meshControllers)
        {
            mc.SetShadowsActive(value);
        }
    }

    /// <summary>
    /// Returns the first controller, or null when the array is empty.
    /// </summary>
    internal MeshController GetMesh()
    {
        foreach (MeshController mesh in meshControllers)
        {
            return mesh;
        }
        return null;
    }

    /// <summary>
    /// Both helpers queue the call on the render thread rather than running it now.
    /// </summary>
    internal void ShowModelThread()
    {
        RenderThread.Do(() => Show());
    }

    internal void HideModelThread()
    {
        RenderThread.Do(() => Hide());
    }

    internal void Show()
    {
        gameObject.SetActive(true);
        if (voCollection != null)
        {
            SingletonPrefab<Backbone>.instance.gameScene.voCollectionManager.UpdateVO(this, true);
        }
    }

    /// <summary>
    /// Tells the manager only while the object is still active, so a repeated Hide does not notify
    /// it again.
    /// </summary>
    internal void Hide()
    {
        if (voCollection != null && gameObject.activeSelf)
        {
            SingletonPrefab<Backbone>.instance.gameScene.voCollectionManager.HideVO(this);
        }
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Leaves out inactive children, unlike SetupPrefab and AssignPrefabModel.
    /// </summary>
    public void RefreshMeshControllers()
    {
        meshControllers = GetComponentsInChildren<MeshController>();
    }

    public void Recycle()
    {
        SingletonPrefab<Backbone>.instance.gameScene.RecycleMono(this);
    }

    public void AddExtraMesh(MeshController mc)
    {
        if (extraMeshes == null)
        {
            extraMeshes = new HashSet<MeshController>();
        }
        extraMeshes.Add(mc);
    }

    /// <summary>
    /// The extra meshes are filtered out of the array before being flagged and destroyed, so no
    /// loop meets them afterwards.
    /// </summary>
    public void ClearExtraMeshes()
    {
        if (extraMeshes != null)
        {
            meshControllers = meshControllers.ToList().Where((mc) => !extraMeshes.Contains(mc)).ToArray();
            foreach (MeshController mc in extraMeshes)
            {
                mc.destroyed = true;
                Destroy(mc.gameObject);
            }
            extraMeshes = null;
        }
    }

    /// <summary>
    /// Skips removal when no Backbone instance exists.
    /// </summary>
    void OnDestroy()
    {
        if (SingletonPrefab<Backbone>.instance != null)
        {
            SingletonPrefab<Backbone>.instance.meshControllerManager.RemoveVisualObject(this);
        }
    }

    public override string ToString()
    {
        return name;
    }

    public void SetOnScreen(bool v)
    {
        onScreen = v;
    }

    public bool IsOnScreen()
    {
        return onScreen;
    }

    /// <summary>
    /// Only collection objects are notified; the Set methods below call this after changing the
    /// transform.
    /// </summary>
    internal void PositionUpdated()
    {
        if (voCollection != null) { SingletonPrefab<Backbone>.instance.gameScene.voCollectionManager.UpdateVO(this, false); }
    }

    /// <summary>
    /// Collection objects re-register with the manager when taken back from the pool.
    /// </summary>
    internal void PulledFromMonoPoolForReuse()
    {
        if (voCollection != null) { SingletonPrefab<Backbone>.instance.gameScene.voCollectionManager.AddVO(this); }
    }

    /// <summary>
    /// Moves the whole hierarchy to the layer named "Outline" plus n, for example "Outline2" for n
    /// 2.
    /// </summary>
    internal void Highlight(int n)
    {
        if (voCollection != null)
        {
            SingletonPrefab<Backbone>.instance.gameScene.voCollectionManager.Highlight(this, n);
            return;
        }

        gameObject.SetLayerRecursively(LayerMask.NameToLayer("Outline" + n));
    }

    internal void Unhighlight()
    {
        if (voCollection != null) { SingletonPrefab<Backbone>.instance.gameScene.voCollectionManager.Unhighlight(this); return; }
        gameObject.SetLayerRecursively(LayerMask.NameToLayer("Default"));
    }

    internal void SetPosition(Vector3 pos)
    {
        gameObject.transform.position = pos;
        PositionUpdated();
    }

    internal void SetEulerAngles(Vector3 eulerAngles)
    {
        gameObject.transform.eulerAngles = eulerAngles;
        PositionUpdated();
    }

    internal void SetScale(Vector3 scale)
    {
        gameObject.transform.localScale = scale;
        PositionUpdated();
    }

    /// <summary>
    /// Activates the object before moving it, unlike SetPosition.
    /// </summary>
    internal void SetPositionAndAngles(Vector3 pos, Vector3 eulerAngles)
    {
        gameObject.SetActive(true);
        gameObject.transform.position = pos;
        gameObject.transform.eulerAngles = eulerAngles;
        PositionUpdated();
    }

}
