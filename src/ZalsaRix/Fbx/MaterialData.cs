/*
 * Collects a material's colours, unshaded flag and textures by type from parsed FBX text. It
 * exposes two keys: TextureKey compares materials by texture paths per type, and MaterialKey
 * compares them by everything else plus the atlas.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZalsaRix.Fbx {
	public class MaterialData {

		public const string REGEX =
			"Material: (\\d*), \"Material::([^\"]*)\", \"[\\s\\S]*?" +
			"\"Emissive\", \"Vector3D\", \"Vector\", \"\",(.*)[\\s\\S]*?" +
			"\"Diffuse\", \"Vector3D\", \"Vector\", \"\",(.*)";

		public const string MATERIAL_CONNECTION_REGEX =
			";Material::.*\n" +
			".*C: \"OO\",(\\d*),(\\d*)";

		public bool unshaded;
		public Color color;
		public Color emissive;
		public TextureAtlas textureAtlas;
		public bool diffuseHasAlpha;

		public TextureKey textureKey;
		private MaterialKey _materialKey;

		public MaterialData() { }

		/// <summary>
		/// The unshaded flag comes from the material name containing "unshaded", which is
		/// case-sensitive.
		/// </summary>
		public MaterialData(string name, Color emissive, Color diffuse) {
			color = diffuse;
			this.emissive = emissive;
			if (name.Contains("unshaded")) {
				unshaded = true;
			}
		}

		/// <summary>
		/// Built once on first read and then reused, so later SetTexture calls or atlas changes do
		/// not reach it; textureKey must already be set or the constructor will dereference null.
		/// </summary>
		public MaterialKey materialKey {
			get {
				if (_materialKey == null) {
					_materialKey = new MaterialKey(this);
				}
				return _materialKey;
			}
		}

		internal void SetTexture(Texture texture, string type) {
			if (textureKey == null) {
				this.textureKey = new TextureKey();
			}
			// Only a diffuse texture with alpha marks the material as having alpha; other texture
			// types never set this flag.
			if (type == "DiffuseColor" && texture.hasAlpha) {
				this.diffuseHasAlpha = true;
			}
			textureKey.textureByType[type] = texture;
		}

		internal void SetLayeredTexture(LayeredTexture layeredTexture, string type) {
			if (textureKey == null) {
				this.textureKey = new TextureKey();
			}
			if (type == "DiffuseColor" && layeredTexture.texture.hasAlpha) {
				this.diffuseHasAlpha = true;
			}
			textureKey.textureByType[type] = layeredTexture.texture;
		}

		public class TextureKey {

			public Dictionary<string, Texture> textureByType = new Dictionary<string, Texture>();

			public TextureKey() { }

			/// <summary>
			/// Will be true if they refer to the same texture, ignoring context
			/// </summary>
			public override bool Equals(object obj) {
				var other = obj as TextureKey;
				if (other == null) {
					return false;
				}
				// Both keys must hold exactly the same set of texture types before their paths are
				// compared one by one.
				if (!new HashSet<string>(textureByType.Keys).SetEquals(other.textureByType.Keys)) {
					return false;
				}
				foreach (var type in textureByType.Keys) {
					if (textureByType[type].path != other.textureByType[type].path) {
						return false;
					}
				}
				return true;
			}

			/// <summary>
			/// Every key hashes the same, so hashed collections separate keys only through Equals.
			/// </summary>
			public override int GetHashCode() {
				return 0;
			}

			public override string ToString() {
				string s = "Texture atlas = ";
				foreach (var t in textureByType.Keys) {
					s += t + ": " + textureByType[t].path + ", ";
				}
				return s;
			}

		}

		public class MaterialKey {

			public bool unshaded;
			public Color color;
			public Color emissive;
			public HashSet<string> textureTypes;
			public bool diffuseHasAlpha;
			public TextureAtlas textureAtlas;

			public MaterialKey(MaterialData md) {
				unshaded = md.unshaded;
				color = md.color;
				emissive = md.emissive;
				diffuseHasAlpha = md.diffuseHasAlpha;

				// The key records which texture types exist but not their paths; paths are
				// compared through TextureKey instead.
				textureTypes = new HashSet<string>(md.textureKey.textureByType.Keys);
				textureAtlas = md.textureAtlas;
				if (md.textureAtlas == null) {
					Debug.LogError("Error: Texture atlas should not be null when comparing MaterialKeys");
				}
			}

			public override bool Equals(object obj) {
				var other = obj as MaterialKey;
				if (other == null) {
					return false;
				}
				// Two materials with equal colours but different atlas references are different
				// keys, because the atlas is compared by reference.
				return unshaded == other.unshaded
				&& color == other.color
				&& emissive == other.emissive
				&& textureAtlas == other.textureAtlas
				&& textureTypes.SetEquals(other.textureTypes)
				&& diffuseHasAlpha == other.diffuseHasAlpha;
			}

			/// <summary>
			/// The texture types are added in without order, so equal type sets give the same hash
			/// whatever order the set enumerates them in.
			/// </summary>
			public override int GetHashCode() {
				int hash = 17;
				hash = hash * 23 + color.GetHashCode();
				hash = hash * 23 + emissive.GetHashCode();
				hash = hash * 23 + (unshaded ? 1 : 0);
				foreach (string type in textureTypes) {
					hash += type.GetHashCode();
				}
				return hash;
			}

			public override string ToString() {
				return "Material with Color = " + color + ", Emissive = " + emissive + ", Texture = " + textureAtlas.GetHashCode() + ", with alpha? = " + diffuseHasAlpha + ", Unshaded = " + unshaded;
			}
		}

	}

}
