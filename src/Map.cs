using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

public class MapData : ObjectDataChild {

    private MapSpec spec;

    /// <summary>
    /// N.b. This constructor is used through reflection.
    /// </summary>
    public MapData() : base() {
    }

    /// <inheritdoc/>
    public override void RegisterCallbacks() {
        spec = o.GetSpec().map;
        o.RegisterGet<Coord, float>(this, Events.GetSceneryHeight, GetSceneryHeight);
    }

    /// <summary>
    /// Get all the absolute (world) coordinates of a given tile code on the map.
    /// </summary>
    public HashSet<Coord> GetWorldCoords(char code) {
        // Wraps the single code so the shared array path does the rotation snapping, offsetting by
        // the object's current world position.
        return GetCoords(new [] { code }, o.Get<Coord>(Events.GetPositionCoord));
    }

    /// <summary>
    /// Get all the absolute (world) coordinates plus angle of a given tile code on the map.
    /// </summary>
    public HashSet<CoordAngle> GetWorldCoordsWithAngle(char code) {
        return GetCoordsWithAngle(new[] { code }, o.Get<Coord>(Events.GetPositionCoord));
    }

    public HashSet<Coord> GetCoords(char code, Coord offset = null) {
        return GetCoords(new [] { code }, offset);
    }

    public HashSet<Coord> GetCoords(char[] codes, Coord offset = null) {
        // Lookups are keyed only by 0, 90, 180 and 270, so any other angle is snapped to the
        // nearest multiple of 90 first, e.g. 100 becomes 90 and 140 becomes 180.
        int angle = o.Get<int>(Events.GetAngle);
        if (angle % 90 != 0) {
            angle = Mathf.RoundToInt(angle / 90f) * 90;
        }
        return spec.GetCoords(angle, codes, offset);
    }

    public HashSet<CoordAngle> GetCoordsWithAngle(char[] codes, Coord offset = null) {
        int angle = o.Get<int>(Events.GetAngle);
        if (angle % 90 != 0) {
            angle = Mathf.RoundToInt(angle / 90f) * 90;
        }
        return spec.GetCoordsWithAngle(angle, codes, offset);
    }

    public HashSet<CoordAngle> GetCoordsAdjacentToExcluding(char[] req, char[] exclude, Coord offset = null) {
        int angle = o.Get<int>(Events.GetAngle);
        if (angle % 90 != 0) {
            angle = Mathf.RoundToInt(angle / 90f) * 90;
        }
        return spec.GetCoordsAdjacentToExcluding(angle, req, exclude, offset);
    }

    internal HashSet<CoordAngle> GetViewCoords() {
        return GetAccessibleCoords('v', false);
    }

    internal HashSet<CoordAngle> GetAccessCoords() {
        return GetAccessibleCoords('c', !o.GetWithDefault<bool>(Events.GetIgnoreHeight, false));
    }

    internal HashSet<CoordAngle> GetAccessibleCoords(char code, bool checkHeight = true) {
        // Unlike the other queries the angle is passed unsnapped; the spec takes it modulo 360, so
        // a non-multiple of 90 finds no entries.
        return spec.GetAccessibleCoords(o.model, code, o.Get<int>(Events.GetAngle), o.Get<Coord>(Events.GetPositionCoord), checkHeight, o.Get<int>(Events.GetAccessHeight), o);
    }

    private float GetSceneryHeight(Coord c) {
        // Coordinates are relative to the origin and unrotated, as stored at load time; a missing
        // key falls back to the dictionary's default.
        return spec.sceneryHeightMap[c];
    }

    /// <summary>
    /// Writes the walk heights at their rotated world cells, so it must run with the same angle and
    /// position that ResetHeightMap later sees, or stale heights remain.
    /// </summary>
    internal void UpdateHeightMap() {
        int angle = o.Get<int>(Events.GetAngle);
        Coord pos = o.Get<Coord>(Events.GetPositionCoord);
        Coord worldCoord;
        foreach (KeyValuePair<Coord, int> kv in spec.walkHeightMap) {
            worldCoord = pos + kv.Key.Rotate(angle);
            o.model.SetHeight(worldCoord, kv.Value);
        }
    }

