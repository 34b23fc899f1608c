/*
 * Describes a species' growth stages and sets up derived data once at load. Load registers
 * spec-level events and merges the shared base stats into every stage. It records the first and
 * last stage sizes, checks that only the last stage lacks a growth time, and fills in unlock tags,
 * size-graded fish sounds and shadow detail. Per-object AnimalData reads stages through this class
 * for sizes, stickers and stage-to-stage differences. Spec-level queries such as stickers and
 * prestige use the first stage.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnimalSpec : AbstractObjectSpec {
  public enum GrowthDay {
    normal,
    statUp,
    sizeUp
  }
  int maxSize;
  int maxFoodReq;
  public int startingSize;
  ObjectSpec spec;
  public int totalGrowth;
  public List<Stage> stages;
  public AnimalStats stats;
  public Colonies colonies;

  public AnimalSpec(){}

  public override void Load(ObjectSpec spec) {
    spec.RegisterDo<VisualObject>(this, EventsSpec.EditVisualObject, EditVisualObject);
    spec.RegisterGet(this, EventsSpec.GetStickers, GetStickers);
    spec.RegisterGet(this, EventsSpec.GetAnimalStats, GetAnimalStats);
    spec.RegisterGet(this, EventsSpec.GetAnimalStatsFullyGrown, GetAnimalStatsFullyGrown);
    spec.RegisterGet(this, EventsSpec.PrestigeEnjoyChance, PrestigeEnjoyChance);

    // GetGrowthTime(null) returns the raw growthTime, so this totals the unmodified days from
    // first to last stage.
    for (int i = 0; i < stages.Count; i++) {
      totalGrowth += stages[i].GetGrowthTime(null);
    }
    // The final stage sets the maximum and the first stage sets the starting size, so Load needs
    // at least one stage.
    maxSize = stages[stages.Count - 1].size;
    maxFoodReq = stages[stages.Count - 1].foodAmount;
    startingSize = stages[0].size;
    this.spec = spec;
    int stageNumber = 0;
    foreach(Stage stage in stages) {
      // Stages without their own stats get an empty set. Every stage then receives the base stats
      // and is loaded against its own size or food amount.
      if (stage.stats == null) stage.stats = new AnimalStats();
      stage.stats.AddBaseStats(stats);
      stage.stats.Load(spec, stage.GetSizeOrFoodAmount());
      stageNumber++;
      // Every stage before the last needs a growthTime, because AnimalData grows into stageNumber
      // + 1. The last stage must have none so growth stops there.
      if (stages.Count > stageNumber && stage.growthTime == 0) { Debug.LogError("Error: stage {0} of {1} does not have growthTime".Insert((object)stageNumber, spec.id)); }
      if (stages.Count == stageNumber && stage.growthTime != 0) { Debug.LogError("Error: stage {0} (last stage) of {1} has a growthTime (it should not)".Insert((object)stageNumber, spec.id)); }
    }
    // The food eaten at any stage, and any supplement, become unlock tags: a food item flakes adds
    // flakesTag.
    if (spec.unlockable != null) {
      foreach(Stage stage in stages) {
        if (stage.stats.eats != null) spec.unlockable.AddUnlockTag(stage.stats.eats.item + "Tag");
        if (stage.stats.reqSupplement != null) spec.unlockable.AddUnlockTag("supplementTag");
      }
    }
    if (spec.sound != null) {
      // Fish without a place sound get sounds graded by max size: above 30 is large, 11 to 30 is
      // medium, and anything smaller is small.
      if (spec.sound.placeSound == null && stats.isFish != null) {
        string bigness;
        if (spec.animal.GetMaxSize() > 30) {
          bigness = "large";
        } else if (spec.animal.GetMaxSize() > 10) {
          bigness = "medium";
        } else {
          bigness = "small";
        }
        spec.sound.placeSound = bigness + "_fish_place";
        spec.sound.moveSound = bigness + "_fish_move";
        spec.sound.turnLeftSound = bigness + "_fish_turn";
        spec.sound.turnRightSound = bigness + "_fish_turn";
      }
      // A small fish turn sound, whether assigned above or set in data, silences movement and
      // turning entirely. Other sounds get a maximum distance of 4.
      if (spec.sound.turnLeftSound == "small_fish_turn") {
        spec.sound.moveSound = null;
        spec.sound.turnLeftSound = null;
        spec.sound.turnRightSound = null;
      } else {
        spec.sound.maxDistance = 4f;
      }
    }
    if (spec.fbx != null && spec.fbx.shadowDetailLevel == 0) {
        // Zero means unset. Animals larger than 25 get detail level 2, and all others get 1.
        if (maxSize == 0) {
          spec.fbx.shadowDetailLevel = 1; //Not sure what load order will be involved so I don't want to reference animaldata.stage
        } else if (maxSize > 25) {
          spec.fbx.shadowDetailLevel = 2;
        } else {
          spec.fbx.shadowDetailLevel = 1;
        }
    }
    if (spec.fbx != null) {
      spec.fbx.canBeHidden = true;
    }
  }

  int PrestigeEnjoyChance() {
    AnimalStats a = stages[0].stats;
    return PrestigeCalculator.GetPrestigeChance(stages[0].GetSizeOrFoodAmount(), 1, a.dislikesConspecifics != null || a.dislikesCongeners != null, 1f);
  }

  public override void UpdateSearchTags(ObjectSpec spec) {
    GetAnimalStats().UpdateSearchTags(spec);
  }

  AnimalStats GetAnimalStats() {
    return stages[0].stats;
  }

  AnimalStats GetAnimalStatsFullyGrown() {
    return stages[stages.Count - 1].stats;
  }

  public override void CreateData(ObjectData o) {
    if (o.animal == null) o.animal = new AnimalData();
  }

  /// <summary>
  /// Difference in ecology and science points between the first stage and the second.
  /// </summary>
  internal PointValueSet PointChangeBetweenStages(int firstStageNumber, int secondStageNumber) {
    Stage firstStage = stages[firstStageNumber];
    Stage secondStage = stages[secondStageNumber];
    PointValueSet firstPointValues = firstStage.GetBasePointValues(spec);
    PointValueSet secondPointValues = secondStage.GetBasePointValues(spec);
    return secondPointValues - firstPointValues;
  }

  internal int SizeChangeBetweenStages(int firstStageNumber, int secondStageNumber) {
    Stage firstStage = stages[firstStageNumber];
    Stage secondStage = stages[secondStageNumber];
    return secondStage.size - firstStage.size;
  }

  public int GetMaxSize() {
    return maxSize;
  }

  internal float GetMaxFoodReq() {
    return maxFoodReq;
  }

  public int GetMaxSizeOrFoodAmount() {
    // Species sized only by food amount fall back to the final stage's food amount.
    return maxSize != 0 ? maxSize : maxFoodReq;
  }

  public bool IsGroupFed() {
    return true; //It doesn't feed quickly, where are you going to go!
  }

  public void EditVisualObject(VisualObject vo) {
    EditVisualObjectInternal(vo, false);
  }

  public void EditVisualObjectInternal(VisualObject vo, bool fromObject) {
    vo.SetDynamicProperties(spec.fbx.hueShift, null, spec.fbx.patternTexture);
    if (spec.fbx.scaleTransform != null) {
      vo.SetSize(1f, spec.fbx.scaleTheseMeshes, spec.fbx.scaleTransform);
    }
    // Spec previews show a single colony copy. Per-object views set their own count from the stage
    // in AnimalData.
    if (!fromObject && colonies != null && colonies.doColoniesForSpecModel) { //If fromObject, that object will do it anyways
      vo.DuplicateMeshes(colonies.meshNames, colonies.positions, 1, spec.fbx.countFirstForDuplicates);
    }
  }

  public List<StickerData> GetStickers(Model m) {
    return GetStickersObject(null);
  }

  public List<StickerData> GetStickersObject(ObjectData o) {
    // With no object, the first stage's stickers describe the species. Otherwise the object's
    // current stage is used.
    return o == null ? stages[0].GetStickers(o, spec) : stages[o.animal.stageNumber].GetStickers(o, spec);
  }

  internal int GetSizeForEating() {
    // Uses the starting size, and armored species count double, so 4 becomes 8.
    return GetAnimalStats().armored != null ? startingSize * 2 : startingSize;
  }

  public int GetAverageSize() {
    // Integer mean of the first and last stage, so 3 and 8 give 5.
    return (stages[0].GetSizeOrFoodAmount() + stages[stages.Count - 1].GetSizeOrFoodAmount()) / 2;
  }
}
