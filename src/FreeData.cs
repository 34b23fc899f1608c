/*
 * Keeps the free position and angle of an object that is not tied to a grid cell, and reports them
 * through getter events. When the sector map changes and the object stands on an unwalkable cell,
 * it starts a dash: each update, and also while paused, it moves a step toward the nearest
 * walkable cell found by a CoordWalk. It updates the view and hosted contained objects after each
 * step.
 */
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class FreeData : ObjectDataChild
{
    public float angle;
    public MoveData move;
    public bool isDashing;
    /// <summary>
    /// The Vector3 fields are skipped by JSON; they are saved and loaded through the sPosition and
    /// sDashPos properties instead.
    /// </summary>
    [JsonIgnore]
    public Vector3 position;
    [JsonIgnore]
    public Vector3 dashPos;

    public FreeData()
    {
        
    }

    public override void RegisterCallbacks()
    {
        o.RegisterDo<Coord, int>(this, Events.PlaceAtCoordWithAngle, PlaceAtCoordWithAngle);
        o.RegisterDo(this, Events.PostAssignToGameScene, PostAssignToGameScene);
        o.RegisterDo(this, Events.UpdateWhilePaused, UpdateWhilePaused);
        // The object is added to the model's update list, so Update runs each frame.
        o.OnUpdate += Update;
        o.model.AddUpdateObject(o);

        o.RegisterDo(this, Events.SectorMapUpdated, SectorMapUpdated);

        o.RegisterGet(this, Events.GetPositionCoord, GetPositionCoord);
        o.RegisterGet(this, Events.GetPosition, GetPosition);
        o.RegisterGet(this, Events.GetAngle, GetAngle);

        if (move != null)
        {
            move.Setup(o);
        }
    }

    public SerializableVector3 sPosition
    {
        get { return position; }
        set { position = value; }
    }

    public SerializableVector3 sDashPos
    {
        get { return dashPos; }
        set { dashPos = value; }
    }

    /// <summary>
    /// Only the data is changed; the view catches up in PostAssignToGameScene or the next dash
    /// step.
    /// </summary>
    public void PlaceAtCoordWithAngle(Coord c, int angle)
    {
        position = c.ToVector();
        this.angle = angle;
    }

    private void PostAssignToGameScene()
    {
        o.Do(Events.ViewPositionUpdated, position);
        o.Do(Events.ViewAngleUpdated, Mathf.RoundToInt(angle));
    }

    private void UpdateWhilePaused()
    {
        if (IsDashing())
        {
            DoDash();
        }
    }

    private void Update()
    {
        if (IsDashing())
        {
            DoDash();
        }
    }

    private void SectorMapUpdated()
    {
        // Only checked while in the game world and not hosted by another object.
        if (o.inGameWorld && o.hosting.hostObject == null)
        {
            DoDashCheck();
        }
    }

    /// <summary>
    /// Does nothing if the current cell is walkable. Otherwise it steps a CoordWalk from that cell
    /// until a walkable cell is found, sets that cell as the dash target and starts dashing.
    /// </summary>
    public void DoDashCheck()
    {
        Coord coord = new Coord(position);

        if (!o.model.pathfinding.IsWalkable(coord))
        {

            CoordWalk walk = new CoordWalk(coord);
            // The first Next runs before any test, so the loop never checks the starting cell
            // again.
            walk.Next();
            while (!o.model.pathfinding.IsWalkable(walk.GetCoord()))
            {
                walk.Next();
            }

            dashPos = walk.GetCoord().ToVector();
            isDashing = true;

            if (move != null)
            {
                move.LiftOutOfWalkSpaceTemporarily();
            }
        }
    }

    private void DoDash()
    {
        // Each step covers 10% of the remaining distance but at least 0.1 units. From 5 units away
        // the step is 0.5; from 0.5 away it is 0.1, so the target is reached after five more
        // steps. MoveTowards never overshoots, so position ends exactly equal to dashPos.
        position = Vector3.MoveTowards(position, dashPos, Mathf.Max((dashPos - position).magnitude * .1f, .1f));
        if (position == dashPos)
        {
            dashPos = Vector3.zero;
            isDashing = false;
        }
        if (o != null)
        {
            o.Do(Events.ViewPositionUpdated, position);
            // Hosted objects with a contained component are updated so they follow this object's
            // new position.
            foreach (ObjectData contained in o.hosting.GetObjectsHostedOnMe())
            {
                if (contained.contained != null)
                {
                    contained.Update();
                }
            }
        }
    }

    public bool IsDashing()
    {
        return isDashing;
    }

    private Coord GetPositionCoord()
    {
        return new Coord(position); 
    }

    private Vector3 GetPosition()
    {
        return position; 
    }

    private int GetAngle()
    {
        return Mathf.RoundToInt(angle); 
    }

    /// <summary>
    /// Unlike PlaceAtCoordWithAngle, these setters update the view immediately.
    /// </summary>
    public void SetPosition(Vector3 v)
    {
        position = v;
        o.Do(Events.ViewPositionUpdated, position);
    }

    public void SetAngle(int a)
    {
        angle = a;
        o.Do(Events.ViewAngleUpdated, Mathf.RoundToInt(angle));
    }
}
