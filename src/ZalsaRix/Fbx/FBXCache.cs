/*
 * Stores parsed models in a binary cache file and reads them back, so a model whose fbx source has
 * not changed can skip reprocessing. CacheModel writes an 8-byte little-endian timestamp, then a
 * geometry count, then each geometry as a 4-byte length plus payload, then a material count and
 * each material the same way. LoadModelAtPath reads that order back. LoadCachedModelFiles runs as
 * a coroutine in two thread-pool passes: it first pairs cache files with fbx files and checks
 * freshness, then loads the cache files that had no fbx partner. Each record's writer, reader and
 * CalculateLength must change together or the offsets will disagree.
 */
namespace ZalsaRix.Fbx {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using UnityEngine;
    using Mono;


    public class FBXCache {
        /// <summary>
        /// Counted in UTF-16 chars, so each fixed string slot is StringLength * 2 = 128 bytes;
        /// longer strings are cut to fit on write.
        /// </summary>
        public const int StringLength = 64;
        /// <summary>
        /// Used both to build cache file names and, through its length of 5, to strip them back to
        /// a model id.
        /// </summary>
        public const string extension = ".tc3d";

        public FBXCache() {
        }

        /// <summary>
        /// Runs as an iterator that must be stepped to completion; its yields wait on the
        /// thread-pool job sets. It edits its arguments: matched entries leave fbxList and
        /// modelList, loaded models are appended to loadedModels, and stale ids are written to
        /// overwriteMapping. onException is invoked from pool threads, not from the caller's
        /// thread.
        /// </summary>
        internal IEnumerator LoadCachedModelFiles(List<String> modelList,
            List<string> fbxList,
            List<FBXModel> loadedModels,
            Dictionary<string, string> overwriteMapping,
            Action<Exception> onException)
        {
            // Keys come from trimming each cache path and dropping its last extension.Length
            // characters; a later duplicate key replaces the earlier path, so only one cache file
            // per name is considered.
            Dictionary<string, string> modelNameToPath = new Dictionary<string, string>();
            foreach (string path in modelList) {
                string name = path.TrimBeforeFinalSlash().TrimEnd(extension.Length);
                modelNameToPath[name] = path;
            }

            JobSet<FBXModelLoadData> fbxjobSet = new JobSet<FBXModelLoadData>();
            // Iterates a copy of fbxList; the real lists are edited only after all jobs have
            // finished.
            foreach (string fbxPath in new List<string>(fbxList)) {
                var path = fbxPath;
                // This id must equal a key built in the loop above for the pair to be checked; an
                // unmatched fbx path is skipped and stays in fbxList.
                var id = path.TrimBeforeFinalSlash().TrimEnd(4);
                if (!modelNameToPath.ContainsKey(id)) {
                    continue;
                }
                // Each pair is checked in its own job on the thread pool, so anything shared
                // outside the lambda's locals must tolerate concurrent access; overwriteMapping is
                // locked below.
                fbxjobSet.Add(Job<FBXModelLoadData>.Create(() => {
                    string modelPath = modelNameToPath[id];

                    long fbxModifiedTime = new FileInfo(fbxPath).LastWriteTime.ToFileTime();
                    long modelModifiedTime = new FileInfo(modelPath).LastWriteTime.ToFileTime();
                    using (FileStream fs = File.OpenRead(modelPath)) {
                        byte[] tmp = new byte[8];
                        try {
                            // The first 8 bytes of a cache file are the timestamp written by
                            // WriteTimeStamp; after this read the stream sits at the geometry
                            // count.
                            FillByteArrayFromStream(fs, tmp);
                            long modelTimestamp = DataConverter.LittleEndian.GetInt64(tmp, 0);

                            // The cache counts as fresh if its stored stamp equals the fbx's
                            // last-write file time, or if IsWithinXOf matches the two files' write
                            // times with 50000000; file times count 100-nanosecond ticks, so that
                            // value is 5 seconds.
                            if (modelTimestamp == fbxModifiedTime || modelModifiedTime.IsWithinXOf(50000000, fbxModifiedTime)) {
                                // Passing the stamp tells LoadModelAtPath that the header has
                                // already been consumed.
                                FBXModel model = LoadModelAtPath(fs, modelPath, id, modelTimestamp);
                                SingletonPrefab<Backbone>.instance.loadingScreen.AddLoadingTextThreadSafe(SS.Get("loading") + ": " + id);
                                Debug.Log(id + ".tc3d read. Ignoring " + id + ".fbx");
                                return new FBXModelLoadData
                                {
                                    model = model,
                                    result = FBXModelLoadData.Result.success,
                                    fbxPath = path,
                                    modelPath = modelPath,
                                };
                            } else {
                                Debug.Log(id + ".tc3d is old. Need to reprocess " + id + ".fbx");
                                // Jobs run concurrently, so writes to the shared mapping are
                                // serialized on the dictionary itself.
                                lock (overwriteMapping) {
                                    // Cuts the slash, the id and the suffix off the end, leaving
                                    // the folder: 'cache/tree.tc3d' with id 'tree' loses 1 + 4 + 5
                                    // = 10 of its 15 characters, giving 'cache'.
                                    overwriteMapping[id] = modelPath.TrimEnd(id.Length + extension.Length + 1);
                                }
                                return new FBXModelLoadData() { result = FBXModelLoadData.Result.tc3dold, modelPath = modelPath };
                            }
                        } catch (Exception e) {
                            // Runs on a pool thread; the failed cache path is then dropped from
                            // modelList, while its fbx path stays in fbxList.
                            onException(new Exception("Error reading: " + id +  extension, e));
                            return new FBXModelLoadData() { result = FBXModelLoadData.Result.error, modelPath = modelPath };
                        }
                    }
                }));
            }
            fbxjobSet.DoJobsOnThreadPool();
            // Results are handled back in the coroutine only after every job is done, so the list
            // edits below never race with the jobs.
            yield return fbxjobSet.WaitUntilFinished();

            var results = fbxjobSet.GetResults();
            foreach(FBXModelLoadData fbxLoadData in results) {
                switch(fbxLoadData.result) {
                    // A hit removes both paths, so neither the caller's fbx list nor the second
                    // cache pass handles this model again.
                    case FBXModelLoadData.Result.success:
                        loadedModels.Add(fbxLoadData.model);
                        fbxList.Remove(fbxLoadData.fbxPath);
                        modelList.Remove(fbxLoadData.modelPath);
                        break;
                    // Stale or unreadable caches leave the fbx path in fbxList; removing the cache
                    // path keeps the second pass from loading it without a freshness check.
                    case FBXModelLoadData.Result.tc3dold:
                    case FBXModelLoadData.Result.error:
                        modelList.Remove(fbxLoadData.modelPath);
                        break;
                }
            }

            // What remains in modelList now is only cache files with no fbx of a matching id; they
            // are loaded without any freshness check.
            var tcJobSet = new JobSet<FBXModelLoadData>();
            foreach (string modelPath in modelList) {
                var path = modelPath;
                var id = path.TrimBeforeFinalSlash().TrimEnd(extension.Length);
                tcJobSet.Add(Job<FBXModelLoadData>.Create(() => {
                    try {
                        using (FileStream fs = File.OpenRead(modelPath)) {
                            // No stamp is passed, so LoadModelAtPath skips the 8-byte header
                            // itself and the model's timeStamp is -1.
                            FBXModel model = LoadModelAtPath(fs, modelPath, id);
                            SingletonPrefab<Backbone>.instance.loadingScreen.AddLoadingTextThreadSafe(SS.Get("loading") + ": " + id);
                            return new FBXModelLoadData { model = model, result = FBXModelLoadData.Result.success };
                        }
                    } catch (Exception e) {
                        onException(new Exception("Error reading: " + id + extension, e));
                        return new FBXModelLoadData() { result = FBXModelLoadData.Result.error };
                    }
                }));
            }
            tcJobSet.DoJobsOnThreadPool();
            yield return tcJobSet.WaitUntilFinished();

            var tcResults = tcJobSet.GetResults();
            foreach(FBXModelLoadData tcLoadData in tcResults) {
                // Failed loads have already been reported through onException and are left out.
                if (tcLoadData.result == FBXModelLoadData.Result.success) {
                    loadedModels.Add(tcLoadData.model);
                }
            }

            yield break;
        }

