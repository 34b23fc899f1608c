/*
 * Holds an object's model settings read from JSON and serves them to the spec through registered
 * getters. It turns animation ids into clip names and creates visual objects with scale and shadow
 * settings applied. For tiled models it supplies geometry from a map, and for voCollection specs
 * it computes bounds. SelectMesh turns parameter numbers into regex patterns and shows one
 * matching mesh controller per pattern.
 */
using UnityEngine;
using ZalsaRix.Fbx;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Text.RegularExpressions;
using System;

public class FBXSpec : AbstractObjectSpec
{
    public class SelectionParameters
    {
        public Coord coord;

        public SelectionParameters(Coord c)
        {
            coord = c;
        }
    }

    /// <summary>
    /// The owning ObjectSpec, stored at the end of Load; GetVOID and GetVO read it, so they need
    /// Load to have run.
    /// </summary>
    ObjectSpec spec;

    public string name;
    /// <summary>
    /// When set, bounds are computed at Load, mesh selection is passed to the voCollection manager,
    /// and FBXData skips shadow updates.
    /// </summary>
    public string voCollection = null;
    public SerializableVector3 center;
    public SerializableVector3 modelOffset;

    public SelectMesh selectMesh;

    public float scale;
    /// <summary>
    /// A zero vector means unset; GetVO fills it from scale the first time it runs.
    /// </summary>
    public SerializableVector3 scaleVector;
    public float guiScale = 1f;
    public SerializableVector3 guiRotation = new SerializableVector3(30, 125, 325);
    public SerializableVector3 guiOffset;
    public float animationMovementSpeed;
    //Will be used if no other default animation ids are set up
    public string defaultAnimation;
    public bool dontPlayDefaultAnimationAutomatically;

    /// <summary>
    /// Maps animation ids to clip names; GetAnimation falls back to defaultAnimation for ids that
    /// are not listed here.
    /// </summary>
    public Dictionary<string, NameFrames> animationsById;

    public bool alwaysReload;

    public float hueShift;
    public float baseHue;
    public string patternTexture;

    public TileFBX tileFbx;

    /// <summary>
    /// Compared with the global shadow level as 2 minus that level; shadows are turned off when the
    /// result is larger than this value.
    /// </summary>
    public int shadowDetailLevel;
    public string[] disableShadowMeshes;

    public string[] scaleTheseMeshes;
    public ScaleTransform scaleTransform;

    public bool countFirstForDuplicates;

    public bool canBeHidden;

    public bool adjustColliderForPaintingUnder;

    /// <summary>
    /// Not serialized; computed in Load and only when voCollection is set.
    /// </summary>
    [JsonIgnore]
    public Bounds angleZeroBounds;

    public FBXSpec()
    {

    }

    /// <summary>
    /// Registers the spec getters, gives selectMesh a reference back to this spec and gives tileFbx
    /// the spec's map. The tile map is set before the bounds are generated, so tile geometry can be
    /// enumerated by then.
    /// </summary>
    public override void Load(ObjectSpec spec)
    {
        spec.RegisterGet(this, EventsSpec.GetVOID, GetVOID);
        spec.RegisterGet(this, EventsSpec.CreateVO, GetVO);
        spec.RegisterGet(this, EventsSpec.GetCenter, GetCenter);
        spec.RegisterGet(this, EventsSpec.GetModelOffset, GetModelOffset);
        spec.RegisterGet(this, EventsSpec.GetScaleVector, GetScaleVector);
        spec.RegisterGet(this, EventsSpec.AlwaysReloadModel, AlwaysReloadModel);
        spec.RegisterGet(this, EventsSpec.GetGUIScale, GetGUIScale);
        spec.RegisterGet(this, EventsSpec.GetGUIRotation, GetGUIRotation);
        spec.RegisterGet(this, EventsSpec.GetGUIOffset, GetGUIOffset);


        if (selectMesh != null)
        {
            selectMesh.Load();
            selectMesh.fbx = this;
        }

        if(tileFbx != null)
        {
            tileFbx.map = spec.map;
        }

        if(voCollection != null)
        {
            GenerateAngleZeroBounds();
        }

        this.spec = spec;
    }

    /// <summary>
    /// Creates FBXData only if the object has none, so calling this again keeps the existing data.
    /// </summary>
    public override void CreateData(ObjectData o)
    {
        if(o.fbx == null)
        {
            o.fbx = new FBXData();
        }
    }
    
    
    private string GetVOID()
    {
        return spec.id;
    }

    /// <summary>
    /// Looks the model up by name in the mesh store. A missing name logs a warning and returns the
    /// "grey_fish" model. Tiled specs throw, because their geometry comes from TileFBX.
    /// </summary>
    internal FBXModel GetFbxModel()
    {
        if (tileFbx != null)
        {
            throw new Exception("Error: fbxspec.GetFbxModel() should not be called for tileFbx");
        }
        FBXModel fbxModel;
        if(Backbone.instance.meshStore.fbxModelById.TryGetValue(name, out fbxModel))
        {
            return fbxModel;
        }
        Debug.LogWarning("Missing model " + name + ", using grey fish!");
        return Backbone.instance.meshStore.fbxModelById["grey_fish"];
    }

