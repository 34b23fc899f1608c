/*
 * Base for per-feature object data: Setup stores the owning ObjectData, then registers callbacks.
 */
using UnityEngine;

public abstract class ObjectDataChild
{
    [Newtonsoft.Json.JsonIgnore]
    public ObjectData o;

    public void Setup(ObjectData o)
    {
        this.o = o;
        RegisterCallbacks();
    }

    public abstract void RegisterCallbacks();
}
