using System.Collections.Generic;

/// <summary>
/// Builds partitions, the thin walls that stand on the edges between cells: the place tool fixed
/// on the "partition" spec. A drag lays a straight run along its longer axis, on the north edges
/// (angle 0) of a run along m or the east edges (angle 90) of a run along n; a click lays one at
/// the current angle. The model prices each at the cost of walling.
/// </summary>
public class PartitionTool : PlaceTool {

    #region singleton
    private static PartitionTool _instance;
    private PartitionTool() { }
    public static new PartitionTool instance
    {
        get
        {
            if (_instance == null) { _instance = new PartitionTool(); }
            return _instance;
        }
    }
    #endregion

    public override void OnSelectTool() {
        SetCurrentSpec(FindSpec("partition", spec => spec.id == "partition"));
        base.OnSelectTool();
    }

    protected override List<CoordAngle> GetPlacements(Coord start, Coord end) {
        List<CoordAngle> placements = new List<CoordAngle>();
        int dm = end.m - start.m;
        int dn = end.n - start.n;
        if (dm == 0 && dn == 0) {
            placements.Add(new CoordAngle(start, angle));
        } else if (System.Math.Abs(dm) >= System.Math.Abs(dn)) {
            for (int i = 0; i <= System.Math.Abs(dm); i++) {
                placements.Add(new CoordAngle(new Coord(start.m + System.Math.Sign(dm) * i, start.n), 0));
            }
        } else {
            for (int i = 0; i <= System.Math.Abs(dn); i++) {
                placements.Add(new CoordAngle(new Coord(start.m, start.n + System.Math.Sign(dn) * i), 90));
            }
        }
        return placements;
    }
}
