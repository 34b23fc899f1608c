using System.Collections.Generic;

/// <summary>
/// Builds platforms: the place tool fixed on the first spec with a platform part, laying one over
/// every free step of the dragged rectangle (a click lays one). Each is placed and charged by the
/// model.
/// </summary>
public class PlatformTool : PlaceTool {

    #region singleton
    private static PlatformTool _instance;
    private PlatformTool() { }
    public static new PlatformTool instance
    {
        get
        {
            if (_instance == null) { _instance = new PlatformTool(); }
            return _instance;
        }
    }
    #endregion

    public override void OnSelectTool() {
        SetCurrentSpec(FindSpec("platform", spec => spec.platform != null));
        base.OnSelectTool();
    }

    /// <summary>
    /// Steps by the platform's footprint (its map's width and height at angle 0, swapped at 90 and
    /// 270), so a 2 by 2 platform fills a 4 by 4 drag with four.
    /// </summary>
    protected override List<CoordAngle> GetPlacements(Coord start, Coord end) {
        int stepM = 1, stepN = 1;
        if (currentSpec.map != null) {
            bool turned = angle == 90 || angle == 270;
            stepM = System.Math.Max(1, turned ? currentSpec.map.GetHeight() : currentSpec.map.GetWidth());
            stepN = System.Math.Max(1, turned ? currentSpec.map.GetWidth() : currentSpec.map.GetHeight());
        }
        int dirM = end.m >= start.m ? 1 : -1;
        int dirN = end.n >= start.n ? 1 : -1;
        List<CoordAngle> placements = new List<CoordAngle>();
        for (int m = start.m; dirM * (end.m - m) >= 0; m += dirM * stepM) {
            for (int n = start.n; dirN * (end.n - n) >= 0; n += dirN * stepN) {
                placements.Add(new CoordAngle(new Coord(m, n), angle));
            }
        }
        return placements;
    }
}
