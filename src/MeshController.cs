using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using ZalsaRix.Fbx;

/// <summary>
/// One mesh of a VisualObject, on a child object named after its geometry. It builds the mesh from
/// the geometry (one submesh per geometry material), holds the mesh's material sets (default or
/// dynamic, fade, desaturated), and plays the geometry's baked vertex animations when
/// MeshControllerManager ticks it.
/// </summary>
public class MeshController : MonoBehaviour
{
    /// <summary>
    /// Blended animation frames since DiagnosticUI last reset the count.
    /// </summary>
    public static int NumberOfBlends;

    /// <summary>
    /// Set before Destroy, since the object lives on until the end of the frame.
    /// </summary>
    public bool destroyed;
    public bool hasAnimations;
    public MeshRenderer meshRenderer;
    public event Action OnAnimationFinished;

    private MeshFilter meshFilter;
    private Mesh mesh;
    private bool ownsMesh;
    private Geometry geometry;
    private VisualObject visualObject;
    private bool usingCanvasRenderer;
    private bool canBeHidden;

    /// <summary>
    /// The materials shown by default: the geometry's set, or the dynamic copies made from it.
    /// </summary>
    private Material[] baseMaterials = new Material[0];
    private Material[] assignedMaterials = new Material[0];
    private Material[] currentMaterials = new Material[0];

    private Vector3 basePosition;
    private Vector3 baseEulerAngles;
    private Vector3 baseScale = Vector3.one;

    private AnimationData currentAnimation;
    private float animationTime;
    private int cyclesDone;
    private float pauseTimer;
    private Vector3[] blendedVertices;

    public void SetVisualObject(VisualObject vo)
    {
        visualObject = vo;
    }

    public void AssignMeshData(Geometry g, Vector3 modelOffset, Vector3 scaleVector, bool useCanvasRenderer, Material[] materials)
    {
        geometry = g;
        gameObject.name = g.name;
        usingCanvasRenderer = useCanvasRenderer;
        hasAnimations = g.animOrderByName != null;
        if (transform.parent != null)
        {
            gameObject.layer = transform.parent.gameObject.layer;
        }

        basePosition = modelOffset + Vector3.Scale(g.translation, scaleVector);
        baseEulerAngles = g.rotation.eulerAngles;
        baseScale = scaleVector;
        transform.localPosition = basePosition;
        transform.localRotation = g.rotation;
        transform.localScale = baseScale;

        mesh = new Mesh();
        ownsMesh = true;
        mesh.name = g.name;
        if (g.vertices.Length > 65535)
        {
            mesh.indexFormat = IndexFormat.UInt32;
        }
        mesh.vertices = g.vertices;
        mesh.uv = g.uv;
        if (g.normals != null)
        {
            mesh.normals = g.normals;
        }
        baseMaterials = materials ?? new Material[0];
        assignedMaterials = baseMaterials;
        SetTriangles(g);
        mesh.RecalculateBounds();

        meshFilter = gameObject.AddComponent<MeshFilter>();
        meshFilter.sharedMesh = mesh;
        meshRenderer = gameObject.AddComponent<MeshRenderer>();
        meshRenderer.receiveShadows = g.receivesShadows && !useCanvasRenderer;
        SetShadowsActive(true);
        ShowMaterials(baseMaterials);
    }

    /// <summary>
    /// With several materials, triangles are split into one submesh per geometry material number;
    /// otherwise all triangles form one submesh.
    /// </summary>
    private void SetTriangles(Geometry g)
    {
        if (baseMaterials.Length <= 1 || g.materialIndex == null)
        {
            mesh.triangles = g.triangles;
            return;
        }
        List<int>[] bySubmesh = new List<int>[baseMaterials.Length];
        for (int i = 0; i < bySubmesh.Length; i++)
        {
            bySubmesh[i] = new List<int>();
        }
        for (int t = 0; t < g.materialIndex.Length; t++)
        {
            int submesh = Mathf.Clamp(g.materialIndex[t], 0, bySubmesh.Length - 1);
            bySubmesh[submesh].Add(g.triangles[t * 3]);
            bySubmesh[submesh].Add(g.triangles[t * 3 + 1]);
            bySubmesh[submesh].Add(g.triangles[t * 3 + 2]);
        }
        mesh.subMeshCount = bySubmesh.Length;
        for (int i = 0; i < bySubmesh.Length; i++)
        {
            mesh.SetTriangles(bySubmesh[i], i);
        }
    }

