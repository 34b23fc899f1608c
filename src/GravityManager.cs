/*
 * Interaction keeps ObjectData listeners in two indexes, one by grid coordinate and one by cell
 * edge, and sends named events to them by calling Do on each. For an edge event the caller gives
 * the old and new coordinates of a move, and GetEdgeFromCoords turns them into one CoordAngle key
 * plus a direction flag that is passed to the listeners. GravityManager holds no state.
 */
using System.Collections.Generic;
using UnityEngine;

public class GravityManager {

    public GravityManager() {
    }

}

/// <summary>
/// Whenever a guest arrives at a new coordinate, or when an equipment is created
/// or destroyed - ObjectData, let their grids self-register - or we might use a global
/// event instance
/// </summary>
public class Interaction {

    /// <summary>
    /// Because these are sets, registering an object twice has no further effect, and removing one
    /// that was never registered does nothing.
    /// </summary>
    AutoDictionary<Coord, HashSet<ObjectData>> grid;
    AutoDictionary<CoordAngle, HashSet<ObjectData>> edge;

    public Interaction() {
        grid = new AutoDictionary<Coord, HashSet<ObjectData>>();
        edge = new AutoDictionary<CoordAngle, HashSet<ObjectData>>();
    }

    public void RegisterListenerAtCoord(Coord c, ObjectData o) {
        grid[c].Add(o);
    }

    public void UnregisterListenerAtCoord(Coord c, ObjectData o) {
        grid[c].Remove(o);
    }

    public void RegisterListenerAtEdge(CoordAngle ca, ObjectData o) {
        edge[ca].Add(o);
    }

    public void UnregisterListenerAtEdge(CoordAngle ca, ObjectData o) {
        edge[ca].Remove(o);
    }

    public void EmitToAllListenersAtCoord(Coord c, string eventName) {
        // A listener's Do must not register or unregister at this same coordinate, because
        // changing a HashSet while it is being enumerated throws.
        foreach (ObjectData o in grid[c]) {
            o.Do(eventName);
        }
    }

    public void EmitToAllListenersAtCoord<T>(Coord c, string eventName, T param) {
        foreach (ObjectData o in grid[c]) {
            o.Do(eventName, param);
        }
    }

    public void EmitToAllListenersAtCoord<T, U>(Coord c, string eventName, T param1, U param2) {
        foreach (ObjectData o in grid[c]) {
            o.Do(eventName, param1, param2);
        }
    }

    internal void EmitToAllListenersAtEdge<T>(Coord oldCoord, Coord currentCoord, string eventName, T param1) {
        bool forward;
        CoordAngle ca = GetEdgeFromCoords(oldCoord, currentCoord, out forward);
        // A step of more than one cell has no edge, so nothing is emitted.
        if (ca != null) {
            foreach (ObjectData o in edge[ca]) {
                o.Do(eventName, param1, forward);
            }
        }
    }

    /// <summary>
    /// Each edge is keyed from one side only, at angle 90 or 0, so steps across it in either
    /// direction can reach the same key, and forward tells which way the step went. A step at angle
    /// 0 anchors the key at a, while a step at angle 180 anchors it at b.
    /// </summary>
    public static CoordAngle GetEdgeFromCoords(Coord a, Coord b, out bool forward) {
        if ((b - a).magnitude != 1) {
            forward = true;
            return null;
        }
        int angle = a.AngleByAdjacent(b);
        CoordAngle edge;
        if (angle == 0) {
            forward = true;
            edge = new CoordAngle(a, 90);
        }
        else if (angle == 90) {
            forward = false;
            edge = new CoordAngle(b, 0);
        }
        else if (angle == 180) {
            forward = false;
            edge = new CoordAngle(b, 90);
        }
        else { // angle = 270
            forward = true;
            edge = new CoordAngle(a, 0);
        }
        return edge;
    }

}
