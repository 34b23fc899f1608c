using Newtonsoft.Json;

/// <summary>
/// Holds no per-object state and registers no callbacks.
/// </summary>
public class MenuData : ObjectDataChild {

    /// <summary>
    /// N.b. This constructor is used through reflection.
    /// </summary>
    public MenuData() : base() {
    }

    /// <inheritdoc/>
    public override void RegisterCallbacks() {
    }
}
/// <summary>
/// N.b. Changing any of these values requires recompilation.
/// </summary>
public class MenuSpec : AbstractObjectSpec {

    /// <summary>
    /// The .menu equivalent of this object.
    /// </summary>
    public string menu;

    /// <summary>
    /// Keeps any existing menu data and only creates one when it is missing.
    /// </summary>
    public override void CreateData(ObjectData o) {
        if (o.menu == null) {
            o.menu = new MenuData();
        }
    }
}
