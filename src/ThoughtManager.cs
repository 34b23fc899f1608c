/*
 * Owns the object pool of thought bubbles and places one over a visual object on request. The pool
 * builds new bubbles through CreateThoughtCallback. CreateThought takes an instance, gives it a
 * white image and its fade, ties it to the object and parents it here.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ThoughtManager : UIObject
{
    public ObjectPoolContainer pool;

    public ThoughtManager()
    {

    }

    public override void CreateUI()
    {
        this.Anchor(UIAnchor.UpperLeft).Pivot(UIAnchor.UpperLeft);
        this.Add<ObjectPoolContainer>(out pool).SetCreateMethod(CreateThoughtCallback).Finish();
    }

    public override void Style()
    {

    }

    private ThoughtBubble CreateThoughtCallback()
    {
        // Opens the global style only while the new bubble is added, so the bubble is built with
        // that style.
        UIKit.OpenStyle(StyleSheet.Global);
        ThoughtBubble thought = pool.Add<ThoughtBubble>();
        UIKit.CloseStyle();
        return thought;
    }

    public void CreateThought(string image, VisualObject vo, ThoughtBubble.Animation animationIn, float duration, ThoughtBubble.Animation animationOut)
    {
        ThoughtBubble thought = this.pool.GetInstance<ThoughtBubble>();
        thought.Image(image, 0.02f, true);
        thought.Color(UnityEngine.Color.white);
        thought.SetAnimation(animationIn, duration, animationOut);
        thought.SetVisualObject(vo);
        thought.GetRectTransform().SetParent(this.transform, false);
    }
}
