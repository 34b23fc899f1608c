using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;
using TMPro;
using UnityEngine.UI;
using System;

/// <summary>
/// Shows one MessageData. The body comes from string-table entries keyed id + ".text." / ".image."
/// / ".rawimage." / ".model." / ".infobutton." + index. Each element type has its own pool, so a
/// rebuild reuses widgets instead of creating new ones.
/// </summary>
public class MessageArea : UIObject
{
    ObjectPoolContainer textPool;
    ObjectPoolContainer imagePool;
    ObjectPoolContainer rawImagePool;
    ObjectPoolContainer modelPool;
    ObjectPoolContainer infoPool;
    ObjectGrid objectGrid;
    Layout table;
    ScrollViewWrapperPanel scrollView;
    Reply reply;
    Trade trade;
    LevelUp levelUp;

    MessageData cachedMessageData = null;
    bool newMessage = false;

    public MessageArea()
    {
    }

    public override void CreateUI()
    {
        // Each pool builds its widgets with the matching Create method below. Those methods add
        // the widgets into table, which must exist before the first GetInstance call.
        Add(out textPool).SetCreateMethod(CreateText).Finish();
        Add(out imagePool).SetCreateMethod(CreateImage).Finish();
        Add(out rawImagePool).SetCreateMethod(CreateRawImage).Finish();
        Add(out modelPool).SetCreateMethod(CreateModel).Finish();
        Add(out infoPool).SetCreateMethod(CreateInfo).Finish();

        OpenStyle(StyleSheet.MessageAreaBackground)
            .Add(out scrollView)
                .AddScrollBar(18)
                .Anchor(UIAnchor.FillVertically)
            .Finish()
        .CloseStyle();

        this.Add(out table)
            .Vertical()
            .ChildAlignment(TextAnchor.UpperCenter)
            .DisableChildForceExpandWidth()
            .DisableChildForceExpandHeight()
            .Padding(20,20,20,20)
            .Anchor(UIAnchor.FillHorizonatally)
            .Add(out reply)
            .Finish()
            .Add(out trade)
            .Finish()
            .Add(out objectGrid)
                .OnClick(ClickOnContents)
                .Maskable()
                .CellSize(90, 90)
                .FlexibleWidth(0)
            .Finish()
        .Finish();

        // The table is the scrolled content. Its vertical fit is set to preferred size so the
        // scroll range grows with the message body.
        scrollView.SetScrollableArea(table.rectTransform);
        table.Offset(0,0,0,0);
        table.contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        table.contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
    }

    public override void Style()
    {
    }

    /// <summary>
    /// Marks this area as showing a freshly arrived message. The flag is later passed to the
    /// level-up view.
    /// </summary>
    public MessageArea NewMessage()
    {
        reply.NewMessage();
        newMessage = true;
        return this;
    }

    /// <summary>
    /// Pool factory for body text. The three styles are opened and closed in matching order so the
    /// style stack is left as it was.
    /// </summary>
    LinkTextWrapper CreateText()
    {
        OpenStyle(StyleSheet.Global);
        OpenStyle(StyleSheet.GameUI);
        OpenStyle(StyleSheet.MessageText);

        LinkTextWrapper t;
        table.Add(out t).Alignment(TextAlignmentOptions.TopLeft).Margin(0, 0, 27, 27).Finish();

        CloseStyle();
        CloseStyle();
        CloseStyle();
        return t;
    }

    ImageWrapper CreateImage()
    {
        OpenStyle(StyleSheet.Global);
        OpenStyle(StyleSheet.GameUI);

        ImageWrapper i;
        table.Add(out i).Finish();

        CloseStyle();
        CloseStyle();
        return i;
    }

    RawImageWrapper CreateRawImage()
    {
        OpenStyle(StyleSheet.Global);
        OpenStyle(StyleSheet.GameUI);

        RawImageWrapper i;
        table.Add(out i).Width(355).Height(200).Finish();

        CloseStyle();
        CloseStyle();
        return i;
    }

    /// <summary>
    /// Pool factory for 3D model previews. It is made maskable so models are clipped by the scroll
    /// view.
    /// </summary>
    ModelWrapper CreateModel()
    {
        OpenStyle(StyleSheet.Global);
        OpenStyle(StyleSheet.GameUI);

        ModelWrapper i;
        table.Add(out i).Height(120).Finish();
        i.SetMaskable(true);

        CloseStyle();
        CloseStyle();
        return i;
    }

