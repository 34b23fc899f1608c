using System;
using System.Text.RegularExpressions;
using UnityEngine.EventSystems;

/// <summary>
/// A text whose &lt;link="..."&gt; tags can be clicked: a click reports the link's id to the
/// LinkCallback. The text is not laid out into glyphs here, so a click reports the text's first
/// link. With hover set, the text takes the style's highlighted font colour under the pointer.
/// </summary>
public class LinkTextWrapper : TextWrapper, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    static readonly Regex LinkTag = new Regex("<link=\"?([^\">]*)\"?>");

    public bool hover = true;
    Action<string> linkCallback;
    UnityEngine.UI.ColorBlock fontColorBlock;

    public override void CreateUI()
    {
        base.CreateUI();
        text.raycastTarget = true;
    }

    public override void Style()
    {
        base.Style();
        fontColorBlock = style.fontColorBlock;
    }

    public LinkTextWrapper LinkCallback(Action<string> linkCallback)
    {
        this.linkCallback = linkCallback;
        return this;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        Match link = LinkTag.Match(text.text ?? string.Empty);
        if (link.Success && linkCallback != null) {
            linkCallback(link.Groups[1].Value);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (hover) {
            Color(fontColorBlock.highlightedColor);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (hover) {
            Color(fontColorBlock.normalColor);
        }
    }
}