    internal void ResetHeightMap() {
        int angle = o.Get<int>(Events.GetAngle);
        Coord pos = o.Get<Coord>(Events.GetPositionCoord);
        Coord worldCoord;
        // Only cells that had a non-zero walk height are cleared back to 0; other cells of the
        // model are left untouched.
        foreach (Coord c in spec.walkHeightMap.Keys) {
            worldCoord = pos + c.Rotate(angle);
            o.model.SetHeight(worldCoord, 0);
        }
    }
}

/// <summary>
/// N.b. Changing any of these values requires recompilation.
/// </summary>
public class MapSpec : AbstractObjectSpec {

    /// <summary>
    /// The .map equivalent of this object. (east = 0)
    /// </summary>
    public string map;

    /// <summary>
    /// The way these codes are interpreted is partially hardcoded.
    /// </summary>
    public MultiCode[] multiCodes;

    /// <summary>
    /// The character to use as the origin.
    /// </summary>
    public char originChar = 'x';

    /// <summary>
    /// Whenever an origin (origin on the map file) is encountered, it is placed in the map at mapCoords[angle][originChar].
    /// (Thus this dictionary covers all codes on the map.)
    /// </summary>
    [JsonIgnore]
    public AutoDictionary<int, AutoDictionary<char, HashSet<Coord>>> mapCoords;

    /// <summary>
    /// Whenever at an origin (origin on the map file) a certain code is encountered, it is placed in the map at mapCoordAngles[angle][code], with the appropriate angle.
    /// </summary>
    [JsonIgnore]
    public AutoDictionary<int, AutoDictionary<char, HashSet<CoordAngle>>> mapCoordAngles;

    [JsonIgnore]
    public AutoPrimitiveDictionary<Coord, float> sceneryHeightMap;

    [JsonIgnore]
    public Dictionary<Coord, int> walkHeightMap;

    [JsonIgnore]
    public Dictionary<char, MultiCode> multiCodeDic = new Dictionary<char, MultiCode>();

    [JsonIgnore]
    private int minM;

    [JsonIgnore]
    private int minN;

    [JsonIgnore]
    private int maxM;

    private int maxN;