    ObjectInfoButton CreateInfo()
    {
        OpenStyle(StyleSheet.Global);
        OpenStyle(StyleSheet.GameUI);
        OpenStyle(StyleSheet.ResearchObjectButton);

        ObjectInfoButton i;
        table.Add(out i).Width(307).Height(166).Finish();
        i.SetMaskable();

        CloseStyle();
        CloseStyle();
        CloseStyle();
        return i;
    }

    /// <summary>
    /// The level-up view is created lazily on first need and then kept. It is placed first in the
    /// table so it sits above any other content, and it starts hidden.
    /// </summary>
    void InstantiateLevelUpIfReq()
    {
        if (levelUp == null)
        {
            table.Add(out levelUp).Finish();
            levelUp.rectTransform.SetAsFirstSibling();
            levelUp.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The message is cached first so that Reload and a click on enclosed contents can rebuild the
    /// same message. Clear must run before any pooled element is taken, or old elements would stay
    /// visible.
    /// </summary>
    public void SetMessage(MessageData mData)
    {
        cachedMessageData = mData;
        Clear();
        // A null message only empties the replies and trade sections after the clear.
        if (mData == null)
        {
            reply.SetReplies(null);
            trade.SetTrade(null);
            return;
        }

        // Opening a message marks it as read.
        mData.isNew = false;

        // A level-up message shows only the level-up view, replies and trade. It returns before
        // the body, objectives and enclosed grid are built.
        if (mData.levelUp != 0)
        {
            InstantiateLevelUpIfReq();
            ObjectData levelUpObject = ModelThread.model.GetObjectByUID(mData.levelUp);
            if (levelUpObject != null)
            {
                levelUp.SetStaffRenderThread(levelUpObject, mData.uid, newMessage);
            }
            reply.SetReplies(mData);
            trade.SetTrade(mData);
            return;
        }

        // When there are no inserts, an empty array keeps SS.Get calls uniform.
        string[] inserts;
        if (mData.inserts != null)
            inserts = mData.inserts.SSAll().ToArray();
        else
            inserts = new string[]{};

        // Indices 0 to 98 are tried in order, so a message body has at most 99 elements. At each
        // index, text takes priority over image, image over raw image, and so on. The first index
        // with no entry of any kind ends the body, so a gap hides every later index.
        for (int i = 0; i < 99; i++)
        {
            string stringIndex = mData.id + ".text." + i;
            if ((SS.Exists(stringIndex)))
            {
                LinkTextWrapper t = textPool.GetInstance<LinkTextWrapper>();
                t.Text(SS.Get(stringIndex, inserts));
                t.LinkCallback(LinkCallback);
                t.hover = false;
                t.rectTransform.SetParent(table.rectTransform, false);
            }
            else
            {
                stringIndex = mData.id + ".image." + i;
                if (SS.Exists(stringIndex))
                {
                    // The value is "name" or "name,hexColour".
                    string s = SS.Get(stringIndex, inserts);
                    string[] split = s.Split(',');
                    ImageWrapper image = imagePool.GetInstance<ImageWrapper>();
                    image.Image(split[0]);
                    if (split.Length > 1)
                        image.Color(Utility.ColorFromHex(split[1]));
                    else
                        image.Color(Color.white);
                    image.rectTransform.SetParent(table.rectTransform, false);
                }
                else
                {
                    stringIndex = mData.id + ".rawimage." + i;
                    if (SS.Exists(stringIndex))
                    {
                        string s = SS.Get(stringIndex, inserts);
                        string[] split = s.Split(',');
                        RawImageWrapper rawImage = rawImagePool.GetInstance<RawImageWrapper>();
                        // Only the first comma-separated field is used, as an image name.
                        LoadRawImage(split[0], rawImage);
                        rawImage.rectTransform.SetParent(table.rectTransform, false);
                    }
                    else
                    {
                        stringIndex = mData.id + ".model." + i;
                        if (SS.Exists(stringIndex))
                        {
                            string s = SS.Get(stringIndex, inserts);
                            ModelWrapper modelWrapper = modelPool.GetInstance<ModelWrapper>();
                            ObjectSpec spec = null;
                            // The dictionary indexer throws for an unknown name. The error is
                            // logged, and continue moves on to the next index rather than ending
                            // the body.
                            try
                            {
                                spec = SingletonPrefab<Backbone>.instance.store.allObjectSpecs[s];
                            }
                            catch (Exception)
                            {
                                Debug.LogException(new Exception("Error: cannot find a spec for model in message: " + s));
                            }
                            if (spec == null)
                            {
                                continue;
                            }
                            modelWrapper.Model(s);
                            if (spec.fbx != null && spec.fbx.selectMesh != null)
                                spec.fbx.selectMesh.SelectMeshes(modelWrapper.vo, new List<int>(), new List<int>(), null);
                            modelWrapper.rectTransform.SetParent(table.rectTransform, false);
                            // The model grows from 0.75 to 1.15 over 1.1 s after a 0.3 s delay,
                            // drops to 1.05 in 0.1 s, then settles at 1.1 in 0.066 s.
                            if (mData.animateGrowth)
                            {
                                modelWrapper.rectTransform.localScale = Vector3.one * 0.75f;
                                modelWrapper.WriggleIfAppropriate();
                                Go.to(modelWrapper.rectTransform, 1.1f, new GoTweenConfig().scale(Vector3.one * 1.15f).setEaseType(GoEaseType.CubicOut).setDelay(0.3f)).
                                    setOnCompleteHandler((AbstractGoTween tween) => {
                                        Go.to(modelWrapper.rectTransform, 0.1f, new GoTweenConfig().scale(Vector3.one * 1.05f).setEaseType(GoEaseType.QuadOut)).
                                            setOnCompleteHandler((AbstractGoTween tween2) => {
                                                Go.to(modelWrapper.rectTransform, 0.066f, new GoTweenConfig().scale(Vector3.one * 1.1f).setEaseType(GoEaseType.QuadIn)).
                                                    setOnCompleteHandler((AbstractGoTween tween3) => {
                                                    });
                                        });
                                    });

                            }
                            else
                            {
                                modelWrapper.StopWrigglingIfAppropriate();
                            }
                        }
                        else
                        {
                            stringIndex = mData.id + ".infobutton." + i;
                            if (SS.Exists(stringIndex))
                            {
                                string s = SS.Get(stringIndex, inserts);
                                ObjectInfoButton infoButton = infoPool.GetInstance<ObjectInfoButton>();
                                ObjectSpec spec = null;
                                try
                                {
                                    spec = SingletonPrefab<Backbone>.instance.store.allObjectSpecs[s];
                                }
                                catch (Exception)
                                {
                                    Debug.LogException(new Exception("Error: cannot find a spec for infobutton in message: " + s));
                                }
                                if (spec == null)
                                {
                                    continue;
                                }
                                infoButton.Spec(spec);
                                // Item cards in the "merchant" message hide their price. All other
                                // messages show it.
                                if (mData.id == "merchant")
                                    infoButton.ShowPrice(false);
                                else
                                    infoButton.ShowPrice(true);
                                infoButton.rectTransform.SetParent(table.rectTransform, false);
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }

        // Every side objective that any button would start is listed. Two or more are joined with
        // an "or" separator.
        List<string> sideObjectives = new List<string>();

        if (mData.buttons != null)
        {
            foreach (MessageButton mButton in mData.buttons)
            {
                foreach (ScenarioAction act in mButton.doOnClick)
                {
                    if (act.sideObjectiveStart != null)
                        sideObjectives.Add(act.sideObjectiveStart);
                }
            }
        }
        if (sideObjectives.Count > 0)
        {
            string content = string.Empty;
            foreach (string soId in sideObjectives)
            {
                if (content.Length > 0) // if there's already content, add some whitespace between the objectives + ' OR'
                    content += "\n\n" + SS.Get("objectiveOr") + "\n\n";
                ScenarioSection sos = ModelThread.model.playerData.scenario.sectionById[soId];
                    content += SS.Get("objectivesListInMessage") + "\n";
                foreach (Objective obj in sos.objectives)
                {
                    if (obj.conditions == null)
                    {
                        content += SS.Get(obj.id) + "</indent>\n";
                    }
                    else
                    {
                        content += " - " + "<indent=5em>" + SS.Get(obj.id, obj.GetInserts(ModelThread.model)) + "</indent>\n";
                    }
                }
                // Only the first action with nonzero money counts. If one exists, the reward line
                // shows that money as paid now plus the section reward.
                int m = 0;
                if (sos.doOnStart != null)
                    foreach (ScenarioAction act in sos.doOnStart)
                    {
                        if (act.money != 0)
                        {
                            m = act.money;
                            break;
                        }
                    }
                if (m != 0)
                    content += "\n" + SS.Get("rewardColon", SS.Get("rewardNowAndAfter", SS.Get("money", m), sos.reward.GetString(inserts)));
                else
                    content += "\n" + SS.Get("rewardColon", sos.reward.GetString(inserts));
            }
            LinkTextWrapper t = textPool.GetInstance<LinkTextWrapper>();
            t.Text(content);
            t.rectTransform.SetParent(table.rectTransform, false);
        }

        reply.SetReplies(mData);
        trade.SetTrade(mData);

        ModelThread.Do(() =>
        {
            List<ObjectData> contentsModel = mData.GetEnclosed(ModelThread.model);
            if (contentsModel != null)
            {
                // We want whether these *enclosed* objects will ever be unlocked but we haven't unlocked the enclosed objects yet as
                // we're opening this message so we do it in the model thread
                List<ObjectButton.Data> contentsList = new List<ObjectButton.Data>();
                if (contentsModel != null)
                {
                    foreach (ObjectData obj in contentsModel)
                    {
                        contentsList.Add(new ObjectButton.Data(obj));
                        ModelThread.model.playerData.unlockableManager.UnlockTags(obj.GetSpec());
                    }
                }
                // The grid is placed last so it follows the body text. Up to 6 items fit in one
                // fixed row; more flow freely.
                RenderThread.Do(() =>
                {
                    objectGrid.gameObject.SetActive(true);
                    objectGrid.rectTransform.SetAsLastSibling();
                    if (contentsList.Count <= 6)
                        objectGrid.Contraint(GridLayoutGroup.Constraint.FixedRowCount, 1);
                    else
                        objectGrid.Contraint(GridLayoutGroup.Constraint.Flexible, 0);
                    objectGrid.SetObjectsAndNames(contentsList);
                });
            }
        });
    }

    /// <summary>
    /// Raw images get CleanUp before they return to the pool. The level-up view is hidden rather
    /// than destroyed and is reused.
    /// </summary>
    void Clear()
    {
        scrollView.ScrollToTop();
        textPool.ReturnAllToPool();
        imagePool.ReturnAllToPool();
        foreach (RawImageWrapper i in rawImagePool.GetObjectsInUse())
        {
            i.CleanUp();
        }
        rawImagePool.ReturnAllToPool();
        modelPool.ReturnAllToPool();
        infoPool.ReturnAllToPool();
        objectGrid.ReturnContentsButtonsToPool();
        objectGrid.gameObject.SetActive(false);
        if (levelUp != null)
        {
            levelUp.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Picking up runs on the model thread. Only a successful pickup rebuilds the message, because
    /// the enclosed contents have changed.
    /// </summary>
    void ClickOnContents(ObjectData obj)
    {
        ModelThread.Do(() =>
        {
            if (ModelThread.model.playerData.handData.AttemptPickUp(obj, NoTool.instance))
            {
                RenderThread.Do(() => { SetMessage(cachedMessageData); });
            }
        });
    }

    /// <summary>
    /// -1 reloads whatever message is cached. Any other value keeps the message only if its uid
    /// matches and otherwise clears the area. Nothing happens when no message is cached.
    /// </summary>
    internal void Reload(int lastSelected)
    {
        if (cachedMessageData != null)
        {
            if (cachedMessageData.uid == lastSelected || lastSelected == -1)
            {
                SetMessage(cachedMessageData);
            }
            else
            {
                SetMessage(null);
            }
        }
    }

    /// <summary>
    /// A text link's info must be an integer object UID. A parse failure is logged, and an unknown
    /// UID opens nothing.
    /// </summary>
    public void LinkCallback(string linkInfo)
    {
        Debug.Log("linkInfo = " + linkInfo);
        try
        {
            ObjectData objSelected = ModelThread.model.GetObjectByUID(int.Parse(linkInfo));
            if (objSelected != null)
            {
                SingletonPrefab<Backbone>.instance.gameUI.windowManager.OpenWindow(objSelected);
            }
        }
        catch (Exception)
        {
            Debug.LogException(new Exception("Could not parse string " + linkInfo + " into a UID!"));
        }
    }

    /// <summary>
    /// The name is mapped to a file through store.mapImages. The image stays invisible until the
    /// texture loads, then fades in over 0.2 s.
    /// </summary>
    void LoadRawImage(string imageName, RawImageWrapper raw)
    {
        imageName = SingletonPrefab<Backbone>.instance.store.mapImages[imageName];
        raw.canvasGroup.alpha = 0;
        StartCoroutine(Utility.GetTextureFromDisc(imageName, (Texture2D tex) =>
        {
            raw.Texture(tex, 0).PreferredHeight().PreferredWidth();
            Go.to(raw.canvasGroup, 0.2f, new GoTweenConfig().floatProp("alpha", 1).setEaseType(GoEaseType.QuadInOut));
        }));
    }
}
