/*
 * Holds reward and merchant data, and turns a reward into one localized line through SS.Get.
 */
using System;
using UnityEngine;

public class Reward
{
  public int money;
  public bool youWin;
  public String text;
  public String unlock;
  public int basePrestige;

  public Reward()
  {
  }

  /// <summary>
  /// Only the first non-default field is described, in the order money, youWin, text, unlock,
  /// basePrestige. For example, a reward with money 50 and an unlock returns just the money line. A
  /// reward with none of these set yields "nothing".
  /// </summary>
  internal string GetString(string[] inserts)
  {
    if (money != 0)
      return SS.Get("money", money);
    if (youWin)
      return SS.Get("youWin");
    if (text != null)
    {
      if (inserts != null)
        return SS.Get(text, inserts);

      return SS.Get(text);
    }
    if (unlock != null)
    {
      var o = Backbone.instance.store.allObjectSpecs[unlock];
      return SS.Get("rewardUnlocksThing", SS.Get(o.GetModifiedId()));
    }
    if (basePrestige != 0)
      return SS.Get("basePrestige", basePrestige);
    return SS.Get("nothing");
  }
}
public class MerchantData
{
  public String id;
  public String[] ids;
  public int quantity;

  public MerchantData()
  {
  }
}
