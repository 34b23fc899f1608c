using UnityEngine;

/// <summary>
/// A component of which the scene holds one: Awake makes it T.instance (so Backbone.instance is
/// SingletonPrefab&lt;Backbone&gt;.instance). A later one replaces the earlier.
/// </summary>
public class SingletonPrefab<T> : MonoBehaviour where T : SingletonPrefab<T>
{
    public static T instance;

    protected void Awake()
    {
        instance = (T)this;
    }
}
