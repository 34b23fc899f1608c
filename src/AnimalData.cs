/*
 * Tracks one animal's per-object state across the day cycle: how much it has been fed, its growth
 * towards the next stage, its cached health and any object it is busy eating. RegisterCallbacks
 * wires every behaviour to the object's events and caches the AnimalSpec. The stage, food and
 * stats properties all read through that cached spec, so nothing works before registration. Each
 * day PreDaySummary may kill the animal for low health, counts unfed days and advances growth, and
 * NewDay then clears the one-day flags. Health is recomputed from the current stage's stats when
 * feeding or hosting changes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;
using Newtonsoft.Json;

public class AnimalData : ObjectDataChild {
  public int fedAmount;
  public int daysWithoutBeingFed;
  public int daysUntilNextFeed;
  public bool newToday;
  public int growth;
  [JsonIgnore]
  public bool grewToday;
  public int stageNumber;
  public int daysUntilNextSupplement;
  public int eatTarget;
  /// <summary>
  /// UpdateHealth clamps health into 0..maxHealth, and Init sets maxHealth. GetPercentageHealth
  /// divides one by the other.
  /// </summary>
  int health;
  int maxHealth;
  AnimalSpec spec;

  public AnimalData(){
  }

  public override void RegisterCallbacks() {
    o.RegisterDo(this, Events.Init, Init);
    o.RegisterDo(this, Events.Create, Create);
    o.RegisterDo(this, Events.AddedToGameWorld, AddedToGameWorld);
    o.RegisterDo(this, Events.PostAssignToGameScene, PostAssignToGameScene);
    o.RegisterDo(this, Events.NewDay, NewDay);
    o.RegisterDo<ObjectData>(this, Events.Feed, Feed);
    o.RegisterDo(this, Events.PreDaySummary, PreDaySummary);
    o.RegisterDo(this, Events.PreDaySummary2, PreDaySummary2);
    o.RegisterDo<VisualObject>(this, Events.EditVisualObject, EditVisualObject);
    o.RegisterGet(this, Events.GetAnimalStats, GetAnimalStats);
    o.RegisterGet(this, Events.IsAllRequirementsMet, IsAllRequirementsMet);
    o.RegisterGet(this, Events.GetStickers, GetStickers);
    o.RegisterGet(this, Events.AffectsSystemChemistry, AffectsSystemChemistry);
    o.RegisterDo<ObjectData>(this, Events.EatObject, EatObject);
    o.RegisterDo(this, Events.EatComplete, EatComplete);
    o.RegisterDo(this, Events.EatCancel, EatCancel);
    o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
    o.RegisterGet(this, Events.GetBarValue, GetBarValue);
    o.RegisterGet(this, Events.GetGlobalPointModifier, GetGlobalPointModifier);
    o.RegisterDo(this, Events.HostUpdated, HostUpdated);
    o.RegisterGet(this, Events.PrestigeEnjoyChance, PrestigeEnjoyChance);
    o.RegisterGet(this, Events.PrestigeDislikeChance, PrestigeDislikeChance);
    spec = o.GetSpec().animal;
  }

  [JsonIgnore]
  public int size { get {return stage.size;} }
  [JsonIgnore]
  public int sizeOrFoodAmount { get {return stage.GetSizeOrFoodAmount();} }
  [JsonIgnore]
  public int foodReq {  get {return Mathf.RoundToInt(sizeOrFoodAmount * (IsGreedy() ? AnimalStats.Greedy.Multiplier : 1));} }
  [JsonIgnore]
  public Stage stage { get {return spec.stages[Mathf.Min(stageNumber, spec.stages.Count - 1)];} }
  [JsonIgnore]
  public bool fed { get {return fedAmount >= foodReq;} }

  void Init() {
    maxHealth = GetAnimalStats().GetMaxHealth(o);
    UpdateHealth();
  }

  void AddedToGameWorld() {
    UpdateHealth();
  }

  void HostUpdated() {
    UpdateHealth();
  }

  void Create() {
    SetUnfed();
    newToday = true;
  }

  void EditVisualObject(VisualObject vo) {
    spec.EditVisualObjectInternal(vo, true);
    if (spec.colonies != null) {
      SetNumberOfColonies(stageNumber, vo);
    }
  }

  internal int GetFoodAmount() {
    return foodReq - fedAmount;
  }

  public int GetBioload() {
    // Scavengers add no bioload. Every other animal loads the tank by its food requirement.
    return GetAnimalStats().scavenger != null ? 0 : foodReq;
  }

  void PostAssignToGameScene() {
    if (spec.colonies == null) {//Colonies handle it themselves now
      UpdateGraphicalSize();
    }
    // Resolves a pending meal carried over from before. If the target has vanished or now sits in
    // another host, the meal is dropped. Otherwise it finishes at once.
    if (eatTarget != 0) {
      var ingestible = o.model.GetObjectByUID(eatTarget);
      if (ingestible == null || ingestible.hosting.hostObject == null || ingestible.hosting.hostObject != o.hosting.hostObject) {
        eatTarget = 0;
      } else {
        EatComplete();
      }
    }
  }

  void PreDaySummary() {
    if (!o.inGameWorld) return;

    //deathchance
    if (GetPercentageHealth() < o.model.gameParameters.GetDeathHealthCutoff()) {
      // The chance grows linearly below the cutoff. With a cutoff of 0.5 and health of 0.25 it is
      // half the global death chance, and it reaches the full chance at zero health.
      var chance = ((o.model.gameParameters.GetDeathHealthCutoff() - GetPercentageHealth()) / o.model.gameParameters.GetDeathHealthCutoff()) * o.model.gameParameters.GetGlobalDeathChance();
      if (o.model.RandomRange(0f, 1f) < chance) {
        o.model.playerData.logManager.LogDeath(o, GetWorstProblem());
        o.model.RemoveObject(o);
        return;
      }
    }

    // Animals that neither eat nor scavenge never go hungry. An animal added today gets a day's
    // grace before an unfed day is counted.
    if (GetAnimalStats().eats == null && GetAnimalStats().scavenger == null) {
      //do nothing
    } else {
      if (!fed && !newToday) {
        daysWithoutBeingFed++;
        o.model.playerData.logManager.LogNotFedEvent(o);
        UpdateHealth();
      }
    }

    // A stage whose growthTime is 0 returns 0 here, and AnimalSpec expects that of the final
    // stage, so the stageNumber + 1 lookup below normally has a next stage. Growth is capped at
    // the total, so it waits while the tank lacks room for the size increase. Subtracting the
    // total starts the count for the next stage.
    int totalGrowthTime = stage.GetGrowthTime(o);
    if (totalGrowthTime != 0) { //It has a growth time at all
      if (IsAllRequirementsMet()) growth = Mathf.Min(growth + 1, totalGrowthTime); //growth only accumulates when all conditions are met
      if (growth >= totalGrowthTime && o.hosting.hostObject.tank.HasSpaceForAdditionalGrowth(
        spec.SizeChangeBetweenStages(stageNumber, stageNumber + 1))) {
        growth -= totalGrowthTime;
        Grow();
        grewToday = true;
      }
    }
  }

  void PreDaySummary2() {
    if (!o.inGameWorld) return;
    GetAnimalStats().PreDaySummary(o);
  }

  public string GetWorstProblem() {
    return GetAnimalStats().WorstModifierString(o);
  }

  internal int GetDifficulty() {
    // Maps the feeding skill level to a difficulty through the parameters table, using level 0
    // when no skill is needed.
    return Parameters.values.difficultyByFeedSkill[GetSkillNumber()];
  }

  internal int GetSkillNumber() {
    AnimalStats stats = GetAnimalStats();
    return stats.needsFeedingSkill != null ? stats.needsFeedingSkill.value : 0;
  }

  public void Grow() {
    // Advances exactly one stage. The host's system node is refreshed because the animal's stats
    // and size follow its stage.
    stageNumber++;
    ReflectCurrentStageGraphically();
    o.model.playerData.logManager.LogGrowthEvent(o, stageNumber);
    if (o.hosting.hostObject != null) {
      o.model.systemManager.UpdateSystemNode(o.hosting.hostObject);
    }
  }

  internal float GetLinearSizeFactor() { //Linear
    // Ratio of the current size to the species' largest size, or of food amounts when the species
    // has no sizes. It is 1 at the final stage.
    return sizeOrFoodAmount / (float)spec.GetMaxSizeOrFoodAmount();
  }

  internal float GetVolumeSizeFactor() { //Cubic
    var linear = GetLinearSizeFactor();
    // Turns the linear ratio into a gentler curve: a half-size animal at 0.5 gets about 0.66.
    return Mathf.Pow(linear, 0.6f); //Exponent is somewhere between half an two thirds
  }

  void NewDay() {
    newToday = false;
    grewToday = false;
  }

  // resets food amount to zero.
  public void SetUnfed() {
    fedAmount = 0;
  }

  void Feed(ObjectData taskfinder) {
    // Fills exactly the requirement, so one feed makes the animal fed, then closes its feeding
    // task.
    SetFed(foodReq);
    o.model.tasking.MarkTaskComplete(o, GetFoodTask());
  }

  //adds to fedAmount, and reset countdown
  internal void SetFed(int howMuch) {
    fedAmount += howMuch;
    daysWithoutBeingFed = 0;
    newToday = false; //if fed it obviously isn't new
    // Recomputes health now that the unfed counter is back at zero.
    UpdateHealth();
  }

  internal void SetFedSupplement() {
    daysUntilNextSupplement = GetAnimalStats().reqSupplement.GetDays();
  }

  public bool IsGroupFed() {
    return spec.IsGroupFed();
  }

  public string GetFoodType() {
    return GetAnimalStats().eats != null ? GetAnimalStats().eats.item : null;
  }

  public string GetFoodTask() {
    return GetFoodTask(GetFoodType());
  }

  public static string GetFoodTask(string foodType) {
    // The food type "supplement" keeps its own task name. Any other type maps to feed_ plus the
    // type, so flakes gives feed_flakes.
    return foodType == "supplement" ? "supplement" : "feed_" + foodType;
  }

  public void ReflectCurrentStageGraphically() {
    if (spec.colonies != null) {
      // Colony meshes are rebuilt on the render thread, with one copy per stage reached, so stage
      // 0 shows one colony. Other animals are rescaled instead.
      RenderThread.Do(() => {
        SetNumberOfColonies(stageNumber, o.GetVisualObject());
      });
    } else {
      UpdateGraphicalSize();
    }
  }

  void UpdateGraphicalSize() {
    float size = GetVolumeSizeFactor();
    // Resizes every instance when the object reports several, and a single one by default.
    for (int i = 0; i < o.GetWithDefault(Events.GetNumberOfInstances, 1); i++) {
      o.Do(Events.SetSizeByIndex, size, i);
    }
  }

  public int GetRequiredWaterQuality() {
    return GetAnimalStats().waterQuality.value;
  }

  public List<StickerData> GetStickers() {
    return spec.GetStickersObject(o);
  }

  public AnimalStats GetAnimalStats() {
    return stage.stats;
  }
  bool IsGreedy() {
    return GetAnimalStats().greedy != null;
  }

  //Used for coral growth
  internal void RemoveCoralColony() {
    // Going back a stage removes one colony copy, because the colony count is stageNumber + 1.
    stageNumber--;
    ReflectCurrentStageGraphically();
  }

  internal bool IsTropical() {
    return GetAnimalStats().isTropical != null;
  }

  internal bool IsColdwater() {
    return GetAnimalStats().isColdwater != null;
  }

  bool AffectsSystemChemistry() {
    return true;
  }

  internal bool IsAllRequirementsMet() {
    return GetAnimalStats().IsAllRequirementsMet(o);
  }

  void SetNumberOfColonies(int stageNumber, VisualObject vo) {
    vo.DuplicateMeshes(spec.colonies.meshNames, spec.colonies.positions, stageNumber + 1, o.GetSpec().fbx.countFirstForDuplicates);
  }

  public int GetSizeForEating() {
    return GetAnimalStats().armored != null ? size * 2 : size; //*2 so that the armored animals can still get sandballs in their size
  }

  void EatObject(ObjectData eaten) {
    // An animal chases one target at a time, and only within its own host.
    if (eatTarget != 0 || eaten.hosting.hostObject != o.hosting.hostObject) {
      return;
    }
    eatTarget = eaten.uid;
    // When both objects are in a scene, the eater swims to the food and the food is pulled into
    // the eater's bounds or centred. Completion then waits for the EatComplete event. Without a
    // scene the meal resolves immediately.
    if (o.assignedToScene && eaten.assignedToScene && eaten.contained != null && o.contained != null) {
      o.Do(Events.EatObjectMovement, eaten);
      if (eaten.contained.GetBounds() != o.contained.GetBounds()) {
        eaten.contained.MoveToBounds(o.contained.GetBounds());
      } else {
        eaten.Do(Events.MoveToCenter);
      }
    } else {
      EatComplete();
    }
  }

  void EatComplete() {
    if (eatTarget != 0) {
      // An unknown uid only logs and clears the target, which leaves the eater free to pick new
      // food.
      var eat = o.model.GetObjectByUID(eatTarget);
      if (eat != null) {
        o.model.playerData.logManager.LogEatenBy(eat, o);
        o.model.RemoveObject(eat);
        eatTarget = 0;
        fedAmount = foodReq; //Now no use going after any more food
        o.hosting.hostObject.tank.TryRemoveFeedingTask(GetFoodTask());
      } else {
        Debug.LogException(new Exception("Tried to eat object with uid "+eatTarget+" but it doesn't exist!"));
        eatTarget = 0;
      }
    }
  }

  void EatCancel() {
    if (eatTarget != 0) {
      eatTarget = 0;
    }
  }

  void RemovedFromGameWorld() {
    eatTarget = 0;
  }

  internal bool IsFullyGrown() {
    return stage.growthTime == 0;
  }

  public int GetBarValue() {
    // Maps health onto the range minBarLevel..100, so a dying animal still shows a sliver. With
    // minBarLevel 10, half health gives 10 + 45 = 55.
    return Parameters.values.minBarLevel + Mathf.RoundToInt(GetPercentageHealth() * (100 - Parameters.values.minBarLevel));
  }

  float GetGlobalPointModifier() {
    // Scales points from half at zero health to full at full health.
    return 0.5f + GetPercentageHealth() * 0.5f;
  }

  public float GetPercentageHealth() {
    return (float)health/maxHealth;
  }
  void UpdateHealth() {
    // Outside a host the animal counts as fully healthy. Inside a host, the stats' value is
    // clamped into 0..maxHealth.
    if (o.hosting.hostObject == null) {
      health = maxHealth;
    } else {
      health = Mathf.Clamp(GetAnimalStats().GetHealth(o), 0, maxHealth);
    }
  }

  internal float GetStressSpeedFactor() {
    // Ranges from 1 at full health to 2 at zero health.
    return 2 - GetPercentageHealth();
  }

  public int PrestigeEnjoyChance() {
    int numberOfMyKind = 0;
    //NOTE: WE COULD PREDICT THE SIZE INCREASE OF THIS OBJECT HERE AS IT IS ABOUT TO EAT THE TARGET
    int biggestConspecificSize = sizeOrFoodAmount;
    if (o.hosting.hostObject == null) {
      numberOfMyKind = 1;
    } else {
      foreach (ObjectData other in o.hosting.hostObject.hosting.GetObjectsHostedOnMe()) {
        if (other.GetModifiedId() == o.GetModifiedId()) {
          numberOfMyKind++;
          biggestConspecificSize = Mathf.Max(biggestConspecificSize, other.animal.sizeOrFoodAmount);
        }
      }
    }
    AnimalStats a = GetAnimalStats();
    return PrestigeCalculator.GetPrestigeChance(biggestConspecificSize, numberOfMyKind, a.dislikesConspecifics != null || a.dislikesCongeners != null, 1f);
  }

  int PrestigeDislikeChance() {
    return PrestigeCalculator.GetNegativePrestigeChance(o);
  }

  public bool RequiresSupplement() {
    return GetAnimalStats().reqSupplement != null;
  }
}
