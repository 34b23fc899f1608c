// Stand-in for UnityEngine.UI.ColorBlock, and Navigation (Unity UI package): value structs.
using System;

namespace UnityEngine.UI
{
    public struct ColorBlock : IEquatable<ColorBlock>
    {
        public Color normalColor;
        public Color highlightedColor;
        public Color pressedColor;
        public Color selectedColor;
        public Color disabledColor;
        public float colorMultiplier;
        public float fadeDuration;

        public static ColorBlock defaultColorBlock
        {
            get
            {
                return new ColorBlock
                {
                    normalColor = Color.white,
                    highlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f),
                    pressedColor = new Color(0.7843137f, 0.7843137f, 0.7843137f, 1f),
                    selectedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f),
                    disabledColor = new Color(0.7843137f, 0.7843137f, 0.7843137f, 0.5019608f),
                    colorMultiplier = 1f,
                    fadeDuration = 0.1f
                };
            }
        }

        public bool Equals(ColorBlock other)
        {
            return normalColor == other.normalColor && highlightedColor == other.highlightedColor
                && pressedColor == other.pressedColor && selectedColor == other.selectedColor
                && disabledColor == other.disabledColor && colorMultiplier == other.colorMultiplier
                && fadeDuration == other.fadeDuration;
        }

        public override bool Equals(object obj) { return obj is ColorBlock && Equals((ColorBlock)obj); }
        public override int GetHashCode()
        {
            return HashCode.Combine(normalColor, highlightedColor, pressedColor, selectedColor, disabledColor, colorMultiplier, fadeDuration);
        }
        public static bool operator ==(ColorBlock a, ColorBlock b) { return a.Equals(b); }
        public static bool operator !=(ColorBlock a, ColorBlock b) { return !a.Equals(b); }
    }

    public struct Navigation : IEquatable<Navigation>
    {
        /// <summary>
        /// Only None and Automatic are declared; Unity's Mode also has Horizontal (1), Vertical (2)
        /// and Explicit (4), so Automatic is the two axis flags together.
        /// </summary>
        [Flags]
        public enum Mode { None = 0, Automatic = 3 }

        public Mode mode;
        public Selectable selectOnUp;
        public Selectable selectOnDown;
        public Selectable selectOnLeft;
        public Selectable selectOnRight;

        public static Navigation defaultNavigation { get { return new Navigation { mode = Mode.Automatic }; } }

        public bool Equals(Navigation other)
        {
            return mode == other.mode && selectOnUp == other.selectOnUp && selectOnDown == other.selectOnDown
                && selectOnLeft == other.selectOnLeft && selectOnRight == other.selectOnRight;
        }
    }
}