    /// <summary>
    /// For a mesh that came with a prefab: takes over its renderer, mesh and materials as they are.
    /// </summary>
    public void SetupPrefab()
    {
        meshRenderer = GetComponent<MeshRenderer>();
        meshFilter = GetComponent<MeshFilter>();
        mesh = meshFilter != null ? meshFilter.sharedMesh : null;
        ownsMesh = false;
        hasAnimations = false;
        usingCanvasRenderer = true;
        baseMaterials = meshRenderer.sharedMaterials;
        assignedMaterials = baseMaterials;
        currentMaterials = baseMaterials;
        basePosition = transform.localPosition;
        baseEulerAngles = transform.localEulerAngles;
        baseScale = transform.localScale;
    }

    private void ShowMaterials(Material[] materials)
    {
        currentMaterials = materials;
        meshRenderer.sharedMaterials = materials;
    }

    public void SwitchToDefaultMaterials(bool usingCanvasRenderer)
    {
        ShowMaterials(baseMaterials);
    }

    /// <summary>
    /// Each material is swapped for its fade copy ("name-f") from the shared set, made from the
    /// "Fade" material when the set has none yet, with the base texture and the base alpha kept.
    /// </summary>
    public void SwitchToFadeMaterials(HashSet<FadeManager.MaterialValue> fadeMats)
    {
        Material[] fades = new Material[baseMaterials.Length];
        for (int i = 0; i < baseMaterials.Length; i++)
        {
            Material baseMaterial = baseMaterials[i];
            if (baseMaterial == null)
            {
                continue;
            }
            foreach (FadeManager.MaterialValue mv in fadeMats)
            {
                if (mv.m.name == baseMaterial.name + "-f")
                {
                    fades[i] = mv.m;
                    break;
                }
            }
            if (fades[i] == null)
            {
                Material m = new Material(Backbone.instance.resourceManager.materialByName["Fade"]);
                m.SetTexture("_MainTex", baseMaterial.GetTexture("_MainTex"));
                m.name = baseMaterial.name + "-f";
                m.renderQueue = (baseMaterial.name.Contains("Transparent") ? 0 : 2726) + baseMaterial.renderQueue;
                fadeMats.Add(new FadeManager.MaterialValue(m, m.color.a));
                fades[i] = m;
            }
        }
        ShowMaterials(fades);
    }

    /// <summary>
    /// The desaturated copies are added to tempMaterials; the VisualObject destroys them when it
    /// switches back.
    /// </summary>
    public void SwitchToDesaturatedMaterial(HashSet<Material> tempMaterials, bool usingCanvasRenderer)
    {
        Material[] desaturated = new Material[baseMaterials.Length];
        for (int i = 0; i < baseMaterials.Length; i++)
        {
            if (baseMaterials[i] == null)
            {
                continue;
            }
            desaturated[i] = new Material(baseMaterials[i]);
            desaturated[i].name = baseMaterials[i].name + "-desaturated";
            desaturated[i].SetFloat("_Saturation", 0f);
            tempMaterials.Add(desaturated[i]);
        }
        ShowMaterials(desaturated);
    }

