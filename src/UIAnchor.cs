using System;

/// <summary>
/// Anchor and pivot positions. The eight base flags each name one position on one axis:
/// Upper, Middle, Lower, FillY (vertical) and Left, CenterX, Right, FillX (horizontal). Every
/// other name combines one flag of each axis, and names for the same position share one value.
/// Center is the middle-centre position; as a flag (UIKit's x test) UIExtensions.Matches reads
/// only its horizontal part.
/// </summary>
[Flags]
public enum UIAnchor
{
    Upper = 1,
    Middle = 2,
    Lower = 4,
    FillY = 8,
    Left = 16,
    CenterX = 32,
    Right = 64,
    FillX = 128,

    LEFT = Left,
    STRETCH_VERTICAL = FillY,

    TopLeft = Upper | Left,
    UpperLeft = TopLeft,
    TopCenter = Upper | CenterX,
    TopCentre = TopCenter,
    CenterTop = TopCenter,
    UpperCenter = TopCenter,
    UPPER_CENTER = TopCenter,
    North = TopCenter,
    Top = TopCenter,
    TopRight = Upper | Right,
    UpperRight = TopRight,
    NorthEast = TopRight,

    MiddleLeft = Middle | Left,
    CenterLeft = MiddleLeft,
    West = MiddleLeft,
    Center = Middle | CenterX,
    Centre = Center,
    Centred = Center,
    MiddleCenter = Center,
    MiddleRight = Middle | Right,
    CenterRight = MiddleRight,

    BottomLeft = Lower | Left,
    LowerLeft = BottomLeft,
    BottomCenter = Lower | CenterX,
    BottomCentre = BottomCenter,
    LowerCenter = BottomCenter,
    MiddleBottom = BottomCenter,
    South = BottomCenter,
    Bottom = BottomCenter,
    BottomRight = Lower | Right,
    LowerRight = BottomRight,

    TopStretch = Upper | FillX,
    HorStretchTop = TopStretch,
    StretchTop = TopStretch,
    FillHorizonatally = TopStretch,
    MiddleStretch = Middle | FillX,
    HorStretchMiddle = MiddleStretch,
    BottomStretch = Lower | FillX,
    SouthStretch = BottomStretch,

    WestStretch = Left | FillY,
    LeftStretch = WestStretch,
    VertStretchLeft = WestStretch,
    StretchCenter = CenterX | FillY,
    FillVertically = StretchCenter,

    Stretch = FillX | FillY,
    StretchAll = Stretch,
    Fill = Stretch
}
