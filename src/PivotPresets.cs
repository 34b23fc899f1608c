/// <summary>
/// Pivot presets for UIObject.Pivot(PivotPresets); each value is the UIAnchor of the same place.
/// </summary>
public enum PivotPresets
{
    TopLeft = UIAnchor.TopLeft,
    TopCenter = UIAnchor.TopCenter,
    MiddleRight = UIAnchor.MiddleRight
}