    /// <summary>
    /// Replaces the default materials by MeshStore's dynamic copies of the geometry's own set.
    /// Texture names are given without extension ("skin2" means "skin2.png").
    /// </summary>
    public void SetDynamicProperties(float hueShift, string mainTexture, string patternTexture = null, bool desaturated = false)
    {
        Material[] originals = assignedMaterials;
        Material[] dynamic = new Material[originals.Length];
        for (int i = 0; i < originals.Length; i++)
        {
            dynamic[i] = originals[i] == null ? null : Backbone.instance.meshStore.GetDynamicMaterial(new DynamicMaterialProps(originals[i], hueShift,
                mainTexture == null ? null : mainTexture + ".png", patternTexture == null ? null : patternTexture + ".png", desaturated));
        }
        bool showingBase = currentMaterials == baseMaterials;
        baseMaterials = dynamic;
        if (showingBase)
        {
            ShowMaterials(baseMaterials);
        }
    }

    /// <summary>
    /// Shadows are only ever cast by geometry that allows them, and never on the UI.
    /// </summary>
    public void SetShadowsActive(bool value)
    {
        bool cast = value && !usingCanvasRenderer && (geometry == null || geometry.castsShadows);
        meshRenderer.shadowCastingMode = cast ? ShadowCastingMode.On : ShadowCastingMode.Off;
    }

    public void SetCanBeHidden(bool canBeHidden)
    {
        this.canBeHidden = canBeHidden;
        if (!canBeHidden)
        {
            meshRenderer.enabled = true;
        }
    }

    /// <summary>
    /// A mesh that can be hidden is not drawn while the camera is zoomed out past its object's size.
    /// </summary>
    internal void SetZoomedOut(bool zoomedOut)
    {
        if (canBeHidden)
        {
            meshRenderer.enabled = !zoomedOut;
        }
    }

    public void SetSize(float size)
    {
        transform.localScale = baseScale * size;
    }

    /// <summary>
    /// Moves the mesh with its size: position = base + linearTransform * size + constantTransform,
    /// turned by constantEuler.
    /// </summary>
    public void SetScaleTransform(FBXSpec.ScaleTransform scaleTransform, float size)
    {
        transform.localPosition = basePosition + scaleTransform.linearTransform * size + scaleTransform.constantTransform;
        transform.localEulerAngles = baseEulerAngles + scaleTransform.constantEuler;
    }

    /// <summary>
    /// Dirt is a per-renderer shader value, so shared materials stay shared.
    /// </summary>
    public void SetDirtyness(float dirtyness)
    {
        MaterialPropertyBlock block = new MaterialPropertyBlock();
        meshRenderer.GetPropertyBlock(block);
        block.SetFloat("_Dirtyness", dirtyness);
        meshRenderer.SetPropertyBlock(block);
    }

    /// <summary>
    /// World-space box of the mesh as it stands now.
    /// </summary>
    public Bounds GetBounds()
    {
        return meshRenderer.bounds;
    }

    /// <summary>
    /// Starts an animation of the geometry, or goes back to the rest pose for null or an animation
    /// the geometry does not have. Asking again for the one already playing only takes its new
    /// speed and blend values, so the cycle goes on.
    /// </summary>
    public void DoAnimation(AnimationData animationData)
    {
        if (animationData == null || !hasAnimations || animationData.fbxAnimationId == null
            || !geometry.IsAnimationExists(animationData.fbxAnimationId))
        {
            currentAnimation = null;
            SetVertices(geometry != null ? geometry.vertices : null);
            return;
        }
        if (currentAnimation != null && currentAnimation.fbxAnimationId == animationData.fbxAnimationId && !animationData.firstFrame)
        {
            currentAnimation = animationData;
            return;
        }
        currentAnimation = animationData;
        animationTime = 0f;
        cyclesDone = 0;
        pauseTimer = PauseSeconds(animationData.pauseAtBeg, animationData.randomPauseAtBeg);
        ShowFrame();
        if (animationData.firstFrame)
        {
            currentAnimation = null;
        }
    }

    private static float PauseSeconds(float milliseconds, float[] randomRange)
    {
        if (randomRange != null)
        {
            return UnityEngine.Random.Range(randomRange[0], randomRange[1]) / 1000f;
        }
        return milliseconds / 1000f;
    }