    /// <summary>
    /// Reads the map twice: the first pass only looks for the first 'o' and, once found, restarts
    /// from index 0 so every tile is measured relative to it. Cells before the origin are skipped
    /// in the first pass.
    /// </summary>
    public override void Load(ObjectSpec spec) {
        if (map == null) {
            return;
        }
        if (multiCodes != null) {
            for (int i = 0; i < multiCodes.Length; i++) {
                multiCodeDic[multiCodes[i].code] = multiCodes[i];
            }
        }

        mapCoords = new AutoDictionary<int, AutoDictionary<char, HashSet<Coord>>>();
        mapCoordAngles = new AutoDictionary<int, AutoDictionary<char, HashSet<CoordAngle>>>();
        sceneryHeightMap = new AutoPrimitiveDictionary<Coord, float>();
        walkHeightMap = new Dictionary<Coord, int>();

        // Default scenery height is the bottom of the container, or 0 when there is none.
        float sceneryHeight = spec.container != null ? spec.container.min.y : 0f;

        int originX = 0;
        int originY = 0;
        // True means the origin is still unfound; it stays true through the whole scan when the
        // map has no 'o'.
        bool originSet = true;

        // splits map into characters
        int curX = 0;
        int curY = 0;
        char c;
        Coord pos;
        Coord relPos;
        for (int index = 0; index < map.Length; index++)
        {
            char map_char = map[index];
            // goes to next line if finished, and goes up one level
            switch (map_char)
            {
                case '\n':
                    curX = 0;
                    // Each new line moves one row down, so rows below the origin get negative n.
                    curY -= 1;
                    break;

                // Spaces represent nothing. Similar to tabs, this is just for formatting
                case ' ':
                    curX += 1;
                    break;
                // Tabs represent nothing. This is just for formatting
                case '\t':
                    // Tabs advance no column, unlike spaces.
                    break;

                // Sets origin point if 'o' exists
                case 'o':
                    // Sets the origin if it hasn't been set yet
                    if (originSet)
                    {
                        // Restarts the loop so it copies the rest
                        originX = curX;
                        originY = curY;
                        originSet = false;
                        curX = 0;
                        curY = 0;
                        // Set to -1 so the loop increment starts the second pass at index 0.
                        index = -1;
                        break;
                    }
                    // Adds this block to the mode
                    relPos = new Coord(curX - originX, curY - originY);
                    MultiCode mc;
                    for (int angle = 0; angle < 360; angle += 90)
                    {
                        pos = relPos.Rotate(angle);
                        c = map_char;
                        if (multiCodeDic.ContainsKey(c)) {
                            mc = multiCodeDic[c];
                            for (int i = 0; i < mc.chars.Length; i++) {
                                // A multi-code cell counts as each of its listed chars, and its
                                // angle is turned with the object, e.g. mc.angle 270 at rotation
                                // 180 gives 90.
                                mapCoords[angle][mc.chars[i]].Add(pos);
                                mapCoordAngles[angle][mc.chars[i]].Add(new CoordAngle(pos, (mc.angle + angle) % 360));
                            }
                            // Heights are keyed by the unrotated relPos, so all four angle passes
                            // write the same entry.
                            sceneryHeightMap[relPos] = mc.sceneryHeight;
                            if (mc.walkHeight != 0) {
                                walkHeightMap[relPos] = mc.walkHeight;
                            }
                        } else {
                            mapCoords[angle][originChar].Add(pos);
                            mapCoordAngles[angle][originChar].Add(new CoordAngle(pos, 0));
                        }
                        mapCoords[angle][map_char].Add(pos);
                        mapCoordAngles[angle][map_char].Add(new CoordAngle(pos, 0));
                        // A zero height, whether unset or an explicit 0 from a multi-code, is
                        // replaced by the container default.
                        if (sceneryHeightMap[relPos] == 0f) sceneryHeightMap[relPos] = sceneryHeight;
                    }

                    curX++;
                    break;

                // Default (no special characters)
                default:
                    // Adds this block to the mode
                    if (originSet == false)
                    {
                        relPos = new Coord(curX - originX, curY - originY);
                        for (int angle = 0; angle < 360; angle += 90)
                        {
                            pos = relPos.Rotate(angle);
                            c = map_char;
                            if (multiCodeDic.ContainsKey(c)) {
                                mc = multiCodeDic[c];
                                for (int i = 0; i < mc.chars.Length; i++) {
                                    mapCoords[angle][mc.chars[i]].Add(pos);
                                    mapCoordAngles[angle][mc.chars[i]].Add(new CoordAngle(pos, (mc.angle + angle) % 360));
                                }
                                sceneryHeightMap[relPos] = mc.sceneryHeight;
                                if (mc.walkHeight != 0) {
                                    walkHeightMap[relPos] = mc.walkHeight;
                                }
                            }
                            mapCoords[angle][map_char].Add(pos);
                            mapCoordAngles[angle][map_char].Add(new CoordAngle(pos, 0));
                            if (sceneryHeightMap[relPos] == 0f) sceneryHeightMap[relPos] = sceneryHeight;
                        }
                    }

                    curX++;
                    break;
            }
        }

        // Checks if there was an origin
        if (originSet)
        {
            // Without an origin nothing is recorded, so every coordinate query returns empty sets.
            Debug.LogWarning("Warning: {0}.map does not have an origin.".Insert(spec.id));
        }

        // these only need to happen for the 0 angle version since the others are just rotations of it, where the valid values will be the same
        foreach (HashSet<Coord> hs in mapCoords[0].Values) {
            foreach (Coord coord in hs) {
                // The bounds start at 0, so the origin cell is always inside them even when every
                // tile lies to one side.
                minM = Mathf.Min(minM, coord.m);
                minN = Mathf.Min(minN, coord.n);
                maxM = Mathf.Max(maxM, coord.m);
                maxN = Mathf.Max(maxN, coord.n);
            }
        }
    }

    public override void CreateData(ObjectData o) {
        if (o.map == null) {
            o.map = new MapData();
        }
    }

    public int GetWidth() {
        // Inclusive span, e.g. m from -1 to 2 gives a width of 4.
        return maxM - minM + 1;
    }

    public int GetHeight() {
        return maxN - minN + 1;
    }

