/*
 * Trade block of a message: a one-row grid of the wanted objects, with unfilled wants desaturated,
 * and a follow-up text once all are filled. Clicking a desaturated entry checks the object in the
 * player's hand on the model thread. A match fills that want, removes the object from the game and
 * reloads the window. Filling the last want completes the trade and runs its action.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using TMPro;
using Newtonsoft.Json;

public class Trade : Layout
{
    ObjectGrid grid;
    [JsonIgnore]
    MessageData mData;
    bool newMessage;
    TextWrapper afterTrade;

    public Trade() { }

    public override void CreateUI()
    {
        base.CreateUI();

        this.Add(out grid).OnClickFullData(ClickOnContents).CellSize(120, 120).Contraint(GridLayoutGroup.Constraint.FixedRowCount, 1).FlexibleWidth(0).Finish();

        Vertical().ChildAlignment(TextAnchor.UpperCenter).Spacing(25).Padding(0, 0, 0, 20).DisableChildForceExpandWidth().DisableChildForceExpandHeight();
        OpenStyle(StyleSheet.MessageReply);
        OpenStyle(StyleSheet.MessageChosenReply);
        this.Add(out afterTrade).Finish();
        CloseStyle();
        CloseStyle();
    }

    public override void Style()
    {
        base.Style();
    }

    public Trade NewMessage()
    {
        newMessage = true;
        return this;
    }

    internal void SetTrade(MessageData mData)
    {
        // The grid is emptied and the block hidden first; it is shown again only from the render
        // callback, once the entries are built.
        grid.ReturnContentsButtonsToPool();

        gameObject.SetActive(false);
        if (mData == null)
            return;

        this.mData = mData;

        if(mData.trade != null)
        {
            ModelThread.Do(() =>
            {
                List<ObjectButton.Data> contentsList = new List<ObjectButton.Data>();
                int i = 0;
                bool allFilled = true;
                foreach (TradeWant want in mData.trade.want)
                {
                    var spec = SingletonPrefab<Backbone>.instance.store.allObjectSpecs[want.id];
                    var d = new ObjectButton.Data(spec);
                    // The id is replaced with the want's index, since the grid re-sorts entries
                    // and ClickOnContents needs the index to find the want.
                    d.id = i.ToString();

                    if (want.fullyGrown)
                        d.name += "\n" + SS.Get("tradeFullyGrown");

                    if (want.filled)
                    {
                        contentsList.Add(d);
                    }
                    else
                    {
                        // Desaturation marks an unfilled want and is the flag that makes the entry
                        // clickable.
                        d.desaturate = true;
                        contentsList.Add(d);
                        allFilled = false;
                    }
                    i++;
                }

                RenderThread.Do(() =>
                {
                    gameObject.SetActive(true);
                    rectTransform.SetAsLastSibling();

                    grid.SetObjectsAndNames(contentsList);

                    // The follow-up text appears only when every want is filled, with the
                    // message's inserts localized.
                    if(allFilled)
                    {
                        string[] inserts;

                        if (mData.inserts != null)
                            inserts = mData.inserts.SSAll().ToArray();
                        else
                            inserts = new string[0];

                        afterTrade.gameObject.SetActive(true);
                        afterTrade.Text(SS.Get(mData.id + ".afterTrade", inserts));
                    }
                    else
                        afterTrade.gameObject.SetActive(false);
                });
            });
        }
        else
        {
            this.gameObject.SetActive(false);
        }

        // Moves the block to the end of its parent's children at once; the render callback repeats
        // this after showing it.
        rectTransform.SetAsLastSibling();
    }

    void ClickOnContents(ObjectButton.Data data)
    {
        // Entries for filled wants ignore clicks.
        if(data.desaturate)
        {
            ModelThread.Do(() =>
            {
                int idx = int.Parse(data.id);
                var o = ModelThread.model.playerData.handData.GetFirstObject();
                TradeWant want = mData.trade.want[idx];

                // The held object must have the wanted spec; a want marked fullyGrown also rejects
                // an animal that is not yet grown.
                if (o != null && o.specId == data.spec.id)
                {
                    if(want.fullyGrown && o.animal != null && !o.animal.IsFullyGrown())
                    {
                        RenderThread.Do(() =>
                        {
                            SingletonPrefab<Backbone>.instance.gameUI.notificationBox.SetNotification(SS.Get("offeredItemIsNotFullyGrown"));
                        });
                        return;
                    }

                    want.filled = true;
                    ModelThread.model.playerData.handData.RemoveFirstObjectFromGame();

                    RenderThread.Do(() =>
                    {
                        if (newMessage)
                            SingletonPrefab<Backbone>.instance.gameUI.newMessage.Reload();
                        else
                            SingletonPrefab<Backbone>.instance.gameUI.messageWindow.Reload();
                    });

                    // Returns while any want stays unfilled. For example, with two wants, filling
                    // the second after the first completes the trade.
                    foreach (TradeWant w in mData.trade.want)
                    {
                        if (!w.filled)
                            return;
                    }

                    mData.trade.complete = true;
                    ModelThread.model.playerData.scenario.Do(mData.trade.doOnComplete);

                    RenderThread.Do(() =>
                    {
                        SingletonPrefab<Backbone>.instance.gameUI.notificationBox.SetNotification(SS.Get("tradeComplete"));
                        // Counts the finished trade in the global save.
                        GlobalSave.instance.AddValue("trades");
                    });
                }

                else if (o != null)
                {
                    RenderThread.Do(() =>
                    {
                        SingletonPrefab<Backbone>.instance.gameUI.notificationBox.SetNotification(SS.Get("offeredItemDoesNotMatchTrade"));
                    });
                }
                else
                {
                    // Empty hand: tells the player to pick up the wanted object and drop it here.
                    RenderThread.Do(() =>
                    {
                        SingletonPrefab<Backbone>.instance.gameUI.notificationBox.SetNotification(SS.Get("pickUpCorrectObjectAndDropHereToCompleteTrade"));
                    });
                }

            });



        }
    }
}
