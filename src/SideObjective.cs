/*
 * A spec identified only by its id, whose Load does nothing.
 */
using System;
using UnityEngine;

public class SideObjective : ISpec
{
  public String id;

  public SideObjective()
  {
  }

  public string GetId()
  {
    return id;
  }

  internal void Load()
  {
  }
}
