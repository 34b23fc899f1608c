/*
 * Declares no fields or behaviour; only a parameterless constructor.
 */
using UnityEngine;

namespace ZalsaRix.Fbx {
    public class NodeAttribute {

        public NodeAttribute() { }
    }
}
