using UnityEngine;

/// <summary>
/// The box that picking rays hit for a visual object. It keeps a BoxCollider on its own object
/// (center and size in local space), is switched with the component's enabled, and leads back to the
/// VisualObject on this object or above it.
/// </summary>
public class SubCollider : MonoBehaviour
{
    private BoxCollider _box;

    private BoxCollider box
    {
        get
        {
            if (_box == null)
            {
                _box = gameObject.GetComponent<BoxCollider>();
                if (_box == null)
                {
                    _box = gameObject.AddComponent<BoxCollider>();
                }
            }
            return _box;
        }
    }

    /// <summary>
    /// Switches the box with the component, so a disabled SubCollider is never hit.
    /// </summary>
    public new bool enabled
    {
        get { return base.enabled; }
        set
        {
            base.enabled = value;
            box.enabled = value;
        }
    }

    public Vector3 center
    {
        get { return box.center; }
        set { box.center = value; }
    }

    public Vector3 size
    {
        get { return box.size; }
        set { box.size = value; }
    }

    /// <summary>
    /// World-space bounds of the box.
    /// </summary>
    public Bounds bounds
    {
        get { return box.bounds; }
    }

    /// <summary>
    /// b is in this object's local space.
    /// </summary>
    public void SetBounds(Bounds b)
    {
        box.center = b.center;
        box.size = b.size;
    }

    public VisualObject GetVisualObject()
    {
        return GetComponentInParent<VisualObject>();
    }
}
