/// <summary>
/// A toggle showing a 3D model portrait filling the button.
/// </summary>
public class FlatModelToggleButton : BasicToggleButton
{
    ModelWrapper model;

    public override void CreateUI()
    {
        base.CreateUI();
        Add(out model).Anchor(UIAnchor.Stretch, false).Finish();
    }

    public FlatModelToggleButton Model(ObjectSpec spec)
    {
        model.Model(spec);
        return this;
    }

    /// <summary>
    /// Hides the model; the next Model call shows it again.
    /// </summary>
    public FlatModelToggleButton ClearModel()
    {
        model.Clear();
        return this;
    }
}
