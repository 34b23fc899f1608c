/*
 * Records a texture's file name and whether it has alpha. Its regex constants capture the texture
 * id, relative filename and alpha source, plus links to layered textures and materials.
 */
using UnityEngine;

namespace ZalsaRix.Fbx {
	public class Texture {

		public const string REGEX =
			"}\n" +
			"\tTexture: (\\d*), \"[^\"]*\", \"\" {\n" +
			"[\\s\\S]*?" +
			"RelativeFilename: \"([^\"]*)\"[\\s\\S]*?" +
			"Texture_Alpha_Source: \"([^\"]*)\"";

		public const string TEXTURE_TO_LAYERED_TEXTURE_REGEX =
			";Texture::.*\n" +
			".*C: \"OO\",(\\d*),(\\d*)";

		public const string TEXTURE_TO_MATERIAL_REGEX =
			";Texture::.*\n" +
			".*C: \"OP\",(\\d*),(\\d*), \"(.*)\"";

		public string path;
		public bool hasAlpha;

		public Texture() { }

		/// <summary>
		/// Only the part after the final slash is kept, so textures in different folders with the
		/// same file name get equal paths.
		/// </summary>
		public Texture(string path, bool hasAlpha) {
			this.path = ExtensionMethods.TrimBeforeFinalSlash(path);
			this.hasAlpha = hasAlpha;
		}

	}

}
