/*
 * Serializable snapshot of camera placement: local position and rotation, pan offset and zoom.
 */
using System;
using UnityEngine;

[Serializable]
public class CameraData
{
    public SerializableVector3 localPosition;
    public SerializableVector3 localRotation;

    public SerializableVector3 pan;
    public float zoomLevel;
}
