/*
 * A centered text block that shows an icon above a value, with overloads that scale the icon and
 * add a colored heading line. The static GetText overloads build the same kinds of strings for
 * callers without a StatColumn.
 */
using UnityEngine;
using static Utility;
using TMPro;
using UnityEngine.EventSystems;

public class StatColumn : TextWrapper
{
    Color headingColor;

    public StatColumn() { }

    public override void CreateUI()
    {
        base.CreateUI();
        Alignment(TextAlignmentOptions.Midline).LineSpacing(45).Height(83);
    }

    public override void Style()
    {
        base.Style();

        // Cached for the heading line; the heading overload of SetValue reads it, so Style must
        // have run before that call.
        headingColor = style.backgroundColor;
    }

    public StatColumn SetValue(string icon, double value, string format)
    {
        Text("{0}\n{1}".Insert(Utility.TextSprite(icon,1,false), value.ToString(format)));
        return this;
    }

    public StatColumn SetText(string icon, string text)
    {
        Text("{0}\n{1}".Insert(Utility.TextSprite(icon,1,false), text));
        return this;
    }

    public StatColumn SetValue(string icon, int value, string format, int sizeOutOf100, string heading)
    {
        // Gives three lines: the icon scaled to sizeOutOf100 percent, the formatted value, and the
        // heading at 80% size in headingColor written as hex; a size of 120 wraps the icon in
        // <size=120%>.
        Text("<size={0}%>{1}</size>\n{2}\n<size=80%><#{3}>{4}".Insert(sizeOutOf100, Utility.TextSprite(icon,1,false), value.ToString(format), headingColor.ToHex(), heading));
        return this;
    }

    public static string GetText(string icon, double value, string format)
    {
        return "{0}\n{1}".Insert(Utility.TextSprite(icon,1,false), value.ToString(format));
    }

    public static string GetText(string icon, string textValue)
    {
        return "{0}\n{1}".Insert(Utility.TextSprite(icon,1,false), textValue);
    }

    public static string GetText(string icon, string textValue, int sizeOutOf100)
    {
        return "<size={0}%>{1}</size>\n{2}".Insert(sizeOutOf100, Utility.TextSprite(icon,1,false), textValue);
    }

    public static string GetText(string icon, double value, string format, int sizeOutOf100)
    {
        return "<size={0}%>{1}</size>\n{2}\n".Insert(sizeOutOf100,Utility.TextSprite(icon, 1,false), value.ToString(format));
    }
}
