/*
 * Parses the text form of an FBX file with regular expressions and builds geometries that carry
 * materials, textures, deformers and joint animation. LoadObjects scans the object section and
 * fills a lookup table for each record kind, keyed by the numeric id in the record header.
 * LoadConnections then reads the connection section and links those records by id pairs, so it
 * must run after LoadObjects. Finish finalizes every geometry and then drops all lookup tables and
 * materialList. After that, only id, timeStamp and the geometries list remain usable, so
 * CacheAnimations, UpdateTextureAndUvs and ToOutput must run before Finish.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Text.RegularExpressions;
using System;
using System.Globalization;
using System.Linq;

namespace ZalsaRix.Fbx {
    /// <summary>
    /// Holds the records of one FBX file. Every table is keyed by the id parsed from the record
    /// header, and a later id overwrites an earlier record that has the same id.
    /// </summary>
    public class FBXModel : IGeometryContainer {
        public string id;
        public long timeStamp;

        /// <summary>
        /// Models typed "Mesh" go here, while "LimbNode" and "Null" models go to jointDataById.
        /// ConnectAnimations checks both tables to tell the two kinds apart.
        /// </summary>
        private Dictionary<long, ModelData> modelDataById = new Dictionary<long, ModelData>();
        private Dictionary<long, JointData> jointDataById = new Dictionary<long, JointData>();
        /// <summary>
        /// Geometries in file order; the same objects are also reachable by id through
        /// geometryById. Only this list survives CleanUp.
        /// </summary>
        public List<Geometry> geometries = new List<Geometry>();
        private Dictionary<long, Geometry> geometryById = new Dictionary<long, Geometry>();

        private Dictionary<long, MaterialData> materialDataById = new Dictionary<long, MaterialData>();
        /// <summary>
        /// Materials in the order ReadMaterials found them. A material's position in this list is
        /// the material number passed to ModelData.AddMaterial.
        /// </summary>
        public List<MaterialData> materialList = new List<MaterialData>();

        private Dictionary<long, LayeredTexture> layeredTextureById = new Dictionary<long, LayeredTexture>();
        private Dictionary<long, Texture> textureById = new Dictionary<long, Texture>();
        private Dictionary<long, AnimationStack> animationStackById = new Dictionary<long, AnimationStack>();
        private Dictionary<long, AnimationLayer> animationLayerById = new Dictionary<long, AnimationLayer>();
        private Dictionary<long, AnimationCurveNode> animationCurveNodeById = new Dictionary<long, AnimationCurveNode>();
        private Dictionary<long, AnimationCurve> animationCurveById = new Dictionary<long, AnimationCurve>();
        private Dictionary<long, Deformer> deformerById = new Dictionary<long, Deformer>();
        private Dictionary<long, SubDeformer> subDeformerById = new Dictionary<long, SubDeformer>();

        public const float ScaleFactor = 0.01f;

        public static string WaterSurface = "water_surface";
        public static string SandSurface = "sand_surface";
        public static string SandEdge = "sand_edge";

        public FBXModel(string id, long timeStamp) {
            this.id = id;
            this.timeStamp = timeStamp;
        }

        /// <summary>
        /// Yields lazily, so each enumeration creates fresh GeometryGroup wrappers, one per
        /// geometry, in list order.
        /// </summary>
        public IEnumerable<GeometryGroup> GetGeometries() {
            foreach (Geometry g in geometries) {
                yield return new GeometryGroup() { g = g };
            } 
        }

        public static void Log(string s, string modelName = null) {
            FBXImporter.Log(s, modelName);
        }

        /// <summary>
        /// Each reader scans the same object text and fills only its own table, so these readers do
        /// not depend on each other. All of them must finish before LoadConnections looks up ids.
        /// </summary>
        public void LoadObjects(string objectArrayString, string folderPath, bool flipZ) {
            ReadModelData(objectArrayString, flipZ);
            ReadTextures(objectArrayString, folderPath);
            ReadLayeredTextures(objectArrayString);
            ReadMaterials(objectArrayString);
            ReadMeshData(objectArrayString, flipZ);
            ReadJointData(objectArrayString, flipZ);
            ReadAnimationData(objectArrayString);
        }

        /// <summary>
        /// Every connection step reads the tables filled by LoadObjects. An id that appears in a
        /// connection line but has no record makes the dictionary indexer throw
        /// KeyNotFoundException.
        /// </summary>
        public void LoadConnections(string connectionsString, bool flipZ) {
            ConnectGeometryToModel(connectionsString);
            ConnectTextureToMaterial(connectionsString);
            ConnectMaterialsToModels(connectionsString);
            ConnectAnimations(connectionsString, flipZ);
        }

        /// <summary>
        /// Passes the pair to every model, whether or not that model uses the material. Needs
        /// modelDataById, so it must run before Finish.
        /// </summary>
        public void UpdateTextureAndUvs(MaterialData md, TextureData td) {
            foreach (ModelData modelData in modelDataById.Values) {
                modelData.UpdateTextureCoordsAndUvs(md, td);
            }
        }

        /// <summary>
        /// CleanUp runs after every geometry has finished. Anything still needing a lookup table
        /// has to happen before this call.
        /// </summary>
        public void Finish() {
            foreach (Geometry g in geometries) {
                g.Finish();
            }

            CleanUp();
        }

        /// <summary>
        /// Maps each stack name to its position among the stack records in the file. For example,
        /// stacks "Idle" then "Walk" give Idle→0 and Walk→1. Two stacks with the same name keep the
        /// later position. Every model then caches against this map and the caller's lengths.
        /// </summary>
        public void CacheAnimations(Dictionary<string, int> animationLengths) {
            Dictionary<string, int> animationOrderByName = new Dictionary<string, int>();

            foreach (AnimationStack animationStack in animationStackById.Values) {
                animationOrderByName[animationStack.name] = animationStack.orderInFile;
            }

            foreach (var modelData in modelDataById.Values) {
                modelData.CacheAnimations(animationOrderByName, animationLengths);
            }
        }

        /// <summary>
        /// Hands the material to every geometry with the given set id and number. Each geometry
        /// decides for itself whether that number applies.
        /// </summary>
        internal void AssignFinalMaterial(string setId, Material material, MaterialData materialData, int mNumber) {
            foreach (Geometry geometry in geometries) {
                geometry.AssignMaterial(setId, material, mNumber);
            }
        }

        /// <summary>
        /// Builds a plain-text dump for inspection. nGeometries and nMaterials are printed exactly
        /// as the caller passes them and are not counted here. It reads materialList, so it must be
        /// called before Finish.
        /// </summary>
        internal string ToOutput(int nGeometries, int nMaterials) {
            string output =  id + "\n";
            output += "nGeometries: " + nGeometries + "\n";
            output += "nMaterials: " + nMaterials+ "\n";

            foreach (Geometry g in geometries) {
                output += "name = " + g.name + "\n";
                output += "vertices.Length = " + g.vertices.Length + "\n";
                // The "R" round-trip format prints each float so that it parses back to the same
                // value.
                output += "vertices = " + g.vertices.PrintArray(v => v.ToString("R")) + "\n";
                output += "uv.Length = " + g.uv.Length + "\n";
                output += "uv = " + g.uv.PrintArray(v => v.ToString("R")) + "\n";
                // Normals and materialIndex can be null on a geometry, so they are printed only
                // when present.
                if (g.normals != null) {
                    output += "normals.Length = " + (g.normals.Length) + "\n";
                    output += "normals = " + (g.normals.PrintArray(v => v.ToString("R"))) + "\n";
                }
                output += "triangles.Length = " + g.triangles.Length + "\n";
                output += "triangles = " + g.triangles.PrintArray() + "\n";
                if (g.materialIndex != null) {
                    output += "materialIndex.Length = " + g.materialIndex.Length + "\n";
                    output += "materialIndex = " + g.materialIndex.PrintArray() + "\n";
                }
                // Only records whether animation data exists; the animations themselves are not
                // written out.
                if (g.animOrderByName != null) {
                    output += "Animations would follow\n";
                } else {
                    output += "No animations\n";
                }
            }

            int i = 0;
            foreach (MaterialData m in materialList) {
                output += "\nmaterial number " + i + "\n";
                output += "unshaded = " + m.unshaded + "\n";
                output += "color = " + m.color + "\n";
                output += "emissive = " + m.emissive + "\n";
                output += "diffuseHasAlpha = " + m.diffuseHasAlpha + "\n";
                output += "unshaded = " + m.unshaded + "\n";
                foreach(var kvp in m.textureKey.textureByType) {
                    output += kvp.Key + " : " + kvp.Value.path + ", hasAlpha = " + kvp.Value.hasAlpha + "\n";
                }
                i++;
            }

            return output;
        }

        /// <summary>
        /// Releases every table and materialList so the parsed records can be collected;
        /// geometries, id and timeStamp stay.
        /// </summary>
        private void CleanUp() {
            modelDataById = null;
            jointDataById = null;
            geometryById = null;
            materialDataById = null;
            materialList = null;
            layeredTextureById = null;
            textureById = null;
            animationStackById = null;
            animationLayerById = null;
            animationCurveNodeById = null;
            animationCurveById = null;
            deformerById = null;
            subDeformerById = null;
        }


        private void ReadModelData(string objectArrayString, bool flipZ) {
            // Matches a "Model" record that begins right after a closing brace, a newline and a
            // tab, and is typed "Mesh". Group 1 is the id and group 2 the name. Groups 3 and 4 are
            // the rest of the line after the Lcl Translation and Lcl Rotation headers. Those two
            // property searches cannot cross a '}', so they stay inside the record. When a
            // property is absent its group is empty, and ConvertToVector3 turns it into
            // Vector3.zero.
            MatchCollection modelDataMatches = Regex.Matches(objectArrayString, "}\n\tModel: (\\d*), \"Model::(.*)\", \"Mesh\" (?:[^}]*?\"Lcl Translation\", \"Lcl Translation\", \"\", \"A\\+?\",(.*))?(?:[^}]*\"Lcl Rotation\", \"Lcl Rotation\", \"\", \"A\\+?\",(.*))?");

            for (int i = 0; i < modelDataMatches.Count; i++) {
                // The id group is \d*, so an empty id would make long.Parse throw FormatException.
                Log("Adding model " + long.Parse(modelDataMatches[i].Groups[1].Value));
                modelDataById[long.Parse(modelDataMatches[i].Groups[1].Value)] = new ModelData(
                    modelDataMatches[i].Groups[2].Value, 
                    ConvertToVector3(modelDataMatches[i].Groups[3].Value), 
                    ConvertToVector3(modelDataMatches[i].Groups[4].Value), 
                    flipZ);
            }
        }

        private void ReadTextures(string objectArrayString, string folderPath) {
            // Needs RelativeFilename and then Texture_Alpha_Source, in that order, after the
            // texture header. Group 1 is the id, group 2 the file path and group 3 the alpha
            // source.
            MatchCollection textureMatches = Regex.Matches(objectArrayString, "}\n\tTexture: (\\d*), \"[^\"]*\", \"\" {\n[\\s\\S]*?RelativeFilename: \"([^\"]*)\"[\\s\\S]*?Texture_Alpha_Source: \"([^\"]*)\"");

            if (textureMatches.Count == 0) {
                Log("No textures in this model.", id);
                return;
            }

            for (int i = 0; i < textureMatches.Count; i++) {
                // Only the value "Alpha_Black" marks the texture as having alpha; any other value
                // gives false.
                bool hasAlpha = textureMatches[i].Groups[3].Value == "Alpha_Black";
                // Keeps only the file name, splitting on both slash kinds. For example,
                // "maps\wood.png" gives "wood.png" and a final path of folderPath + "wood.png". No
                // separator is added, so folderPath must end with one.
                string[] split = textureMatches[i].Groups[2].Value.Split(new char[] { '/', '\\' });
                string name = split[split.Length - 1];
                string finalPath = folderPath + name;
                Log("Adding texture " + long.Parse(textureMatches[i].Groups[1].Value) + ", " + finalPath + ", alpha? = " + hasAlpha, id);

                CreateNewTexture(long.Parse(textureMatches[i].Groups[1].Value), finalPath, hasAlpha);
            }
        }

        private void CreateNewTexture(long id, string path, bool hasAlpha) {
            textureById[id] = new Texture(path, hasAlpha);
        }

        private void ReadLayeredTextures(string objectArrayString) {
            // Records only the id. The empty LayeredTexture gets its texture later through
            // ConnectTextureToMaterial.
            MatchCollection layeredTextureMatches = Regex.Matches(objectArrayString, "LayeredTexture: (\\d*)[\\s\\S]*?}");
            if (layeredTextureMatches.Count == 0) {
                Log("No layered textures in this model.");
                return;
            }
            for (int i = 0; i < layeredTextureMatches.Count; i++) {
                Log("Adding layered texture " + long.Parse(layeredTextureMatches[i].Groups[1].Value));
                layeredTextureById[long.Parse(layeredTextureMatches[i].Groups[1].Value)] = new LayeredTexture();
            }
        }

        private void ReadMaterials(string objectArrayString) {
            // Group 1 is the id and group 2 the name. Groups 3 and 4 are the rest of the line
            // after the Emissive and Diffuse headers. Emissive must come before Diffuse within the
            // matched text.
            MatchCollection materialMatches = Regex.Matches(objectArrayString, "Material: (\\d*), \"Material::([^\"]*)\", \"[\\s\\S]*?\"Emissive\", \"Vector3D\", \"Vector\", \"\",(.*)[\\s\\S]*?\"Diffuse\", \"Vector3D\", \"Vector\", \"\",(.*)");
            // Unlike the texture reader this does not return, but the loop below simply runs zero
            // times.
            if (materialMatches.Count == 0) {
                Log("No materials in this model.");
            }
            for (int i = 0; i < materialMatches.Count; i++) {
                Log("Adding material " + long.Parse(materialMatches[i].Groups[1].Value) + ", name = " + materialMatches[i].Groups[2].Value +
                    ", emissive: " + materialMatches[i].Groups[3].Value + ", diffuse: " + materialMatches[i].Groups[4].Value);
                // Each color string must hold exactly three comma-separated floats; an empty
                // string gives white.
                MaterialData matData = new MaterialData(materialMatches[i].Groups[2].Value, ConvertToColor(materialMatches[i].Groups[3].Value),
                    ConvertToColor(materialMatches[i].Groups[4].Value));
                materialDataById[long.Parse(materialMatches[i].Groups[1].Value)] = matData;
                // The list keeps file order, and materialList.IndexOf later relies on that order
                // for material numbers.
                materialList.Add(matData);
            }
        }

        private void ReadMeshData(string objectArrayString, bool flipZ) {
            // Five independent scans feed each geometry. The i-th match of every scan is paired
            // with the i-th geometry, which assumes each geometry record adds exactly one match to
            // each scan, in the same order.
            MatchCollection meshIdMatches = Regex.Matches(objectArrayString, "Geometry: (\\d*)[\\s\\S]*?Vertices:.*{[^}]*a:([^}]*)");
            MatchCollection trianglesMatches = Regex.Matches(objectArrayString, "PolygonVertexIndex:.*{[^}]*a:([^}]*)");
            // Group 1 is the normals mapping type and group 2 the normals array.
            MatchCollection normalsMatches = Regex.Matches(objectArrayString, "LayerElementNormal.*{[\\s\\S]*?MappingInformationType: \"(.*)\"[\\s\\S]*?Normals:.*{[^}]*a:([^}]*)");
            // The colon must follow "UV" directly, so "UVIndex:" is not matched here. The
            // character before "UV:" must not be 't'.
            MatchCollection uvMatches = Regex.Matches(objectArrayString, "[^t]UV:.*{[^}]*a:([^}]*)");
            // Group 1 is the UV index array. Groups 2 and 3 are the material mapping type and the
            // material array, taken only when a LayerElementMaterial block follows. Without that
            // block they are empty, and the material array becomes null.
            MatchCollection uvIndexAndMaterialsMatches = Regex.Matches(objectArrayString, "UVIndex:.*{[^}]*a:([^}]*)}\\s*}\\s*Layer(?:ElementMaterial:[\\s\\S]*?MappingInformationType: \"([^\"]*)\"[\\s\\S]*?Materials.*{[^}]*a:([^}]*)})?");

            Log("vertexArrays.Count = " + meshIdMatches.Count);
            // A missing array kind stops the load, since no geometry can be built without it.
            if (meshIdMatches.Count == 0) {
                throw new Exception("Error: could not find vertex array");
            }
            Log("trianglesArrays.Count = " + trianglesMatches.Count);
            if (trianglesMatches.Count == 0) {
                throw new Exception("Error: could not find indices array");
            }
            Log("normalsArrays.Count = " + normalsMatches.Count);
            if (normalsMatches.Count == 0) {
                throw new Exception("Error: could not find Normals array");
            }
            Log("uvArrays.Count = " + uvMatches.Count);
            if (uvMatches.Count == 0) {
                throw new Exception("Error: could not find UV array");
            }
            Log("uvIndexAndMaterialsArrays.Count = " + uvIndexAndMaterialsMatches.Count);
            if (uvIndexAndMaterialsMatches.Count == 0) {
                throw new Exception("Error: could not find UV index array");
            }

            // Guards the pairing by index: if any count differs, arrays from different geometries
            // would be combined, so the load stops instead.
            if (meshIdMatches.Count != trianglesMatches.Count || meshIdMatches.Count !=  normalsMatches.Count ||
                meshIdMatches.Count != uvMatches.Count || meshIdMatches.Count != uvIndexAndMaterialsMatches.Count ) {
                throw new Exception("Error in {0}: different number of arrays (vertices, indices, uvs, uv indices or materials) found in FBX file".Insert(id));
            }

            for (int i = 0; i < meshIdMatches.Count; i++) {
                Log("Adding geometry " + long.Parse(meshIdMatches[i].Groups[1].Value));
                Geometry geometryData = new Geometry(
                    ConvertToFloats(meshIdMatches[i].Groups[2].Value), 
                    ConvertToFloats(uvMatches[i].Groups[1].Value),
                    ConvertToInts(trianglesMatches[i].Groups[1].Value), 
                    ConvertToInts(uvIndexAndMaterialsMatches[i].Groups[1].Value),
                    ConvertToFloats(normalsMatches[i].Groups[2].Value), 
                    normalsMatches[i].Groups[1].Value, 
                    ConvertToInts(uvIndexAndMaterialsMatches[i].Groups[3].Value), 
                    long.Parse(meshIdMatches[i].Groups[1].Value) , 
                    flipZ, 
                    id,
                    timeStamp.ToString(), 
                    (!objectArrayString.Contains("unshaded_") || objectArrayString.Contains("guest")),
                    uvIndexAndMaterialsMatches[i].Groups[2].Value);
                // geometryById is used by ConnectGeometryToModel and the deformer-to-geometry
                // step; the list keeps file order for output.
                geometryById[long.Parse(meshIdMatches[i].Groups[1].Value)] = geometryData;
                geometries.Add(geometryData);
            }
        }

        private void ReadJointData(string objectArrayString, bool flipZ) {
            // Takes models typed "LimbNode" or "Null", with one leading character that must not be
            // 'g'. Groups 3 and 4 are parsed like the mesh model's translation and rotation, and
            // are zero when absent.
            MatchCollection jointDataMatches = Regex.Matches(objectArrayString, "[^g]Model: (\\d*), \"Model::(.*)\", \"(?:LimbNode|Null)\"(?:[^}]*?\"Lcl Translation\", \"Lcl Translation\", \"\", \"A\\+?\",(.*))?(?:[^}]*\"Lcl Rotation\", \"Lcl Rotation\", \"\", \"A\\+?\",(.*))?");

            for (int i = 0; i < jointDataMatches.Count; i++) {
                Log("Adding joint " + long.Parse(jointDataMatches[i].Groups[1].Value));
                jointDataById[long.Parse(jointDataMatches[i].Groups[1].Value)] = new JointData(
                        jointDataMatches[i].Groups[2].Value, 
                        ConvertToVector3(jointDataMatches[i].Groups[3].Value), 
                        ConvertToVector3(jointDataMatches[i].Groups[4].Value)
                    );
            }
        }

        private void ReadAnimationData(string objectArrayString) {
            // The name stops at the first closing quote. The match index i becomes the stack's
            // orderInFile, which CacheAnimations uses.
            MatchCollection animationStackMatches = Regex.Matches(objectArrayString, "AnimationStack: (\\d*), \"AnimStack::(.*?)\"[\\s\\S]*?}");
            for (int i = 0; i < animationStackMatches.Count; i++) {
                Log("Adding animation stack " + long.Parse(animationStackMatches[i].Groups[1].Value));
                animationStackById[long.Parse(animationStackMatches[i].Groups[1].Value)] = new AnimationStack(animationStackMatches[i].Groups[2].Value, i);
            }

            // Layers and curve nodes below store only their id; their links come from
            // ConnectAnimations.
            MatchCollection animationLayerMatches = Regex.Matches(objectArrayString, "AnimationLayer: (\\d*)[\\s\\S]*?}");
            for (int i = 0; i < animationLayerMatches.Count; i++) {
                Log("Adding animation layer " + long.Parse(animationLayerMatches[i].Groups[1].Value));
                animationLayerById[long.Parse(animationLayerMatches[i].Groups[1].Value)] = new AnimationLayer();
            }

            MatchCollection animationCurveNodeMatches = Regex.Matches(objectArrayString, "AnimationCurveNode: (\\d*)[\\s\\S]*?}");
            for (int i = 0; i < animationCurveNodeMatches.Count; i++) {
                Log("Adding animation curve node " + long.Parse(animationCurveNodeMatches[i].Groups[1].Value));
                animationCurveNodeById[long.Parse(animationCurveNodeMatches[i].Groups[1].Value)] = new AnimationCurveNode();
            }

            // Group 2 is the KeyTime array and group 3 the KeyValueFloat array, and KeyTime must
            // come first. "[^a]*a:" skips from the opening brace to the "a:" array prefix.
            MatchCollection animationCurveMatches = Regex.Matches(objectArrayString, "\tAnimationCurve: (\\d*), \"[^\"]*\", \"\" {\n[\\s\\S]*?KeyTime:[^{]*{[^a]*a:([^}]*)[\\s\\S]*?KeyValueFloat:[^{]*{[^a]*a:([^}]*)");
            for (int i = 0; i < animationCurveMatches.Count; i++) {
                Log("Adding animation curve " + long.Parse(animationCurveMatches[i].Groups[1].Value));
                animationCurveById[long.Parse(animationCurveMatches[i].Groups[1].Value)] = new AnimationCurve(
                        ConvertToLongs(animationCurveMatches[i].Groups[2].Value), 
                        ConvertToFloats(animationCurveMatches[i].Groups[3].Value)
                    );
            }

            // The quote before "Deformer::" keeps "SubDeformer::" records out of this scan.
            MatchCollection deformerMatches = Regex.Matches(objectArrayString, "Deformer: (\\d*), \"Deformer::[\\s\\S]*?}");
            for (int i = 0; i < deformerMatches.Count; i++) {
                Log("Adding deformer " + long.Parse(deformerMatches[i].Groups[1].Value));
                deformerById[long.Parse(deformerMatches[i].Groups[1].Value)] = new Deformer();
            }

            // Indexes and Weights are optional as a pair; when they are absent, groups 2 and 3 are
            // empty and become null arrays. Transform and TransformLink are required, and the
            // colon right after "Transform" keeps TransformLink from matching the first array.
            MatchCollection subdeformerMatches = Regex.Matches(objectArrayString, "\\tDeformer: (\\d*), \\\"SubDeformer::[\\s\\S]*?" +
                "(?:Indexes:[^{]*{[^a]*a:([^}]*)[\\s\\S]*?Weights:[^{]*{[^a]*a:([^}]*)[\\s\\S]*?)?Transform:.*{[^a]*a:([^}]*)[\\s\\S]*?TransformLink:.*{[^a]*a:([^}]*)");
            for (int i = 0; i < subdeformerMatches.Count; i++) {
                Log("Adding subdeformer " + long.Parse(subdeformerMatches[i].Groups[1].Value));
                subDeformerById[long.Parse(subdeformerMatches[i].Groups[1].Value)] = new SubDeformer(
                        ConvertToInts(subdeformerMatches[i].Groups[2].Value), 
                        ConvertToFloats(subdeformerMatches[i].Groups[3].Value), 
                        ConvertToFloats(subdeformerMatches[i].Groups[4].Value), 
                        ConvertToFloats(subdeformerMatches[i].Groups[5].Value)
                    );
            }
        }

        private void ConnectGeometryToModel(string connectionsString) {
            // Each connection is a comment line such as ";Geometry::..." followed by a line 'C:
            // "OO",child,parent'. Group 1 is the geometry id and group 2 the model id.
            MatchCollection connectionMatches = Regex.Matches(connectionsString, ";Geometry::.*\n.*C: \"OO\",(\\d*),(\\d*)");
            if (connectionMatches.Count == 0) {
                Log("No model to mesh connections in this model.");
                return;
            }
            for (int i = 0; i < connectionMatches.Count; i++) {
                Log("Assigning geometry " + long.Parse(connectionMatches[i].Groups[1].Value) + " to model " + long.Parse(connectionMatches[i].Groups[2].Value));
                // Both ids must exist in their tables, or the indexer throws.
                modelDataById[long.Parse(connectionMatches[i].Groups[2].Value)].AssignGeometry(geometryById[long.Parse(connectionMatches[i].Groups[1].Value)]);
            }
        }

        private void ConnectTextureToMaterial(string connectionsString) {
            // Object-to-object links from a texture; group 2 must be a layered texture id.
            MatchCollection textureToLayeredTextureMatches = Regex.Matches(connectionsString, ";Texture::.*\n.*C: \"OO\",(\\d*),(\\d*)");
            if (textureToLayeredTextureMatches.Count == 0) {
                Log("No texture to layered texture connections in this model.", id);
            }
            for (int i = 0; i < textureToLayeredTextureMatches.Count; i++) {
                layeredTextureById[long.Parse(textureToLayeredTextureMatches[i].Groups[2].Value)].SetTexture
                    (textureById[long.Parse(textureToLayeredTextureMatches[i].Groups[1].Value)]);
            }

            MatchCollection layeredTextureToMaterialMatches = Regex.Matches
                (connectionsString, ";LayeredTexture::.*\n.*C: \"OP\",(\\d*),(\\d*), \"(.*)\"");
            if (layeredTextureToMaterialMatches.Count == 0) {
                Log("No layered texture to material connections in this model.", id);
            }
            for (int i = 0; i < layeredTextureToMaterialMatches.Count; i++) {
                materialDataById[long.Parse(layeredTextureToMaterialMatches[i].Groups[2].Value)].SetLayeredTexture
                    (layeredTextureById[long.Parse(layeredTextureToMaterialMatches[i].Groups[1].Value)], 
                    layeredTextureToMaterialMatches[i].Groups[3].Value);
                Log("Assigning layeredTexture to material", id);
            }

            MatchCollection textureToMaterialMatches = Regex.Matches
                (connectionsString, ";Texture::.*\n.*C: \"OP\",(\\d*),(\\d*), \"(.*)\"");
            if (textureToMaterialMatches.Count == 0) {
                Log("No texture to material connections in this model.", id);
            }
            for (int i = 0; i < textureToMaterialMatches.Count; i++) {
                materialDataById[long.Parse(textureToMaterialMatches[i].Groups[2].Value)].SetTexture
                    (textureById[long.Parse(textureToMaterialMatches[i].Groups[1].Value)], 
                    textureToMaterialMatches[i].Groups[3].Value);

                Log("Assigning texture {0} to material {1}"
                .Insert(long.Parse(textureToMaterialMatches[i].Groups[1].Value), long.Parse(textureToMaterialMatches[i].Groups[2].Value)), id);
            }
        }

        private void ConnectMaterialsToModels(string connectionsString) {
            // Group 1 is the material id and group 2 the model id.
            MatchCollection materialMatches = Regex.Matches(connectionsString, ";Material::.*\n.*C: \"OO\",(\\d*),(\\d*)");
            if (materialMatches.Count == 0) {
                Log("No material connections in this model.");
                return;
            }
            for (int i = 0; i < materialMatches.Count; i++) {
                MaterialData matData = materialDataById[long.Parse(materialMatches[i].Groups[1].Value)];
                // The material number is the material's position in materialList. For example, the
                // second material read gets 1.
                modelDataById[long.Parse(materialMatches[i].Groups[2].Value)].AddMaterial(matData, materialList.IndexOf(matData));
            }
        }

        /// <summary>
        /// Links the animation and skinning records in eight stages: curve→node, node→layer,
        /// layer→stack, node→joint, joint→subdeformer, subdeformer→deformer, deformer→geometry, and
        /// then joint→joint. A stage with no matches returns at once and skips every later stage.
        /// So a file without animation curves also never links deformers or joint parents. Any
        /// failure is rethrown with this model's id attached.
        /// </summary>
        public void ConnectAnimations(string connectionsString, bool flipZ) {
            try {
                // Group 1 is the curve id, group 2 the node id, and group 3 the property name that
                // ConvertToAxis turns into an axis.
                MatchCollection animationCurveNodeToAnimationCurveMatches = Regex.Matches(connectionsString, ";AnimCurve::.*\n.*C: \"OP\",(\\d*),(\\d*), \"(.*)\"");
                if (animationCurveNodeToAnimationCurveMatches.Count == 0) {
                    Log("No animation curve connections in this model.");
                    return;
                }
                for (int i = 0; i < animationCurveNodeToAnimationCurveMatches.Count; i++) {
                    Log("Connecting animation curve " + long.Parse(animationCurveNodeToAnimationCurveMatches[i].Groups[1].Value)
                        + " to animation curve node " + long.Parse(animationCurveNodeToAnimationCurveMatches[i].Groups[2].Value) + ".");
                    animationCurveNodeById[long.Parse(animationCurveNodeToAnimationCurveMatches[i].Groups[2].Value)].AddAnimationCurve(
                        animationCurveById[long.Parse(animationCurveNodeToAnimationCurveMatches[i].Groups[1].Value)], 
                        AnimationCurveNode.ConvertToAxis(animationCurveNodeToAnimationCurveMatches[i].Groups[3].Value));
                }

                // The comment line must name both AnimCurveNode:: and AnimLayer::.
                MatchCollection animationNodeToLayerMatches = Regex.Matches(connectionsString, ";AnimCurveNode::.*AnimLayer::.*\\n.*C: \"OO\",(\\d*),(\\d*)");
                if (animationNodeToLayerMatches.Count == 0) {
                    Log("No animation curve to animation layer connections in this model.");
                    return;
                }
                for (int i = 0; i < animationNodeToLayerMatches.Count; i++) {
                    Log("Connecting animation curve node " + long.Parse(animationNodeToLayerMatches[i].Groups[1].Value)
                        + " to animation layer " + long.Parse(animationNodeToLayerMatches[i].Groups[2].Value) + ".");
                    animationCurveNodeById[long.Parse(animationNodeToLayerMatches[i].Groups[1].Value)].AssignAnimationLayer(
                        animationLayerById[long.Parse(animationNodeToLayerMatches[i].Groups[2].Value)]);
                }

                MatchCollection animationLayerToStackMatches = Regex.Matches(connectionsString, ";AnimLayer::.*AnimStack::.*\\n.*C: \"OO\",(\\d*),(\\d*)");
                if (animationLayerToStackMatches.Count == 0) {
                    Log("No animation layer to animation stack connections in this model.");
                    return;
                }
                for (int i = 0; i < animationLayerToStackMatches.Count; i++) {
                    Log("Connecting animation layer " + long.Parse(animationLayerToStackMatches[i].Groups[1].Value)
                        + " to animation stack " + long.Parse(animationLayerToStackMatches[i].Groups[2].Value) + ".");
                    animationLayerById[long.Parse(animationLayerToStackMatches[i].Groups[1].Value)].AssignAnimationStack(
                        animationStackById[long.Parse(animationLayerToStackMatches[i].Groups[2].Value)]);
                }

                // Requires "OP", so the object-to-object node→layer lines above do not match
                // again. Group 2 is the target model id and group 3 the property, converted to a
                // curve node type.
                MatchCollection animationNodeToJointMatches = Regex.Matches(connectionsString, ";AnimCurveNode::.*\\n.*C: \"OP\",(\\d*),(\\d*), \"(.*)\"");
                if (animationNodeToJointMatches.Count == 0) {
                    Log("No animation curve node connection in this model.");
                    return;
                }
                for (int i = 0; i < animationNodeToJointMatches.Count; i++) {
                    Log("Connecting animation curve node " + long.Parse(animationNodeToJointMatches[i].Groups[1].Value)
                        + " to joint " + long.Parse(animationNodeToJointMatches[i].Groups[2].Value) + ".");

                    JointData jd;
                    long id = long.Parse(animationNodeToJointMatches[i].Groups[2].Value);
                    // The target may be a mesh model rather than a joint. That case only logs a
                    // warning and skips the link. An id found in neither table throws, and the
                    // outer catch wraps it.
                    try {
                        jd = jointDataById[id];
                    }
                    catch (KeyNotFoundException) {
                        if (modelDataById.ContainsKey(id)) {
                            Debug.LogWarning("Error: Animation curve node is trying to attach to \"Model Mesh\" with id: {0}. Ignoring.".Insert(id));
                            continue;
                        }
                        else {
                            throw new Exception("Error: Could not attach animation curve node to joint data because no joint data exists with id: {0}".Insert(id));
                        }

                    }
                    
                    AnimationCurveNode.Type type = AnimationCurveNode.ConvertToType(animationNodeToJointMatches[i].Groups[3].Value);
                    // Properties that convert to UNKNOWN are skipped without a log message.
                    if (type != AnimationCurveNode.Type.UNKNOWN) {
                        AnimationCurveNode animationCurveNode = animationCurveNodeById[long.Parse(animationNodeToJointMatches[i].Groups[1].Value)];
                        jd.AddAnimationCurveNode(animationCurveNode, type, flipZ);
                    }
                }

                // Group 1 is a joint id; a mesh model id here would make the jointDataById indexer
                // throw.
                MatchCollection jointToSubdeformerMatches = Regex.Matches(connectionsString, ";Model::.*SubDeformer::.*\\n.*C: \"OO\",(\\d*),(\\d*)");
                if (jointToSubdeformerMatches.Count == 0) {
                    Log("No joint to sub deformer connections in this model.");
                    return;
                }
                for (int i = 0; i < jointToSubdeformerMatches.Count; i++) {
                    Log("Connecting joint " + long.Parse(jointToSubdeformerMatches[i].Groups[1].Value)
                        + " to sub deformer " + long.Parse(jointToSubdeformerMatches[i].Groups[2].Value) + ".");
                    subDeformerById[long.Parse(jointToSubdeformerMatches[i].Groups[2].Value)].AssignJoint(
                        jointDataById[long.Parse(jointToSubdeformerMatches[i].Groups[1].Value)], flipZ);
                }

                MatchCollection subDeformerToDeformerMatches = Regex.Matches(connectionsString, ";SubDeformer::.*Deformer::.*\\n.*C: \"OO\",(\\d*),(\\d*)");
                if (subDeformerToDeformerMatches.Count == 0) {
                    Log("No sub deformer to deformer connections in this model.");
                    return;
                }
                for (int i = 0; i < subDeformerToDeformerMatches.Count; i++) {
                    Log("Connecting sub deformer " + long.Parse(subDeformerToDeformerMatches[i].Groups[1].Value)
                        + " to deformer " + long.Parse(subDeformerToDeformerMatches[i].Groups[2].Value) + ".");
                    deformerById[long.Parse(subDeformerToDeformerMatches[i].Groups[2].Value)].AddSubDeformer(
                        subDeformerById[long.Parse(subDeformerToDeformerMatches[i].Groups[1].Value)]);
                }

                // Group 1 is the deformer id and group 2 the geometry that receives it.
                MatchCollection deformerToGeometryMatches = Regex.Matches(connectionsString, ";Deformer::.*Geometry::.*\\n.*C: \"OO\",(\\d*),(\\d*)");
                if (deformerToGeometryMatches.Count == 0) {
                    Log("No deformer to geometry connections in this model.");
                    return;
                }
                for (int i = 0; i < deformerToGeometryMatches.Count; i++) {
                    Log("Connecting deformer " + long.Parse(deformerToGeometryMatches[i].Groups[1].Value)
                        + " to geometry " + long.Parse(deformerToGeometryMatches[i].Groups[2].Value) + ".");
                    geometryById[long.Parse(deformerToGeometryMatches[i].Groups[2].Value)].AddDeformer(
                        deformerById[long.Parse(deformerToGeometryMatches[i].Groups[1].Value)]);
                }

                // Matches every model-to-model link, with group 1 as the child and group 2 as the
                // parent.
                MatchCollection jointToJointMatches = Regex.Matches(connectionsString, ";Model::.*Model::.*\\n.*C: \"OO\",(\\d*),(\\d*)");
                if (jointToJointMatches.Count == 0) {
                    Log("No sub deformer to deformer connections in this model.");
                    return;
                }
                for (int i = 0; i < jointToJointMatches.Count; i++) {
                    JointData parent;
                    JointData child;
                    // Only pairs where both ids are joints are linked; any pair that involves a
                    // mesh model is skipped silently.
                    if (jointDataById.TryGetValue(long.Parse(jointToJointMatches[i].Groups[2].Value), out parent) &&
                        jointDataById.TryGetValue(long.Parse(jointToJointMatches[i].Groups[1].Value), out child)) {
                        Log("Connecting joint " + long.Parse(jointToJointMatches[i].Groups[1].Value)
                            + " to joint " + long.Parse(jointToJointMatches[i].Groups[2].Value) + ".");
                        parent.AssignJoint(child);
                    }
                }
            } catch (Exception e) {
                // Wraps every failure from the stages above, keeping the original as the inner
                // exception.
                throw new Exception("Error loading {0}".Insert(id), e);
            }
        }

        

        /// <summary>
        /// Returns null for an empty or null string, so absent optional arrays stay null. Otherwise
        /// it splits on commas and parses with the invariant culture. For example, "1.5,-2,\n\t3"
        /// gives [1.5, -2, 3], because float.Parse by default accepts leading and trailing
        /// whitespace, including the line breaks inside FBX arrays.
        /// </summary>
        private float[] ConvertToFloats(string value) {
            if (value == null || value == string.Empty) {
                return null;
            }
            var values = value.Split(new char[] { ',' });
            return Array.ConvertAll(values, new Converter<string, float>(ParseFloat));
        }

        private float ParseFloat(string input) {
            return float.Parse(input, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Absent values give white, and any count other than three throws. The three-argument
        /// Unity Color constructor sets alpha to 1.
        /// </summary>
        private Color ConvertToColor(string value) {
            if (value == null || value == string.Empty) {
                return Color.white;
            }
            var values = value.Split(new char[] { ',' });
            float[] values2 = Array.ConvertAll(values, new Converter<string, float>(ParseFloat));
            if (values2.Length != 3) {
                throw new Exception("Tried to convert to a Color but wrong number of floats in string.");
            }

            return new Color(values2[0], values2[1], values2[2]);
        }

        /// <summary>
        /// Absent values give Vector3.zero, so a missing Lcl Translation or Lcl Rotation means
        /// none; any count other than three throws.
        /// </summary>
        private Vector3 ConvertToVector3(string value) {
            if (value == null || value == string.Empty) {
                return Vector3.zero;
            }
            var values = value.Split(new char[] { ',' });
            float[] values2 = Array.ConvertAll(values, new Converter<string, float>(ParseFloat));
            if (values2.Length != 3) {
                throw new Exception("Tried to convert to a Vector3 but wrong number of floats in string.");
            }
            return new Vector3(values2[0], values2[1], values2[2]);
        }

        /// <summary>
        /// Same splitting as ConvertToFloats. int.Parse accepts negative entries such as those
        /// found in polygon index arrays.
        /// </summary>
        private int[] ConvertToInts(string value) {
            if (value == null || value == string.Empty) {
                return null;
            }
            var values = value.Split(new char[] { ',' });
            return Array.ConvertAll(values, new Converter<string, int>(ParseInt));
        }

        private int ParseInt(string input) {
            return int.Parse(input, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Same splitting, with 64-bit parsing for the curve key times.
        /// </summary>
        private long[] ConvertToLongs(string value) {
            if (value == null || value == string.Empty) {
                return null;
            }
            var values = value.Split(new char[] { ',' });
            return Array.ConvertAll(values, new Converter<string, long>(ParseLong));
        }

        private long ParseLong(string input) {
            return long.Parse(input, CultureInfo.InvariantCulture);
        }

    }
}
