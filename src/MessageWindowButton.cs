using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine.UI;

public class MessageWindowButton : FlatImageButton
{
    public TextWrapper text;

    public MessageWindowButton()
    {
    }

    public override void CreateUI()
    {
        base.CreateUI();
        this.Add(out text).Alignment(TextAlignmentOptions.Midline).Anchor(0.63f, 0.796f, 0.56f, 0.721f).Finish();
    }

    public override void Style()
    {
        base.Style();
    }

    /// <summary>
    /// Zero shows the plain icon and hides the counter. Any other value shows the "new" icon with
    /// the count.
    /// </summary>
    internal void SetNumberOfNewMessages(int n)
    {
        if (n == 0)
        {
            Image("message", 0.6f);
            text.gameObject.SetActive(false);
        }
        else
        {
            Image("message_new", 0.6f);
            text.Text(n.ToString());
            text.gameObject.SetActive(true);
        }
    }
}