    public HashSet<Coord> GetCoords(int angle, char code = 'x', Coord offset = null) {
        return GetCoords(angle, new[] { code }, offset);
    }

    public HashSet<Coord> GetCoords(int angle, char[] codes, Coord offset = null) {
        // The AutoDictionary lookups create empty sets for unknown angles or codes, so an unknown
        // code yields an empty result; codes must hold at least one element.
        HashSet<Coord> coords = new HashSet<Coord>(mapCoords[Utility.Mod(angle, 360)][codes[0]]);
        for (int i = 1; i < codes.Length; i++) {
            coords.UnionWith(mapCoords[Utility.Mod(angle, 360)][codes[i]]);
        }
        if (offset != null) {
            HashSet<Coord> offsetCoords = new HashSet<Coord>();
            foreach (Coord c in coords) {
                offsetCoords.Add(c + offset);
            }
            coords = offsetCoords;
        }
        return coords;
    }

    /// <summary>
    /// Checks if the given tile is on the map.
    /// </summary>
    internal bool HasAtLeastOne(char code) {
        return GetCoords(0, code).Count > 0;
    }

    public HashSet<CoordAngle> GetCoordsWithAngle(int angle, char code, Coord offset = null) {
        return GetCoordsWithAngle(angle, new[] { code }, offset);
    }

    public HashSet<CoordAngle> GetCoordsWithAngle(int angle, char[] codes, Coord offset = null) {
        // Mod keeps negative angles in range, e.g. -90 reads the 270 entry.
        HashSet<CoordAngle> coords = new HashSet<CoordAngle>(mapCoordAngles[Utility.Mod(angle, 360)][codes[0]]);
        for (int i = 1; i < codes.Length; i++) {
            coords.UnionWith(mapCoordAngles[Utility.Mod(angle, 360)][codes[i]]);
        }
        if (offset != null) {
            HashSet<CoordAngle> offsetCoords = new HashSet<CoordAngle>();
            foreach (CoordAngle c in coords) {
                offsetCoords.Add(c.Offset(offset));
            }
            coords = offsetCoords;
        }
        return coords;
    }

    public HashSet<CoordAngle> GetCoordsAdjacentToExcluding(int angle, char[] req, char[] exclude, Coord offset = null) {
        HashSet<Coord> coords = GetCoords(angle, req);
        // Returns null rather than an empty set when none of the required codes is present, so
        // callers must check for null.
        if (coords.Count == 0) return null;
        HashSet<Coord> excl = GetCoords(angle, exclude);
        HashSet<CoordAngle> res = new HashSet<CoordAngle>();
        CoordAngle ca;
        foreach (Coord c in coords) {
            // Checks the four neighbours at 0, 90, 180 and 270; a neighbour is kept even if it is
            // itself one of the required cells, as long as it is not excluded.
            for (int i = 0; i <= 90 * 3; i += 90) {
                ca = c.AdjacentByAngle(i);
                if (!excl.Contains(ca.coord)) {
                    // The offset is applied only after the exclusion test, which is done in
                    // object-relative coordinates.
                    res.Add(offset == null ? ca : new CoordAngle(ca.coord + offset, ca.angle));
                }
            }
        }
        return res;
    }

    internal HashSet<CoordAngle> GetAccessibleCoords(Model m, char code, int angle, Coord offset, bool checkHeight, int accessHeight = 0, ObjectData thisObject = null) {
        HashSet<CoordAngle> res = GetCoordsWithAngle(angle, code, offset);
        // Doubled so it matches the scale of the model's height levels.
        accessHeight *= 2;
        // Iterates over a copy because entries are removed from res inside the loop.
        foreach (CoordAngle ca in new HashSet<CoordAngle>(res)) {
            // remove coords that are not walkable
            if (!m.pathfinding.IsWalkable(ca)) {
                res.Remove(ca);
                continue;
            }
            // remove coords that are immobiles according to the journal
            ObjectData o = m.GetImmobileObjectAtEdge(Utility.GetEdgeCoordAngleFromAccessCoordAngle(ca));
            // The object's own immobile entry at an edge does not block its own access cells.
            if (o != null && o != thisObject) {
                res.Remove(ca);
                continue;
            }
            // remove coords that do not have the correct height
            if (checkHeight && m.GetHeightLevel(ca.coord) != accessHeight) {
                res.Remove(ca);
                continue;
            }
        }
        return res;
    }