        /// <summary>
        /// Accepts a stream either at the start of the file (modelTimestamp -1: the header is read
        /// and discarded) or just after the header. Counts are 2-byte big-endian shorts, and each
        /// geometry and material is parsed from its own length-prefixed block.
        /// </summary>
        private FBXModel LoadModelAtPath(FileStream fs, string modelPath, string id, long modelTimestamp = -1) {
            if (modelTimestamp == -1) {
                byte[] tmp = new byte[8];
                FillByteArrayFromStream(fs, tmp);
            }
            FBXModel m = new FBXModel(id, modelTimestamp);
            short geometryCount = GetShort(fs);
            for (int i = 0; i < geometryCount; i++) {
                Geometry g = ReadGeometry(fs);
                m.geometries.Add(g);
            }
            short materialCount = GetShort(fs);
            for (int i = 0; i < materialCount; i++) {
                MaterialData mat = ReadMaterial(fs);
                m.materialList.Add(mat);
            }
            return m;
        }

        /// <summary>
        /// Reads the 4-byte length and then exactly that many bytes, so parsing works on a private
        /// buffer with its own cursor; a truncated file throws EndOfStreamException from
        /// FillByteArrayFromStream.
        /// </summary>
        private Geometry ReadGeometry(FileStream fs) {
            int length = GetInt(fs);
            byte[] totalGeometryData = new byte[length];
            FillByteArrayFromStream(fs, totalGeometryData);

            int cursor = 0;
            Geometry g = new Geometry();
            // Field order must mirror WriteGeometry step for step; each getter advances cursor by
            // the size the writer used.
            g.name = totalGeometryData.GetStringFixed(ref cursor);
            var verticesCount = totalGeometryData.GetShort(ref cursor);
            var trisCount = totalGeometryData.GetShort(ref cursor);
            bool needsNormals = totalGeometryData.GetBool(ref cursor);
            bool needsMaterialIndices = totalGeometryData.GetBool(ref cursor);
            var animCount = totalGeometryData.GetShort(ref cursor);
            g.translation = totalGeometryData.GetVector3(ref cursor);
            // Rotation is stored as Euler angles in degrees, taken from eulerAngles on write and
            // rebuilt here as a quaternion.
            g.rotation = Quaternion.Euler(totalGeometryData.GetVector3(ref cursor));
            var geometryMatNumberByModelMatNumberCount = totalGeometryData.GetShort(ref cursor);
            for (int i = 0; i < geometryMatNumberByModelMatNumberCount; i++) {
                g.geometryMatNumberByModelMatNumber.Add(totalGeometryData.GetShort(ref cursor));
            }

            // UVs, normals and every animation frame all use the same vertex count; triangles take
            // 3 ints each and material indices one int per triangle.
            g.vertices = totalGeometryData.GetVector3sNew(verticesCount, ref cursor);
            g.uv = totalGeometryData.GetVector2s(verticesCount, ref cursor);
            if (needsNormals) {
                g.normals = totalGeometryData.GetVector3sNew(verticesCount, ref cursor);
            }
            g.triangles = totalGeometryData.GetInts(trisCount * 3, ref cursor);
            if (needsMaterialIndices) {
                g.materialIndex = totalGeometryData.GetInts(trisCount, ref cursor);
            }

            // Each animation is a 128-byte name, a 2-byte frame count, then that many frames of
            // verticesCount positions.
            if (animCount > 0) {
                var animOrderByName = new Dictionary<string, int>();
                var animData = new List<List<Vector3[]>>();
                for (int animCounter = 0; animCounter < animCount; animCounter++) {
                    // The name maps to its position in the file, which is also its index in
                    // animData; a repeated name keeps the later index.
                    animOrderByName[totalGeometryData.GetStringFixed(ref cursor)] = animCounter; ;
                    short animLength = totalGeometryData.GetShort(ref cursor);
                    var animVerticesData = new List<Vector3[]>();
                    for (int animDataCounter = 0; animDataCounter < animLength; animDataCounter++) {
                        animVerticesData.Add(totalGeometryData.GetVector3sNew(verticesCount, ref cursor));
                    }
                    animData.Add(animVerticesData);
                }
                g.animOrderByName = animOrderByName;
                g.SetVertexAnimationsForCache(animData);
            }
            return g;
        }

