using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// One mesh built by hand from shared buffers: vertices, normals and UVs for the whole mesh and
/// one triangle index list per submesh (one submesh per material). Subclasses write into the
/// buffers and call UpdateMeshWithBuffers to push them into the mesh.
/// </summary>
public class ManualMesh : MonoBehaviour
{
    private Mesh mesh;
    private MeshFilter meshFilter;
    private MeshRenderer meshRenderer;

    private List<Vector3> vertexBuffer = new List<Vector3>();
    private List<Vector3> normalBuffer = new List<Vector3>();
    private List<Vector2> uvBuffer = new List<Vector2>();
    private List<List<int>> triangleBuffers = new List<List<int>>();

    private void Awake()
    {
        EnsureMesh();
    }

    private void EnsureMesh()
    {
        if (mesh != null)
        {
            return;
        }
        meshFilter = gameObject.GetComponent<MeshFilter>();
        if (meshFilter == null)
        {
            meshFilter = gameObject.AddComponent<MeshFilter>();
        }
        meshRenderer = gameObject.GetComponent<MeshRenderer>();
        if (meshRenderer == null)
        {
            meshRenderer = gameObject.AddComponent<MeshRenderer>();
        }
        mesh = new Mesh();
        mesh.name = name + "_mesh";
        meshFilter.sharedMesh = mesh;
    }

    /// <summary>
    /// The capacity is only a hint to spare reallocations while the buffer grows.
    /// </summary>
    protected List<Vector3> GetVertexBuffer(int capacity)
    {
        Reserve(vertexBuffer, capacity);
        return vertexBuffer;
    }

    protected List<Vector3> GetNormalBuffer(int capacity)
    {
        Reserve(normalBuffer, capacity);
        return normalBuffer;
    }

    protected List<Vector2> GetUVBuffer(int capacity)
    {
        Reserve(uvBuffer, capacity);
        return uvBuffer;
    }

    /// <summary>
    /// The index list of a submesh; asking for a submesh past the last one adds empty lists up to
    /// it.
    /// </summary>
    protected List<int> GetTriangleBuffer(int capacity, int submesh)
    {
        while (triangleBuffers.Count <= submesh)
        {
            triangleBuffers.Add(new List<int>());
        }
        Reserve(triangleBuffers[submesh], capacity);
        return triangleBuffers[submesh];
    }

    private static void Reserve<T>(List<T> buffer, int capacity)
    {
        if (buffer.Capacity < capacity)
        {
            buffer.Capacity = capacity;
        }
    }

    /// <summary>
    /// Normals are pushed only while the normal buffer matches the vertex buffer in length, since a
    /// mesh rejects a normal array of another length.
    /// </summary>
    protected void UpdateMeshWithBuffers()
    {
        EnsureMesh();
        mesh.Clear();
        mesh.SetVertices(vertexBuffer);
        if (normalBuffer.Count == vertexBuffer.Count)
        {
            mesh.SetNormals(normalBuffer);
        }
        if (uvBuffer.Count == vertexBuffer.Count)
        {
            mesh.SetUVs(0, uvBuffer);
        }
        mesh.subMeshCount = triangleBuffers.Count;
        for (int i = 0; i < triangleBuffers.Count; i++)
        {
            mesh.SetTriangles(triangleBuffers[i], i);
        }
        mesh.RecalculateBounds();
    }

    protected void WipeBuffers()
    {
        vertexBuffer.Clear();
        normalBuffer.Clear();
        uvBuffer.Clear();
        triangleBuffers.Clear();
        UpdateMeshWithBuffers();
    }

    protected void SetMaterials(Material[] materials)
    {
        EnsureMesh();
        meshRenderer.sharedMaterials = materials;
    }

    protected void Set32BitIndexBuffer()
    {
        EnsureMesh();
        mesh.indexFormat = IndexFormat.UInt32;
    }

    protected MeshRenderer GetMeshRenderer()
    {
        EnsureMesh();
        return meshRenderer;
    }
}
