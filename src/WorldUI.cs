using UnityEngine;

/// <summary>
/// Root of the UI on the world-space canvas: the bubble positioner and the info-bubble,
/// task-bubble, thought and float-text managers. It registers itself on Backbone before building
/// its children, because the bubble managers look up bubbleParent through Backbone while they
/// build. It drives the managers' round-robin refresh and the bubble positions every frame.
/// </summary>
public class WorldUI : UIObject
{
    /// <summary>
    /// World units per UI unit: a 100-unit bubble is one world unit across.
    /// </summary>
    public const float ScaleFactor = 0.01f;

    public BubblePositioner bubbleParent;
    public InfoBubbleManager infoBubbleManager;
    public TaskBubbleManager taskBubbleManager;
    public ThoughtManager thoughtManager;
    public FloatTextManager floatTextManager;

    /// <summary>
    /// When set, highlighting a pump or tank no longer draws its pipe lines.
    /// </summary>
    public bool pipeLinesOff;

    bool bubblesInteractable = true;

    public override void CreateUI()
    {
        SingletonPrefab<Backbone>.instance.worldUI = this;
        OpenStyle(StyleSheet.GameUI)
            .Add(out bubbleParent).Finish()
            .Add(out infoBubbleManager).Finish()
            .Add(out taskBubbleManager).Finish()
            .Add(out thoughtManager).Finish()
            .Add(out floatTextManager).Finish()
        .CloseStyle();
    }

    public override void Style()
    {
    }

    void Update()
    {
        bubbleParent.UpdateBubbleWorldPositions();
        infoBubbleManager.UpdateValues();
        taskBubbleManager.UpdateValues();
    }

    /// <summary>
    /// Tools that click through to objects (sell, move, carry, carve) switch the bubbles off while
    /// selected; bubbles handed out later take the current setting.
    /// </summary>
    public void SetBubblesInteractable(bool value)
    {
        bubblesInteractable = value;
        infoBubbleManager.SetBubblesInteractable(value);
        taskBubbleManager.SetBubblesInteractable(value);
    }

    public bool AreBubblesInteractable()
    {
        return bubblesInteractable;
    }

    /// <summary>
    /// Called for each object entering the game UI; objects that need info bubbles get a bubble
    /// manager (queued to the render thread by the info-bubble manager).
    /// </summary>
    public void AssignToGameUI(ObjectData o)
    {
        infoBubbleManager.Assign(o);
    }

    public void UnassignFromGameUI(ObjectData o)
    {
        infoBubbleManager.Unassign(o);
    }
}
