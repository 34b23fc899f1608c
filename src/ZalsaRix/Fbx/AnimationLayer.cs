/*
 * Represents an animation layer whose only state is the stack it belongs to, assigned after
 * linking through an OO connection line.
 */
using UnityEngine;

namespace ZalsaRix.Fbx {
    public class AnimationLayer {

        public const string REGEX = "AnimationLayer: (\\d*)[\\s\\S]*?}";

        public const string ANIM_LAYER_TO_ANIM_STACK = ";AnimLayer::.*AnimStack::.*\\n.*C: \"OO\",(\\d*),(\\d*)";

        public AnimationStack animationStack;

        public AnimationLayer() { }

        public void AssignAnimationStack(AnimationStack animationStack) {
            this.animationStack = animationStack;
        }
    }
}
