/*
 * Reply area of a message: a pooled button for each possible answer or, once one is chosen, a line
 * showing it. Clicking a button checks the answer's requirement on the model thread, runs its
 * action, records the choice and reloads the window. NewMessage selects which window reloads.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using TMPro;
using Newtonsoft.Json;

public class Reply : Layout
{
    ObjectPoolContainer buttonPool;
    TextWrapper reply;
    [JsonIgnore]
    MessageData mData;
    bool newMessage;

    public Reply() { }

    public override void CreateUI()
    {
        base.CreateUI();

        this.Add(out buttonPool).SetCreateMethod(CreateButton).Finish();

        Vertical().Spacing(10).Padding(0, 0, 55, 0);
        OpenStyle(StyleSheet.MessageReply);
        OpenStyle(StyleSheet.MessageChosenReply);
        this.Add(out reply).Finish();
        CloseStyle();
        CloseStyle();
    }

    public override void Style()
    {
        base.Style();
    }

    public Reply NewMessage()
    {
        newMessage = true;
        return this;
    }

    FlatTextButton CreateButton()
    {
        OpenStyle(StyleSheet.Global);
        OpenStyle(StyleSheet.GameUI);
        OpenStyle(StyleSheet.MessageReply);
        FlatTextButton button;
        this.Add(out button).Anchor(UIAnchor.WestStretch).Height(33).Finish();
        button.textWrapper.Alignment(TextAlignmentOptions.MidlineLeft);
        // The handler reads button.id when clicked, so reassigning id on reuse changes the answer
        // it sends.
        button.OnClick(() => OnClick(button.id));
        CloseStyle();
        CloseStyle();
        CloseStyle();
        return button;
    }

    internal void SetReplies(MessageData mData)
    {
        // Buttons from the previous message go back to the pool before anything else, including in
        // the null case.
        buttonPool.ReturnAllToPool();

        if(mData == null)
        {
            gameObject.SetActive(false);
            return;
        }

        this.mData = mData;
        string[] inserts;

        if (mData.inserts != null)
            inserts = mData.inserts.SSAll().ToArray();
        else
            inserts = new string[0];

        // A yourReply of 0 means no answer yet; otherwise it holds the chosen index plus 1, e.g. 2
        // shows the text under reply key index 1.
        if(mData.yourReply == 0)
        {
            reply.gameObject.SetActive(false);

            if (mData.buttons != null)
            {
                for (int i = 0; i < mData.buttons.Count; i++)
                {
                    string s = mData.id + ".reply." + i;
                    var button = buttonPool.GetInstance<FlatTextButton>();
                    button.Text(SS.Get(s, inserts));
                    button.OnPointerExit(null);
                    button.rectTransform.SetParent(rectTransform, false);
                    // The index is kept as text so the click handler can find the matching entry
                    // in buttons.
                    button.id = i.ToString();
                }

                gameObject.SetActive(true);
            }
            else
            {
                gameObject.SetActive(false);
                return;
            }
        }
        else
        {
            reply.Text(SS.Get("youReplied", SS.Get(mData.id + ".reply." + (mData.yourReply - 1), inserts)));
            reply.gameObject.SetActive(true);
            gameObject.SetActive(true);
        }

        // Moves the block to the end of its parent's children.
        rectTransform.SetAsLastSibling();
    }

    private void OnClick(string id)
    {

        ModelThread.Do(() =>
        {
            MessageButton b = mData.buttons[int.Parse(id)];
            if(b.req != null)
            {
                // An unmet requirement shows a not-enough-money notice and leaves the reply
                // unrecorded.
                if(!b.req.IsComplete(ModelThread.model))
                {
                    RenderThread.Do(() =>
                    {
                        SingletonPrefab<Backbone>.instance.gameUI.notificationBox.SetNotification(SS.Get("notEnoughMoney"));
                    });
                    return;
                }
            }

            ModelThread.model.playerData.scenario.Do(b.doOnClick);
            // Stored plus one so 0 keeps meaning no answer.
            mData.yourReply = int.Parse(id) + 1;

            RenderThread.Do(() =>
            {
                // The flag set by NewMessage picks the window to reload.
                if(newMessage)
                    SingletonPrefab<Backbone>.instance.gameUI.newMessage.Reload();
                else
                    SingletonPrefab<Backbone>.instance.gameUI.messageWindow.Reload();
            });
        });



    }
}
