/*
 * Draws many VisualObjects as one mesh with shared vertex, UV and normal buffers, plus one
 * triangle buffer per submesh, with one submesh per material. Each geometry of a VO is given a
 * span in every buffer, and the starts are recorded in a GInfo. Freed spans go into BlankLists
 * keyed by exact length and are reused. InitVO or InitTileVO creates the Info, AddVO reserves
 * spans and writes triangles and UVs, and UpdateVO writes transformed vertices and normals when
 * the transform changed. Material switches move only a geometry's triangle span to another
 * submesh, and a submesh whose geometry count falls to zero is taken over by the next new
 * material.
 */
using ZalsaRix.Fbx;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Text.RegularExpressions;
using ZalsaRix;

/** A group of visual objects that are all drawn together using a ManualMesh */
public class VOCollection : ManualMesh {

    /** Geometry information used to set the vertex array geometries of this collection. */
    public class Info{
        public VisualObject vo;
        public IGeometryContainer fbx; // Could be FBXModel or TileFBX
        public ObjectSpec spec;
        public string materialSetId;
        /// <summary>
        /// These hold the transform written by the last UpdateVO, which skips its work when all
        /// three match the current one.
        /// </summary>
        public Vector3 lastOffset;
        public Vector3 lastEulerAngles;
        public Vector3 lastScale;
        /// <summary>
        /// Holds one GInfo per geometry placed in the buffers. RemoveVO empties it.
        /// </summary>
        public List<GInfo> g = new List<GInfo>();

        internal GInfo AddGeometry(GeometryGroup gGroup, int v, int submesh, int t, int uv, int n){
            GInfo gInfo = new GInfo(gGroup, v, t, uv, n, submesh);
            g.Add(gInfo);
            return gInfo;
        }
    }

    /** Dynamic geometry info, containing more information than just the Geometry. */
    public class GInfo{
        /// <summary>
        /// v, t, uv and n are start indices into the vertex buffer, this submesh's triangle buffer,
        /// the UV buffer and the normal buffer. n is -1 when the geometry has no normals.
        /// </summary>
        public int v;
        public int t;
        public int uv;
        public int n;
        /// <summary>
        /// Index into materials and into the triangle buffer that holds this geometry's indices.
        /// SwitchToSubmesh changes it.
        /// </summary>
        public int submesh;
        public GeometryGroup gGroup;

        public GInfo(GeometryGroup gGroup, int v, int t, int uv, int n, int submesh){
            this.v = v;
            this.t = t;
            this.uv = uv;
            this.n = n;
            this.submesh = submesh;
            this.gGroup = gGroup;
        }

        public Geometry geometry{
            get{
                return gGroup.g;
            }
        }
    }

    /// <summary>
    /// Whichever kind of geometry is added first, with normals or without, sets its flag; the other
    /// flag then stays false and is used only to warn about mixing.
    /// </summary>
    public bool hasNormals;
    public bool noNormals;

    internal Dictionary<VisualObject, Info> infoByVO = new Dictionary<VisualObject, Info>();
    /// <summary>
    /// Position i holds the material of submesh i. A slot is overwritten when its submesh is
    /// reused.
    /// </summary>
    internal List<Material> materials = new List<Material>();
    private Dictionary<Material, int> subMeshByMaterial = new Dictionary<Material, int>();
    //Number of geometries that belong to this object. Does not represent the number of vertices, properly
    //accurate since submeshes map to one material and there can be multiple objects per material.
    private AutoPrimitiveDictionary<int, int> geometryCountBySubMesh = new AutoPrimitiveDictionary<int, int>();

    /// <summary>
    /// Triangles need one list per submesh because each submesh has its own triangle buffer.
    /// </summary>
    private BlankList vBlanks = new BlankList();
    private AutoDictionary<int, BlankList> tBlankBySubmesh = new AutoDictionary<int, BlankList>();
    private BlankList uvBlanks = new BlankList();
    private BlankList nBlanks = new BlankList();

    /// <summary>
    /// Keys free spans by exact length, each holding a stack of start indices. A span is reused
    /// only by a geometry of the same length, with the latest freed span used first.
    /// </summary>
    public class BlankList : AutoDictionary<int, Stack<int>>{
        internal void AddBlank(int start, int length){
            this[length].Push(start);
        }

