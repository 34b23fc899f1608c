/// <summary>
/// One option of a DropdownWrapper: a string id or a number to tell options apart, the shown text
/// and, for a language option, the font to show it in.
/// </summary>
public class DropdownData
{
    public string id;
    public int number;
    public string text;
    /// <summary>
    /// Font override prefix (see Style.GetOverrideFont); null uses the style's font.
    /// </summary>
    public string font;

    public DropdownData(string id, string text, string font = null)
    {
        this.id = id;
        this.text = text;
        this.font = font;
    }

    public DropdownData(int number, string text)
    {
        this.number = number;
        this.text = text;
    }
}
