// Stand-in for the TextMesh Pro enums (TMPro): FontStyles, TextAlignmentOptions, TextOverflowModes.
using System;

namespace TMPro
{
    [Flags]
    public enum FontStyles
    {
        Bold = 1, UpperCase = 16, SmallCaps = 32
    }

    /// <summary>A horizontal flag (1 left, 2 centre, 4 right, 8 justified) with a vertical one (256 top, 512 middle, 1024 bottom, 4096 midline).</summary>
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264,
        Left = 513, Center = 514, Right = 516,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028,
        MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100
    }

    public enum TextOverflowModes { Truncate = 3 }
}
