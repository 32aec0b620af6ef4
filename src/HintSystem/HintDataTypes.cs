/*
 * Declares hint enums: the hint kind, a placement direction (None plus eight sides and corners),
 * and appear or disappear triggers.
 */
namespace TerraScape.HintSystem
{
    public enum HintType
    {
        NONE, Tutorial
    }


    public enum HintDirection
    {
        None,
        Top,
        Bottom,
        Left,
        Right,
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }

    public enum HintTrigger
    {
        Appears, Disappears
    }

}
