/*
 * Lets one guest at a time walk inside the object to fix a moodlet. On viewing, the guest is
 * attached and its start position and angle are stored. Update then moves it in a straight line to
 * walkToCoord, rotated by the object's angle, over walkPeriod ticks. It stays inside for
 * insideTime, turns round and walks back, and is finally detached and put back at its start.
 * Cached values are rebuilt from the saved UID on Load so a visit can resume.
 */
using UnityEngine;

public class WalkInsideData : ObjectDataChild {
	
	public int personUID;
	public int price;
	
	public Coord originalPosition;
	public int originalAngle;
	/// <summary>
	/// -1 means no visit in progress; otherwise it counts ticks since the guest was taken in.
	/// </summary>
	public int timer = -1;
	public bool beingCleaned;

	public bool resetMoodlet;
	/// <summary>
	/// These flags make the moodlet reset and the turn-around each run once per visit.
	/// </summary>
	public bool spun180;
	
	WalkInsideSpec spec;
	ObjectData person;
	Coord rotatedWalkToCoord;
	float speed; 
	float walkPeriod;
	
	public WalkInsideData () { }
	
	public override void RegisterCallbacks () {
		o.RegisterDo(this, Events.AddedToGameWorld, AddedToGameWorld);
		o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
		o.RegisterDo(this, Events.Load, Load);
		o.OnUpdate += Update;
		o.model.AddUpdateObject(o);

		o.RegisterGet<ObjectData, bool>(this, Events.IsAttractedByMe, IsAttractedByMe);
		o.RegisterDo<ObjectData>(this, Events.AttractionViewedBy, AttractionViewedBy);

		o.RegisterDo<bool>(this, Events.BeingCleaned, BeingCleaned);

		spec = o.GetSpec().walkInside;
	}
	
	void AddedToGameWorld () {
		CacheWalkToCoord();
	}

	void Load () {
		if (o.inGameWorld) {
			CacheWalkToCoord();
		}
		if (personUID != 0) {
			CachePerson();
		}
	}

	private void CacheWalkToCoord () {		
		// The target is the object's position plus the spec's offset rotated by the object's
		// angle; it is recomputed when the object is added to the world and on load.
		rotatedWalkToCoord = o.Get<Coord>(Events.GetPositionCoord) + (spec.walkToCoord.Rotate(o.Get<int>(Events.GetAngle)));
	}

	private void CachePerson () {
		person = o.model.GetObjectByUID(personUID);
		if (person != null) {
			speed = person.GetSpec().free.move.speed;
			// walkPeriod is distance over speed, rounded: distance 3 at speed 0.5 gives 6 ticks.
			// If the person is missing, personUID is cleared, which stops Update from running the
			// visit.
			walkPeriod = Mathf.RoundToInt((rotatedWalkToCoord.ToVector() - originalPosition.ToVector()).magnitude / speed);
		} else {
			personUID = 0;
		}
	}

	void Update () {
		if (personUID != 0 && timer != -1) {
			timer += ModelThread.GetGameSpeed();
			// Phases: walking in until walkPeriod, then inside, then walking out from
			// insideTime+walkPeriod, with Leave at insideTime+2·walkPeriod. For walkPeriod 6 and
			// insideTime 60 these fall at 6, 66 and 72. The Leave test must come before the
			// walk-out test because both hold once the end is reached.
			if (timer > 0 && timer < walkPeriod) {
				WalkIn(timer / walkPeriod);
			} else if (timer >= spec.insideTime + walkPeriod * 2) {
				Leave();
			} else if (timer >= spec.insideTime + walkPeriod) {
				if (!spun180) {
					person.free.SetAngle(Utility.Mod(originalAngle+180, 360));
					o.Do(Events.SetAnimation, AnimationData.Create("open").Speed(2.5f).Cycles(1).ForwardAndReverse().PauseOnCycle(1.6f));
					o.Do(Events.PlaySound, "finish");
					spun180 = true;
				}
				// The walk-out fraction falls from 1 to 0, so the same lerp runs backwards: at
				// timer 69 in the example, |69−72|/6 gives 0.5.
				WalkIn(Mathf.Abs((timer - (spec.insideTime + walkPeriod * 2)) / walkPeriod));
			} else if (timer >= walkPeriod && !resetMoodlet) {
				person.guest.ResetMoodlet(spec.fixesMoodlet, 1);
				if (spec.prestige > 0) {
					person.guest.AddThought(spec.prestige, SS.Get("unique", SS.Get(o.specId)));					
				}
				person.Do(Events.SetAnimation,  AnimationData.Create("static"));
				resetMoodlet = true;
			}
		}
	}

	// t = 0 to 1
	void WalkIn (float t) {
		person.Do(Events.SetAnimation, AnimationData.Create("move").Speed(speed).IsMovement());
		Vector3 newPosition = Vector3.Lerp(originalPosition.ToVector(), rotatedWalkToCoord.ToVector(), t); 
		person.free.SetPosition(newPosition);
	}

	private bool IsAttractedByMe (ObjectData viewingObject) {
		return !beingCleaned && personUID == 0 && viewingObject.HasSpec("guest") && spec.fixesMoodlet != GuestData.Moodlet.None && viewingObject.guest.IsMoodletIssue(spec.fixesMoodlet) && !viewingObject.guest.IsHasItemAlready();
    }	

	private void AttractionViewedBy (ObjectData viewingObject) {
		timer = 0;
		resetMoodlet = false;
		spun180 = false;
		o.Do(Events.SetAnimation, AnimationData.Create("open").Speed(2.5f).Cycles(1).ForwardAndReverse().PauseOnCycle(1.6f));
		
		// The start position must be stored before CachePerson, because walkPeriod is measured
		// from it.
		originalPosition = viewingObject.Get<Coord>(Events.GetPositionCoord);
		originalAngle = viewingObject.Get<int>(Events.GetAngle);
		personUID = viewingObject.uid;
		CachePerson();

		viewingObject.Do(Events.AttachToHost, o);
		viewingObject.free.move.LiftOutOfWalkSpaceTemporarily();
    }	

	void Leave () {
		timer = -1;
		resetMoodlet = false;
		spun180 = false;
		person.hosting.DetachFromHost();
		// The person is detached before being moved back to the stored start position.
		person.free.SetPosition(originalPosition.ToVector());
		
		person = null;
		personUID = 0;
		originalPosition = null;
		originalAngle = 0;		
	}

	void RemovedFromGameWorld () {
		// Removal during a visit finishes it through Leave; a person recorded without a running
		// timer is simply forgotten.
		if (personUID != 0 && timer != -1) {
			Leave();
		} else if (personUID != 0) {
			person = null;
			personUID = 0;
			originalPosition = null;
			originalAngle = 0;
		}
    }
	
	private void BeingCleaned (bool v) {
		beingCleaned = v;
	}
}