        internal void ClearData(){
            Clear();
        }

        internal int GetBlankWithLength(int length){
            Stack<int> blanks;
            if (TryGetValue(length, out blanks) && blanks.Count > 0)
            {
                return blanks.Pop();
            }
            return -1;
        }
    }

    private const int NoBlank = -1;
    /// <summary>
    /// Filler position written into vertex slots that are newly reserved, freed or hidden.
    /// </summary>
    private static Vector3 OutOfBounds = new Vector3(0.0f, 10000.0f, 0.0f);
    private static int StartingCapacity = 900;

    private void Start(){
        Set32BitIndexBuffer();
    }

    public virtual void SetRendererCastShadows(bool value){
        GetMeshRenderer().shadowCastingMode = value ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off;
    }

    public void InitVO(VisualObject vo, string materialSetId, ObjectSpec spec){
        if (!infoByVO.ContainsKey(vo)){
            // The Info is created only once per VO, but AddVO runs on every call.
            Info voInfo = new Info(){ fbx = spec.fbx.GetFbxModel(), materialSetId = materialSetId, vo = vo, spec = spec };
            infoByVO[vo] = voInfo;
        }
        AddVO(vo);
    }

    public void InitTileVO(VisualObject vo, string materialSetId, ObjectSpec spec){
        FBXSpec.TileFBX fbx = spec.fbx.tileFbx;
        if (!infoByVO.ContainsKey(vo)){
            Info voInfo = new Info(){ fbx = fbx, materialSetId = materialSetId, vo = vo, spec = spec };
            infoByVO[vo] = voInfo;
        }
        AddVO(vo);
    }

    private void AddMesh(GeometryGroup gGroup, Info info, bool updateVertsImmediately, Material materialOverride=null){
        Geometry g = gGroup.g;
        int numVerts = g.vertices.Length;
        int numTriangles = g.triangles.Length;
        int numUVs = g.uv.Length;

        if(materialOverride == null){
            materialOverride = g.materialSetById[info.materialSetId][0];
        }
        int submesh = GetSubmeshForMaterial(materialOverride);

        // The sizes passed to the buffer getters are the geometry's lengths times
        // StartingCapacity. Callers that only need the existing buffer pass 0.
        List<Vector3> vBuf = GetVertexBuffer(g.vertices.Length * StartingCapacity);
        List<int> tBuf = GetTriangleBuffer(numTriangles * StartingCapacity, submesh);
        List<Vector2> uvBuf = GetUVBuffer(numUVs * StartingCapacity);
        // Each span is found separately, so the vertex, triangle and UV starts usually differ.
        // UpdateTriangles shifts the indices by the vertex start to match.
        int startOfVertices = FindSpace(vBuf, OutOfBounds, vBlanks, numVerts);
        int startOfTriangles = FindSpace(tBuf, 0, tBlankBySubmesh[submesh], numTriangles);
        int startOfUvs = FindSpace(uvBuf, Vector2.zero, uvBlanks, numUVs);

        int startOfNormals = -1;
        if (g.normals != null){
            if (noNormals){
                Debug.LogWarning("Warning: Mesh with normal (" + g.name + ") has been added to a VOCollection (" +
                    name + ") that has no normals in it.");
            } else{
                hasNormals = true;
            }
            int numNormals = g.normals.Length;
            List<Vector3> nBuf = GetNormalBuffer(numNormals * StartingCapacity);
            startOfNormals = FindSpace(nBuf, Vector3.zero, nBlanks, numNormals);
        } else if(hasNormals){
            Debug.LogWarning("Warning: Mesh without normals (" + g.name + ") has been added to a VOCollection (" +
                name + ") that has normals in it.");
        } else{
            noNormals = true;
        }
        GInfo gInfo = info.AddGeometry(gGroup, startOfVertices, submesh, startOfTriangles, startOfUvs, startOfNormals);

        UpdateTriangles(gInfo);
        UpdateUVs(gInfo);

        // With false, the new vertex span keeps its filler values until the next UpdateVO draws
        // it.
        if (updateVertsImmediately){
            Transform t = info.vo.transform;
            UpdateVerts(gInfo, t.position, t.eulerAngles, t.localScale);
            UpdateNormals(gInfo, t.eulerAngles);
        }
    }

