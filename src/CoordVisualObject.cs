/// <summary>
/// A map cell paired with the visual object standing on it. vo may start null and be filled in
/// once the visual is made (new walls are paired with their visuals that way).
/// </summary>
public class CoordVisualObject
{
    public Coord c;
    public VisualObject vo;

    public CoordVisualObject(Coord c, VisualObject vo)
    {
        this.c = c;
        this.vo = vo;
    }
}