        /// <summary>
        /// Same length-prefixed pattern as ReadGeometry, with the field order mirroring
        /// WriteMaterial.
        /// </summary>
        private MaterialData ReadMaterial(FileStream fs) {
            int length = GetInt(fs);
            byte[] totalMaterialData = new byte[length];
            FillByteArrayFromStream(fs, totalMaterialData);

            int cursor = 0;
            MaterialData m = new MaterialData();
            m.unshaded = totalMaterialData.GetBool(ref cursor);
            m.color = totalMaterialData.GetColor(ref cursor);
            m.emissive = totalMaterialData.GetColor(ref cursor);
            m.diffuseHasAlpha = totalMaterialData.GetBool(ref cursor);
            var textureCount = totalMaterialData.GetShort(ref cursor);
            m.textureKey = new MaterialData.TextureKey();
            for (var i = 0; i < textureCount; i++) {
                string type = totalMaterialData.GetStringFixed(ref cursor);
                string path = totalMaterialData.GetStringFixed(ref cursor);
                bool transparent = totalMaterialData.GetBool(ref cursor);
                Texture texture = new Texture();
                texture.path = path;
                texture.hasAlpha = transparent;
                // A repeated texture type overwrites the earlier entry.
                m.textureKey.textureByType[type] = texture;
            }
            return m;
        }

