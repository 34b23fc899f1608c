using System.Collections.Generic;

/// <summary>
/// Something that yields placed geometry for a visual object: a whole FBX model, or a tile layout
/// that repeats tile models over map cells.
/// </summary>
public interface IGeometryContainer
{
    IEnumerable<GeometryGroup> GetGeometries();
}
