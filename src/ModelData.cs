using System.Collections.Generic;
using UnityEngine;
using ZalsaRix.Fbx;

/// <summary>
/// One "Mesh" model node of an FBX file: its name and local transform, the geometry connected to
/// it and the materials connected to it, in connection order. That order is the geometry's own
/// material numbering (the per-triangle material index).
/// </summary>
public class ModelData
{
    public string name;
    public Vector3 translation;
    public Quaternion rotation;
    public Geometry geometry;
    public List<MaterialData> materials = new List<MaterialData>();
    private List<int> modelMaterialNumbers = new List<int>();

    /// <summary>
    /// translation is in file units (scaled by FBXModel.ScaleFactor) and rotation in degrees, in the
    /// file's X-then-Y-then-Z order. flipZ mirrors the node to Unity's left-handed axes: z of the
    /// translation and the x and y angles change sign.
    /// </summary>
    public ModelData(string name, Vector3 translation, Vector3 rotation, bool flipZ)
    {
        this.name = name;
        float sign = flipZ ? -1f : 1f;
        this.translation = new Vector3(translation.x, translation.y, translation.z * sign) * FBXModel.ScaleFactor;
        this.rotation = Quaternion.AngleAxis(rotation.z, Vector3.forward)
            * Quaternion.AngleAxis(rotation.y * sign, Vector3.up)
            * Quaternion.AngleAxis(rotation.x * sign, Vector3.right);
    }

    public void AssignGeometry(Geometry g)
    {
        geometry = g;
        g.AssignModelData(this);
        // Materials connected before the geometry are handed on now, in the same order.
        foreach (int n in modelMaterialNumbers)
        {
            g.AddMaterial(n);
        }
    }

    /// <summary>
    /// modelMaterialNumber is the material's position in the file's material list.
    /// </summary>
    public void AddMaterial(MaterialData md, int modelMaterialNumber)
    {
        materials.Add(md);
        modelMaterialNumbers.Add(modelMaterialNumber);
        if (geometry != null)
        {
            geometry.AddMaterial(modelMaterialNumber);
        }
    }

    /// <summary>
    /// Moves the UVs of every triangle that uses md into the material's atlas slot.
    /// </summary>
    public void UpdateTextureCoordsAndUvs(MaterialData md, TextureData td)
    {
        if (geometry == null)
        {
            return;
        }
        for (int i = 0; i < materials.Count; i++)
        {
            if (materials[i] == md)
            {
                geometry.UpdateUVs(i, td);
            }
        }
    }

    public void CacheAnimations(Dictionary<string, int> animOrderByName, Dictionary<string, int> animationLengths)
    {
        if (geometry != null)
        {
            geometry.CacheAnimations(animOrderByName, animationLengths);
        }
    }
}