    /// <summary>
    /// Takes a free span of exactly this length if one exists. Otherwise it appends length copies
    /// of toInsert and returns the old end. Example: 24 vertices with a freed 24-long span at 120
    /// gives 120; with no such span and 480 entries it gives 480.
    /// </summary>
    private int FindSpace<T>(List<T> buf, T toInsert, BlankList blanks, int length){
        int emptySlotStart = blanks.GetBlankWithLength(length);
        if (emptySlotStart == NoBlank){
            emptySlotStart = buf.Count;
            buf.AddMany(toInsert, length);
        }
        return emptySlotStart;
    }

    private int GetSubmeshForMaterial(Material m){
        int submesh;
        if(subMeshByMaterial.TryGetValue(m, out submesh)){
            return submesh;
        }
        // A new material goes at the end unless some submesh's geometry count has dropped to zero
        // or below. That slot is then taken over: its old material mapping is removed and its
        // triangle blanks and triangle buffer are emptied. Example: materials [A, B] with B's
        // count at 0 and new material C gives submesh 1 and materials [A, C].
        submesh = materials.Count;

        foreach(int key in geometryCountBySubMesh.Keys){
            if(geometryCountBySubMesh[key] <= 0){
                submesh = key;
                subMeshByMaterial.Remove(materials[submesh]);
                tBlankBySubmesh[submesh].Clear();
                GetTriangleBuffer(0, submesh).Clear();
                break;
            }
        }

        if(submesh == materials.Count){
            materials.Add(m);
        } else{
            materials[submesh] = m;
        }
        subMeshByMaterial[m] = submesh;

        // Passes the whole material list, in submesh order, after every new mapping.
        SetMaterials(materials.ToArray());
        return submesh;
    }

    public void AddVO(VisualObject vo){
        Info info = this.infoByVO[vo];
        // Geometry for a VO whose spec has selectMesh is placed by SelectMeshes, so nothing is
        // added here.
        if (info.spec.fbx.selectMesh != null){
            return;
        }
        foreach (GeometryGroup g in info.fbx.GetGeometries()){
            AddMesh(g, info, false);
        }
        UpdateMeshWithBuffers();
    }

    internal virtual void RemoveVO(VisualObject vo){
        Info voInfo;
        if (!this.infoByVO.TryGetValue(vo, out voInfo)){
            return;
        }
        foreach (GInfo gInfo in voInfo.g){
            // Vertices and triangles are overwritten with the filler point and index 0, so the
            // freed area draws nothing. UV and normal spans are only marked free.
            BlankAt(GetVertexBuffer(0), OutOfBounds, vBlanks, gInfo.v, gInfo.geometry.vertices.Length, true);
            BlankTs(gInfo, true);
            BlankAt(GetUVBuffer(0), Vector2.zero, uvBlanks, gInfo.uv, gInfo.geometry.uv.Length, false);
            if(gInfo.n != -1){
                BlankAt(GetNormalBuffer(0), Vector3.zero, nBlanks, gInfo.n, gInfo.geometry.normals.Length, false);
            }
        }
        voInfo.g.Clear();
        // Makes the next UpdateVO after geometry is re-added write the vertices even if the VO has
        // not moved.
        voInfo.lastOffset = OutOfBounds;

        UpdateMeshWithBuffers();
    }

    public void HideVO(VisualObject vo){
        Info voInfo = this.infoByVO[vo];
        List<Vector3> vBuf = GetVertexBuffer(0);

        foreach(GInfo gInfo in voInfo.g){
            // Keeps the spans reserved and moves only the vertices to the filler point. Resetting
            // lastOffset makes the next UpdateVO redraw them.
            for(int i = gInfo.v; i < gInfo.v + gInfo.geometry.vertices.Length; i++){
                vBuf[i] = OutOfBounds;
            }
        }

        voInfo.lastOffset = OutOfBounds;
        UpdateMeshWithBuffers();
    }

