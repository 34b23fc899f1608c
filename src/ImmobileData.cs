/*
 * Places an immobile object on the grid and keeps the world's occupancy in step with it. Position
 * is stored as a coord and angle relative to the host, or to the map origin when unhosted;
 * globalCoord and globalAngle combine these with the host's current position and angle, and the
 * position and angle getters read through them. Entering the world or loading into it occupies
 * floor cells and edges, and removal releases them. Internally hosted objects claim cells on their
 * host instead of the floor. The view position adds a vertical offset taken from the host.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class ImmobileData : ObjectDataChild {
	/// <summary>
	/// The offset of this immobile object from its host or the map origin.
	/// </summary>
	public Coord coord;

	/// <summary>
	/// Angle count clockwise from north.
	/// </summary>
	public int angle;
	/// <summary>
	/// Added to every hosted object's vertical offset in GetOffset; being static, one value is
	/// shared by all instances.
	/// </summary>
	public static Vector3 HalfOffset = new Vector3(0f, 0f, 0f);

	private ImmobileSpec spec;

	public override void RegisterCallbacks () {
		this.o.PickUpChecks += this.PickUpCheck;
		this.o.RegisterDo(this, Events.Load, this.Load);
		this.o.RegisterDo(this, Events.PostAssignToGameScene, this.PostAssignToGameScene);
		this.o.RegisterDo(this, Events.AddedToGameWorld, this.AddedToGameWorld);
		this.o.RegisterDo(this, Events.RemovedFromGameWorld, this.RemovedFromGameWorld);
		this.o.RegisterGet(this, Events.GetPositionCoord, GetPositionCoord);
		this.o.RegisterGet(this, Events.GetPosition, GetPosition);
		this.o.RegisterGet(this, Events.GetAngle, GetAngle);
		this.o.RegisterDo(this, Events.BeforeBeingDetached, BeforeBeingDetached);
		this.o.RegisterDo<Coord,int>(this, Events.PlaceAtCoordWithAngle, this.PlaceAtCoordWithAngle);
		this.o.RegisterDo(this, Events.FeedAtLocation, this.FeedAtLocation);
		this.o.RegisterGet<Coord,bool>(this, Events.IsAccessibleFrom, IsAccessibleFrom);
		this.spec = this.o.GetSpec ().immobile;
	}

	/// <summary>
	/// Converts the host-relative coord to world space: rotate by the host's angle, then add the
	/// host's position. Unhosted objects store world coords directly.
	/// </summary>
	private Coord globalCoord {
		get {
			if (this.IsHosted()) {
				return (this.coord.Rotate(this.o.hosting.hostObject.Get<int>(Events.GetAngle))) + this.o.hosting.hostObject.Get<Coord>(Events.GetPositionCoord);
			}
			return this.coord;
		}
	}

	private int globalAngle {
		get {
			if (this.IsHosted()) {
				return this.angle + this.o.hosting.hostObject.Get<int>(Events.GetAngle);
			}
			return this.angle;
		}
	}

	/// <summary>
	/// Registered as a pick-up check: a non-null localized message blocks pick-up while the
	/// player's hand holds anything, and null allows it.
	/// </summary>
	private string PickUpCheck() {
		if (this.o.model.playerData.handData.hand.Count > 0) {
			return SS.Get ("alreadyCarryingImmobile");
		}
		return null;
	}

	/// <summary>
	/// Inverse of globalCoord/globalAngle. For example, with the host at (5,5) and angle 90, a
	/// placement at (6,5) with angle 90 stores coord (1,0) rotated by -90 and angle 0. This keeps
	/// the object fixed relative to its host when the host later moves or turns.
	/// </summary>
	private void PlaceAtCoordWithAngle(Coord globalCoord, int angle) {
		if (this.IsHosted()) {
			Coord hostObjectLoc = this.o.hosting.hostObject.Get<Coord>(Events.GetPositionCoord);
			int hostAngle = this.o.hosting.hostObject.Get<int>(Events.GetAngle);
			this.coord = (globalCoord - hostObjectLoc).Rotate(-hostAngle);
			this.angle = angle - hostAngle;
		} else {
			this.coord = globalCoord;
			this.angle = angle;
		}
		// Host cells must be claimed after coord and angle are updated, because OccupyParent
		// derives the cells from them.
		this.OccupyParent();
	}

	private void AddedToGameWorld() {
		this.SetFloorOccupied ();
		this.UpdateHeightMap();
	}

	/// <summary>
	/// Only an object already in the world re-applies occupancy on load. Unlike AddedToGameWorld,
	/// this also claims cells on the host.
	/// </summary>
	private void Load () {
		if (this.o.inGameWorld) {
			this.SetFloorOccupied ();
			this.OccupyParent ();
			this.UpdateHeightMap();
		}
	}

	private void OccupyParent() {
		if (this.IsHostedInternally()) {
			// Cells marked 'x' in the spec map, rotated by this object's local angle and shifted
			// by its local coord, are the host cells it fills.
			IEnumerable<Coord> hostedConnectedCoords =this.o.GetSpec().map.GetCoords(angle, 'x', null);
			foreach (Coord c in hostedConnectedCoords) {
				Coord localCoord = c + coord;
				o.hosting.hostObject.hosting.AssignImmobileChildAtCoord(o, localCoord);
			}
		}
	}

	private void BeforeBeingDetached() {
		if (IsHostedInternally()) {
			// Must produce the same cells OccupyParent claimed, so coord and angle must not change
			// between claiming and detaching.
			IEnumerable<Coord> hostedConnectedCoords = o.GetSpec().map.GetCoords(angle, 'x', null);
			foreach (Coord c in hostedConnectedCoords) {
				Coord localCoord = c + coord;
				o.hosting.hostObject.hosting.UnassignImmobileChildAtCoord(o, localCoord);
			}
		}
	}

	private void SetFloorOccupied() {
		// Skipped when hosted internally, because such objects occupy host cells instead of floor.
		if (!IsHostedInternally() && !spec.doesNotOccupy && coord != null) {
			// 'x' cells take staffPassable for both passability arguments, while '.' cells below
			// always pass true and false.
			foreach (Coord c in o.map.GetCoords('x', null)) {
				Coord globalCoord = c + this.globalCoord;
				o.model.SetFloorOccupied(globalCoord, o, spec.staffPassable, spec.staffPassable, spec.occupiesEdgeOnly, angle);
			}
			foreach (Coord c in o.map.GetCoords('.', null)) {
				Coord globalCoord = c + this.globalCoord;
				o.model.SetFloorOccupied(globalCoord, o, true, false, spec.occupiesEdgeOnly, angle);
			}
			DoEdges(true);
		}
	}

	/// <summary>
	/// Edge markers are read in world coords. Each marker picks an edge coord and an edge angle of
	/// 0 or 90 based on the object's current angle. At 180 and 270 the coord is shifted by -1 on
	/// one axis so that the same edge is addressed from the neighbouring cell. Angles other than 0,
	/// 90, 180 and 270 touch no edges.
	/// </summary>
	private void DoEdges(bool occupyOrUnoccupy) {
		foreach (Coord c in o.map.GetWorldCoords('^')) {
			switch (o.Get<int>(Events.GetAngle)) {
				case 0:
					DoEdge(occupyOrUnoccupy, c, 0);
					break;
				case 90:
					DoEdge(occupyOrUnoccupy, c, 90);
					break;
				case 180:
					DoEdge(occupyOrUnoccupy, c + new Coord(0,-1), 0);
					break;
				case 270:
					DoEdge(occupyOrUnoccupy, c + new Coord(-1,0), 90);
					break;
			}
		}
		foreach (Coord c in o.map.GetWorldCoords('>')) {
			switch (o.Get<int>(Events.GetAngle)) {
				case 0:
					DoEdge(occupyOrUnoccupy, c, 90);
					break;
				case 90:
					DoEdge(occupyOrUnoccupy, c + new Coord(0,-1), 0);
					break;
				case 180:
					DoEdge(occupyOrUnoccupy, c + new Coord(-1,0), 90);
					break;
				case 270:
					DoEdge(occupyOrUnoccupy, c, 0);
					break;
			}
		}
	}
	
	private void DoEdge(bool occupyOrUnoccupy, Coord c, int a) {
		if (occupyOrUnoccupy) {
			// The last argument follows the edge angle: 4 for angle-0 edges and 2 for angle-90
			// edges. The same value is passed on release.
			o.model.SetEdgeOccupied(new CoordAngle(c,a), o, a == 0 ? (ushort)4 : (ushort)2);
		} else {
			o.model.SetEdgeUnoccupied(new CoordAngle(c,a), o, a == 0 ? (ushort)4 : (ushort)2);
		}
	}

	private void PostAssignToGameScene() {
		Vector3 offset = GetOffset();
		o.Do(Events.ViewPositionAngleUpdated, offset + globalCoord.ToVector(), GetAngle());
	}

	private bool IsHostedInternally() {
		return o.hosting != null && o.hosting.hostObject != null && !o.hosting.IsExternallyHosted();
	}

	private bool IsHostedOnTop() {
		return o.hosting != null && o.hosting.IsHostedOnTop();
	}

	private bool IsHosted() {
		return o.hosting != null && o.hosting.hostObject != null;
	}

	private Coord GetPositionCoord() {
		return globalCoord;
	}

	private Vector3 GetOffset() {
		Vector3 offset = Vector3.zero;
		// Only hosted objects get an offset. On-top hosting uses the host's access height times
		// 0.7 (height 2 gives 1.4). Internal hosting uses the host's scenery height at this
		// object's local coord.
		if (IsHostedInternally() || (IsHostedOnTop() && o.hosting.hostObject != null)) {
			if (IsHostedOnTop()) {
				offset = new Vector3(0f, o.hosting.hostObject.Get<int>(Events.GetAccessHeight) * 0.7f, 0f);
			} else {
				offset = new Vector3(0f, o.hosting.hostObject.Get<Coord,float>(Events.GetSceneryHeight, coord), 0f);
			}
			offset += HalfOffset;
		}
		return offset;
	}

	private Vector3 GetPosition() {
		return globalCoord.ToVector() + GetOffset();
	}

	private int GetAngle() {
		return globalAngle;
	}

	/// <summary>
	/// Releases the same 'x' and '.' cells with a null owner, marking them passable, then resets
	/// the map's height map.
	/// </summary>
	private void RemovedFromGameWorld() {
		if (!IsHostedInternally()) {
			foreach (Coord c in o.map.GetCoords('x', null)) {
				Coord globalCoord = c + this.globalCoord;
				o.model.SetFloorOccupied(globalCoord, null, true, false, spec.occupiesEdgeOnly, angle);
			}
			foreach (Coord c in o.map.GetCoords('.', null)) {
				Coord globalCoord = c + this.globalCoord;
				o.model.SetFloorOccupied(globalCoord, null, true, false, spec.occupiesEdgeOnly, angle);
			}
			DoEdges(false);
		}
		if (this.o.map != null) {
			this.o.map.ResetHeightMap();
		}
	}

	/// <summary>
	/// Copies the access coords, then returns true at the first one reachable by a path from
	/// origin; returns false if none is reachable or the list is empty.
	/// </summary>
	private bool IsAccessibleFrom(Coord origin) {
		List<CoordAngle> accessCoords = new List<CoordAngle>(o.map.GetAccessCoords());
		foreach (CoordAngle c in accessCoords) {
			CoordPath path = o.model.pathfinding.GetPathBetween(origin, c.coord, PathFinding.Parameters.None);
			if (path != null) {
				return true;
			}
		}
		return false;
	}

	private void FeedAtLocation() {
		o.Do(Events.SetAnimation, AnimationData.Create("feed").Cycles(4).ReturnTo("static").RandomPauseAtBeg(0f, 1f).RandomPauseOnCycle(0f, 1f));
	}

	private void UpdateHeightMap() {
		if (o.map != null) {
			o.map.UpdateHeightMap();
		}
	}
}
