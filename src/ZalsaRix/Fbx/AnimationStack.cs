/*
 * Holds an animation stack's name, captured by REGEX's second group, and its position among the
 * stacks as passed to the constructor.
 */
using UnityEngine;

namespace ZalsaRix.Fbx {
    public class AnimationStack {

        public const string REGEX = "AnimationStack: (\\d*), \"AnimStack::(.*?)\"[\\s\\S]*?}";

        public string name;

        public int orderInFile;

        public AnimationStack(string name, int numberInFile) {
            this.name = name;
            this.orderInFile = numberInFile;
        }
    }
}
