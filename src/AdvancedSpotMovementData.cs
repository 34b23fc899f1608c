/*
 * Moves each member of a group of contained animals around inside its host's volume. The outer
 * class hooks handlers onto its owner object's events and builds one Data per group member. It
 * computes adjustedBounds, which is the host's volume shrunk to fit the model's size and how it
 * dwells. It passes commands such as feeding, moving to the centre or chasing food on to the
 * members. Each Data is a state machine that advances one step per DoMovement call and writes its
 * position into o.contained.offset[i]. Init must run before PostAssignToGameScene, and idle
 * members stay paused until adjustedBounds has been generated.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System;

public class AdvancedSpotMovementData : ObjectDataChild
{
	AdvancedSpotMovementSpec spec;
	ContainedSpec containedSpec;
	/// <summary>
	/// One entry per group member, indexed the same way as o.contained.offset and
	/// o.contained.angle.
	/// </summary>
	Data[] data;
	[Newtonsoft.Json.JsonIgnore]
	public Bounds adjustedBounds;
	GameObject adjustedBoundingBox;
	ObjectData eaten;
	/// <summary>
	/// SetWobbleAmplitude takes an int, so passing 1 gives an amplitude of 1.0, fifty times the
	/// default.
	/// </summary>
	float wobbleAmplitude = WobbleAmplitude;
	const float SandHeight = 0.18f;
	/// <summary>
	/// Counted in DoMovement ticks: each wobble sine completes one full cycle every 600 counter
	/// increments.
	/// </summary>
	const int WobblePeriod = 600;
	const float WobbleAmplitude = 0.02f;

	public enum State { Paused, Rotating, SpeedingUp, Moving, SlowingDown, FlickMove, StartFeed, Feed, Eat};
	public AdvancedSpotMovementData()
	{
	}

	/// <summary>
	/// Besides wiring the handlers, this caches both specs. Every handler reads spec or
	/// containedSpec, so none can run before this.
	/// </summary>
	public override void RegisterCallbacks()
	{
		o.RegisterDo(this, Events.Init, Init);
		o.RegisterDo(this, Events.PostAssignToGameScene, PostAssignToGameScene);
		o.RegisterDo(this, Events.PostUnassignToGameScene, PostUnassignToGameScene);
		o.RegisterDo(this, Events.DoMovement, DoMovement);
		o.RegisterDo(this, Events.SizeUpdated, SizeUpdated);
		o.RegisterDo<int>(this, Events.DoFeedAnimation, DoFeedAnimation);
		o.RegisterDo<ObjectData>(this, Events.EatObjectMovement, EatObjectMovement);
		o.RegisterDo<int>(this, Events.Eat, Eat);
		o.RegisterDo(this, Events.FeedAtLocation, FeedAtLocation);
		o.RegisterDo(this, Events.MoveToCenter, MoveToCenter);
		o.RegisterDo(this, Events.ResetMovement, ResetMovement);
		o.RegisterGet<Bounds, Vector3, Vector3>(this, Events.ContainedGetStarting, ContainedGetStarting);
		spec = o.GetSpec().contained.advancedSpotMovement;
		containedSpec = o.GetSpec().contained;
	}

	void Init()
	{
		// With a shoalSize of 0 the array is empty and every per-member loop does nothing.
		data = new Data[containedSpec.shoalSize];
		for (int i = 0; i < data.Length; i++)
		{
			data[i] = new Data();
		}
	}

	void PostUnassignToGameScene()
	{
	}

	/// <summary>
	/// Clears the bounds, so idle members wait until a SizeUpdated call regenerates them. Each
	/// member restarts from its saved offset and heading.
	/// </summary>
	void PostAssignToGameScene()
	{
		adjustedBounds = new Bounds();
		for (int i = 0; i < containedSpec.shoalSize; i++)
		{
			data[i].Init(o.contained.offset[i], o.contained.angle[i], o.model, o, i, spec, this);
		}
	}

	/// <summary>
	/// Same per-member restart as on assignment, but the current adjustedBounds is kept.
	/// </summary>
	void ResetMovement()
	{
		for (int i = 0; i < containedSpec.shoalSize; i++)
		{
			data[i].Init(o.contained.offset[i], o.contained.angle[i], o.model, o, i, spec, this);
		}
	}

	void SizeUpdated()
	{
		GenerateAdjustedBounds();
	}
	void DoMovement()
	{
		for (int i = 0; i < containedSpec.shoalSize; i++)
		{
			data[i].DoMovement();
		}
	}

	void FeedAtLocation()
	{
		for (int i = 0; i < containedSpec.shoalSize; i++)
		{
			// Each member draws its own random point, and spec.iterations sets how many chained
			// feed stops it makes.
			data[i].FeedAtLocation(GetRandomPosition(), spec.iterations);
		}
	}

	void MoveToCenter()
	{
		for (int i = 0; i < containedSpec.shoalSize; i++)
		{
			data[i].GoToLocation(adjustedBounds.center, null);
		}
	}

	internal Data GetData(int i)
	{
		return data[i];
	}

	internal void SwimToPosition(Vector3 pos, string eventName)
	{
		for (int i = 0; i < containedSpec.shoalSize; i++)
		{
			data[i].GoToLocation(pos, eventName);
		}
	}

	/// <summary>
	/// FeedAtLocation sets DoFeedAnimation as the arrival event. When a member reaches its feed
	/// point, DoMove fires that event with the member's index, and it lands here.
	/// </summary>
	void DoFeedAnimation(int i)
	{
		data[i].StartFeed();
	}

	internal void SetWobbleAmplitude(int v)
	{
		wobbleAmplitude = v;
	}

	internal void ResetWobbleAmplitude()
	{
		wobbleAmplitude = WobbleAmplitude;
	}

	/// <summary>
	/// Works in two hops. It reads the visual extents on the render thread, then computes and
	/// assigns the bounds on the model thread. adjustedBounds therefore changes after SizeUpdated
	/// has returned. When there is no visual object, extents of 1×1×1 are used.
	/// </summary>
	void GenerateAdjustedBounds()
	{
		RenderThread.Do(() =>
		{
			Vector3 myBounds = new Vector3();
			VisualObject vo = o.Get<VisualObject>(Events.GetVisualObject);
			if(vo == null)
			{
				Debug.LogException(new System.Exception("Error: vo is null in AdvancedSpotMovementData.GenerateAdjustedBounds"));
				myBounds = new Vector3(1,1,1);
			} else
			{
				myBounds = vo.GetMaxStickOutXZY();
			}
			ModelThread.Do(() =>
			{
				Bounds swimBounds = o.contained.GetBounds();
				// The horizontal shrink is the XZ diagonal of the extents divided by 1.1. Example:
				// x=0.3 and z=0.4 give 0.5/1.1 ≈ 0.455, so a box 2.0 wide becomes about 1.545
				// wide. Each axis is floored at 0.1.
				float xzScaledForClippingAmount = new Vector2(myBounds.x, myBounds.z).magnitude / 1.1f; // should ensure they don't clip through the glass when they turn
				float yAdjustedForFishHeight = myBounds.y;
				if (spec.groundDwelling)
				{
					// Height grows by 1 and the centre drops by 0.5, so the top stays where it was
					// and the bottom moves 1 unit lower. SetOffset later replaces y with the sand
					// height anyway.
					swimBounds.size = new Vector3(Mathf.Max(0.1f, swimBounds.size.x - xzScaledForClippingAmount),
						swimBounds.size.y + 1.0f,
						Mathf.Max(0.1f, swimBounds.size.z - xzScaledForClippingAmount));
					swimBounds.center = swimBounds.center - new Vector3(0, 0.5f, 0);
				} else if (spec.bottomDweller != null)
				{


					// Example: height 2, model height 0.4, scaled floor distance 0.2. The new
					// height is 2−0.2−0.2+0.05 = 1.65 and the centre shifts by 0.1−0.1−0.025 =
					// −0.025. The floor rises 0.15 and the ceiling drops 0.2.
					swimBounds.size = new Vector3(Mathf.Max(0.1f, swimBounds.size.x - xzScaledForClippingAmount),
						Mathf.Max(0.1f, swimBounds.size.y - yAdjustedForFishHeight / 2.0f - ScaleForSize(spec.bottomDweller.distanceFromFloor) + 0.05f),
						Mathf.Max(0.1f, swimBounds.size.z - xzScaledForClippingAmount));
					swimBounds.center = swimBounds.center + new Vector3(0, ScaleForSize(spec.bottomDweller.distanceFromFloor) / 2.0f - yAdjustedForFishHeight/4.0f - 0.025f, 0);

				}
				else
				{
					// Example: height 2 and model height 0.3 give 1.52, and the centre rises 0.09.
					// The ceiling drops 0.15, and the floor rises 0.15 plus the 0.18 of sand.
					swimBounds.size = new Vector3(Mathf.Max(0.1f, swimBounds.size.x - xzScaledForClippingAmount),
						Mathf.Max(0.1f, swimBounds.size.y - yAdjustedForFishHeight - SandHeight), Mathf.Max(0.1f, swimBounds.size.z - xzScaledForClippingAmount));
					swimBounds.center = swimBounds.center + new Vector3(0, 0.09f, 0);
				}
				adjustedBounds = swimBounds;
			});
		});
	}

	internal void DisableFloating()
	{
	}

	float GetSpeed()
	{
		// Serves as the cruising speed, and DoMove also uses it to scale how hard a member turns
		// away from walls.
		return o.animal.GetVolumeSizeFactor() * spec.speed * spec.GetSmallSpaceSlowdown(adjustedBounds, o);
	}

	Vector3 GetRandomPosition()
	{
		// Passes the host's world position so that ground dwellers sample sand height at a world
		// point.
		return ContainedGetStarting(adjustedBounds, o.hosting.hostObject.Get<Vector3>(Events.GetPosition));

	}

	/// <summary>
	/// Samples the middle half of each axis: with min 0 and max 4 the range is [1,3]. Ground
	/// dwellers then snap to the sand at p+ret, and bottom dwellers sit the scaled floor distance
	/// above b.min.y. Other components can request starting points through the registered getter.
	/// </summary>
	private Vector3 ContainedGetStarting(Bounds b, Vector3 p)
	{
		Vector3 ret = new Vector3(o.model.RandomRange(0.75f * b.min.x + 0.25f * b.max.x, 0.75f * b.max.x + 0.25f * b.min.x),
			o.model.RandomRange(0.75f * b.min.y + 0.25f * b.max.y, 0.75f * b.max.y + 0.25f * b.min.y),
			o.model.RandomRange(0.75f * b.min.z + 0.25f * b.max.z, 0.75f * b.max.z + 0.25f * b.min.z));
		if (spec.groundDwelling)
		{
			ret.y = o.contained.GetHeightOfSand(p+ret);
		}else if(spec.bottomDweller != null)
		{
			ret.y = b.min.y + ScaleForSize(spec.bottomDweller.distanceFromFloor);
		}
		return ret;
	}

	private float ScaleForSize(float length)
	{
		return o.animal.GetVolumeSizeFactor() * length;
	}

	void EatObjectMovement(ObjectData eaten)
	{
		// Only member 0 chases the food. If the bounds are too small or the model is off screen,
		// EatComplete fires at once. On arrival the Eat event fires with the member index.
		if(spec.AreBoundsBigEnoughToSwim(adjustedBounds,o))
		{
			Vector3 pos = o.Get<Vector3>(Events.GetPosition);
			VisualObject vo = o.GetVisualObject();
			if(vo != null && vo.IsOnScreen())
			{
				data[0].GoToObject(eaten, Events.Eat);
			} else
			{
				o.Do(Events.EatComplete);
			}
		} else
		{
			o.Do(Events.EatComplete);
		}
	}

	/// <summary>
	/// Signals EatComplete first, then plays the feed blend on that member. It switches the member
	/// to Moving with a period of 60, and the Moving branch slows it once counter reaches that
	/// period.
	/// </summary>
	void Eat(int index)
	{
		o.Do(Events.EatComplete);
		data[index].DoEat();
	}

	/// <summary>
	/// Per-member state machine. In Paused, counter counts down a pause; in the other timed states
	/// it counts up toward a period.
	/// </summary>
	public class Data
	{
		ObjectData o;
		AdvancedSpotMovementSpec spec;
		AdvancedSpotMovementData data;
		int i;
		State state;
		Vector3 targetPosition;
		ObjectData targetObject;
		string doAtTarget;
		Vector3 lastPos;
		int iterations;
		int counter;
		float period;
		Quaternion currentRotation;
		Quaternion startRotation;
		Quaternion endRotation;
		float currentSpeed;
		float startSlowSpeed;
		Vector3 positionWobble;
		int wobbleCounterX = 0;
		int wobbleCounterY;
		int wobbleCounterZ;
		int leftRight = 0;
		Vector3 startRTranslate;
		Vector3 endRTranslate;
		/// <summary>
		/// A zero vector means no target, and targets are dropped by resetting to new Vector3(). A
		/// target exactly at the local origin therefore counts as none.
		/// </summary>
		bool hasTarget { get { return this.targetPosition != new Vector3(); } }
		/// <summary>
		/// Starts in Paused with counter 0, so the first DoMovement picks a behaviour at once.
		/// Random wobble phases keep members from bobbing in sync.
		/// </summary>
		internal void Init(Vector3 savedPos, float angle, Model m, ObjectData o, int i, AdvancedSpotMovementSpec spec, AdvancedSpotMovementData data)
		{
			this.o = o;
			this.i = i;
			this.spec = spec;
			this.data = data;
			targetPosition = new Vector3();
			currentRotation = Quaternion.Euler(0,angle,0);
			wobbleCounterX = m.RandomRange(0, WobblePeriod);
			wobbleCounterY = m.RandomRange(0, WobblePeriod);
			wobbleCounterZ = m.RandomRange(0, WobblePeriod);
			state = State.Paused;
			counter = 0;
			period = 0;
		}

		/// <summary>
		/// The wobble is updated before the state step. The view position is host position + offset
		/// + wobble, and the wobble itself is never written into offset.
		/// </summary>
		public void DoMovement()
		{
			UpdatePositionWobble();
			switch (state)
			{
				case State.Paused:
					counter-=ModelThread.GetGameSpeed();
					if(hasTarget)
					{
						// A pending target cuts any pause short, so the target is handled on this
						// tick.
						counter = 0;
					}
					if (counter <= 0)
					{
						if (hasTarget) // if target, DoMove will take care of this
						{
							// Returns true only when the member already faces the target.
							// Otherwise it enters Rotating, and DoTurn returns to Paused, where
							// this check runs again.
							if (RotateToTarget())
							{
								state = State.SpeedingUp;
							}
						} else if (data.adjustedBounds != new Bounds())
						{
							string behaviour = spec.GetBehaviour(o.model);
							// A "swim" behaviour in bounds that are too small falls through to the
							// else branch and just pauses again.
							if (behaviour == "swim" && spec.AreBoundsBigEnoughToSwim(data.adjustedBounds, o))
							{
								state = State.SpeedingUp;
								// Sets the yaw direction the wall-avoidance turn in DoMove uses.
								leftRight = 1;
							}
							else if (behaviour == "flickMove")
							{
								FlickMove();
							}
							else
							{
								counter = GetPauseLength(o);
							}
						}
					}
					break;
				case State.Rotating:
					DoTurn();
					break;
				case State.SpeedingUp:
					// Ramps speed from 0 to GetSpeed over speedingUpPeriod and blends the
					// animation from static to move by the same fraction. When the ramp ends, the
					// free-swim length is picked at random between 0.5 and 1.5 times swimLength.
					counter += ModelThread.GetGameSpeed();
					if (counter < spec.speedingUpPeriod)
					{
						currentSpeed = Mathf.Lerp(0.0f, data.GetSpeed(), counter / spec.speedingUpPeriod);
						o.Do<AnimationData, int>(Events.SetAnimationByIndex, AnimationData.Create("static").ManualBlend("move", counter / spec.speedingUpPeriod, GetAnimationSpeed(o)).Speed(GetAnimationSpeed(o)), i);
					} else
					{ 
						currentSpeed = data.GetSpeed();
						state = State.Moving;
						o.Do<AnimationData, int>(Events.SetAnimationByIndex, AnimationData.Create("move").UseBlendedTime().Speed(GetAnimationSpeed(o)), i);
						counter = 0;
						period = o.model.RandomRange(0.5f * spec.swimLength, 1.5f * spec.swimLength);
					}
					DoMove();
					break;
				case State.Moving:
					// Only untargeted swims time out. A targeted swim stays in Moving until DoMove
					// reaches the target.
					if (!hasTarget)
					{
						counter+=ModelThread.GetGameSpeed();
						if (counter >= period)
						{
							StartSlowingDown();
						}
					}
					DoMove();
					break;
				case State.SlowingDown:
					counter += ModelThread.GetGameSpeed();
					if (counter < spec.slowDownPeriod)
					{
						currentSpeed = Mathf.Lerp(startSlowSpeed, 0.0f, counter / spec.slowDownPeriod);
						o.Do<AnimationData,int>(Events.SetAnimationByIndex, AnimationData.Create("move").ManualBlend("static", counter / spec.slowDownPeriod, GetAnimationSpeed(o)).Speed(GetAnimationSpeed(o)), i);
						if(spec.bottomDweller != null && !hasTarget)
						{
							// A bottom dweller with no target sinks toward 0.05 above the floor,
							// closing 1.2% of the remaining gap each tick.
							o.contained.offset[i].y = Mathf.Lerp(o.contained.offset[i].y, data.adjustedBounds.min.y + 0.05f, 0.012f);
						}
					} else
					{
						currentSpeed = 0;
						o.Do<AnimationData, int>(Events.SetAnimationByIndex, AnimationData.Create("static").UseBlendedTime().Speed(GetAnimationSpeed(o)), i);
						counter = GetRandomPause(o);
						state = State.Paused;
					}
					DoMove();
					break;
				case State.StartFeed:
					// A one-tick state: it starts the feed blend, sets half speed and moves on to
					// Feed.
					o.Do<AnimationData, int>(Events.SetAnimationByIndex, AnimationData.Create("move").BlendInOut("feed", 1f, GetAnimationSpeed(o)).Speed(GetAnimationSpeed(o)), i);
					currentSpeed = 0.5f * data.GetSpeed();
					state = State.Feed;
					DoMove();
					break;
				case State.Feed:
					counter += ModelThread.GetGameSpeed();
					// Once counter passes 120, the member either chains another stop within ±0.1
					// of the last one or slows down. Example: iterations 3 gives three stops,
					// because 3 becomes 2, 2 becomes 1, and at 1 it slows.
					if(counter > 120)
					{
						if (iterations > 1)
						{
							iterations--;
							FeedAtLocation(lastPos + new Vector3(o.model.RandomRange(-0.1f, 0.1f), spec.groundDwelling ? 0 : o.model.RandomRange(-0.1f, 0.1f), o.model.RandomRange(-0.1f, 0.1f)), iterations);
						} else
						{
							StartSlowingDown();
						}
					} else
					{
						DoMove();
					}
					break;
			}
			o.Do<Vector3,int>(Events.ViewPositionUpdatedByIndex, o.hosting.hostObject.Get<Vector3>(Events.GetPosition) + o.contained.offset[i] + positionWobble, i);
		}

		private int GetRandomPause(ObjectData o)
		{
			// Example: pauseLength 100 with a stress factor of 2 gives 50, so the pause is a
			// random value from 25 to 50.
			return Mathf.RoundToInt(o.model.RandomRange(0.5f, 1f) * GetPauseLength(o));
		}
		private int GetPauseLength(ObjectData o)
		{
			// A higher stress factor gives shorter pauses.
			return Mathf.RoundToInt(spec.pauseLength / o.animal.GetStressSpeedFactor());
		}
		private float GetAnimationSpeed(ObjectData o)
		{
			return o.animal.GetStressSpeedFactor() * spec.GetSmallSpaceSlowdown(data.adjustedBounds, data.o) * spec.animationSpeedMultiplier;
		}
		public void FeedAtLocation(Vector3 pos, int iterations)
		{
			// Ignored while an object is being chased or when the bounds are too small to swim.
			if (targetObject == null && spec.AreBoundsBigEnoughToSwim(data.adjustedBounds, data.o))
			{
				targetPosition = pos;
				doAtTarget = Events.DoFeedAnimation;
				lastPos = pos;
				this.iterations = iterations;
				state = State.Paused;
			}
		}

		internal void GoToLocation(Vector3 pos, string eventName)
		{
			targetPosition = pos;
			targetObject = null;
			// Any object chase is dropped, and the animal's eatTarget is cleared along with it.
			o.animal.eatTarget = 0;
			doAtTarget = eventName;
			state = State.Paused;
		}

		internal void GoToObject(ObjectData target, string eventName)
		{
			targetObject = target;
			// Stored in host-relative offset space with the wobble subtracted, so the visual
			// position (offset + wobble) lands on the target.
			targetPosition = targetObject.Get<Vector3>(Events.GetPosition) - o.hosting.hostObject.Get<Vector3>(Events.GetPosition) - positionWobble;
			doAtTarget = eventName;
			state = State.Paused;
		}

		/// <summary>
		/// Ground dwellers skip the update, so their wobble stays zero. Example: at the default
		/// 0.02 amplitude a bottom dweller bobs vertically by at most ±0.008.
		/// </summary>
		void UpdatePositionWobble()
		{
			if (!spec.groundDwelling)
			{
				wobbleCounterX++;
				wobbleCounterY++;
				wobbleCounterZ++;
				positionWobble.x = Mathf.Sin(wobbleCounterX * 2 * Mathf.PI / WobblePeriod) * o.contained.advancedSpotMovement.wobbleAmplitude;
				positionWobble.y = (spec.bottomDweller != null ? 0.4f : 1) * Mathf.Sin(wobbleCounterY * 2 * Mathf.PI / WobblePeriod) * o.contained.advancedSpotMovement.wobbleAmplitude;
				positionWobble.z = Mathf.Sin(wobbleCounterZ * 2 * Mathf.PI / WobblePeriod) * o.contained.advancedSpotMovement.wobbleAmplitude;
			}
		}
		void DoMove()
		{
			if (hasTarget)
			{
				if (targetObject != null)
				{
					// The chase is abandoned if the target died or now sits in a different host,
					// and the member then swims freely for a random period.
					if (!targetObject.isAlive || targetObject.hosting.hostObject != o.hosting.hostObject)
					{
						targetObject = null;
						o.animal.eatTarget = 0;
						doAtTarget = null;
						this.targetPosition = new Vector3();
						state = State.Moving;
						period = o.model.RandomRange(0.5f * spec.swimLength, 1.5f * spec.swimLength);
					} else
					{
						this.targetPosition = targetObject.Get<Vector3>(Events.GetPosition) - o.hosting.hostObject.Get<Vector3>(Events.GetPosition) - positionWobble;
					}
				}
				Vector3 distAndDir = targetPosition - o.contained.offset[i];
				if(spec.groundDwelling)
				{
					distAndDir.y = 0;
				}
				// The step is speed × 1.5 × game speed. Arrival happens when the squared distance
				// is at most twice the squared step, which is within about 1.41 steps. Example:
				// with a step of 0.1 it arrives inside about 0.141 and then snaps onto the target.
				Vector3 finalPos = distAndDir.normalized * currentSpeed * 1.5f * ModelThread.GetGameSpeed();
				if (distAndDir.sqrMagnitude > finalPos.sqrMagnitude*2)
				{
					AddOffset(i, finalPos);
					if (targetObject != null)
					{
						currentRotation = Quaternion.FromToRotation(Vector3.forward, distAndDir);
						// Keeps yaw and pitch toward the target and removes roll.
						currentRotation = Quaternion.Euler(currentRotation.eulerAngles.SetZ(0));
						o.Do<Quaternion, int>(Events.ViewRotationUpdatedByIndex, currentRotation, i);
					}
				} else
				{
					AddOffset(i, distAndDir);
					if (doAtTarget != null)
					{
						// Fires the arrival event with the member index, for example
						// DoFeedAnimation or Eat.
						o.Do<int>(doAtTarget, i);
					} else
					{
						SetPaused(spec.pauseLength);
					}
					doAtTarget = null;
					this.targetPosition = new Vector3();
					targetObject = null;
					o.animal.eatTarget = 0;
				}
				float dist;
				Vector3 dir = currentRotation * Vector3.forward;
				Ray ray = new Ray(o.contained.offset[i], dir * -1);
				// If a ray cast backwards from the position misses the bounds, the member is
				// treated as outside and reset to the centre.
				if (!data.adjustedBounds.IntersectRay(ray, out dist))
				{
					TeleportToCenter();
				}
			} else
			{
				Vector3 dir = currentRotation * Vector3.forward;
				AddOffset(i, dir * currentSpeed* ModelThread.GetGameSpeed());
				if(spec.bottomDweller != null && state != State.SlowingDown)
				{
					BottomDwellerSpec s = spec.bottomDweller;
					// Pitches up when more than 0.1 below the preferred height, until the turn-up
					// angle is reached. It pitches down when too high, and otherwise levels out.
					// The rate is 30 × speed × game speed degrees per tick.
					float yPos = s.GetPreferredHeight(data.adjustedBounds, currentRotation.eulerAngles.y, o.uid);
					if (o.contained.offset[i].y < yPos - 0.1f && state != State.SlowingDown)
					{
						if (Mathf.DeltaAngle(currentRotation.eulerAngles.x, spec.bottomDweller.GetTurnUpAngle()) < 0)
						{
							currentRotation = Quaternion.Euler(currentRotation.eulerAngles + new Vector3(-30 * currentSpeed * ModelThread.GetGameSpeed(), 0, 0));
							o.Do<Quaternion, int>(Events.ViewRotationUpdatedByIndex, currentRotation, i);
						}
					} else if (o.contained.offset[i].y > yPos + 0.1f && state != State.SlowingDown)
					{
						if (Mathf.DeltaAngle(currentRotation.eulerAngles.x, -spec.bottomDweller.GetTurnUpAngle()) > 0)
						{
							currentRotation = Quaternion.Euler(currentRotation.eulerAngles + new Vector3(30 * currentSpeed * ModelThread.GetGameSpeed(), 0, 0));
							o.Do<Quaternion, int>(Events.ViewRotationUpdatedByIndex, currentRotation, i);
						}
					}
					else if( Mathf.DeltaAngle(currentRotation.eulerAngles.x,0) > 0)
					{
						currentRotation = Quaternion.Euler(currentRotation.eulerAngles + new Vector3(30 * currentSpeed * ModelThread.GetGameSpeed(), 0, 0));
						o.Do<Quaternion, int>(Events.ViewRotationUpdatedByIndex, currentRotation, i);
					}
				}
				Ray ray = new Ray(o.contained.offset[i], dir * -1);
				float dist;
				if (data.adjustedBounds.IntersectRay(ray, out dist))
				{
					dist = -dist;
					// Returns ±1 near the floor or ceiling so the member pitches away from it.
					float turnX = GetXTurn(o.contained.offset[i], dist * dir, data.adjustedBounds);
					if (dist < 1)
					{
						// Turn strength grows as 1/distance within 1 unit of the wall ahead.
						// Example: distance 0.5, speed 0.01 and game speed 1 give 1 degree of yaw
						// per tick, with pitch at 0.1 of that.
						float magnitude = Mathf.Max(1f / dist, 0) * 50f * data.GetSpeed() * ModelThread.GetGameSpeed();
						currentRotation = Quaternion.Euler(currentRotation.eulerAngles +
							new Vector3(turnX * magnitude * 0.1f, leftRight * magnitude, 0));
						o.Do<Quaternion, int>(Events.ViewRotationUpdatedByIndex, currentRotation, i);

					}
				} else
				{
					TeleportToCenter();
				}
			}
			// A final guard: any member outside the bounds after moving is snapped to the centre.
			if(!data.adjustedBounds.Contains(o.contained.offset[i]))
			{
				TeleportToCenter();
			}
		}

		/// <summary>
		/// Zero speed and a pause of 0 let the next tick choose a fresh behaviour from the centre.
		/// </summary>
		void TeleportToCenter()
		{
			SetOffset(i, data.adjustedBounds.center);
			currentSpeed = 0;
			SetPaused(0);
			targetPosition = new Vector3();
			targetObject = null;
			o.animal.eatTarget = 0;
		}
		private void StartSlowingDown()
		{
			state = State.SlowingDown;
			counter = 0;
			// The slow-down ramp runs from this captured speed down to zero.
			startSlowSpeed = currentSpeed;
		}


		private float GetXTurn(Vector3 pos, Vector3 distAndDir, Bounds adjustedBounds)
		{
			if (pos.y < adjustedBounds.min.y + 0.2f && distAndDir.y < 0)
			{
				return -1;
			}
			if (pos.y > adjustedBounds.max.y - 0.2f && distAndDir.y > 0)
			{
				return 1;
			}
			return 0;
		}

		/// <summary>
		/// Example: speed 0.02 and slowDownPeriod 29 give 0.01 × 30 = 0.3.
		/// </summary>
		private float GetSlowDownRadius()
		{
			float radius = (currentSpeed / 2f * (spec.slowDownPeriod + 1));
			return radius;
		}

		/// <summary>
		/// Uses cubic easing on both rotation and position over period frames, then pauses for a
		/// random time.
		/// </summary>
		void DoTurn()
		{
			counter += ModelThread.GetGameSpeed();
			if (counter < period)
			{
				float time = GoEaseCubic.EaseInOut(counter, 0.0f, 1.0f, period);
				currentRotation = Quaternion.Lerp(startRotation, endRotation, time);
				SetOffset(i, Vector3.Lerp(startRTranslate, endRTranslate, time));
			} else
			{
				currentRotation = endRotation;
				SetOffset(i, endRTranslate);
				counter = GetRandomPause(o);
				state = State.Paused;
				o.Do<AnimationData, int>(Events.SetAnimationByIndex, AnimationData.Create("static").Speed(GetAnimationSpeed(o)), i);
			}
			o.Do<Quaternion, int>(Events.ViewRotationUpdatedByIndex, currentRotation, i);
		}

		private bool RotateToTarget()
		{
			Vector3 diff = targetPosition - o.contained.offset[i];
			startRotation = currentRotation;
			// Halving the vertical component softens how steeply the member pitches toward the
			// target.
			endRotation = Quaternion.LookRotation(diff.WithY(diff.y / 2.0f));
			if (startRotation == endRotation)
			{
				return true;
			}
			startRTranslate = o.contained.offset[i];
			// Start and end translation are equal, so a turn toward a target rotates the member in
			// place.
			endRTranslate = o.contained.offset[i];
			float deltaAngle = Mathf.DeltaAngle(startRotation.eulerAngles.y, endRotation.eulerAngles.y);
			// The blend weight scales with the yaw change over 90 degrees, with ground dwellers at
			// least 0.5. Example: 45 degrees gives 0.5, or 0.75 for a ground dweller.
			float magnitude = Mathf.Lerp(spec.groundDwelling ? 0.5f : 0, 1, Mathf.Abs(deltaAngle / 90));
			state = State.Rotating;
			counter = 0;
			period = spec.turnFrames;
			if (Mathf.Sign(deltaAngle) > 0)
			{
				o.Do<AnimationData,int>(Events.SetAnimationByIndex, AnimationData.Create("static").BlendInOut("turnRight", magnitude, spec.fbxTurnAnimFrames * 2 / period).Speed(GetAnimationSpeed(o)), i);
			} else {
				o.Do<AnimationData, int>(Events.SetAnimationByIndex, AnimationData.Create("static").BlendInOut("turnLeft", magnitude, spec.fbxTurnAnimFrames * 2 / period).Speed(GetAnimationSpeed(o)), i);
			}
			return false;
		}

		private void FlickMove()
		{
			// The turn is a random sign × flickMoveTurnMagnitude × a factor from 0.66 to 1.33.
			// Only free swimmers get a random pitch.
			float needTurn = o.model.RandomMinusOneOrOne() * spec.flickMoveTurnMagnitude * o.model.RandomRange(0.66f, 1.33f);
			float rX = 0;
			if(!spec.groundDwelling && spec.bottomDweller == null)
			{
				rX = o.model.RandomRange(-spec.flickRX, spec.flickRX);
			}
			float magnitude = Mathf.Lerp(spec.groundDwelling ? 0.5f : 0, 1, Mathf.Abs(needTurn / (spec.groundDwelling ? 45 : 90)));
			startRotation = currentRotation;
			endRotation = Quaternion.Euler(0, needTurn, 0) * currentRotation;
			endRotation.eulerAngles = new Vector3(rX, endRotation.eulerAngles.y,0);
			startRTranslate = o.contained.offset[i];
			Vector3 translate = new Vector3(o.model.RandomRange(-1f, 1f), spec.groundDwelling ? 0 : o.model.RandomRange(-0.5f,0.5f), o.model.RandomRange(-1f, 1f)) * spec.flickMoveDistance;
			endRTranslate = o.contained.offset[i] + translate;
			// If the flick would leave the bounds, each axis is replaced by a random point in the
			// box, expressed as a fraction of the box size and then scaled by the blend magnitude
			// and the flick distance.
			if (!data.adjustedBounds.Contains(endRTranslate))
			{
				translate = new Vector3((o.model.RandomRange(data.adjustedBounds.min.x, data.adjustedBounds.max.x) - startRTranslate.x) / data.adjustedBounds.size.x,
					(o.model.RandomRange(data.adjustedBounds.min.y, data.adjustedBounds.max.y) - startRTranslate.y) / data.adjustedBounds.size.y,
					(o.model.RandomRange(data.adjustedBounds.min.z, data.adjustedBounds.max.z) - startRTranslate.z) / data.adjustedBounds.size.z);
				endRTranslate = o.contained.offset[i] + translate * magnitude * spec.flickMoveDistance;
			}
			state = State.Rotating;
			counter = 0;
			period = spec.turnFrames;
			if (Mathf.Sign(Mathf.DeltaAngle(startRotation.eulerAngles.y, endRotation.eulerAngles.y)) > 0)
			{
				o.Do<AnimationData, int>(Events.SetAnimationByIndex, AnimationData.Create("static").BlendInOut("turnRight", magnitude, spec.fbxTurnAnimFrames * 2 / period).Speed(GetAnimationSpeed(o)), i);
			}
			else
			{
				o.Do<AnimationData, int>(Events.SetAnimationByIndex, AnimationData.Create("static").BlendInOut("turnLeft", magnitude, spec.fbxTurnAnimFrames * 2 / period).Speed(GetAnimationSpeed(o)), i);
			}
		}

		void GenerateNewTargetPosition()
		{
			targetPosition = new Vector3(o.model.RandomRange(data.adjustedBounds.min.x, data.adjustedBounds.max.x),
				spec.groundDwelling ? 0 : o.model.RandomRange(data.adjustedBounds.min.y, data.adjustedBounds.max.y),
				o.model.RandomRange(data.adjustedBounds.min.z, data.adjustedBounds.max.z));
		}

		/// <summary>
		/// Example: with period 100, counter 10 gives 0.4, counter 50 gives 1 and counter 90 gives
		/// 0.4.
		/// </summary>
		static float BlendInOutQuarter(int counter, float period)
		{
			if (counter < period / 4)
			{
				return (float)counter * 4 / period;
			} else if (counter > period * 3 / 4.0f)
			{
				return Mathf.Clamp01(4.0f - 4 * (float)counter / period);
			} else
			{
				return 1;
			}
		}
		void AddOffset(int i, Vector3 toAdd)
		{
			SetOffset(i, o.contained.offset[i] + toAdd);
		}

		/// <summary>
		/// Every position write goes through here, so ground dwellers always stay on the sand.
		/// </summary>
		void SetOffset(int i, Vector3 newPos)
		{
			if (spec.groundDwelling)
			{
				newPos.y = o.contained.GetHeightOfSand(newPos);
			}
			o.contained.offset[i] = newPos;
		}

		/// <summary>
		/// In Paused the counter counts down, so howLong is the number of game-speed units left to
		/// wait.
		/// </summary>
		public void SetPaused(int howLong)
		{
			state = State.Paused;
			counter = howLong;
		}

		public void StartFeed()
		{
			state = State.StartFeed;
		}
		public void DoEat()
		{
			o.Do<AnimationData, int>(Events.SetAnimationByIndex, AnimationData.Create("move").BlendInOut("feed", 1f, GetAnimationSpeed(o)).Speed(GetAnimationSpeed(o)), i);
			period = 60;
			state = State.Moving;
		}

		/// <summary>
		/// Copies every internal field out for debug display without changing any of them.
		/// </summary>
		internal void SetDebugInfo(out int counter, out State state, out Vector3 target, out string doAtTarget, out Vector3 lastPos, out int iterations, out float period, out Quaternion currentRotation, out Quaternion startRotation, out Quaternion endRotation, out float currentSpeed, out float startSlowSpeed, out Vector3 positionWobble, out int wobbleCounterX, out int wobbleCounterY, out int wobbleCounterZ, out int leftRight, out Vector3 startRTranslate, out Vector3 endRTranslate)
		{
			counter = this.counter;
			state = this.state;
			target = this.targetPosition;
			doAtTarget = this.doAtTarget;
			lastPos = this.lastPos;
			iterations = this.iterations;
			period = this.period;
			currentRotation = this.currentRotation;
			startRotation = this.startRotation;
			endRotation = this.endRotation;
			currentSpeed = this.currentSpeed;
			startSlowSpeed = this.startSlowSpeed;
			positionWobble = this.positionWobble;
			wobbleCounterX = this.wobbleCounterX;
			wobbleCounterY = this.wobbleCounterY;
			wobbleCounterZ = this.wobbleCounterZ;
			leftRight = this.leftRight;
			startRTranslate = this.startRTranslate;
			endRTranslate = this.endRTranslate;
		}
	}
}
