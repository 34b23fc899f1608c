/*
 * Holds per-species tuning for spot-to-spot swimming read from JSON and prepares it in Load before
 * use. Load turns behaviour weights into running totals and fills zero-valued fields with
 * defaults, taking the turn length from the model's turnLeft animation when it can be found.
 * GetBehaviour then rolls a weighted behaviour. The two bounds helpers scale the required or
 * preferred swim room by the animal's volume size factor. BottomDwellerSpec holds the extra angle
 * and height used by floor-hugging swimmers.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using ZalsaRix.Fbx;

public class AdvancedSpotMovementSpec : AbstractObjectSpec {
  public int iterations = 1;
  /// <summary>
  /// Sum of all behaviour weights, filled by Load. GetBehaviour rolls below it, so it stays zero
  /// until Load runs.
  /// </summary>
  private int behaviourTotal;
  public float speed;
  public Dictionary<string, int> behaviours;
  public float flickMoveTurnMagnitude;
  public float flickRX;
  public int swimLength;
  public float slowDownPeriod;
  public float speedingUpPeriod;
  public int pauseLength;
  public float flickMoveDistance;
  public int turnFrames;
  public bool groundDwelling;
  public BottomDwellerSpec bottomDweller;
  public float minDimensionToSwim;
  public float prefDimensionToSwim;
  [JsonIgnore]
  public int fbxTurnAnimFrames;
  public float animationSpeedMultiplier;

  public AdvancedSpotMovementSpec(){}

  public override void Load(ObjectSpec spec) {
    // Example: weights swim 3 and pause 1 become swim 3 and pause 4, with a total of 4. The keys
    // are copied to a list first because the loop writes to the dictionary.
    if (behaviours != null) {
      var keys = new List<string>(behaviours.Keys);
      //Change them into a cumulative sum, so they can be rolled off against
      foreach (string key in keys) {
        behaviourTotal += behaviours[key];
        behaviours[key] = behaviourTotal;
      }
    }

    try {
      if (SingletonPrefab<Backbone>.instance.meshStore.fbxModelById.TryGetValue(spec.fbx.name, out FBXModel model)) {
        Geometry geometry = model.geometries[0];
        string animName = spec.fbx.GetAnimation("turnLeft");
        fbxTurnAnimFrames = geometry.GetAnimationLengthInFrames(animName);
      } else {
        Debug.LogWarning("Could not find fbx file called " + spec.fbx.name + " for spec " + spec.id);
        fbxTurnAnimFrames = 60; //Just sort of guess...
      }
    } catch(Exception e) {
      if (spec.fbx != null) {
        Debug.LogException(new Exception("Could not find a turnLeft animation for " + spec.fbx.name + " defaulting to 60 frames.", e));
      }
      fbxTurnAnimFrames = 60; //Just sort of guess...
    }

    // Zero means unset, so the turn takes twice the animation length: a 30-frame turnLeft clip
    // gives 60 turn frames.
    if (turnFrames == 0) turnFrames = fbxTurnAnimFrames * 2;

    // Half the flick turn, capped at 20: a magnitude of 30 gives 15, and a magnitude of 50 gives
    // 20.
    if (flickRX == 0) flickRX = Mathf.Min(Mathf.RoundToInt(flickMoveTurnMagnitude / 2), 20);

    if (animationSpeedMultiplier == 0) animationSpeedMultiplier = 1;
  }

  public override void CreateData(ObjectData o) {
    if (o.contained.advancedSpotMovement == null) o.contained.advancedSpotMovement = new AdvancedSpotMovementData();
  }

  public string GetBehaviour(Model m) {
    // Rolls against the running totals from Load. With swim 3 and pause 4, an r of 3 fails 3 < 3
    // and falls through to pause. The scan relies on the keys coming back in the order Load summed
    // them.
    int r = m.RandomRange(0, behaviourTotal);
    foreach (string key in behaviours.Keys) {
      if (r < behaviours[key]) {
        return key;
      }
    }
    Debug.LogWarning("Warning: No behaviour selected. This shouldn't happen. r={0}, behaviourTotal={1}".Insert(r, behaviourTotal));
    return null;
  }

  internal bool AreBoundsBigEnoughToSwim(Bounds b, ObjectData o) {
    // Zero disables the check. Otherwise the narrower horizontal side of the bounds must reach the
    // minimum scaled by the animal's volume size factor.
    if (minDimensionToSwim == 0f) return true;
    return Mathf.Min(b.size.x, b.size.z) >= minDimensionToSwim * o.animal.GetVolumeSizeFactor();
  }

  internal float GetSmallSpaceSlowdown(Bounds b, ObjectData o) {
    if (prefDimensionToSwim == 0f) return 1f;
    //Some weighting towards the max size of the tank so that long and narrow tanks aren't as shit at least in one direction.
    float availableSize = Mathf.Min(b.size.x, b.size.z) * 0.75f + Mathf.Max(b.size.x, b.size.z) * 0.25f;
    float fishSize = prefDimensionToSwim * o.animal.GetVolumeSizeFactor();
    return Mathf.Clamp(availableSize / fishSize, 0.1f, 1f);
  }

}

public class BottomDwellerSpec {
  public float distanceFromFloor;
  public float turnUpAngle;
  public float preferredHeight; //ranges 0-1 of height of tank bounds

  public BottomDwellerSpec(){}

  internal float GetTurnUpAngle() {
    // Gives the upward tilt as a wrapped negative angle, so 30 becomes 330.
    return (360f - turnUpAngle);
  }

  internal float GetPreferredHeight(Bounds adjustedBounds, float y, int randomComponent) {
    // Shifts y by a multiple of 45 degrees taken from randomComponent, so individuals spread
    // across different heights.
    y += (randomComponent ^ 5) * 45f;
    //Mod in case preferredHeight + y is > 360
    return adjustedBounds.center.y + ((preferredHeight * Utility.Mod(y, 360f)) / 360 - 0.5f) * adjustedBounds.size.y;
  }

}
