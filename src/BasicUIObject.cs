/// <summary>
/// A plain widget with nothing of its own to build or style; subclasses fill both in.
/// </summary>
public class BasicUIObject : UIObject
{
    public override void CreateUI()
    {
        Pivot(UIAnchor.Center);
    }

    public override void Style()
    {
        // Nothing of its own is drawn, so there is nothing to style.
    }
}