    /// <summary>
    /// Fills in scaleVector once: a scale of 2 gives (2, 2, 2), and a scale of 0 gives (1, 1, 1).
    /// It then takes an instance from the game scene for the owning spec and applies shadow and
    /// hiding settings before returning it.
    /// </summary>
    public VisualObject GetVO()
    {
        if(scaleVector == Vector3.zero)
        {
            if(scale != 0)
            {
                scaleVector = Vector3.one * scale;
            }
            else
            {
                scaleVector = Vector3.one;
            }
        }
        VisualObject vo = Backbone.instance.gameScene.GetInstance(spec);

        if (disableShadowMeshes != null)
        {
            for (int i = 0; i < disableShadowMeshes.Length; i++)
            {
                vo.DisableShadow(disableShadowMeshes[i]);
            }
        }
        if(2 - GlobalSave.instance.shadowDetailLevel > shadowDetailLevel)
        {
            vo.DisableAllShadows();
        }

        vo.SetCanBeHidden(canBeHidden);

        return vo;
    }

    public Vector3 GetCenter()
    {
        return center;
    }

    private Vector3 GetModelOffset()
    {
        return modelOffset;
    }

    private Vector3 GetScaleVector()
    {
        return scaleVector;
    }

    /// <summary>
    /// An example: with animationsById holding "walk" mapped to the clip "Walk_01", "walk" gives
    /// "Walk_01", and "run" gives defaultAnimation.
    /// </summary>
    internal string GetAnimation(string id)
    {
        NameFrames nameFrames;
        if(animationsById != null && animationsById.TryGetValue(id, out nameFrames))
        {
            return nameFrames.name;
        }
        return defaultAnimation;
    }

    private bool AlwaysReloadModel()
    {
        return alwaysReload;
    }

    private Vector3 GetGUIOffset()
    {
        return guiOffset;
    }

    private Vector3 GetGUIRotation()
    {
        return guiRotation;
    }

    private float GetGUIScale()
    {
        return guiScale;
    }

    /// <summary>
    /// Tiled specs return their tile map; all others return the model from the mesh store.
    /// </summary>
    internal IGeometryContainer GetGeometryContainer()
    {
        if(tileFbx != null)
        {
            return tileFbx;
        }
        return GetFbxModel();
    }

    /// <summary>
    /// Grows angleZeroBounds from a default Bounds to hold every vertex of every geometry. Vertices
    /// of a geometry with an angle or an offset are rotated about Y and then shifted by the offset
    /// before being added.
    /// </summary>
    private void GenerateAngleZeroBounds()
    {

        angleZeroBounds = new Bounds();
        bool first = false;
        Quaternion rotation = new Quaternion();
        foreach(var g in GetGeometryContainer().GetGeometries())
        {
            if(g.angle != 0)
            {
                rotation = Quaternion.Euler(0, g.angle, 0);
            }
            foreach (Vector3 v in g.g.vertices)
            {
                if (first)
                {
                    angleZeroBounds.center = v;
                    first = false;
                }
                else if(g.angle != 0 || g.offset != Vector3.zero)
                {
                    angleZeroBounds.Encapsulate(rotation * v + g.offset);
                }
                else
                {
                    angleZeroBounds.Encapsulate(v);
                }
            }
        }
    }
    
    /// <summary>
    /// A map from tile characters to models, which produces geometry for each cell where the tile
    /// character appears in the map.
    /// </summary>
    public class TileFBX : Dictionary<char, TileFBX.Tile>, IGeometryContainer
    {
        public MapSpec map;

        public class Tile
        {
            public string fbx;
            public int angle;
            public int lightAngle;
        }

        /// <summary>
        /// This is an iterator, so lookups happen only while it is enumerated; a tile whose fbx
        /// name is not in the mesh store throws there.
        /// </summary>
        public IEnumerable<GeometryGroup> GetGeometries()
        {
            foreach(char code in Keys)
            {
                var tileData = this[code];
                var fbxModel = Backbone.instance.meshStore.fbxModelById[tileData.fbx];

                foreach (Coord offset in map.GetCoords(0, code))
                {
                    foreach (var g in fbxModel.geometries)
                    {
                        // The offset moves the geometry to the cell and rotates its translation by
                        // the tile angle. At angle 0 it is just the cell's position; at angle 90
                        // with a translation of (1, 0, 0) it is the cell position plus (-1, 0,
                        // -1).
                        yield return new GeometryGroup()
                        {
                            g = g,
                            offset = offset.ToVector() - g.translation + Quaternion.Euler(0, tileData.angle, 0) * g.translation,
                            angle = tileData.angle
                        };
                    }
                }
            }
        }
    }

    /// <summary>
    /// Chooses which mesh controllers of a visual object are shown, and optionally their textures,
    /// from parameter and random numbers.
    /// </summary>
    public class SelectMesh
    {
        public enum ParameterSelection
        {
            CoordMPlusN,
            Random
        }

