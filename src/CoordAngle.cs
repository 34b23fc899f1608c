using Newtonsoft.Json;

/// <summary>
/// A cell with an angle of 0, 90, 180 or 270: an access or view cell with the direction it faces,
/// or an edge (0 the north edge of the cell, 90 its east edge). Saved as {"angle":..,"m":..,"n":..}.
/// </summary>
public class CoordAngle : Coord
{
    public int angle;

    public CoordAngle(Coord coord, int angle) : base(coord.m, coord.n)
    {
        this.angle = angle;
    }

    [JsonConstructor]
    CoordAngle(int m, int n, int angle) : base(m, n)
    {
        this.angle = angle;
    }

    /// <summary>
    /// The plain cell, without the angle.
    /// </summary>
    [JsonIgnore]
    public Coord coord
    {
        get { return new Coord(m, n); }
    }

    public CoordAngle Offset(Coord offset)
    {
        return new CoordAngle(coord + offset, angle);
    }

    public override string ToString()
    {
        return "(" + m + ", " + n + ", " + angle + ")";
    }
}
