/*
 * Holds one growth stage of an animal, with its size, food amount, growth time and stats. It turns
 * them into point values, sticker lists and an effective growth time. Passing a null object asks
 * about the species in general, which shows ranges and uses raw values.
 */
using System.Collections.Generic;
using UnityEngine;

public class Stage {
  public string stageName;
  public int size;
  public int growthTime;
  public AnimalStats stats;
  public int foodAmount;

  public Stage(){}

  internal PointValueSet GetBasePointValues(ObjectSpec spec) {
    return new PointValueSet(stats.ecology != null ? stats.ecology.value : 0,
      stats.science != null ? stats.science.value : 0, 0);
  }

  internal List<StickerData> GetStickers(ObjectData o, ObjectSpec spec) {
    List<StickerData> stickers = stats.GetStickers(o, spec);
    if (size > 0) {
      if (spec.animal.stages.Count > 1) {
        // A multi-stage species viewed without an object shows a size range, such as 5-20.
        stickers.Add(new StickerData("size", o != null ? size.ToString() : size + "-" + spec.animal.GetMaxSize(), SS.Get("sizeSticker"), 4, false));
      } else {
        stickers.Add(new StickerData("size", size, SS.Get("sizeSticker"), 4));
      }
    }
    int growthTime = GetGrowthTime(o);
    if (growthTime != 0) {
      // Without an object the requirements count as met. The description names the next stage's
      // size, using stage 1 for the species view.
      bool met = o == null || o.animal.IsAllRequirementsMet();
      stickers.Add(new StickerData("growth", o == null ? growthTime.ToString() : "{0}/{1}".Insert(o.animal.growth, growthTime).ColoriseText(
        met ? AnimalStats.posColor : AnimalStats.negColor),
        SS.Get("growthTimeSticker",
        growthTime,
        spec.animal.stages[Mathf.Min(spec.animal.stages.Count - 1, o == null ? 1 : o.animal.stageNumber + 1)].GetSizeOrFoodAmount()) +
        (met ? string.Empty : SS.Get("growthTimeStickerNotMet").ColoriseText(AnimalStats.negColor)), 99, false));
    }
    return stickers;
  }

  public int GetSizeOrFoodAmount() {
    return size == 0 ? foodAmount : size;
  }

  public int GetGrowthTime(ObjectData o) {
    if (o == null) return growthTime;
    if (growthTime == 0) return 0;
    AnimalStats a = o.Get<AnimalStats>(Events.GetAnimalStats);
    // Coral growth is shortened by the first hosted mate that boosts coral growth and is not
    // broken. A growthTime of 10 with a boost of 30 gives floor(7.0) = 7.
    if (a.isSoftCoral != null || a.isStonyCoral != null || a.isGorgonian != null) {
      if (o.hosting.hostObject != null) {
        foreach (ObjectData mate in o.hosting.hostObject.hosting.GetObjectsHostedOnMe()) {
          AnimalStats aMate = mate.Get<AnimalStats>(Events.GetAnimalStats);
          if (aMate != null && aMate.increaseCoralGrowth != null) {
            if (mate.chemistry == null || !mate.chemistry.BrokenAndAffected()) {
              return Mathf.FloorToInt(growthTime * (1f - aMate.increaseCoralGrowth.value * 0.01f));
            }
          }
        }
      }
    }
    return growthTime;
  }

}
