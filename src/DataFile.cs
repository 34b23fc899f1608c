/*
 * Plain container that Newtonsoft.Json maps to and from JSON, one property per public field.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// Holds data specifying a custom simulation.
public class DataFile
{
    /// <summary>
    /// Json.NET skips this field, so it is never written out and stays null after loading unless
    /// code sets it.
    /// </summary>
    [JsonIgnore]
    public string fileName;
    public List<ObjectSpec> objects;
    public List<StaffDesign> staff;
    public Parameters parameters;
    public List<AudioClipData> sounds;
    public List<ModInfo> info;
    public List<SideObjective> sideObjectives;
}