        /// <summary>
        /// Each parameters entry lists the options for one parameter; each meshes entry is a format
        /// string whose {0}, {1}, and so on are filled with those parameters to form a regex.
        /// </summary>
        public List<string[]> parameters;
        public string[] meshes;
        public Dictionary<string, string> textureFilters;
        public string[] textures;
        [JsonIgnore]
        public FBXSpec fbx;

        public void Load()
        {
            
        }

        /// <summary>
        /// Every live mesh controller is hidden first. Then, for each meshes pattern, one
        /// controller whose name matches is shown, chosen by the random number at the same
        /// position. The matching order follows the dictionary's key order.
        /// </summary>
        internal void SelectMeshes(VisualObject vo, List<int> parameterNumbers, List<int> randomNumbers, List<int> randomTextureNumbers = null)
        {
            // This pads the caller's own list with zeros so that every mesh pattern has a random
            // number.
            while (randomNumbers.Count < meshes.Length)
            {
                randomNumbers.Add(0);
            }

            // voCollection specs hand the whole selection to the voCollection manager, after the
            // padding.
            if(fbx.voCollection != null)
            {
                Backbone.instance.gameScene.voCollectionManager.SelectMeshes(
                    vo, this, parameterNumbers, randomNumbers, randomTextureNumbers);
                return;
            }

            // Each parameter becomes "(?:all|option)". With options ["red", "blue"] and number 1,
            // this gives "(?:all|blue)"; a parameter with no number uses its first option.
            string[] parameterStrings = new string[parameters.Count];

            for (int i = 0; i < parameters.Count; i++)
            {
                if (i >= parameterNumbers.Count)
                {
                    parameterStrings[i] = "(?:all|" + parameters[i][0] + ")";
                }
                else
                {
                    parameterStrings[i] = "(?:all|" + parameters[i][
                        Utility.Mod(parameterNumbers[i], parameters[i].Length)] + ")";
                }
            }
            
            Dictionary<string, MeshController> allControllersByName =
                new Dictionary<string, MeshController>();

            // Controllers are keyed by name, so one with a duplicate name replaces the earlier
            // entry. Hidden children are included because of the true argument.
            foreach (MeshController mc in vo.GetComponentsInChildren<MeshController>(true))
            {
                if (!mc.destroyed)
                {
                    allControllersByName[mc.name] = mc;
                    mc.gameObject.SetActive(false);
                }
            }

            string regexString;

            AutoDictionary<int, List<string>> allControllerNamesByMeshNumber =
                new AutoDictionary<int, List<string>>();

            for (int i = 0; i < meshes.Length; i++)
            {
                // For example, the pattern "body_{0}" with "(?:all|blue)" becomes
                // "body_(?:all|blue)".
                regexString = string.Format(meshes[i], parameterStrings);

                foreach(string meshName in allControllersByName.Keys)
                {
                    // The match is not anchored, so the pattern can match anywhere inside the
                    // controller name.
                    if (Regex.Match(meshName, regexString).Success)
                    {
                        allControllerNamesByMeshNumber[i].Add(meshName);
                    }
                }

                // A pattern that matches no controller name shows nothing.
                if (allControllerNamesByMeshNumber[i].Count == 0)
                {
                    continue;
                }
                // With three matches and a random number of 4, the match at position 1 is chosen.
                string chosenMeshName = allControllerNamesByMeshNumber[i][randomNumbers[i] % 
                    allControllerNamesByMeshNumber[i].Count];

                MeshController chosenMesh = allControllersByName[chosenMeshName];
                chosenMesh.gameObject.SetActive(true);
                // Textures are chosen only when filters and texture numbers are both given. The
                // chosen mesh's filter is formatted like the mesh pattern, and one matching
                // texture is picked by randomTextureNumbers[i] modulo the number of matches.
                if(textureFilters != null && randomTextureNumbers != null)
                {
                    string theTextureFilter;
                    try
                    {
                        theTextureFilter = textureFilters[chosenMeshName];
                    }
                    catch(Exception e)
                    {
                        throw new Exception("Mesh name {0} is not in {1}.fbx.textureFilters".Insert(chosenMeshName, fbx.name), e);
                    }

                    string textureRegexString = string.Format(theTextureFilter, parameterStrings);

                    List<string> theTextures = new List<string>();

                    foreach(string textureName in textures)
                    {
                        if (Regex.Match(textureName, textureRegexString).Success)
                        {
                            theTextures.Add(textureName);
                        }
                    }

                    chosenMesh.SetDynamicProperties(fbx.hueShift, theTextures[randomTextureNumbers[i] % theTextures.Count]);
                }
            }

            // Called once after all patterns, so the visual object sees the final set of active
            // controllers.
            vo.RefreshMeshControllers();
        }
    }

    /// <summary>
    /// One animationsById entry; only name is read here.
    /// </summary>
    public class NameFrames
    {
        public string name;
        public int frames;
    }

    /// <summary>
    /// Passed unchanged to VisualObject.SetSize together with scaleTheseMeshes.
    /// </summary>
    public class ScaleTransform
    {
        public Vector3 linearTransform;
        public Vector3 constantTransform;
        public Vector3 constantEuler;
    }

}
