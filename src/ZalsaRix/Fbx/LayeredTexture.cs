/*
 * Holds the single texture that a layered texture from the FBX text resolves to; ToString reads
 * its path, so SetTexture must run first.
 */
using UnityEngine;

namespace ZalsaRix.Fbx {

	public class LayeredTexture {

		public const string REGEX = "LayeredTexture: (\\d*)[\\s\\S]*?}";

		public const string LAYERED_TEXTURE_TO_MATERIAL_REGEX =
			";LayeredTexture::.*\n" +
			".*C: \"OP\",(\\d*),(\\d*), \"(.*)\"";

		public Texture texture;

		internal void SetTexture(Texture texture) {
			this.texture = texture;
		}

		public override string ToString() {
			return texture.path;
		}

	}

}