    /** Blanks out the t buffer area pointed to in the geom info and decrements the
    geometry count for that submesh by one. The geometry count is used to clear out
    unused submeshes so that the index increment ays for memory purposes. */
    private void BlankTs(GInfo gInfo, bool actuallyBlank){
        // Each call here is matched to an earlier UpdateTriangles increment for the same submesh.
        BlankAt(GetTriangleBuffer(0, gInfo.submesh), 0, tBlankBySubmesh[gInfo.submesh], gInfo.t, gInfo.geometry.triangles.Length, actuallyBlank);
        geometryCountBySubMesh[gInfo.submesh]--;
    }

    private void BlankAt<T>(List<T> buf, T value, BlankList blankList, int start, int length, bool actuallyBlank){
        // With false, the span is only recorded as free and its old data stays in place.
        if (actuallyBlank){
            for (int i = start; i < start + length; ++i){
                buf[i] = value;
            }
        }
        blankList.AddBlank(start, length);
    }

    public virtual void UpdateVO(VisualObject vo, bool forceDraw){
        Info voInfo = infoByVO[vo];
        if(voInfo.g.Count == 0){
            return;
        }

        Vector3 offset = vo.transform.position;
        Vector3 scale = vo.transform.localScale;
        Vector3 eulerAngles = vo.transform.eulerAngles;
        // Skips the rewrite when position, scale and Euler angles all equal those stored by the
        // last update, unless forceDraw is set.
        if (!forceDraw && voInfo.lastOffset == offset && voInfo.lastScale == scale 
            && voInfo.lastEulerAngles == eulerAngles){
            return;
        }

        foreach (GInfo gInfo in voInfo.g){
            UpdateVerts(gInfo, offset, eulerAngles, scale);
            UpdateNormals(gInfo, eulerAngles);
        }

        voInfo.lastOffset = offset;
        voInfo.lastScale = scale;
        voInfo.lastEulerAngles = eulerAngles; 

        UpdateMeshWithBuffers();
    }

    internal void AddVOWithInfo(VisualObject vo, Info i, List<Material> materials){
        if (infoByVO.ContainsKey(vo)){
            return;
        }
        // The new Info starts with no geometry. Each source geometry is placed again using the
        // material at its submesh index in the given list, so that list must be indexed like the
        // source's submeshes. Vertices are written at once.
        Info info = new Info(){ vo = vo, spec = i.spec, materialSetId = i.materialSetId, fbx = i.fbx };
        infoByVO[vo] = info;

        foreach(GInfo gInfo in i.g){
            AddMesh(gInfo.gGroup, info, true, materials[gInfo.submesh]);
        }

        UpdateMeshWithBuffers();
    }

    internal void RemoveInfoForVO(VisualObject vo){
        infoByVO.Remove(vo);
        // Removing the last VO's info resets the whole collection.
        if(infoByVO.Count == 0){
            ClearEverything();
        }
    }

    /** Will remove all information about any VisualObject added to this ManualMesh. */
    public virtual void ClearEverything(){
        // Resets every map and blank list so no stale span or submesh index survives; WipeBuffers
        // handles the buffers.
        infoByVO.Clear();

        materials.Clear();
        SetMaterials(new Material[] { });
        subMeshByMaterial.Clear();
        geometryCountBySubMesh.Clear();

        vBlanks.ClearData();
        foreach (BlankList blankList in tBlankBySubmesh.Values) {
            blankList.ClearData();
        }
        tBlankBySubmesh.Clear();
        uvBlanks.ClearData();
        nBlanks.ClearData();

        WipeBuffers();
    }

    // UPDATE INFO --------------------------------------------------------------------

    private void UpdateVerts(GInfo gInfo, Vector3 offset, Vector3 eulerAngles, Vector3 scale){
        Vector3[] newVerts = gInfo.geometry.vertices;
        List<Vector3> buf = GetVertexBuffer(newVerts.Length * StartingCapacity);

        int start = gInfo.v;

        Vector3 trans = gInfo.geometry.translation + gInfo.gGroup.offset;
        Quaternion rot = Quaternion.Euler(0.0f, gInfo.gGroup.angle, 0.0f) * gInfo.geometry.rotation;
        //Skip ahead if you don't have to mess with the rotations
        if (rot == Quaternion.identity && eulerAngles == Vector3.zero){
            for (int i = 0; i < newVerts.Length; i++){
                // With no rotation, a vertex is translated, scaled per axis, then offset. Example:
                // vertex (1,0,0) with zero trans, scale (2,2,2) and offset (5,0,0) gives (7,0,0).
                buf[start + i] = offset + Vector3.Scale(newVerts[i] + trans, scale);
            }
        }
        else{
            Quaternion voRotation = Quaternion.Euler(eulerAngles);
            for (int i = 0; i < newVerts.Length; i++){
                // Rotates by the geometry and group rotation, translates, rotates by the VO's
                // Euler angles, then scales and offsets.
                buf[start + i] = offset + Vector3.Scale(voRotation * (rot * newVerts[i] + trans), scale);
            }
        }
    }

