/*
 * Plain settings record for a sandbox scenario. Clone copies it, and its int settings are read or
 * written by field name through reflection, so callers can address them with id strings.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class ScenarioSetup
{
    public string id;
    public int startRank;
    public int fishAvailability;
    public int equipmentAvailability;
    public int randomise;
    public int sideObjectives;
    public int trades;
    public int merchants;
    public int unlimitedMoney;
    
    public ScenarioSetup()
    {
        
    }

    /// <summary>
    /// Copies every setting but always sets id to "custom", so any clone counts as a custom setup.
    /// </summary>
    public ScenarioSetup(ScenarioSetup presetToCopy)
    {
        this.id = "custom";
        this.startRank = presetToCopy.startRank;
        this.fishAvailability = presetToCopy.fishAvailability;
        this.equipmentAvailability = presetToCopy.equipmentAvailability;
        this.randomise = presetToCopy.randomise;
        this.sideObjectives = presetToCopy.sideObjectives;
        this.trades = presetToCopy.trades;
        this.merchants = presetToCopy.merchants;
        this.unlimitedMoney = presetToCopy.unlimitedMoney;
    }

    internal ScenarioSetup Clone()
    {
        return new ScenarioSetup(this);
    }

    internal void SetSetting(string settingId, int v)
    {
        Type type = GetType();
        // GetField finds only a public field with exactly this name. An unknown id yields null and
        // SetValue then throws, and GetSetting's cast needs an int field.
        FieldInfo fieldInfo = type.GetField(settingId);
        fieldInfo.SetValue(this, v);
    }

    internal int GetSetting(string settingId)
    {
        Type type = GetType();
        FieldInfo fieldInfo = type.GetField(settingId);
        return (int)fieldInfo.GetValue(this);
    }
}
