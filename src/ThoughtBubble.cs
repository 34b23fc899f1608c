/*
 * Draws a pooled image bubble that faces the camera and, each frame, floats above the object it
 * follows. Once SetAnimation runs, the image fades out, and the bubble then clears its target and
 * returns itself to the thought manager's pool.
 */
using UnityEngine;
using UnityEngine.UI;

public class ThoughtBubble : BasicUIObject
{
    public enum Animation
    {
        None, Bump, Fade
    }

    /// <summary>
    /// A relative colour tween that adds -1 to alpha after a 1.7 second delay, fading the image out
    /// from its current alpha.
    /// </summary>
    private static GoTweenConfig FadeOut = new GoTweenConfig().colorProp("color", new Color(0, 0, 0, -1), true).setEaseType(GoEaseType.QuadInOut).setDelay(1.7f);

    ImageWrapper image;
    VisualObject followVO;

    float timer;

    public ThoughtBubble()
    {
    }

    public override void CreateUI()
    {
        base.CreateUI();
        this.Add<ImageWrapper>(out image).Finish();
    }

    public override void Style()
    {
        base.Style();
    }

    public ThoughtBubble Image(string sprite, float scale, bool dontScale)
    {
        this.image.Image(sprite, scale, dontScale);
        return this;
    }

    public ThoughtBubble Color(Color color)
    {
        this.image.Color(color);
        return this;
    }

    public ThoughtBubble SetVisualObject(VisualObject vo)
    {
        this.followVO = vo;
        return this;
    }

    void Update()
    {
        // Copies the camera's rotation so the bubble always faces the view.
        transform.eulerAngles = Backbone.instance.worldCamera.cameraInstance.transform.eulerAngles;
        if (followVO != null)
        {
            // Keeps the bubble 3.5 units above the followed object while one is set.
            transform.position = followVO.transform.position + new Vector3(0, 3.5f, 0);
        }
    }

    public void SetAnimation(Animation animationIn, float duration, Animation animationOut)
    {
        // With the 0.2 second duration, the bubble disappears about 1.9 seconds after this call.
        Go.to(this.image.image, 0.2f, FadeOut).setOnCompleteHandler((t) => { this.followVO = null; Backbone.instance.worldUI.thoughtManager.pool.ReturnToPool(this); });
    }
}
