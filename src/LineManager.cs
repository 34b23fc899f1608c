/*
 * Keeps a set of coloured line segments and draws them with immediate-mode GL after the camera
 * this component sits on has rendered. AddLine and RemoveLine edit the set, and nothing is drawn
 * while it is empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class LineManager : BaseGameObject
{
  public Material mat;
  private HashSet<Line> lines = new HashSet<Line>();

  private void OnPostRender()
  {
    if (this.lines.Count == 0)
      return;
    if (!this.mat)
    {
      Debug.LogError("Please Assign a material on the inspector");
    }
    else
    {
      GL.PushMatrix();
      this.mat.SetPass(0);
      GL.LoadIdentity();
      // The world camera's view matrix lets start and end be given in world coordinates.
      GL.MultMatrix(BaseGameObject.backbone.worldCamera.cameraInstance.worldToCameraMatrix);
      foreach (Line line in this.lines)
      {
        GL.Begin(1);
        GL.Color(line.color);
        GL.Vertex(line.start);
        GL.Vertex(line.end);
        GL.End();
      }
      GL.PopMatrix();
    }
  }

  public Line AddLine(Vector3 start, Vector3 end, Color color)
  {
    Line line = new Line(this, start, end, color);
    this.lines.Add(line);
    return line;
  }

  public void RemoveLine(Line l) => this.lines.Remove(l);
}
