/// <summary>
/// Data of a paint item: a paint spec is chosen from the build menu to select the paint tool with its
/// theme, and is not placed itself, so the data holds nothing and listens to nothing.
/// </summary>
public class PaintData : ObjectDataChild
{
    public PaintData()
    {
    }

    /// <inheritdoc/>
    public override void RegisterCallbacks()
    {
    }
}

/// <summary>
/// A paint item of the build menu: theme is the texture name the paint tool puts on paintable
/// objects.
/// </summary>
public class PaintSpec : AbstractObjectSpec
{
    public string theme;

    public PaintSpec()
    {
    }

    public override void CreateData(ObjectData o)
    {
        if (o.paint == null)
        {
            o.paint = new PaintData();
        }
    }
}

/// <summary>
/// An object that takes a paint theme (walls, floors): theme is the main texture of its model. A new
/// object starts with the model's defaultTheme; none keeps the model's own texture.
/// </summary>
public class PaintableData : ObjectDataChild
{
    public string theme;

    public PaintableData()
    {
    }

    public override void RegisterCallbacks()
    {
        o.RegisterDo(this, Events.Create, Create);
        o.RegisterDo<VisualObject>(this, Events.PostEditVisualObject, ApplyTheme);
    }

    void Create()
    {
        if (theme == null)
        {
            theme = o.model.defaultTheme;
        }
    }

    /// <summary>
    /// Paints the object with the theme, at once if it is shown.
    /// </summary>
    public void SetTheme(string theme)
    {
        this.theme = theme;
        VisualObject vo = o.GetVisualObject();
        if (vo != null)
        {
            RenderThread.Do(() => ApplyTheme(vo));
        }
    }

    void ApplyTheme(VisualObject vo)
    {
        FBXSpec fbx = o.GetSpec().fbx;
        if (theme != null && fbx != null)
        {
            vo.SetDynamicProperties(fbx.hueShift, theme, fbx.patternTexture);
        }
    }
}

public class PaintableSpec : AbstractObjectSpec
{
    public PaintableSpec()
    {
    }

    public override void CreateData(ObjectData o)
    {
        if (o.paintable == null)
        {
            o.paintable = new PaintableData();
        }
    }
}
