/*
 * Draws the floating point bubbles of one point type. Setup has to run first, because it creates
 * the mesh and the renderer that every other method uses. AddPoint then queues a bubble at a world
 * position and plays the sound only if enough time has passed. Each frame, Update ages the
 * bubbles, drops the expired ones and rebuilds the whole mesh from the rest. SetVisible(false)
 * hides the renderer and drops the pending bubbles.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The points of one PointType floating up from where they were earned: each point is a quad
/// facing the world camera that rises by height over duration while fading out, all drawn as one
/// mesh with the type's material. Its gain sound plays at most once per soundInterval seconds.
/// </summary>
public class PointMesh : MonoBehaviour
{
    private class Point
    {
        /// <summary>
        /// World position where the point was earned; each frame the drawn centre is worked out
        /// from it again.
        /// </summary>
        public Vector3 start;
        /// <summary>
        /// Seconds since AddPoint; the point is removed once this reaches duration.
        /// </summary>
        public float age;
    }

    private List<Point> points = new List<Point>();
    private Mesh mesh;
    private MeshRenderer meshRenderer;
    private float height;
    private float duration;
    private string soundId;
    private float pointSize;
    private float soundInterval;
    /// <summary>
    /// Starting at float.MinValue makes the first AddPoint always pass the interval check and play
    /// the sound.
    /// </summary>
    private float lastSoundTime = float.MinValue;
    private bool visible = true;

    /// <summary>
    /// These buffers are reused and cleared each Update rather than allocated every frame.
    /// </summary>
    private List<Vector3> vertices = new List<Vector3>();
    private List<Vector2> uvs = new List<Vector2>();
    private List<Color> colors = new List<Color>();
    private List<int> triangles = new List<int>();

    public void Setup(string materialName, float height, float duration, string soundId, float pointSize, float soundInterval)
    {
        this.height = height;
        this.duration = duration;
        this.soundId = soundId;
        this.pointSize = pointSize;
        this.soundInterval = soundInterval;
        mesh = new Mesh();
        mesh.name = name;
        gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
        meshRenderer = gameObject.AddComponent<MeshRenderer>();
        meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        meshRenderer.receiveShadows = false;
        Material material;
        // With the material missing, the renderer keeps no material and only a warning is logged.
        if (Backbone.instance.resourceManager.materialByName.TryGetValue(materialName, out material))
        {
            meshRenderer.sharedMaterial = material;
        }
        else
        {
            Debug.LogWarning("PointMesh: missing material " + materialName);
        }
    }

    /// <summary>
    /// Points earned while the points are switched off are not shown and make no sound.
    /// </summary>
    public void AddPoint(Vector3 where)
    {
        if (!visible)
        {
            return;
        }
        points.Add(new Point() { start = where });
        // lastSoundTime moves only when a sound plays; with soundInterval 0.5, points at 1.0, 1.3
        // and 1.6 seconds sound at 1.0 and 1.6.
        if (Time.time - lastSoundTime >= soundInterval)
        {
            lastSoundTime = Time.time;
            Backbone.instance.PlaySound(soundId);
        }
    }

    public void SetVisible(bool visible)
    {
        this.visible = visible;
        meshRenderer.enabled = visible;
        if (!visible)
        {
            // Clearing stops hidden points from reappearing mid-flight when they are shown again.
            Clear();
        }
    }

    public void Clear()
    {
        points.Clear();
        mesh.Clear();
    }

    private void Update()
    {
        // When the last point expires, that frame still rebuilds an empty mesh, so the early
        // return only skips frames that are already empty.
        if (points.Count == 0)
        {
            return;
        }
        for (int i = 0; i < points.Count; i++)
        {
            points[i].age += Time.deltaTime;
            if (points[i].age >= duration)
            {
                points.RemoveAt(i);
                // Stepping back keeps the point that shifted into slot i from being skipped.
                i--;
            }
        }
        // Half-size offsets along the camera's own axes turn each quad into a billboard pointSize
        // wide that faces the camera.
        Quaternion facing = Backbone.instance.worldCamera.cameraInstance.transform.rotation;
        Vector3 right = facing * Vector3.right * (pointSize / 2f);
        Vector3 up = facing * Vector3.up * (pointSize / 2f);
        vertices.Clear();
        uvs.Clear();
        colors.Clear();
        triangles.Clear();
        foreach (Point p in points)
        {
            // Expired points were removed above, so progress stays below 1; with duration 2 and
            // age 0.5 it is 0.25, so the point is raised by a quarter of height and has alpha
            // 0.75.
            float progress = p.age / duration;
            Vector3 centre = p.start + Vector3.up * (height * progress);
            Color color = new Color(1f, 1f, 1f, 1f - progress);
            int first = vertices.Count;
            // The corner order bottom-left, bottom-right, top-left, top-right matches the UVs
            // below and the indices first to first+3.
            vertices.Add(centre - right - up);
            vertices.Add(centre + right - up);
            vertices.Add(centre - right + up);
            vertices.Add(centre + right + up);
            uvs.Add(new Vector2(0, 0));
            uvs.Add(new Vector2(1, 0));
            uvs.Add(new Vector2(0, 1));
            uvs.Add(new Vector2(1, 1));
            for (int c = 0; c < 4; c++)
            {
                colors.Add(color);
            }
            // The triangles (0,2,1) and (2,3,1) wind clockwise as seen from the camera, which is
            // Unity's front face.
            triangles.Add(first);
            triangles.Add(first + 2);
            triangles.Add(first + 1);
            triangles.Add(first + 2);
            triangles.Add(first + 3);
            triangles.Add(first + 1);
        }
        // Clearing before SetVertices keeps the old triangle indices from pointing past a shorter
        // vertex list.
        mesh.Clear();
        mesh.SetVertices(vertices);
        mesh.SetUVs(0, uvs);
        mesh.SetColors(colors);
        mesh.SetTriangles(triangles, 0);
        // The bounds are recalculated so that culling follows the rising points.
        mesh.RecalculateBounds();
    }
}