        /// <summary>
        /// Writes the model to cachePath/id.tc3d, creating the folder if needed, in the layout
        /// LoadModelAtPath reads back.
        /// </summary>
        internal void CacheModel(FBXModel model, string cachePath) {
            if (!Directory.Exists(cachePath)) {
                Directory.CreateDirectory(cachePath);
            }
            string writePath = cachePath + "/" + model.id + extension;
            Debug.Log("Caching model: " + model.id + ", at: " + writePath);
            try {
                using (FileStream fs = File.OpenWrite(writePath)) {
                    // The stamp goes first; LoadCachedModelFiles later compares it with the fbx's
                    // last-write file time.
                    WriteTimeStamp(fs, model.timeStamp);
                    WriteShort(fs, (short)model.geometries.Count);
                    foreach (Geometry j in model.geometries) {
                        WriteGeometry(fs, j);
                    }
                    WriteShort(fs, (short)model.materialList.Count);
                    foreach (MaterialData j in model.materialList) {
                        WriteMaterial(fs, j);
                    }
                }
            }
            catch (Exception e) {
                // Any failure, including the vertex and triangle limits thrown by WriteGeometry,
                // is logged and swallowed, so the caller carries on and the model simply has no
                // usable cache.
                Debug.LogException(new Exception("Error caching fbx model {0} to disc, carry on but we'll have to read from scratch again next time.".Insert(model.id), e));
            }
        }

        private void WriteTimeStamp(FileStream fs, long timeStamp) {
            byte[] data = DataConverter.LittleEndian.GetBytes(timeStamp);
            // The reader consumes exactly 8 bytes here, which this length check guards.
            if (data.Length != 8) {
                throw new Exception("Error: timestamp did not convert to exactly 8 bytes");
            }
            WriteAllBytesToStream(fs, data);
        }