    private void UpdateTriangles(GInfo gInfo){
        int[] newTris = gInfo.geometry.triangles;
        List<int> buf = GetTriangleBuffer(newTris.Length * StartingCapacity, gInfo.submesh);
        for (int i = 0; i < newTris.Length; i++){
            // Shifts indices by the vertex start, so index 2 of a geometry placed at v = 120
            // becomes 122.
            buf[gInfo.t + i] = newTris[i] + gInfo.v;
        }
        // Counts one more geometry in this submesh. BlankTs undoes this.
        geometryCountBySubMesh[gInfo.submesh]++;
    }

    private void UpdateUVs(GInfo gInfo){
        Vector2[] newUvs = gInfo.geometry.uv;
        List<Vector2> buf = GetUVBuffer(newUvs.Length * StartingCapacity);
        for (int i = 0; i < newUvs.Length; i++){
            buf[gInfo.uv + i] = newUvs[i];
        }
    }

    private void UpdateNormals(GInfo gInfo, Vector3 eulerAngles){
        if(gInfo.n == -1){
            return;
        }
        Vector3[] newNormals = gInfo.geometry.normals;
        List<Vector3> buf = GetNormalBuffer(newNormals.Length * StartingCapacity);
        // Normals are copied as they are only when both the VO rotation and the group angle are
        // zero. Otherwise they are turned by the group's yaw and then by the VO's Euler angles.
        if (eulerAngles == Vector3.zero && gInfo.gGroup.angle == 0){
            for (int i = 0; i < newNormals.Length; i++){
                buf[gInfo.n + i] = newNormals[i];
            }
        } else{
            Quaternion voRotation = Quaternion.Euler(0.0f, gInfo.gGroup.angle, 0.0f);
            Quaternion vertRotation = Quaternion.Euler(eulerAngles);
            for (int i = 0; i < newNormals.Length; i++){
                buf[gInfo.n + i] = vertRotation * (voRotation * newNormals[i]);
            }
        }
    }

    internal void SelectMeshes(VisualObject vo, FBXSpec.SelectMesh selectMesh, List<int> parameterNumbers, List<int> randomNumbers, List<int> randomTextureNumbers){
        Info voInfo = infoByVO[vo];
        // Frees whatever geometry was selected before.
        RemoveVO(vo);
        // Builds one regex alternation per parameter: the chosen option or the literal all. A
        // parameter with no number uses its first option, so options ["red", "blue"] give
        // "(?:all|red)".
        string[] meshParams = new string[selectMesh.parameters.Count];
        for(int i = 0; i < selectMesh.parameters.Count; i++){
            if(i >= parameterNumbers.Count){
                meshParams[i] = "(?:all|" + selectMesh.parameters[i][0] + ")";
                continue;
            }
            meshParams[i] = "(?:all|" + selectMesh.parameters[i][Utility.Mod(parameterNumbers[i], selectMesh.parameters[i].Length)] + ")";
        }

        List<GeometryGroup> matches = new List<GeometryGroup>();

        string formatted;
        for(int i = 0; i < selectMesh.meshes.Length; i++){
            // string.Format fills the placeholders with those alternations, so "Body_{0}" becomes
            // "Body_(?:all|red)". Regex.Match is unanchored, so any name containing the text
            // matches.
            formatted = string.Format(selectMesh.meshes[i], meshParams);
            foreach(GeometryGroup gg in voInfo.fbx.GetGeometries()){
                if(Regex.Match(gg.g.name, formatted).Success){
                    matches.Add(gg);
                }
            }
            // A pattern that matches no geometry name adds nothing, because matches.Count is then
            // zero.
            if(matches.Count > 0){
                // Picks one match per pattern, using randomNumbers[i] modulo the match count.
                GeometryGroup g = matches[randomNumbers[i] % matches.Count];
                AddMesh(g, voInfo, true);
            }
            matches.Clear();
        }

        UpdateMeshWithBuffers();
    }

