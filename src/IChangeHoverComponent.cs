/// <summary>
/// A section of the change-hover tooltip (ChangeHoverComponents), updated with the object under the
/// pointer and what the hand holds.
/// </summary>
public interface IChangeHoverComponent
{
    void UpdateValues(ObjectData hoverObject, ObjectData objectInHand, ObjectSpec specInHand);

    UIObject Finish();
}
