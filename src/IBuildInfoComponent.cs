/// <summary>
/// Contract that accepts an ObjectSpec through SetSpec and returns a UIObject from Finish.
/// </summary>
public interface IBuildInfoComponent
{
    void SetSpec(ObjectSpec o);
    
    UIObject Finish();
}
