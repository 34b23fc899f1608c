/*
 * Places a grid-bound floor object at a coordinate and angle, and marks the cells it covers as
 * floor in the model. It pushes that placement to the view after the object joins the scene, and
 * makes each new visual object pick its mesh variant from the coordinate.
 */
using UnityEngine;
using System.Collections.Generic;

public class FloorData : ObjectDataChild
{
    public Coord coord;
    public int angle;

    public FloorData()
    {

    }

    public override void RegisterCallbacks()
    {
        o.RegisterDo(this, Events.Init, Init);
        o.RegisterDo(this, Events.Load, Load);
        o.RegisterDo(this, Events.PostAssignToGameScene, PostAssignToGameScene);
        o.RegisterGet(this, Events.GetPositionCoord, GetPositionCoord);
        o.RegisterGet(this, Events.GetPosition, GetPosition);
        o.RegisterGet(this, Events.GetAngle, GetAngle);
        o.RegisterDo<Coord, int>(this, Events.PlaceAtCoordWithAngle, PlaceAtCoordWithAngle);
        o.RegisterDo<VisualObject>(this, Events.EditVisualObject, EditVisualObject);
    }

    public void PlaceAtCoordWithAngle(Coord coord, int angle)
    {
        this.coord = coord;
        this.angle = angle;
        SetFloor();
    }

    private void Init()
    {
        
    }

    private void Load()
    {
        // After loading, the stored coordinate is marked again.
        SetFloor();
    }

    /// <summary>
    /// Marks the map's 'x' cells, offset by coord, as floor owned by this object; offsets (0, 0)
    /// and (1, 0) at coord (5, 3) mark cells (5, 3) and (6, 3).
    /// </summary>
    private void SetFloor()
    {
        Coord c;
        foreach (Coord offset in o.map.GetCoords('x'))
        {
            c = offset + coord;
            o.model.SetCoordToFloor(c, o);
        }
    }

    private void PostAssignToGameScene()
    {
        // These events are handled by FBXData, which moves instance 0.
        o.Do(Events.ViewPositionUpdated, coord.ToVector());
        o.Do(Events.ViewAngleUpdated, angle);
    }

    private Coord GetPositionCoord()
    {
        return coord;
    }

    private Vector3 GetPosition()
    {
        return coord.ToVector();
    }

    private int GetAngle()
    {
        return angle;
    }

    /// <summary>
    /// Passes Utility.Mod(m + n, 2) as the single parameter number and one random number 0, so
    /// SelectMeshes takes the first matching name for each pattern.
    /// </summary>
    private void EditVisualObject(VisualObject vo)
    {
        if (o.GetSpec().fbx.selectMesh != null)
        {
            o.GetSpec().fbx.selectMesh.SelectMeshes(vo, new List<int>(){Utility.Mod(coord.m + coord.n, 2)}
                , new List<int> { 0 });
        }
    }
}
