/// <summary>
/// Contract exposing an object's data, its UI object and an integer height priority.
/// </summary>
public interface IBubble
{
    ObjectData GetObjectData();
    UIObject GetUIObject();
    int GetHeightPriority();
}
