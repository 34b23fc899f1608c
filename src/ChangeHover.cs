/*
 * Shows a small panel next to the mouse pointer that previews placing a held object or spec onto
 * the object under the pointer. SetObject stores the target and one held source, clearing the
 * other, and skips the update when nothing changed. UpdateValues then reads the model on the model
 * thread, sets the portrait and visibility on the render thread and hands the same captured values
 * to every IChangeHoverComponent. HideChangeHover clears all three fields, so the next SetObject
 * call always runs an update.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Displays change hover UI, which displays information on placing an object in its current location.
/// This does *not* move the object, but displays changes.
/// </summary>
public class ChangeHover : LayoutPanel
{
    // UI elements
    TextWrapper nameText;
    ModelWrapper portrait;

    ObjectData hoverObject;
    ObjectData objectInHand;
    ObjectSpec specInHand;

    LayoutPanel componentContainer;

    /// <summary>
    /// Added to the mouse position; with the bottom-right pivot, the panel's corner sits 20 units
    /// left of and 20 units above the pointer.
    /// </summary>
    static Vector2 OffsetVector = new Vector2(-20f, 20f);

    List<IChangeHoverComponent> components;

    public ChangeHover() : base() { }

    public override void CreateUI()
    {
        base.CreateUI();

        id = "Change Hover";

        // Bottom-left anchoring gives anchoredPosition the same origin as Input.mousePosition,
        // which UpdatePosition writes straight in.
        Vertical().Width(260f).Anchor(UIAnchor.BottomLeft, false).Pivot(UIAnchor.BottomRight).Z(-250f);
        ScaleBy(UIKit.ScaleType.ScreenHeight);

        OpenStyle(StyleSheet.WindowTopLine);
        Add<BackgroundImage>().FixedHeight(2f).Anchor(UIAnchor.HorStretchTop, false).Finish();
        CloseStyle();

        Add<ModelWrapper>(out portrait).Anchor(UIAnchor.HorStretchMiddle, false).Height(75f).Finish();

        contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

        // Make specific added components
        this.components = new List<IChangeHoverComponent>();

        this.components.Add(Add<ChangeHoverComponents.AddObjectToTank>());

        // Finish all components
        foreach (var c in this.components)
        {
            c.Finish();
        }
    }

    public override void Style()
    {
        base.Style();
    }

    public void SetObject(ObjectData hoverObject, ObjectSpec specInHand)
    {
        // Reference comparison, so repeated calls with the same pair queue no new thread work.
        if (this.hoverObject == hoverObject && this.specInHand == specInHand)
        {
            return;
        }
        this.hoverObject = hoverObject;
        this.specInHand = specInHand;
        this.objectInHand = null;

        UpdateValues();
    }

    public void SetObject(ObjectData hoverObject, ObjectData objectInHand)
    {
        if (this.hoverObject == hoverObject && this.objectInHand == objectInHand)
        {
            return;
        }

        this.hoverObject = hoverObject;
        this.objectInHand = objectInHand;
        this.specInHand = null;

        this.UpdateValues();
    }

    /// <summary>
    /// Also updates components
    /// </summary>
    public void UpdateValues()
    {
        if (hoverObject != null)
        {
            UpdatePosition();

            // Copied to locals because the closures run later on other threads, and by then
            // SetObject or HideChangeHover may have changed the fields.
            var cachedHoverObject = hoverObject;
            var cachedObjectInHand = this.objectInHand;
            var cachedSpecInHand = this.specInHand;

            // The position is updated before this check, so a call with no held item still moves
            // the panel before it returns.
            if (specInHand == null && objectInHand == null)
            {
                Debug.LogWarning("Warning: Trying to update ChangeHover but neither spec or object are assigned");
                HideChangeHover();
                return;
            }

            ModelThread.Do(this.id, () =>
            {
                if (cachedHoverObject.isAlive)
                {
                    RenderThread.Do(this.id, () =>
                    {
                        // A held object takes priority; the spec is used only when no object is
                        // held.
                        if (cachedObjectInHand != null)
                        {
                            portrait.Model(cachedObjectInHand);
                        }
                        else
                        {
                            portrait.Model(cachedSpecInHand);
                        }

                        this.gameObject.SetActive(true);
                    });

                    // Components get the same snapshot on the model thread; AddObjectToTank queues
                    // its own render work from there.
                    foreach (var c in this.components)
                    {
                        c.UpdateValues(cachedHoverObject, cachedObjectInHand, cachedSpecInHand);
                    }
                }
                else
                {
                    RenderThread.Do(this.id, () =>
                    {
                        // Cleared so that later UpdateValues calls hide the panel until a new
                        // target is set.
                        this.hoverObject = null;
                        this.gameObject.SetActive(false);
                    });
                }
            });
        }
        else
        {
            this.gameObject.SetActive(false);
        }
    }

    internal void ShowChangeHover(ObjectData hostObject, ObjectSpec spec)
    {
        this.SetObject(hostObject, spec);
    }

    internal void ShowChangeHover(ObjectData hostObject, ObjectData objectInHand)
    {
        this.SetObject(hostObject, objectInHand);
    }

    public void HideChangeHover()
    {
        this.hoverObject = null;
        this.objectInHand = null;
        this.specInHand = null;
    }

    private void UpdatePosition()
    {
        Vector2 pos = Input.mousePosition;
        pos = pos + OffsetVector;
        this.rectTransform.anchoredPosition = pos;
    }
}
