// Stand-in for Vectrosity (a line-drawing library): VectorLine holds the end caps registered by name;
// nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
    public enum EndCap { Both }

    public class VectorLine
    {
        private static readonly Dictionary<string, (EndCap capType, float offset, Texture2D[] textures)> endCaps =
            new Dictionary<string, (EndCap, float, Texture2D[])>();

        /// <summary>Registers an end cap by name, for lines whose endCap is set to it.</summary>
        public static void SetEndCap(string name, EndCap capType, float offset, params Texture2D[] textures)
        {
            endCaps[name] = (capType, offset, textures);
        }
    }
}
