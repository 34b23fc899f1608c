/// <summary>
/// Anchor presets for UIObject.Anchor(AnchorPresets); each value is the UIAnchor of the same place.
/// </summary>
public enum AnchorPresets
{
    BottomCenter = UIAnchor.BottomCenter,
    MiddleLeft = UIAnchor.MiddleLeft,
    MiddleRight = UIAnchor.MiddleRight,
    StretchAll = UIAnchor.StretchAll
}