        /// <summary>
        /// Builds the whole record in one buffer sized by CalculateLength, then writes it with a
        /// single call.
        /// </summary>
        private void WriteGeometry(FileStream fs, Geometry g) {
            var length = CalculateLength(g);
            // The extra 4 bytes hold the length prefix itself, which ReadGeometry reads before the
            // payload and which is not counted in length.
            byte[] data = new byte[length + 4];
            int cursor = 0;
            // Geometry length
            data.AddInt(length, ref cursor);
            data.AddStringFixed(g.name, ref cursor);
            // Counts are stored as shorts, so larger meshes must fail here rather than wrap.
            if (g.vertices.Length > short.MaxValue) {
                throw new Exception("Error: Does not support more than {0} vertices!".Insert(short.MaxValue));
            }
            data.AddShort((short)g.vertices.Length, ref cursor);
            if (g.triangles.Length / 3 > short.MaxValue) {
                throw new Exception("Error: Does not support more than {0} triangles!".Insert(short.MaxValue));
            }
            data.AddShort((short)(g.triangles.Length / 3), ref cursor);
            // These flags tell the reader whether the optional normals and material-index arrays
            // follow.
            bool needsNormals = g.GetNeedsNormals();
            bool needsMaterialIndices = g.materialIndex != null;
            data.AddBool(needsNormals, ref cursor);
            data.AddBool(needsMaterialIndices, ref cursor);
            // Stays 0 when animOrderByName is null, so the reader skips the animation section.
            var animCount = 0;
            if (g.animOrderByName != null) {
                animCount = g.GetVertexAnimationsForCache().Count;
            }
            data.AddShort((short)animCount, ref cursor);
            data.AddVector3(g.translation, ref cursor);
            data.AddVector3(g.rotation.eulerAngles, ref cursor);
            data.AddShort((short)g.geometryMatNumberByModelMatNumber.Count, ref cursor);
            foreach (int num in g.geometryMatNumberByModelMatNumber) {
                data.AddShort((short)num, ref cursor);
            }
            data.AddVector3sNew(g.vertices, ref cursor);
            data.AddVector2s(g.uv, ref cursor);
            if (needsNormals) {
                data.AddVector3sNew(g.normals, ref cursor);
            }
            data.AddInts(g.triangles, ref cursor);
            if (needsMaterialIndices) {
                data.AddInts(g.materialIndex, ref cursor);
            }

            if (g.animOrderByName != null) {
                // Names are sorted by their stored index so that name i is written beside
                // animation i; this relies on animOrderByName values matching positions in
                // GetVertexAnimationsForCache.
                var animNamesInOrder = g.animOrderByName.Keys.OrderBy(a => g.animOrderByName[a]).ToList();
                var animsData = g.GetVertexAnimationsForCache();
                for (int animIndex = 0; animIndex < animCount; animIndex++) {
                    var animData = animsData[animIndex];
                    data.AddStringFixed(animNamesInOrder[animIndex], ref cursor);
                    data.AddShort((short)animData.Count, ref cursor);
                    foreach (var vertices in animData) {
                        data.AddVector3sNew(vertices, ref cursor);
                    }
                }
            }
            WriteAllBytesToStream(fs, data);
        }

        /// <summary>
        /// Same single-buffer pattern as WriteGeometry; textures go out in dictionary order, which
        /// the reader does not depend on because it keys them by type.
        /// </summary>
        private void WriteMaterial(FileStream fs, MaterialData m) {
            var length = CalculateLength(m);
            byte[] data = new byte[length + 4];
            int cursor = 0;
            // Material length
            data.AddInt(length, ref cursor);
            data.AddBool(m.unshaded, ref cursor);
            data.AddColor(m.color, ref cursor);
            data.AddColor(m.emissive, ref cursor);
            data.AddBool(m.diffuseHasAlpha, ref cursor);
            data.AddShort((short)m.textureKey.textureByType.Count, ref cursor);
            foreach (var pair in m.textureKey.textureByType) {
                data.AddStringFixed(pair.Key, ref cursor);
                var texture = pair.Value;
                data.AddStringFixed(texture.path, ref cursor);
                data.AddBool(texture.hasAlpha, ref cursor);
            }
            WriteAllBytesToStream(fs, data);
        }