    public virtual void SetDynamicPropertiesIfGeometryNameSatisfies(VisualObject vo, Func<string, bool> satisfies, 
        float hueShift, string mainTexture, string patternTexture, bool desaturated){
        Info voInfo = this.infoByVO[vo];

        foreach(GInfo gInfo in voInfo.g){
            if(satisfies == null || satisfies(gInfo.geometry.name)){
                int submesh;
                // Builds from the first material of the VO's material set rather than the current
                // one, appending ".png" to any texture name. A null satisfies selects every
                // geometry.
                Material baseMat = gInfo.geometry.materialSetById[voInfo.materialSetId][0];
                submesh = GetSubmeshForMaterial(SingletonPrefab<Backbone>.instance.meshStore.GetDynamicMaterial(
                    new DynamicMaterialProps(baseMat, hueShift, mainTexture == null ? null : mainTexture + ".png",
                        patternTexture == null ? null : patternTexture + ".png", desaturated)));

                SwitchToSubmesh(gInfo, submesh);
            }
        }
    }

    internal void SwitchToFadeMaterials(VisualObject vo, HashSet<FadeManager.MaterialValue> fadeMats){
        Info voInfo = infoByVO[vo];

        foreach(GInfo g in voInfo.g){
            int submesh;
            //If we switched material sets, new fade mat will be made from wrong material. Change material set back first.
            Material baseMat = g.geometry.materialSetById[voInfo.materialSetId][0];
            submesh = GetFadeMaterial(baseMat, fadeMats);
            SwitchToSubmesh(g, submesh);
        }
    }

    public virtual void SwitchToDefaultMaterials(VisualObject vo){
        Info voInfo = infoByVO[vo];

        foreach(GInfo g in voInfo.g){
            int submesh;
            Material baseMat = g.geometry.materialSetById[voInfo.materialSetId][0];
            submesh = GetSubmeshForMaterial(baseMat);
            SwitchToSubmesh(g, submesh);
        }
    }

    private int GetFadeMaterial(Material baseMaterial, HashSet<FadeManager.MaterialValue> fadeMats){
        Material m = null;
        foreach(FadeManager.MaterialValue mv in fadeMats){
            // Finds fade materials by the base name plus "-f" in the shared set, so each base
            // material gets one fade copy across calls.
            if(mv.m.name == baseMaterial.name + "-f"){
                m = mv.m;
                break;
            }
        }
        if(m == null){
            m = new Material(SingletonPrefab<Backbone>.instance.resourceManager.materialByName["Fade"]);
            m.SetTexture("_MainTex", baseMaterial.GetTexture("_MainTex"));
            m.name = baseMaterial.name + "-f";
            // Bases whose name contains Transparent keep their own queue; all others are offset by
            // 2726.
            m.renderQueue = (baseMaterial.name.Contains("Transparent") ? 0 : 2726) + baseMaterial.renderQueue;
            fadeMats.Add(new FadeManager.MaterialValue(m, m.color.a));
        }
        return GetSubmeshForMaterial(m);
    }

    private void SwitchToSubmesh(GInfo gInfo, int newSubmesh){
        if(gInfo.submesh == newSubmesh){
            return;
        }
        // Moves only the triangle span. The old span is zeroed and freed, lowering that submesh's
        // count, a span is found in the new submesh's buffer, and the indices are rewritten there.
        BlankTs(gInfo, true);
        gInfo.submesh = newSubmesh;
        gInfo.t = FindSpace(GetTriangleBuffer(0, gInfo.submesh), 0, tBlankBySubmesh[gInfo.submesh], gInfo.geometry.triangles.Length);
        UpdateTriangles(gInfo);
        UpdateMeshWithBuffers();
    }

    internal bool ContainsVisualObject(VisualObject vo){
        return infoByVO.ContainsKey(vo);
    }

}
