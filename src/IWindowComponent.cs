/// <summary>
/// A section of the object window. UpdateValues runs on the model thread with the shown object,
/// and the section hides itself when the object lacks its component.
/// </summary>
public interface IWindowComponent
{
    UIObject Finish();
    void UpdateValues(ObjectData o);
    void PostDismiss();
}