        /// <summary>
        /// Must equal the bytes WriteGeometry writes after its length prefix. Example: 100
        /// vertices, 50 triangles, normals, no material indices, no animations and two material
        /// numbers give 166 fixed bytes + 1200 + 800 + 1200 + 600 = 3966, so the buffer is 3970.
        /// </summary>
        private int CalculateLength(Geometry g) {
            int length = 0;
            length += (StringLength * 2); // name 128
            length += 2; // verticesCount
            length += 2; // trisCount
            length += 1; // needsNormals
            length += 1; // needsMaterialIndices
            length += 2; // animCount
            length += (3 * 4); // Translation
            length += (3 * 4); // Rotation
            length += 2; // geometryMatNumberByModelMatNumberCount
            length += g.geometryMatNumberByModelMatNumber.Count * 2; // data
            int vectorCount = g.vertices.Length;
            int tris = g.triangles.Length / 3;
            length += 4 * 3 * vectorCount; // 12/vector *# vertices
            length += 4 * 2 * vectorCount; // 8/vector *# vertices
            if (g.GetNeedsNormals()) {
                length += 4 * 3 * vectorCount; // 12/vector *# vertices    
            }
            length += 4 * tris * 3; // 4/int *# tris *3 (tris)
            if (g.materialIndex != null) {
                length += 4 * tris; // 1 per poly
            }

            if (g.animOrderByName != null) {
                var animData = g.GetVertexAnimationsForCache();
                foreach (var d in animData) {
                    length += StringLength * 2; // name 128
                    // How many vertex animations there are
                    length += 2; // vertexAnimations count
                    // Each frame holds one 12-byte position per vertex.
                    length += 3 * 4 * vectorCount * d.Count;
                }
            }
            return length;
        }

        /// <summary>
        /// The fixed part is 36 bytes and each texture adds 257, so one texture gives 293 and
        /// WriteMaterial allocates 297.
        /// </summary>
        private int CalculateLength(MaterialData m) {
            int length = 0;
            length += 1; // unshaded bool
            length += 4 * 4; // Color
            length += 4 * 4; // Color emissive
            length += 1; // diffuse has alpha
            length += 2; // textureCount
            int textureCount = m.textureKey.textureByType.Count;
            length += (StringLength * 2) * textureCount; // type 128
            length += (StringLength * 2) * textureCount; // path 128
            length += 1 * textureCount; // hasAlpha 1
            return length;
        }

        /// <summary>
        /// Uses the big-endian extension GetShort, so the top-level counts match the layout
        /// WriteShort produces with AddShort.
        /// </summary>
        static private short GetShort(Stream stream) {
            byte[] data = new byte[2];
            FillByteArrayFromStream(stream, data);
            int tmp = 0;
            return data.GetShort(ref tmp);
        }

        /// <summary>
        /// Little-endian, matching the length prefixes written with AddInt.
        /// </summary>
        static private int GetInt(Stream stream) {
            byte[] data = new byte[4];
            FillByteArrayFromStream(stream, data);
            int tmp = 0;
            return data.GetInt(ref tmp);
        }
        
        /// <summary>
        /// Stream.Read may return fewer bytes than asked, so this loops until the array is full; a
        /// return of 0 means the file ended early and throws.
        /// </summary>
        static private void FillByteArrayFromStream(Stream stream, byte[] data) {
            int offset = 0;
            int remaining = data.Length;

            while (remaining > 0) {
                int read = stream.Read(data, offset, remaining);
                if (read <= 0) {
                    throw new EndOfStreamException("End of stream reached with {0} bytes left to read".Insert(remaining));
                }
                remaining -= read;
                offset += read;
            }
        }

        static void WriteAllBytesToStream(Stream stream, byte[] data) {
            stream.Write(data, 0, data.Length);
        }

        static private void WriteShort(Stream stream, short s) {
            byte[] data = new byte[2];
            int tmp = 0;
            data.AddShort(s, ref tmp);
            if (data.Length != 2) {
                throw new Exception("Error: short did not convert to exactly 2 bytes");
            }
            WriteAllBytesToStream(stream, data);
        }
    }
}
