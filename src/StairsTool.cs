/// <summary>
/// Places stairs: the place tool fixed on the spec tagged "stairs", one flight per click, turned
/// with the rotate keys or the wheel; its map's walk heights link the floor to a platform.
/// </summary>
public class StairsTool : PlaceTool {

    #region singleton
    private static StairsTool _instance;
    private StairsTool() { }
    public static new StairsTool instance
    {
        get
        {
            if (_instance == null) { _instance = new StairsTool(); }
            return _instance;
        }
    }
    #endregion

    public override void OnSelectTool() {
        SetCurrentSpec(FindSpec("stairs", spec => spec.HasTag("stairs")));
        base.OnSelectTool();
    }
}
