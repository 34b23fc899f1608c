/*
 * Pairs a geometry g with a position offset and an angle.
 */
using UnityEngine;

public class GeometryGroup
{
  public ZalsaRix.Fbx.Geometry g;
  public Vector3 offset;
  public int angle;
}
