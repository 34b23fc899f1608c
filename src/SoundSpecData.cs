/*
 * Plays an object's sounds in response to its events. After load, SoundSpec gathers every non-null
 * string field into a name-to-sound table and fills in default audible distances. SoundSpecData
 * then reacts to object events and forwards the result through the object's internal play events.
 * A loop sound starts on entering the game scene and a create sound plays on Create. Animation
 * changes and PlaySound requests look up "<name>Sound" in the table. The last triggered animation
 * name stops a repeated SetAnimation from replaying its sound until the animation finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Reflection;
using Newtonsoft.Json;

public class SoundSpecData : ObjectDataChild
{
  public SoundSpecData()
  {
  }

  SoundSpec spec;
  /// <summary>
  /// Name of the animation whose sound was last triggered. SetAnimationByIndex compares against it,
  /// and OnAnimationFinished clears it.
  /// </summary>
  string soundAnimation;

  public override void RegisterCallbacks()
  {
    o.RegisterDo(this, Events.PostAssignToGameScene, PostAssignToGameScene);
    o.RegisterDo(this, Events.Create, Create);
    o.RegisterDo<AnimationData>(this, Events.SetAnimation, SetAnimation);
    o.RegisterDo<AnimationData, int>(this, Events.SetAnimationByIndex, SetAnimationByIndex);
    o.RegisterDo(this, Events.OnAnimationFinished, OnAnimationFinished);
    o.RegisterDo<string>(this, Events.PlaySound, PlaySound);
    o.RegisterDo<VisualObject>(this, Events.SetupAudio, SetupAudio);

    spec = o.GetSpec().sound;
  }

  /// We can do this because place sounds are just single events that cannot loop or switch.
  public void PlayPlaceSound(VisualObject vo)
  {
    if (spec.placeSound != null)
      Backbone.instance.PlaySound(SoundData.Create(spec.placeSound));

  }

  void PostAssignToGameScene()
  {
    if (spec.loopSound != null)
      o.Do(Events.PlaySoundInternal, SoundData.Create(spec.loopSound).Loop());
  }

  void Create()
  {
    if (spec.onCreateSound != null)
      o.Do(Events.PlaySoundInternal, SoundData.Create(spec.onCreateSound));
  }

  void SetAnimation(AnimationData animationData)
  {
    SetAnimationByIndex(animationData, 0);
  }

  void SetAnimationByIndex(AnimationData animationData, int index)
  {
    // A blend id takes precedence over the animation id. Setting an animation with blendId "walk"
    // twice plays "walkSound" only once.
    if (animationData.blendId != null)
    {
      if (soundAnimation != animationData.blendId)
      {
        soundAnimation = animationData.blendId;
        PlaySoundByIndex(soundAnimation, index);
      }
    }
    else if (soundAnimation != animationData.id)
    {
      soundAnimation = animationData.id;
      PlaySoundByIndex(soundAnimation, index);
    }
  }
  void SetupAudio(VisualObject vo)
  {

    // An object whose only sound is placeSound skips audio source setup, because that sound is
    // played through Backbone in PlayPlaceSound.
    if (spec.soundsByName.Count == 1 && spec.soundsByName.ContainsKey("placeSound"))
      return;
    if (vo != null)
    {
      vo.audioSource.minDistance = spec.minDistance;
      vo.audioSource.maxDistance = spec.maxDistance;
    }
  }
  void PlaySound(string soundId)
  {
    PlaySoundByIndex(soundId, 0);
  }
  void PlaySoundByIndex(string soundAnimation, int index)
  {
    string sound;
    // Keys are field names, so the name "move" resolves to the moveSound field. A name with no
    // entry plays nothing.
    if (spec.soundsByName.TryGetValue(soundAnimation + "Sound", out sound))
    {
      if (sound != null)
        o.Do(Events.PlaySoundByIndexInternal, SoundData.Create(sound), index);
    }
  }

  void OnAnimationFinished()
  {
    // Clearing this lets the next SetAnimation play its sound again, even for the same animation.
    soundAnimation = null;
  }
}
public class SoundSpec : AbstractObjectSpec
{
  /// <summary>
  /// Built in PostLoad from the fields below rather than read from JSON.
  /// </summary>
  [JsonIgnore]
  public Dictionary<String, string> soundsByName;

  public float minDistance;
  public float maxDistance;

  //sounds
  public string placeSound;
  public string loopSound;
  public string moveSound;
  public string feedSound;
  public string staticSound;
  public string moveToStaticSound;
  public string staticToMoveSound;
  public string turnLeftSound;
  public string turnRightSound;
  public string openSound;
  public string forwardSound;
  public string backwardSound;
  public string finishSound;
  public string carrySound;
  public string homeSound;
  public string useSound;
  public string createSound;
  public string onCreateSound;
  public string cleanSound;
  public string sweepSound;
  public string fixSound;
  public string collectItemSound;
  public string refillShelfSound;
  public string talkSound;

  public SoundSpec()
  {
  }

  public override void PostLoad(ObjectSpec spec)
  {
    soundsByName = new Dictionary<String, string>();
    var type = this.GetType();
    // GetFields returns the public fields, but only those currently holding a string are kept. The
    // float distances and this dictionary itself give null from the "as string" cast and are
    // skipped.
    FieldInfo[] fields = type.GetFields();
    foreach (var field in fields)
    {
      var value = field.GetValue(this) as string;
      if (value != null)
      {
        soundsByName[field.Name] = value;
      }
    }

    // Zero means unset. With no map, the stored default applies; otherwise the larger map side is
    // used, e.g. a 3 by 5 map gives 5.
    if (minDistance == 0f)
    {
      if (spec.map == null)
        minDistance = Backbone.instance.store.parameters.defaultMinDistance;
      else
        minDistance = Mathf.Max(spec.map.GetWidth(), spec.map.GetHeight());
    }

    // Zero again means unset and falls back to the stored default.
    if (maxDistance == 0)
      maxDistance = Backbone.instance.store.parameters.defaultMaxDistance;
  }

  public override void CreateData(ObjectData o)
  {
    if (o.sound == null)
      o.sound = new SoundSpecData();
  }

}
