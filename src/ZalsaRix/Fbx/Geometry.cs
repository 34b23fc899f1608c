using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ZalsaRix.Fbx {

	public class Geometry {

		public const string GEOMETRY_TO_MODEL =
			";Geometry::.*\n" +
			".*C: \"OO\",(\\d*),(\\d*)";

		public const string VERTICES_REGEX = "Geometry: (\\d*)[\\s\\S]*?Vertices:.*{[^}]*a:([^}]*)";

		public const string INDICES_REGEX = "PolygonVertexIndex:.*{[^}]*a:([^}]*)";

		public const string NORMALS_REGEX =
			"LayerElementNormal.*{" +
			"[\\s\\S]*?" +
			"MappingInformationType: \"(.*)\"" +
			"[\\s\\S]*?" +
			"Normals:.*{" +
			"[^}]*a:([^}]*)";

		public const string UV_REGEX = "[^t]UV:.*{[^}]*a:([^}]*)";

		public const string UV_INDEX_REGEX =
			"UVIndex:.*{" +
			"[^}]*a:([^}]*)}" +
			"\\s*}\\s*" +
			"Layer(?:ElementMaterial:" +
			"[\\s\\S]*?" +
			"MappingInformationType: \"([^\"]*)\"" +
			"[\\s\\S]*?" +
			"Materials.*{" +
			"[^}]*" +
			"a:([^}]*)})?";

		public const float FrameLength = 0.0333f;
		public const string Standard = "Standard";
		public const string UI = "UI";
		public const string UIMaskable = "UIMaskable";
		static string[] GeometrySetIds = new string[] { Standard, UI, UIMaskable };

		private Deformer deformer;

		public string name;
		public Vector3 translation;
		public Quaternion rotation = Quaternion.identity;
		public long id;
		public string cacheId;
		public string timeStamp;
		public Vector3[] vertices;
		public Vector2[] uv;
		public Vector3[] normals;
		public int[] triangles;

		public Dictionary<string, Material[]> materialSetById = new Dictionary<string, Material[]>();
		public List<int> geometryMatNumberByModelMatNumber = new List<int>();

		public int[] materialIndex;

		private bool containsVerticesOccupyingSamePosition;
		public bool castsShadows = true;
		public bool receivesShadows = true;

		/// <summary>
		/// MUST BE IN CONTRAST TO HOW UNITY IS LISTING A GEOMETRY'S VERTICES
		/// </summary>
		private AutoDictionary<int, List<int>> indexConverter = new AutoDictionary<int, List<int>>();

		public Dictionary<string, int> animOrderByName;

		private List<List<Vector3[]>> vertexAnimations;

		public Geometry() { }

		/// <summary>
		/// ALL FOLLOWING ARRAYS (OTHER THAN uvFloats) ARE DIVIDED BY THREE
		/// Thus an array { 1, 2, 4, 5 } would denote two vertices
		/// (i.e. two vertices of three coordinates each)
		/// </summary>
		/// <param name="vertexFloats">The coordinates of the vertices, accessed via indices_</param>
		/// <param name="uvFloats">The coordinates of the vertices, accessed via indices_ compared with uv_index_</param>
		/// <param name="indices">
		/// I need to deal with situations where the below are true
		/// I'll have to create 2 vertices for the shared one below, one for each normal
		/// </param>
		/// <param name="uvIndex">indices mapping to uvFloats</param>
		/// <param name="normalFloats">indices mapping to normalFloats. Matches to indices, above, currently</param>
		/// <param name="matIndex">
		/// indices mapping to materials. This is different in various ways
		/// Firstly, it may not exist
		/// Secondly, if it IS treated as a set of indices, it will have a specific value
		/// called Direct that maps straight to indices array outright
		/// </param>
		public Geometry(float[] vertexFloats, float[] uvFloats, int[] oldTriangles, int[] uvIndex, float[] normalFloats,
			string normalMappingMode, int[] matIndex, long id, bool flipZ, string cacheId, string timeStamp, bool needsNormals, string materialMappingInformationType) {
			//This will be redundant for binary caches but will be necessary for cached text files
			this.id = id;
			this.cacheId = cacheId + id;
			this.timeStamp = timeStamp;

			// Convert vertex array from individual floats to Unity Vec3

			if ((vertexFloats.Length / 3) * 3 != vertexFloats.Length) {
				throw new Exception("Error: array of vertex coordinates not divisible by 3.");
			}

			Vector3[] floatVertices = new Vector3[vertexFloats.Length / 3];
			for (int i = 0; i < floatVertices.Length; i++) {
				// Positions are scaled by 0.01, so 100 file units become 1 Unity unit, and z is
				// negated when flipZ is set.
				floatVertices[i] = new Vector3(vertexFloats[i * 3], vertexFloats[i * 3 + 1], vertexFloats[i * 3 + 2] * (flipZ ? -1 : 1)) * FBXModel.ScaleFactor;
			}

			// Convert uv array from individual floats to Unity Vec2
			if ((uvFloats.Length / 2) * 2 != uvFloats.Length) {
				throw new Exception("Error: array of uv coordinates not divisible by 2.");
			}

			int nUvs = uvFloats.Length / 2;
			Vector2[] floatUVs = new Vector2[nUvs];
			for (int i = 0; i < floatUVs.Length; i++) {
				floatUVs[i] = new Vector2(uvFloats[i * 2], uvFloats[i * 2 + 1]);
			}

			// Check vertex and normal arrays are consistent.
			if ((normalFloats.Length / 3) * 3 != normalFloats.Length) {
				throw new Exception("Error: array of normal vectors not divisible by 3.");
			}

			// Determine for each axis whether normals are per vertex or per mesh.
			// For each angle (thus need whether normal per vertex or per vertice)
			if (normalMappingMode == "ByPolygonVertex") {
				// ByPolygonVertex carries one normal per polygon corner, so 6 corners need 18
				// floats.
				if (normalFloats.Length / 3 != oldTriangles.Length) {
					throw new Exception("Error: length of Normals array (divided by 3) not equal to length of PolygonVertexIndex array.");
				}
			} else if (normalMappingMode == "ByVertice") {
				if (normalFloats.Length != vertexFloats.Length) {
					throw new Exception("Error: length of Normals array not equal to length of Vertices array.");
				}
			} else {
				throw new Exception("Error: MappingInformationType for Normal array not recognised: \"" + normalMappingMode + "\"");
			}

			// Create arrays Unity can process from FBX output:
			// Unity not allow non-contiguous polygons in geometry

			// Convert normal array from individual floats to Unity Vec3

			Vector3[] floatNormals = new Vector3[normalFloats.Length / 3];
			for (int i = 0; i < floatNormals.Length; i++) {
				// Normals are negated on z like positions but are not scaled, which keeps them
				// unit length.
				floatNormals[i] = new Vector3(normalFloats[i * 3], normalFloats[i * 3 + 1], normalFloats[i * 3 + 2] * (flipZ ? -1 : 1));
			}

			// Create arrays for manipulation by Unity

			// For each triangle in FBX file
			for (int i = 0; i < oldTriangles.Length; i++) {
				// A negative index marks the last corner of a polygon and stores the bitwise
				// complement, so -3 means vertex 2.
				if (oldTriangles[i] < 0) {
					oldTriangles[i] = ~oldTriangles[i];
					// Every polygon end must fall on a corner count that is a multiple of 3, so
					// any polygon that is not a triangle is rejected.
					if ((i + 1) % 3 != 0) {
						throw new Exception("Error: mesh not triangulated. Model: " + cacheId + ", Geometry ID: " + id);
					}
				}
			}

			if (matIndex != null) {
				if (materialMappingInformationType == "AllSame") {
					// With AllSame, the single material number is copied to every triangle, and a
					// -1 or a list longer than one drops per-triangle materials.
					materialIndex = new int[oldTriangles.Length / 3];
					if (matIndex.Length != 1 || matIndex[0] == -1) {
						this.materialIndex = null;
					} else {
						for (int i = 0; i < materialIndex.Length; i++) {
							materialIndex[i] = matIndex[0];
						}
					}
				} else {
					// Otherwise there must be exactly one material entry per triangle.
					if (matIndex.Length * 3 != oldTriangles.Length) {
						throw new Exception("Error: length of materials array (multiplied by 3) not equal to length of PolygonVertexIndex array.");
					}
					materialIndex = matIndex;
					for (int i = 0; i < materialIndex.Length; i++) {
						// A single -1 anywhere discards the whole per-triangle material list,
						// which makes UpdateUVs and Finish treat the geometry as having no
						// material index.
						if (materialIndex[i] == -1) {
							materialIndex = null;
							break;
						}
					}
				}
			}

			if (oldTriangles.Length != uvIndex.Length) {
				throw new System.Exception("Error: length of PolygonVertexIndex array not equal to length of UVIndex array.");
			}

			//As we proceed through the old triangle list, we track each index by its original number and also we add
	        //to triangle lookup dictionary "IndexByOriginalIndex" to address the repeat vertices as needed.
	        List<VertexData> finalVertices = new List<VertexData>();
	        List<int> triangleIndexes = new List<int>();
	        Dictionary<int, List<int>> indexByOriginalIndex = new Dictionary<int, List<int>>();

			// Triangles define _shared_ vertices (between neighbouring polygons)
			for (int i = 0; i < oldTriangles.Length; i++) {
				int oldIndex = oldTriangles[i];
				Vector3 pos = floatVertices[oldIndex];

				Vector3 normal;
				if (normalMappingMode == "ByPolygonVertex") {
					normal = floatNormals[i];
				} else {
					normal = floatNormals[oldIndex];
				}

				Vector2 uv = floatUVs[uvIndex[i]];

				// Each file vertex is split into as many Unity vertices as it has distinct uv and
				// normal pairs, because Unity stores one uv and one normal per vertex.
				if (!indexByOriginalIndex.ContainsKey(oldIndex)) {
					finalVertices.Add(new VertexData(pos, uv, normal));
					int newIndex = finalVertices.Count - 1;
					triangleIndexes.Add(newIndex);
					indexByOriginalIndex[oldIndex] = new List<int> { newIndex };
					// Records every Unity vertex made from a file vertex, so that a deformer can
					// later rewrite its file-based vertex indexes.
					indexConverter[oldIndex].Add(newIndex);
				} else {
					List<int> siblingIndexes = indexByOriginalIndex[oldIndex];
					bool foundMatch = false;

					foreach (var siblingIndex in siblingIndexes) {
						// HasSameData may average the stored normal with this one, so shared
						// vertices end up with a blended normal.
						if (finalVertices[siblingIndex].HasSameData(uv, normal, needsNormals)) {
							triangleIndexes.Add(siblingIndex);
							foundMatch = true;
							break;
						}
					}
					if (!foundMatch) {
						finalVertices.Add(new VertexData(pos, uv, normal));
						int newIndex = finalVertices.Count - 1;
						triangleIndexes.Add(newIndex);
						// From here on, at least one file vertex is duplicated at the same
						// position.
						containsVerticesOccupyingSamePosition = true;
						indexConverter[oldIndex].Add(newIndex);
					}
				}
			}

	        // FBX uses right-handed coordinate system. Unity uses left. Therefore, mesh must also be flipped.

	        vertices = new Vector3[finalVertices.Count];
	        uv = new Vector2[finalVertices.Count];
	        normals = new Vector3[finalVertices.Count];
	        for (int i = 0; i < finalVertices.Count; i++) {
	            VertexData vertexData = finalVertices[i];
	            vertices[i] = vertexData.pos;
	            uv[i] = vertexData.uv;
	            normals[i] = vertexData.normal;
	        }

	        // Each polygon then defined by indices of the shared vertex array

	        if (flipZ) {
	            triangles = new int[triangleIndexes.Count];
	            for (int i = 0; i < triangles.Length; i += 3) {
	                triangles[i] = triangleIndexes[i + 2];
	                triangles[i + 1] = triangleIndexes[i + 1];
	                triangles[i + 2] = triangleIndexes[i];
	            }
	        } else {
	            triangles = triangleIndexes.ToArray();
	        }

	        // Normals are still needed while matching vertices above and are only dropped after
	        // that.
	        if (!needsNormals) {
	            normals = null;
	        }

		}

		public static string GetCachePath(string cacheId) {
			return Backbone.GAME_DATA_PATH + "Models/cache/" + cacheId;
		}

		public List<List<Vector3[]>> GetVertexAnimationsForCache() {
			return vertexAnimations;
		}

		public void SetVertexAnimationsForCache(List<List<Vector3[]>> animations) {
			this.vertexAnimations = animations;
		}

		internal void AssignModelData(ModelData modelData) {
			name = modelData.name;
			translation = modelData.translation;
			rotation = modelData.rotation;
		}

		internal void AddMaterial(int matNumber) {
			geometryMatNumberByModelMatNumber.Add(matNumber);
		}

		internal bool GetNeedsNormals() {
			return normals != null;
		}

		/// <summary>
		/// Why in the geometry and not in the transformation to mesh?
		/// Because we need slice coordinates defined when we cache the geometry
		/// </summary>
		public void UpdateUVs(int materialNumber, TextureData td) {
			if (materialIndex == null) {
				return;
			}

			HashSet<int> alreadyUpdated = new HashSet<int>();
			// materialIndex holds one entry per triangle, so triangle t uses triangles[t*3]
			// through triangles[t*3+2].
			for (int t = 0; t < materialIndex.Length; t++) {
				if (materialIndex[t] == materialNumber) {
					// The set stops a vertex shared by several triangles from being remapped
					// twice; a uv of (0.5, 0.5) in a rect at (0.25, 0) of size 0.5 becomes (0.5,
					// 0.25).
					UpdateUVInPlace(triangles[t * 3], td.rect, alreadyUpdated);
					UpdateUVInPlace(triangles[t * 3 + 1], td.rect, alreadyUpdated);
					UpdateUVInPlace(triangles[t * 3 + 2], td.rect, alreadyUpdated);
				}
			}
		}

		private void UpdateUVInPlace(int i, Rect rect, HashSet<int> alreadyUpdated) {
			if (!alreadyUpdated.Contains(i)) {
				// Maps a 0..1 uv into the atlas rect: x times width plus x offset, y times height
				// plus y offset.
				uv[i] = new Vector2(uv[i].x * rect.width + rect.x, uv[i].y * rect.height + rect.y);
				alreadyUpdated.Add(i);
			}
		}

		internal void AssignMaterial(string id, Material material, int materialNumber) {
			int index = -1;
			// The last matching slot wins when a model material number appears more than once.
			for (int i = 0; i < geometryMatNumberByModelMatNumber.Count; i++) {
				if (geometryMatNumberByModelMatNumber[i] == materialNumber) {
					index = i;
				}
			}
			if (index == -1) {
				return;
			}

			Material[] materialSet;
			if (!materialSetById.TryGetValue(id, out materialSet)) {
				// Each set has one slot per geometry material, and slots with no assigned material
				// stay null.
				materialSetById[id] = new Material[geometryMatNumberByModelMatNumber.Count];
			}
			materialSetById[id][index] = material;
		}

		internal void Finish() {
			if (this.materialIndex == null) {
				// Named surfaces without per-triangle materials get fixed shared materials; the UI
				// set reuses the Standard array, not a copy.
				if (name == FBXModel.WaterSurface) {
					materialSetById[Standard] = new Material[] { Backbone.instance.resourceManager.materialByName["WaterTransparentWobble"] };
					materialSetById[UI] = materialSetById[Standard];
					materialSetById[UIMaskable] = new Material[] { Backbone.instance.resourceManager.materialByName["WaterTransparentWobbleMaskable"] };
					receivesShadows = false;
					castsShadows = false;
				} else if (name == FBXModel.SandSurface) {
					materialSetById[Standard] = new Material[] { Backbone.instance.resourceManager.materialByName["Sand"] };
					materialSetById[UI] = materialSetById[Standard];
					materialSetById[UIMaskable] = new Material[] { Backbone.instance.resourceManager.materialByName["SandMaskable"] };
					receivesShadows = true;
					castsShadows = false;
				} else if (name == FBXModel.SandEdge) {
					materialSetById[Standard] = new Material[] { Backbone.instance.resourceManager.materialByName["SandEdge"] };
					materialSetById[UI] = materialSetById[Standard];
					materialSetById[UIMaskable] = new Material[] { Backbone.instance.resourceManager.materialByName["SandEdgeMaskable"] };
					receivesShadows = false;
					castsShadows = false;
				}
			}

			foreach (var s in GeometrySetIds) {
				if (!materialSetById.ContainsKey(s)) {
					materialSetById[s] = null;
				} else if (materialSetById[s].Length == 1 && materialSetById[s][0].name.Contains("Transparent")) {
					receivesShadows = false;
					castsShadows = false;
				}
			}
		}

		internal void AddDeformer(Deformer deformer) {
			if (this.deformer != null) {
				Debug.LogError("Error: Multiple deformers assigned to the same geometry: " + id);
			}
			this.deformer = deformer;
			// indexConverter is released after this, so a second deformer would receive null.
			deformer.UpdateVertexIndexes(indexConverter);
			this.indexConverter = null;
		}

		private class VertexData {
			public Vector3 pos;
			public Vector2 uv;
			public Vector3 normal;

			public VertexData(Vector3 pos, Vector2 uv, Vector3 normals) {
				this.pos = pos;
				this.uv = uv;
				this.normal = normals;
			}

			internal bool HasSameData(Vector2 uv, Vector3 normal, bool needsNormals) {
				if (this.uv != uv) {
					return false;
				}
				if (!needsNormals) {
					return true;
				}
				if (this.normal.NormalsRoughlyEqual(normal)) {
					// Matching normals are merged into their halfway direction, so the stored
					// normal depends on the order in which corners are visited.
					this.normal = (Quaternion.Slerp(
						Quaternion.LookRotation(this.normal),
						Quaternion.LookRotation(normal),
						0.5f) * Vector3.forward).normalized;
					return true;
				}
				return false;
			}

		}

		internal void CacheAnimations(Dictionary<string, int> animOrderByName, Dictionary<string, int> animationLengths) {
			if (deformer != null) {
				this.animOrderByName = animOrderByName;
				deformer.CacheBindPositionAndRotations();
				var animationLengthsInFrames = deformer.GetAnimations();
				if (animationLengthsInFrames.Count == 0) {
					// A deformer with no animations is dropped, so GetVerticesForAnimationAndTime
					// returns the bind vertices.
					Debug.LogWarning("FBX model {0}, geometry {1} has a deformer but no animations. Setting deformer and animOrderByName to null.".Insert(cacheId, name));
					deformer = null;
					this.animOrderByName = null;
					return;
				}
				if (animationLengths != null) {
					foreach (string animation in animationLengths.Keys) {
						// Explicit lengths override the lengths computed from curves, and names
						// not seen in the curves are added.
						animationLengthsInFrames[animation] = animationLengths[animation];
					}
				}
				var animationNames = new List<string>(animationLengthsInFrames.Keys);
				// Names are sorted by their order in the file, names without a stack last, and
				// each is then looked up by its place in vertexAnimations.
				animationNames = animationNames.OrderBy(s => animOrderByName.TryGetValue(s, out int order) ? order : int.MaxValue).ToList();
				this.animOrderByName = new Dictionary<string, int>();
				for (int i = 0; i < animationNames.Count; i++) {
					this.animOrderByName[animationNames[i]] = i;
				}
				vertexAnimations = new List<List<Vector3[]>>();
				for (int i = 0; i < animationNames.Count; i++) {
					string animationName = animationNames[i];
					List<Vector3[]> vertsByFrame = new List<Vector3[]>();
					if (animationLengthsInFrames[animationName] > 0) {
						for (int frame = 0; frame < animationLengthsInFrames[animationName]; frame++) {
							// Every frame is baked in full up front, so memory grows with vertex
							// count times total frames.
							vertsByFrame.Add(CalculateVerticesForAnimationAndFrame(animationName, frame));
						}
					}
					vertexAnimations.Add(vertsByFrame);
				}
				// The deformer is released after baking, so GetJointPositionsForAnimationAndTime
				// cannot be used once animations are cached.
				this.deformer = null;
			}
		}

		private AutoDictionary<string, Dictionary<int, Vector3[]>> ConvertFromSerialized(AutoDictionary<string, Dictionary<int, SerializableVector3[]>> oldDict) {
			var newDict = new AutoDictionary<string, Dictionary<int, Vector3[]>>();
			foreach (string s in oldDict.Keys) {
				foreach (int frame in oldDict[s].Keys) {
					SerializableVector3[] v3s = oldDict[s][frame];
					Vector3[] finalVs = new Vector3[v3s.Length];
					newDict[s][frame] = finalVs;
					for (int i = 0; i < finalVs.Length; i++) {
						finalVs[i] = v3s[i];
					}
				}
			}
			return newDict;
		}

		private Vector3[] CalculateVerticesForAnimationAndFrame(string currentAnimation, int frame) {
			Quaternion inverseRotation = Quaternion.Inverse(rotation);
			return deformer.TransformVerticesBasedOnAnimation(vertices, currentAnimation, frame, rotation, inverseRotation, translation);
		}

		internal Vector3[] GetVerticesForAnimationAndTime(string currentAnimation, float animationTime) {
			if (currentAnimation == null || vertexAnimations == null) {
				// It's OK for this to be called if a geometry has no animations or in the bind state.
				return vertices;
			}
			if (animationTime < 0) {
				throw new Exception("Animation time is negative: {0} on geometry {1}".Insert(currentAnimation, name));
			}

			// Time is turned into a frame at 0.0333 s per frame, so 1 s is frame 30, and the
			// modulo loops the animation.
			int frame = (int) (animationTime / FrameLength);
			List<Vector3[]> vertsByFrame;
			try {
				vertsByFrame = vertexAnimations[animOrderByName[currentAnimation]];
			} catch (KeyNotFoundException) {
				throw new Exception("Could not find animation name: {0} on geometry {1}".Insert(currentAnimation, name));
			}
			if (vertsByFrame.Count == 0) {
				throw new Exception("vertsByFrame.Count is zero for: {0} on geometry {1}".Insert(currentAnimation, name));
			}
			Vector3[] newVertices = vertsByFrame[frame % vertsByFrame.Count];
			return newVertices;
		}

		public float GetAnimationLength(string animation, float animationSpeed) {
			// For example, 60 frames at speed 2 gives 60 * 0.0333 / 2, which is about 1 s.
			return GetAnimationLengthInFrames(animation) * FrameLength / animationSpeed;
		}

		public int GetAnimationLengthInFrames(string animation) {
			try {
				return vertexAnimations[animOrderByName[animation]].Count;
			} catch (Exception) {
				Debug.LogException(new Exception("Error: animation does not exist, {0} for geometry {1}".Insert(animation, name)));
				// A missing animation counts as 1 frame so that callers which divide by the length
				// still get a value.
				return 1;
			}
		}

		public class AnimationAndLength {
			public string name;
			public int length;

			public AnimationAndLength() {

			}

			/// <summary>
			/// Equality and the hash use only the name, so the same animation with different
			/// lengths counts as a duplicate.
			/// </summary>
			public override bool Equals(object obj) {
				var other = obj as AnimationAndLength;
				if (other == null) {
					return false;
				}
				return name == other.name;
			}

			public override int GetHashCode() {
				return name.GetHashCode();
			}
		}

		internal bool IsAnimationExists(string id) {
			return animOrderByName.ContainsKey(id);
		}

		internal IEnumerable<Vector3[]> GetJointPositionsForAnimationAndTime(string animationName, int frame) {
			return deformer.GetJointPositionsForAnimationAndTime(animationName, frame);
		}

	}

}