    /// <summary>
    /// Advances the playing animation by deltaTime seconds, scaled by its speed and, unless it
    /// ignores pause, by the model's speed (and not at all while the model is paused).
    /// </summary>
    internal void Animate(float deltaTime)
    {
        if (currentAnimation == null)
        {
            return;
        }
        if (!currentAnimation.ignorePause)
        {
            if (ModelThread.IsPaused())
            {
                return;
            }
            deltaTime *= ModelThread.GetActualGameSpeed();
        }
        if (pauseTimer > 0f)
        {
            pauseTimer -= deltaTime;
            return;
        }
        animationTime += deltaTime * currentAnimation.speed;
        float length = geometry.GetAnimationLength(currentAnimation.fbxAnimationId, 1f);
        float cycleLength = currentAnimation.forwardAndReverse ? length * 2f : length;
        if (cycleLength <= 0f)
        {
            return;
        }
        if (animationTime >= cycleLength)
        {
            animationTime %= cycleLength;
            cyclesDone++;
            pauseTimer = PauseSeconds(currentAnimation.pause, currentAnimation.randomPauseOnCycle);
            if (currentAnimation.cycles > 0 && cyclesDone >= currentAnimation.cycles)
            {
                FinishAnimation();
                return;
            }
        }
        ShowFrame();
    }

    /// <summary>
    /// After its last cycle an animation hands over to its returnTo animation, or rests on its
    /// last frame.
    /// </summary>
    private void FinishAnimation()
    {
        string returnTo = currentAnimation.returnTo;
        currentAnimation = null;
        if (returnTo != null)
        {
            AnimationData next = AnimationData.Create(returnTo);
            next.fbxAnimationId = returnTo;
            DoAnimation(next);
        }
        if (OnAnimationFinished != null)
        {
            OnAnimationFinished();
        }
    }

    private void ShowFrame()
    {
        float length = geometry.GetAnimationLength(currentAnimation.fbxAnimationId, 1f);
        float time = animationTime;
        if (currentAnimation.forwardAndReverse && time > length)
        {
            time = Mathf.Max(0f, length * 2f - time);
        }
        Vector3[] vertices = geometry.GetVerticesForAnimationAndTime(currentAnimation.fbxAnimationId, time);

        // A second animation is mixed in by the manual blend, or by the blend-in-out magnitude.
        float weight = Mathf.Clamp01(Mathf.Abs(currentAnimation.blendId != null && currentAnimation.blend == 0f ? currentAnimation.blendMagnitude : currentAnimation.blend));
        if (currentAnimation.blendFbxId != null && weight > 0f && geometry.IsAnimationExists(currentAnimation.blendFbxId))
        {
            Vector3[] other = geometry.GetVerticesForAnimationAndTime(currentAnimation.blendFbxId, time);
            if (blendedVertices == null || blendedVertices.Length != vertices.Length)
            {
                blendedVertices = new Vector3[vertices.Length];
            }
            for (int i = 0; i < vertices.Length; i++)
            {
                blendedVertices[i] = vertices[i] + (other[i] - vertices[i]) * weight;
            }
            vertices = blendedVertices;
            NumberOfBlends++;
        }
        SetVertices(vertices);
    }

    private void SetVertices(Vector3[] vertices)
    {
        if (mesh == null || vertices == null || !ownsMesh)
        {
            return;
        }
        mesh.vertices = vertices;
        mesh.RecalculateBounds();
    }

    private void OnBecameVisible()
    {
        if (visualObject != null)
        {
            visualObject.SetOnScreen(true);
        }
    }

    private void OnBecameInvisible()
    {
        if (visualObject != null)
        {
            visualObject.SetOnScreen(false);
        }
    }

    private void OnDestroy()
    {
        destroyed = true;
        if (ownsMesh && mesh != null)
        {
            Destroy(mesh);
        }
    }
}
