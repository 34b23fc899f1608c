// Stand-in for UnityEngine.Rendering enums the game sets on renderers and meshes.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
    public enum IndexFormat { UInt16, UInt32 }
}
