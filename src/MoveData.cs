/*
 * Moves a free-walking object one step per update tick: it either follows a path built by a nested
 * Pathfind toward a destination object, or, when idle, wanders to a random free coord in an
 * adjacent sector, preferring sectors with low visit counts. targetVector holds the offset still
 * to walk for the current step. Update spends it through Move, and when it reaches zero Update
 * dequeues the next path coord, runs the arrival turn and timer, or chooses a new wander target.
 * ReserveCoord and ManualUnreserveCoord keep one target coord reserved in the pathfinding model at
 * a time. Because the path is not serialized, PostInit rebuilds any saved Pathfind after load.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class MoveData : ObjectDataChild {
	/// <summary>
	/// Visit tallies keyed by sector uid, which ChooseNewExplorerTarget uses to steer wandering
	/// toward less-visited neighbours; PlaceAtCoordWithAngle replaces the dictionary on each
	/// placement.
	/// </summary>
	public AutoPrimitiveDictionary<string, int> sectorVisitCounts;

	public Pathfind currentPathfind;

	/// <summary>
	/// Ticks left to stand still; Update subtracts the game speed each tick and does nothing else
	/// while this is positive.
	/// </summary>
	public int pauseCount;
	public float speedFactor;

	MoveSpec spec;

	/// <summary>
	/// Offset from the current position to the end of the current step, where zero means no step is
	/// in progress; it is saved through sTargetVector instead.
	/// </summary>
	[JsonIgnore]
	public Vector3 targetVector;
	/// <summary>
	/// Grid coord the object was last in; Move compares against it to fire the ObjectEntered and
	/// ObjectCrossed events.
	/// </summary>
	Coord currentCoord;

	[JsonIgnore]
	public Coord currentlyReservedCoord;

	[JsonIgnore]
	public float topSpeed;
	/// <summary>
	/// Signed and absolute turn remainder left by DoTurn, which Move reads for the walk-speed
	/// falloff and the turn animation blend.
	/// </summary>
	float angleDif;
	float angleDifAbs;

	bool turning;
	bool walking;

	Vector3 move;
	float turnSpeed;

	public MoveData () : base () { }

	public override void RegisterCallbacks () {
		o.RegisterDo (this, Events.Load, Load);
		o.RegisterDo (this, Events.PostInit, PostInit);
		o.RegisterDo (this, Events.Create, Create);
		o.OnUpdate += Update;
		o.model.AddUpdateObject (o);
		o.RegisterDo (this, Events.SectorMapUpdated, SectorMapUpdated);
		o.RegisterDo<Coord, int> (this, Events.PlaceAtCoordWithAngle, PlaceAtCoordWithAngle);
		o.RegisterDo (this, Events.RemovedFromGameWorld, RemovedFromGameWorld);

		spec = o.GetSpec().free.move;
	}

	public SerializableVector3 sTargetVector {
		get { return targetVector; }
		set { targetVector = value; }
	}

	/// <summary>
	/// Distance covered per tick, e.g. topSpeed 0.05, speedFactor 1 and game speed 2 give 0.1 per
	/// tick.
	/// </summary>
	float moveSpeedPerUpdate {
		get {
			return topSpeed * speedFactor * ModelThread.GetGameSpeed ();
		}
	}

	float moveSpeed {
		get {
			return topSpeed * speedFactor; 
		}
	}

	float animationSpeed {
		get {
			return topSpeed * speedFactor;
		}
	}

	/// <summary>
	/// Divided by game speed so the turn blend plays at the same visual rate when the game runs
	/// faster.
	/// </summary>
	float animationTurnSpeed {
		get {
			return turnSpeed * 0.75F / ModelThread.GetGameSpeed ();
		}
	}

	void Create() {
		speedFactor = 1F;
		topSpeed = spec.speed;
	}

	/// <summary>
	/// Hosted objects are left alone. Otherwise this clears the step, reserves the standing coord
	/// and restarts visit counts: the start sector gets 1 and every entrance sector gets 10, so
	/// wandering leans away from the entrance. An entrance sector that is also the start sector
	/// ends at 10.
	/// </summary>
	public void PlaceAtCoordWithAngle (Coord c, int angle) {
		if (o.hosting.hostObject != null) {
			return;
		}

		this.targetVector = Vector3.zero;

		ReserveExplorerTargetCoords ();
		this.sectorVisitCounts = new AutoPrimitiveDictionary<string, int> ();

		var s = o.model.pathfinding.GetSectorForCoord (c);
		if (s != null) {
			sectorVisitCounts[s.uid] = 1;
		}
		var entrance = o.model.GetObjectByTag ("entrance");
		var coords = entrance.entrance.GetAllWalkableCoords ();
		foreach (Coord coord in coords) {
			var sector = o.model.pathfinding.GetSectorForCoord (coord);
			if (sector != null) {
				sectorVisitCounts [sector.uid] = 10;
			} else {
				Debug.LogError ("Error: Null sector returned from GetSectorForCoord. Sector map null? " + (o.model.pathfinding.sectorMap == null));
			}
		}
	}

	Vector3 position {
		get { return o.free.position; }
		set { o.free.position = value; }
	}

	float angle {
		get { return o.free.angle; }
		set { o.free.angle = value; }
	}

	/// <summary>
	/// The path is not serialized, so the route is rebuilt from the current position; if none
	/// exists the pathfind is dropped, otherwise its destination is reserved again.
	/// </summary>
	void PostInit () {
		if (currentPathfind != null) {
			currentPathfind.Init (o.model, new Coord (position));
			if (currentPathfind.destinationCoord == null) {
				Debug.LogWarning ("No route to target destination on load, cancelling pathfind");
				currentPathfind = null;
			} else {
				ReserveCoord (currentPathfind.destinationCoord);
			}
		}
	}

	/// <summary>
	/// topSpeed and reservations are not serialized, so both are restored here for objects already
	/// in the world.
	/// </summary>
	void Load() {
		topSpeed = spec.speed;
		if (o.inGameWorld) {
			ReserveExplorerTargetCoords ();
		}
	}



	/// <summary>
	/// One trip to a destination object: walk the path, turn to angleToFace, wait timer ticks, then
	/// fire eventId on the destination with the mover as argument. The target is either one fixed
	/// coord or the nearest reachable entry of accessCoords, settled in Init.
	/// </summary>
	public class Pathfind {
		public ICollection<CoordAngle> accessCoords = null;
		public Coord destinationCoord;

		public string eventId;
		/// <summary>
		/// Saved so that destinationObject, which is not serialized, can be looked up again in Init
		/// after load.
		/// </summary>
		public int destinationUID;

		[JsonIgnore]
		public ObjectData destinationObject;

		public bool arrived = false;
		public bool complete = false;

		public int timer;

		/// <summary>
		/// Set from an access angle plus 90 plus addToFaceAngle, e.g. access angle 0 and
		/// addToFaceAngle 30 give 120.
		/// </summary>
		public int angleToFace; 
		public int addToFaceAngle = 0;

		public PathFinding.Parameters parameters;

		[JsonIgnore]
		public CoordPath path;

		[JsonIgnore]
		Model model;

		public Pathfind () { }

		/// <summary>
		/// destinationObject must not be null, because its uid is read here.
		/// </summary>
		public Pathfind (CoordAngle destinationCoord, ObjectData destinationObject, string eventId, int timer = 0, PathFinding.Parameters parameters = PathFinding.Parameters.None, int addToFaceAngle = 0) {
			this.destinationCoord = destinationCoord.coord;
			this.destinationObject = destinationObject;
			this.destinationUID = destinationObject.uid;

			this.angleToFace = destinationCoord.angle + 90 + addToFaceAngle;
			this.timer = timer;
			this.eventId = eventId;

			this.parameters = parameters;
			this.addToFaceAngle = addToFaceAngle;
		}

		public Pathfind (ICollection<CoordAngle> accessCoords, ObjectData destinationObject, string eventId, int timer = 0, PathFinding.Parameters parameters = PathFinding.Parameters.None, int addToFaceAngle = 0) {
			this.accessCoords = accessCoords;
			this.destinationObject = destinationObject;
			this.destinationUID = destinationObject.uid;

			this.timer = timer;
			this.eventId = eventId;

			this.parameters = parameters;
			this.addToFaceAngle = addToFaceAngle;
		}

		/// <summary>
		/// A reachable fixed destinationCoord wins and accessCoords are then ignored. If it has no
		/// path, it is nulled and each access coord is tried, skipping reserved ones when
		/// RespectReservedCoords is set, and the shortest path is kept. If nothing is reachable,
		/// destinationCoord stays null, which PostInit and PathfindTo check.
		/// </summary>
		public void Init (Model m, Coord currentCoord) {
			this.model = m;

			if (destinationCoord != null) {
				path = m.pathfinding.GetPathBetween (currentCoord, destinationCoord, parameters);
				if (path == null) {
					destinationCoord = null;
				}
			}

			if (destinationCoord == null && accessCoords != null) {
				foreach (CoordAngle coord in accessCoords) {
					if (parameters.IsFlag (PathFinding.Parameters.RespectReservedCoords) && m.pathfinding.IsTargetCoordTaken(coord.coord)) {
						continue;
					} 
					CoordPath p = m.pathfinding.GetPathBetween (currentCoord, coord.coord, parameters);
					if (p != null) {
						// Only a strictly shorter path replaces the current one, so on a tie the
						// earlier access coord stays.
						if (path == null || path.GetDistance () > p.GetDistance ()) {
							path = p;
							destinationCoord = coord.coord;
							angleToFace = coord.angle + 90 + addToFaceAngle;
						}
					}
				}
			}

			if (destinationObject == null) {
				destinationObject = m.GetObjectByUID (destinationUID);
			}
		}

		public Coord GetNextTargetCoord () {
			return path.Dequeue();
		}

		/// <summary>
		/// Returns true from arrival onward so Update stops dequeuing. The tick the path empties
		/// only sets arrived. Later ticks turn toward angleToFace, and only once turning stops does
		/// the timer count down by game speed. At zero or below, the event fires and the mover's
		/// pathfind is cleared, so timer 0 fires on the first tick after the turn ends.
		/// </summary>
		internal bool CheckArrived(ObjectData o) {
			if (arrived) {
				if (!o.free.move.DoTurnAndAnimate(angleToFace)) {
					timer-=ModelThread.GetGameSpeed();
					if (timer <= 0) {
						if (destinationObject != null) {
							destinationObject.Do(eventId, o);
						}
						o.free.move.currentPathfind = null;
					}
				}
				return true;
			} else if (path.Count == 0) {
				arrived = true;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Checks each hop of the remaining path in order, starting from currentTarget. It fails at
		/// once if the destination object has left the world.
		/// </summary>
		internal bool IsWalkable(Coord currentTarget) {
			if (!destinationObject.inGameWorld) {
				return false;
			}
			foreach (Coord coord in path) {
				if (!model.pathfinding.IsWalkableBetweenCoords (currentTarget, coord)) {
					return false;
				}
				currentTarget = coord;
			}
			return true;
		}
	}

	/// <summary>
	/// Off any sector, this falls back to the dash check. Each adjacent sector is scored as its
	/// visit count minus its adjacents value, and all sectors tied for the lowest score are kept.
	/// Staff-only links for non-staff and non-explorable sectors are skipped. Full sectors are
	/// skipped but still counted. Every scored sector's count is raised. For example, a neighbour
	/// with 3 visits and value 1 ties with one that has 5 and 3, since both score 2, and one of
	/// them is picked at random.
	/// </summary>
	void ChooseNewExplorerTarget() {
		Coord currentCoord = new Coord (position);
		Sector currentSector = o.model.pathfinding.GetSectorForCoord (currentCoord);
		if (currentSector == null) {
			o.free.DoDashCheck ();
			return;
		}
		Sector sectorChosen;
		if (currentSector.adjacents.Count == 0) {
			sectorChosen = currentSector;

		} else {
			var mostRecentlyVisitedSectors = new List<Sector>();
			// The zero start never wins by itself, because the first candidate always replaces it
			// through the Count == 0 test.
			int lowestVisitedSector = 0;
			foreach (Sector sector in currentSector.adjacents.Keys) {
				
				if (o.staff == null && currentSector.connectionBySector[sector] == Sector.ConnectionType.StaffOnly) {
					continue;
				}
				if (sector.nonExplorable) {
					continue;
				}
				if (sector.GetUnreservedRandomCoord (o.model) == null) {
					sectorVisitCounts [sector.uid]++;
					continue;
				}

				int visitedCount = sectorVisitCounts [sector.uid] - currentSector.adjacents [sector];
				if (visitedCount < lowestVisitedSector || mostRecentlyVisitedSectors.Count == 0) {
					mostRecentlyVisitedSectors.Clear ();
					mostRecentlyVisitedSectors.Add (sector);
					lowestVisitedSector = visitedCount;
				} else if (visitedCount == lowestVisitedSector) {
					mostRecentlyVisitedSectors.Add (sector);
				}
				sectorVisitCounts [sector.uid]++;
			}
			if (mostRecentlyVisitedSectors.Count == 0) {
				sectorChosen = currentSector;
			} else {
				// Only reached when every candidate scored above zero.
				if (lowestVisitedSector > 0) {
					// Make this sector less likely to be chosen.
					sectorVisitCounts [currentSector.uid] += 2;
				}
				sectorChosen = mostRecentlyVisitedSectors[o.model.RandomRange(0, mostRecentlyVisitedSectors.Count)];
			}
		}

		// Once sector is chosen, move somewhere in it.
		Coord target = sectorChosen.GetUnreservedRandomCoord (o.model);
		// No free coord in the chosen sector leads to a 60-tick pause before the next try.
		if (target == null) {
			StartPause ();
		} else {
			SetTargetCoord (target, true);
		}
	}

	/// <summary>
	/// The order matters: objects outside the world, hosted objects (whose pause is reset) and
	/// dashing objects are skipped before the pause countdown, and only an unpaused object walks or
	/// picks targets.
	/// </summary>
	void Update () {
		if (!o.inGameWorld) {
			return;
		}
		if (o.hosting.hostObject != null) {
			pauseCount = 0;
			return; // can be occupied in game world
		}
		if (o.free.IsDashing()) {
			return;
		}
		if (pauseCount > 0) {
			pauseCount-=ModelThread.GetGameSpeed ();
		} else {
			if (currentPathfind != null) {
				if (targetVector == Vector3.zero) {
					if (currentPathfind.CheckArrived(o)) {
						o.Do (Events.ViewPositionUpdated, position);
					} else {
						Coord npcTarget = currentPathfind.GetNextTargetCoord();
						SetTargetCoord(npcTarget, false);
					}
				} else {
					Move ();		
				}
			} else if (targetVector == Vector3.zero) {
				// Handlers of FinishedMove or ObjectEntered may start a pathfind through
				// PathfindTo, so currentPathfind is checked again after each event before
				// wandering.
				o.Do (Events.FinishedMove);
	
				if (currentPathfind == null) {
					if (currentCoord != null) {
						o.model.interaction.EmitToAllListenersAtCoord (currentCoord, Events.ObjectEntered, o);
					}
					if (currentPathfind == null) {
						ChooseNewExplorerTarget ();
					}
				}
			} else {
				Move ();		
			}

		}
	}

	/**
	 *	Interrupt movement to pathfind to a coord (i.e. interrupt user movement)
	 *
	 *  returns false if there is no target to pathfind to, at which point the user will instead move to the new coord immediately, perhaps in a straight line.
	 */
	public bool PathfindTo (Pathfind pathfindTo) {
		// Only when switching from wandering: the wander reservation is dropped and the current
		// sector counted as visited. On failure the end of the current step is reserved and the
		// step continues. On success the step is cleared, so the next Update dequeues the first
		// path coord.
		if (currentPathfind == null) {
			ManualUnreserveCoord ();
			if (currentCoord != null) {
				Sector sector = o.model.pathfinding.GetSectorForCoord (currentCoord);
				if (sector != null) {
					sectorVisitCounts[sector.uid]++;
				}
			}
		}
		currentPathfind = pathfindTo;
		currentPathfind.Init (o.model, new Coord (position));
		if (currentPathfind.destinationCoord == null) {
			currentPathfind = null;
			ReserveCoord (new Coord(position + targetVector));
			return false;
		} else {
			ReserveCoord(currentPathfind.destinationCoord);
			targetVector = Vector3.zero;
			return true;
		}
	}

	/// <summary>
	/// Turns toward the step, then walks only within startWalkAngle of it, with speed falling
	/// linearly with the angle left: a limit of 60 and 30 degrees off give half speed. A limit of 0
	/// means full speed. A move that would overshoot snaps to the target, ends the step and counts
	/// a sector visit.
	/// </summary>
	void Move () {
		float angleToFace = Mathf.Atan2 (targetVector.x, targetVector.z)*Mathf.Rad2Deg;

		DoTurn (angleToFace);

		float startWalkAngle = SingletonPrefab<Backbone>.instance.store.parameters.moveSpecStartWalkAngle;
		if (angleDifAbs <= startWalkAngle) {

			move = targetVector.normalized * moveSpeedPerUpdate * (startWalkAngle == 0F ? 1F : (1F - (angleDifAbs / startWalkAngle)));		

			if (targetVector.magnitude < move.magnitude) {
				move = targetVector;
				targetVector = Vector3.zero;
				if (currentCoord != null) {
					Sector sector = o.model.pathfinding.GetSectorForCoord (currentCoord);
					if (sector != null) {
						sectorVisitCounts[sector.uid]++;
					}
				}
				walking = false;
			} else {
				targetVector -= move;
				walking = true;
			}
			position = position + move;
			// The height is resampled from the model so the object follows the terrain.
			position = new Vector3(position.x, o.model.GetHeight(position), position.z);
			o.Do (Events.ViewPositionUpdated, position);
		} else {
			walking = false;
		}

		if (walking) {
			if (!turning) {
				o.Do (Events.SetAnimation, AnimationData.Create ("move").Speed (animationSpeed).IsMovement ());
			} else {
				o.Do (Events.SetAnimation, AnimationData.Create ("move").ManualBlend (Mathf.Sign (angleDif) > 0F ? "turnRight":"turnLeft", Mathf.Clamp01(angleDifAbs/startWalkAngle), animationTurnSpeed).Speed (animationSpeed).IsMovement ());
			}
		} else {
			DoTurnAnimationIfAppropriate ();
		}


		// Crossing into a new coord fires ObjectEntered there, and ObjectCrossed on the edge from
		// the old coord unless there was none, e.g. after LiftOutOfWalkSpaceTemporarily.
		Coord newCurrentCoord = new Coord (position);
		if (newCurrentCoord != currentCoord) {
			var oldCoord = currentCoord;
			currentCoord = newCurrentCoord;
			o.model.interaction.EmitToAllListenersAtCoord (currentCoord, Events.ObjectEntered, o);
			if (oldCoord != null) {
				o.model.interaction.EmitToAllListenersAtEdge (oldCoord, currentCoord, Events.ObjectCrossed, o);
			}
		}
	}

	private void DoTurnAnimationIfAppropriate() {
		if (turning) {
			o.Do (Events.SetAnimation, AnimationData.Create ("move").ManualBlend (Mathf.Sign (angleDif) > 0F ? "turnRight":"turnLeft", 1F, animationTurnSpeed).Speed (animationSpeed).IsMovement ());
		}
	}

	/// <summary>
	/// Returns whether the object is still turning; CheckArrived holds the timer until this is
	/// false.
	/// </summary>
	private bool DoTurnAndAnimate(float targetAngle) {
		DoTurn (targetAngle);
		DoTurnAnimationIfAppropriate ();
		return turning;
	}

	/// <summary>
	/// DeltaAngle gives the signed shortest difference, so 350 toward 10 turns +20, not -340. The
	/// turn rate scales with moveSpeedPerUpdate, and once the remainder is below one tick's turn
	/// the angle snaps exactly.
	/// </summary>
	private void DoTurn(float targetAngle) {
		angleDif = Mathf.DeltaAngle (angle, targetAngle);
		angleDifAbs = Mathf.Abs (angleDif);

		turnSpeed = SingletonPrefab<Backbone>.instance.store.parameters.moveSpecTurnSpeed * moveSpeedPerUpdate;

		if (angleDifAbs < turnSpeed) {
			angle = targetAngle;
			angleDif = 0F;
			angleDifAbs = 0F;
			turning = false;
			o.Do (Events.ViewAngleUpdated, Mathf.RoundToInt (angle));
		} else {
			if (!turning) {
				turning = true;
			}
			angle += Mathf.Sign(angleDif) * turnSpeed;
			o.Do (Events.ViewAngleUpdated, Mathf.RoundToInt (angle));
		}
	}

	/// <summary>
	/// While wandering, this reserves the end of the current step, which is the standing coord when
	/// targetVector is zero, and then resyncs currentCoord.
	/// </summary>
	void ReserveExplorerTargetCoords() {
		if (currentPathfind == null) {
			ReserveCoord (new Coord (position + targetVector));
		}
		currentCoord = new Coord (position);
	}

	/// <summary>
	/// The previous reservation is released first, so the object never holds more than one.
	/// </summary>
	void ReserveCoord(Coord coord) {
		ManualUnreserveCoord ();
		o.model.pathfinding.ReserveTargetCoord (coord, o);
		currentlyReservedCoord = coord;
	}

	void ManualUnreserveCoord() {
		if (currentlyReservedCoord != null) {
			o.model.pathfinding.UnreserveTargetCoord (currentlyReservedCoord, o);
			currentlyReservedCoord = null;
		}
	}

	/// <summary>
	/// The target is measured from the position with its height removed. Path steps pass false,
	/// because the pathfind's destination is already reserved.
	/// </summary>
	public void SetTargetCoord (Coord targetCoord, bool reserveCoord) {

		targetVector = targetCoord.ToVector() - position.WithY(0F);

		if (reserveCoord) {
			ReserveCoord (new Coord (position + targetVector));
		}
	}



	void SectorMapUpdated () {
		if (o.inGameWorld && o.hosting.hostObject == null) {
			CheckTargetIsWalkable ();
		}
	}


	/// <summary>
	/// Checks the current step and, under a pathfind, every remaining hop. On failure the
	/// reservation, pathfind and step are all dropped, so the next Update treats the object as idle
	/// and picks again.
	/// </summary>
	void CheckTargetIsWalkable () {
		if (currentPathfind != null) {
			if (currentCoord == null) {
				currentCoord = new Coord(position);
			}
			Coord target = new Coord (position + targetVector);
			if (!o.model.pathfinding.IsWalkableBetweenCoords(new Coord(position), target) || !currentPathfind.IsWalkable(target)) {
				ManualUnreserveCoord ();
				currentPathfind = null;
				targetVector = Vector3.zero;
			}
		} else {
			if (!o.model.pathfinding.IsWalkableBetweenCoords(new Coord(position), new Coord(position + targetVector))) {
				ManualUnreserveCoord ();
				targetVector = Vector3.zero;
			}
		}
	}

	void StartPause () {
		o.Do (Events.SetAnimation, AnimationData.Create ("static"));
		SetPause (60);
	}

	public void SetPause (int ticks) {
		pauseCount = ticks;
	}

	public float GetAdjustedSpeed () {
		return moveSpeed;
	}

	/// <summary>
	/// Clearing currentCoord makes the next coord change fire ObjectEntered without an
	/// ObjectCrossed from the old spot.
	/// </summary>
	internal void LiftOutOfWalkSpaceTemporarily() {
		ManualUnreserveCoord ();
		currentCoord = null;
	}

	void RemovedFromGameWorld() {
		ManualUnreserveCoord ();
		currentPathfind = null;
	}
}
