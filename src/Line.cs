using UnityEngine;

/// <summary>
/// One coloured world-space segment that its LineManager draws after the camera renders.
/// </summary>
public class Line
{
    public LineManager manager;
    public Vector3 start;
    public Vector3 end;
    public Color color;

    public Line(LineManager manager, Vector3 start, Vector3 end, Color color)
    {
        this.manager = manager;
        this.start = start;
        this.end = end;
        this.color = color;
    }
}
