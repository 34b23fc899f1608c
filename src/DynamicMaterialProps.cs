using UnityEngine;

/// <summary>
/// What a dynamic material is made from: a base material, a hue shift, optional replacement main
/// and pattern textures (file names, e.g. "skin2.png") and desaturation. Equal props give the same
/// cached material in MeshStore.GetDynamicMaterial.
/// </summary>
public class DynamicMaterialProps
{
    public Material baseMaterial;
    public float hueShift;
    public string mainTexture;
    public string patternTexture;
    public bool desaturated;

    public DynamicMaterialProps(Material baseMaterial, float hueShift, string mainTexture, string patternTexture, bool desaturated)
    {
        this.baseMaterial = baseMaterial;
        this.hueShift = hueShift;
        this.mainTexture = mainTexture;
        this.patternTexture = patternTexture;
        this.desaturated = desaturated;
    }

    public override bool Equals(object obj)
    {
        var other = obj as DynamicMaterialProps;
        if (other == null)
        {
            return false;
        }
        return baseMaterial == other.baseMaterial && hueShift == other.hueShift && mainTexture == other.mainTexture
            && patternTexture == other.patternTexture && desaturated == other.desaturated;
    }

    public override int GetHashCode()
    {
        int hash = 17;
        hash = hash * 23 + (baseMaterial == null ? 0 : baseMaterial.GetInstanceID());
        hash = hash * 23 + hueShift.GetHashCode();
        hash = hash * 23 + (mainTexture == null ? 0 : mainTexture.GetHashCode());
        hash = hash * 23 + (patternTexture == null ? 0 : patternTexture.GetHashCode());
        hash = hash * 23 + (desaturated ? 1 : 0);
        return hash;
    }
}
