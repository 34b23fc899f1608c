using UnityEngine;

/// <summary>
/// Special script for dealing with sound with an object that gets zoomed in and out.
/// </summary>
public class CameraListener : MonoBehaviour {

    /// <summary>
    /// Max distance that the camera can go out from the picturebook.
    /// </summary>
    private float maxDistance = -1f;

    /// <summary>
    /// Updates the camera listener's distance from the point of focus.
    /// </summary>
    /// <param name="zoomFactor">How zoomed out the camera is (e.g. 1 is fully zoomed out, 0 is fully zoomed in).</param>
    public void UpdateZoomLevel(float zoomFactor) {
        // Cache this now that json is loaded.
        if (maxDistance == -1f) {
            // maxDistance starts at -1, so the parameter is read on the first call only; later
            // changes to the stored value are not picked up.
            maxDistance = SingletonPrefab<Backbone>.instance.store.parameters.listenerMaxHoverHeight;
        }
        // At zoomFactor 0 the listener sits at local z 100; with maxDistance 200 and zoomFactor 1
        // it sits at 100 - 10 = 90.
        transform.localPosition = new Vector3(0, 0, 100f - (maxDistance * zoomFactor / 20));
    }

    internal void SetFirstPerson() {
        transform.localPosition = Vector3.zero;
    }
}
