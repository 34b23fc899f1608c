using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Ticks the mesh animations of the visual objects that have any, once per frame from
/// Backbone.Update. Objects off screen are skipped; objects the camera is zoomed out past (see
/// CameraControl.IsZoomedOutLOD, with sizes scaled by the general detail level) are ticked every
/// LODFrames frames with the time of those frames.
/// </summary>
public class MeshControllerManager
{
    const int LODFrames = 4;

    private HashSet<VisualObject> visualObjects = new HashSet<VisualObject>();
    private List<VisualObject> toUpdate = new List<VisualObject>();
    private int frame;

    public void AddVisualObject(VisualObject vo)
    {
        visualObjects.Add(vo);
    }

    public void RemoveVisualObject(VisualObject vo)
    {
        visualObjects.Remove(vo);
    }

    public void Update()
    {
        frame++;
        if (visualObjects.Count == 0)
        {
            return;
        }
        float deltaTime = Time.deltaTime;
        CameraControl worldCamera = Backbone.instance.worldCamera;
        // A copy, since a finished animation's callbacks may add or remove objects.
        toUpdate.Clear();
        toUpdate.AddRange(visualObjects);
        foreach (VisualObject vo in toUpdate)
        {
            if (vo == null || !vo.gameObject.activeInHierarchy || !vo.IsOnScreen() || vo.GetMeshControllers() == null)
            {
                continue;
            }
            bool zoomedOut = worldCamera.IsZoomedOutLOD(vo.GetRoughSize() * GraphicsOptions.generalDetailLevelFloat);
            if (zoomedOut && frame % LODFrames != 0)
            {
                continue;
            }
            foreach (MeshController mc in vo.GetMeshControllers())
            {
                if (mc != null && !mc.destroyed)
                {
                    mc.SetZoomedOut(zoomedOut);
                    mc.Animate(zoomedOut ? deltaTime * LODFrames : deltaTime);
                }
            }
        }
    }
}
