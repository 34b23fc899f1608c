/*
 * Shows short-lived text labels and models that rise and fade, either above world positions or at
 * the mouse cursor. Text requests from FloatText go into a queue, and Update starts at most
 * Parameters.values.floatBubblesPerFrame of them per frame, each after its own delay; FloatModel
 * and FloatTextAtMouse start their delayed coroutine at once. Instances come from two object pools
 * built in CreateUI, and Go tweens move and fade them, handing each back to its pool when its move
 * tween completes. currentFloats counts text floats that are started but not yet returned, and
 * both text entry points refuse new text once it reaches Parameters.values.maxFloatBubbles.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class FloatTextManager : UIObject
{
    /// <summary>
    /// One queued text request, holding the arguments of FloatText until Update starts it; posNeg
    /// null selects the normal color, true the positive color and false the negative color.
    /// </summary>
    public class FloatData
    {
        public string text;
        public Vector3 where;
        public float delay;
        public bool? posNeg;
        public bool goLong;
        public float speed = 1f;
        public string soundId;
    }

    /// <summary>
    /// Filled by FloatText and drained by Update; requests that are still waiting here do not yet
    /// count toward currentFloats.
    /// </summary>
    Queue<FloatData> floatsToCreate = new Queue<FloatData>();
    public ObjectPoolContainer textPool;
    ObjectPoolContainer modelPool;
    /// <summary>
    /// These three colors are copied from the float-text style inside CreateFloatText, so they
    /// carry the styled values only after the text pool has built at least one instance.
    /// </summary>
    Color normalColor;
    Color positiveColor;
    Color negativeColor;

    /// <summary>
    /// The tween configs are static and shared by every tween this class starts; the true flag
    /// makes each change relative, so MoveUp lifts an object 1.2 units from wherever it starts.
    /// </summary>
    static private GoTweenConfig MoveUp = new GoTweenConfig()
        .position(new Vector3(0, 1.2f, 0), true)
        .setEaseType(GoEaseType.QuadIn);

    /// <summary>
    /// Same ease as MoveUp but three times the rise (3.6 units); selected when goLong is set.
    /// </summary>
    static private GoTweenConfig MoveUpLong = new GoTweenConfig()
        .position(new Vector3(0, 3.6f, 0), true)
        .setEaseType(GoEaseType.QuadIn);

    /// <summary>
    /// Screen-space rise: moves anchoredPosition 100 UI units up relative to the starting point.
    /// </summary>
    static private GoTweenConfig MoveUp2D = new GoTweenConfig()
    .vector2Prop("anchoredPosition", new Vector3(0, 100, 0), true)
        .setEaseType(GoEaseType.QuadIn);

    /// <summary>
    /// Relative color change of -1 on alpha only, so an opaque text ends at alpha 0 while its RGB
    /// stays unchanged.
    /// </summary>
    static private GoTweenConfig FadeOut = new GoTweenConfig()
       .colorProp("color", new Color(0, 0, 0, -1), true)
       .setEaseType(GoEaseType.QuadIn);

    /// <summary>
    /// Kept squared so it can be compared against sqrMagnitude without taking a square root; for
    /// example, a defaultMaxDistance of 20 is stored as 400.
    /// </summary>
    float squareMaxSoundDistance;

    /// <summary>
    /// Incremented when Update dequeues a text request or when FloatTextAtMouse starts one, and
    /// decremented in the text move tween's completion handler; models are not counted.
    /// </summary>
    public int currentFloats;

    public FloatTextManager()
    {


    }

    public override void CreateUI()
    {
        Anchor(UIAnchor.TopLeft).Pivot(UIAnchor.TopLeft);
        // The text pool builds instances with CreateFloatText and the model pool with
        // CreateFloatModel.
        Add(out textPool).SetCreateMethod(CreateFloatText).SetHideDontMove().Finish();
        Add(out modelPool).SetCreateMethod(CreateFloatModel).Finish();
        // Computed once at creation, so a later change to defaultMaxDistance does not affect the
        // sound cutoff.
        squareMaxSoundDistance =
            SingletonPrefab<Backbone>.instance.store.parameters.defaultMaxDistance *
            SingletonPrefab<Backbone>.instance.store.parameters.defaultMaxDistance;
    }

    public override void Style()
    {
    }

    void Update()
    {
        // i caps how many requests start per frame; for example, with 3 per frame and 10 queued,
        // the queue empties over four frames (3, 3, 3, 1).
        for(int i = Parameters.values.floatBubblesPerFrame; floatsToCreate.Count > 0 && i > 0; i--)
        {
            FloatData data = floatsToCreate.Dequeue();
            // Counted at dequeue rather than when the delay ends, so a delayed float already holds
            // a slot against the maximum.
            currentFloats++;
            // data is a new local on each iteration, so each closure keeps its own request.
            StartCoroutine(Utility.DoWithDelay(data.delay, () =>
            {
                FloatText text = textPool.GetInstance<FloatText>();
                if (data.posNeg == null)
                {
                    text.Color(normalColor);
                }
                else
                {
                    text.Color(data.posNeg.Value ? positiveColor : negativeColor);
                }
                text.Text(data.text);
                // Placed 1.5 units above the requested point, before the tween adds its 1.2 or 3.6
                // rise.
                text.transform.position = data.where + new Vector3(0, 1.5f, 0);
                FadeUpText(text, data.speed, data.goLong);
                if(data.soundId != null)
                {
                    // Sound plays only if the world point lies within the default max distance of
                    // the camera's listener; this distance is checked when the delay ends, not
                    // when the float was requested.
                    if((data.where - 
                            SingletonPrefab<Backbone>.instance.worldCamera.cameraListener.transform.position)
                                .sqrMagnitude <= squareMaxSoundDistance)
                    {
                        // Played through the text's own audio source, so the sound comes from the
                        // float's position.
                        SingletonPrefab<Backbone>.instance.soundManager.PlaySoundAtSource(
                            SoundData.Create(data.soundId).Type("atmosphereVolume"),
                            text.audioSource);
                    }
                }
            }));
        }
    }

    /// <summary>
    /// Pool factory: opens the global sheet and then the float-text sheet, builds a centered text,
    /// reads the three colors from the open style, and closes both sheets in the same order they
    /// were opened.
    /// </summary>
    public FloatText CreateFloatText()
    {
        UIKit.OpenStyle(StyleSheet.Global);
        UIKit.OpenStyle(StyleSheet.FloatText);
        FloatText text = Add<FloatText>();
        text.Alignment(TMPro.TextAlignmentOptions.Center).DontScale().Finish();
        normalColor = style.fontColorBlock.normalColor;
        positiveColor = style.fontColorBlock.highlightedColor;
        negativeColor = style.fontColorBlock.pressedColor;
        UIKit.CloseStyle();
        UIKit.CloseStyle();
        return text;
    }

    /// <summary>
    /// Model pool factory: a 1×1 centered wrapper scaled down to 0.6.
    /// </summary>
    ModelWrapper CreateFloatModel()
    {
        ModelWrapper model = modelPool.Add<ModelWrapper>();
        model.Width(1).Height(1).Pivot(UIAnchor.Center).Finish();
        model.rectTransform.localScale = Vector3.one * .6f;
        return model;
    }

    /// <summary>
    /// Silently drops the request when the manager is inactive, the point is outside the camera
    /// view, or currentFloats is at the maximum; otherwise it enqueues the request for Update.
    /// Queued requests are not counted yet, so the limit only sees floats that have already
    /// started.
    /// </summary>
    public void FloatText(string text, Vector3 where, float delay = 0f, bool? posNeg = null,
        float speed = 1, bool goLong = false, string soundId = null)
    {
        if (!gameObject.activeInHierarchy) return;
        if (!SingletonPrefab<Backbone>.instance.worldCamera.IsInView(where)) return;
        if (currentFloats >= Parameters.values.maxFloatBubbles) return;

        var data = new FloatData
        {
            text = text,
            where = where,
            delay = delay,
            posNeg = posNeg,
            speed = speed,
            goLong = goLong,
            soundId = soundId
        };

        floatsToCreate.Enqueue(data);
    }

    /// <summary>
    /// Applies the same active and in-view checks as FloatText but neither checks nor changes
    /// currentFloats, and starts its delayed coroutine directly instead of queueing.
    /// </summary>
    internal void FloatModel(string preString, ObjectSpec objectSpec, Vector3 where, float delay = 0, float speed = 1)
    {
        if (!gameObject.activeInHierarchy) return;
        if (!SingletonPrefab<Backbone>.instance.worldCamera.IsInView(where)) return;
        StartCoroutine(Utility.DoWithDelay(delay, () =>
        {
            ModelWrapper model = modelPool.GetInstance<ModelWrapper>();
            model.Model(objectSpec.id);
            // Reparented under this manager with worldPositionStays false before its world
            // position is set.
            model.GetRectTransform().SetParent(transform, false);
            model.transform.position = where + new Vector3(0, 1.5f, 0);
            FadeUpModel(model, speed);
        }));
    }

    /// <summary>
    /// Has no camera-view check because the text is placed in screen space; the float is counted as
    /// soon as it is scheduled.
    /// </summary>
    public void FloatTextAtMouse(string text, float delay = 0f, bool? posNeg = null, float speed = 1)
    {
        if (!gameObject.activeInHierarchy) return;
        if (currentFloats >= Parameters.values.maxFloatBubbles) return;
        currentFloats++;
        StartCoroutine(Utility.DoWithDelay(delay, () =>
        {
            TextWrapper floatText = textPool.GetInstance<TextWrapper>();
            if (posNeg == null)
            {
                floatText.Color(normalColor);
            }
            else
            {
                floatText.Color(posNeg.Value ? positiveColor : negativeColor);
            }
            floatText.Text(text);
            Vector2 mouse = Input.mousePosition;
            // Input.mousePosition is measured up from the bottom edge; subtracting the screen
            // height turns it into a negative offset from the top. For example, y 200 on a
            // 1080-pixel screen becomes -880.
            mouse.y -= UIKit.screenHeight;
            floatText.rectTransform.anchoredPosition = mouse;
            // Font size 24 scaled by the screen-height scaling.
            floatText.text.fontSize = UIKit.ScaleYDimension(24);
            FadeUp2D(floatText, speed);
        }));
    }

    /// <summary>
    /// The move tween lasts .45/speed seconds and the fade lasts .4/speed, so the text is fully
    /// transparent just before it returns to the pool; at speed 2 that is 0.225 s of movement and
    /// 0.2 s of fading.
    /// </summary>
    void FadeUpText(TextWrapper text, float speed, bool goLong = false)
    {
        GoTween tween = Go.to(text.transform, .45f / speed, goLong ? MoveUpLong : MoveUp);
        tween.setOnUpdateHandler((tw) =>
        {
            // On each tween step the text copies the world camera's rotation, so it keeps facing
            // the camera.
            text.transform.eulerAngles =
                        SingletonPrefab<Backbone>.instance.worldCamera.cameraInstance.transform.eulerAngles;
        });
        tween.setOnCompleteHandler((tw) =>
        {
            // Completion frees the slot, returns the text to the pool, and resets the color to
            // white, which restores the alpha that FadeOut drove to zero.
            currentFloats--;
            textPool.ReturnToPool(text);
            text.Color(Color.white);
        });
        Go.to(text.text, .4f / speed, FadeOut);
    }

    /// <summary>
    /// Same rise and camera-facing as text, but with no fade and no change to currentFloats.
    /// </summary>
    void FadeUpModel(ModelWrapper model, float speed)
    {
        GoTween tween = Go.to(model.transform, .45f / speed, MoveUp);
        tween.setOnUpdateHandler((tw) =>
        {
            model.transform.eulerAngles =
                        SingletonPrefab<Backbone>.instance.worldCamera.cameraInstance.transform.eulerAngles;
        });
        tween.setOnCompleteHandler((tw) =>
        {
            modelPool.ReturnToPool(model);
        });
    }

    /// <summary>
    /// Screen-space version for mouse text: rises in anchoredPosition, does no rotation, and uses
    /// the same counting and pool return as FadeUpText.
    /// </summary>
    void FadeUp2D(TextWrapper text, float speed)
    {
        GoTween tween = Go.to(text.rectTransform, .45f / speed, MoveUp2D);
        tween.setOnCompleteHandler((tw) =>
        {
            currentFloats--;
            textPool.ReturnToPool(text);
            text.Color(Color.white);
        });
        Go.to(text.text, .4f / speed, FadeOut);
    }
}