    /// <summary>
    /// N.b. Only if all characters that are not spaces nor new-lines are not for example preceded by a space in the first row are these coordinates valid.
    /// </summary>
    internal void RemoveColumnsAt(int[] where) {
        int originX = 0;
        bool originSet = true;

        // splits map into characters
        int curX = 0;
        int curY = 0;
        int whereIndex = 0;
        // Edits map in place; each removal steps currentCount back so the character that shifts
        // into this index is read next.
        for (int currentCount = 0; currentCount < map.Length; currentCount++) {
            char map_char = map[currentCount];
            switch (map_char) {
                // goes to next line if finished, and goes up one level
                case '\n':
                    curX = 0;
                    curY -= 1;
                    // where must be in ascending order, since each row walks it from the start and
                    // only advances on a match.
                    whereIndex = 0;
                    break;

                // Spaces represent nothing. Similar to tabs, this is just for formatting
                case ' ':
                    curX += 1;
                    break;
                // Tabs represent nothing. This is just for formatting
                case '\t':
                    break;

                // Sets origin point if 'o' exists
                case 'o':
                    // Sets the origin if it hasn't been set yet
                    if (originSet) {
                        // Restarts the loop so it copies the rest
                        originX = curX;
                        originSet = false;
                        curX = 0;
                        curY = 0;
                        whereIndex = 0;
                        currentCount = -1;
                    } else {
                        curX += 1;
                    }
                    break;

                // Default (no special characters)
                default:
                    // Removes the symbol if desired
                    if (!originSet && whereIndex < where.Length && curX - originX == where[whereIndex]) {
                        map = map.Remove(currentCount, 1);
                        currentCount--;
                        whereIndex++;
                    }
                    curX += 1;
                    break;
            }
        }
    }

    /// <summary>
    /// N.b. The only way to consistently have a 2 tile thick wall with this algorithm is if there are spaces in the first line on top of it.
    /// </summary>
    internal void RemoveRowsAt(int[] where) {
        int originY = 0;
        bool originSet = true;

        // splits map into characters
        int whereIndex = 0;
        int curX = 0;
        int curY = 0;
        for (int currentCount = 0; currentCount < map.Length; currentCount++) {
            char map_char = map[currentCount];
            switch (map_char) {
                // goes to next line if finished, and goes up one level
                case '\n':
                    // Removes the symbol if desired
                    if (!originSet && whereIndex < where.Length && curY - originY == where[whereIndex]) {
                        map = map.Remove(currentCount, 1);
                        whereIndex++;
                        currentCount--;
                    }
                    curX = 0;
                    curY -= 1;
                    break;

                // Spaces represent nothing. Similar to tabs, this is just for formatting
                case ' ':
                    // Removes the symbol if desired
                    if (!originSet && whereIndex < where.Length && curY - originY == where[whereIndex]) {
                        map = map.Remove(currentCount, 1);
                        currentCount--;
                    }
                    curX += 1;
                    break;
                // Tabs represent nothing. This is just for formatting
                case '\t':
                    break;

                // Sets origin point if 'o' exists
                case 'o':
                    // Sets the origin if it hasn't been set yet
                    if (originSet) {
                        // Restarts the loop so it copies the rest
                        originY = curY;
                        originSet = false;
                        curX = 0;
                        curY = 0;
                        currentCount = -1;
                    } else {
                        curX += 1;
                    }
                    break;

                // Default (no special characters)
                default:
                    // Removes the symbol if desired
                    if (!originSet && whereIndex < where.Length && curY - originY == where[whereIndex]) {
                        map = map.Remove(currentCount, 1);
                        currentCount--;
                    }
                    curX += 1;
                    break;
            }
        }
    }

    internal bool CanBeInaccessible() {
        // True when the unrotated map holds any access ('c') cell.
        return GetCoords(0, 'c').Count > 0;
    }

    /// <summary>
    /// Describes a map character that counts as several codes at once, with its own facing angle
    /// and its heights.
    /// </summary>
    public class MultiCode {
        public char code;
        public char[] chars;
        public int angle;
        public float sceneryHeight;
        public int walkHeight;
    }
}
