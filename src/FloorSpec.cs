/*
 * Creates floor data for objects and, through a spec-level event, picks a floor visual object's
 * mesh variant from its world position.
 */
using System.Collections.Generic;

public class FloorSpec : AbstractObjectSpec
{
    ObjectSpec spec;

    public bool rotatable;

    public FloorSpec()
    {

    }

    public override void Load(ObjectSpec spec)
    {
        spec.RegisterDo<VisualObject>(this, EventsSpec.EditVisualObject, EditVisualObject);
        this.spec = spec;
    }

    public override void CreateData(ObjectData o)
    {

        if(o.floor == null)
        {
            o.floor = new FloorData();
        }
    }

    /// <summary>
    /// Works like FloorData.EditVisualObject, but derives the coordinate from the visual object's
    /// transform instead of stored data.
    /// </summary>
    private void EditVisualObject(VisualObject vo)
    {
        Coord coord = new Coord(vo.transform.position);
        if (spec.fbx.selectMesh != null)
        {
            spec.fbx.selectMesh.SelectMeshes(vo, new List<int>() { Utility.Mod(coord.m + coord.n, 2) }
                , new List<int> { 0 });
        }
    }
}
