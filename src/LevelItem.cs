/*
 * Shows one level card with a thumbnail, a title, and a hover overlay that holds a description.
 * CreateUI builds the card once, and SetModel fills it. SetModel has to run before SetThumb,
 * because the thumbnail load ends in AnimateIn, which reads the model's map name. AnimateIn picks
 * one of three entrances from the save state. The interactable flag blocks hover and click while
 * an entrance or click animation runs. A click plays a scale bounce and then loads the model.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using Object = UnityEngine.Object;

public class LevelItem : BackgroundImage, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
{
    private RawImageWrapper thumb;
    private TextWrapper title;
    private BackgroundImage overlay;
    private TextWrapper desc;
    private Model model;
    /// <summary>
    /// Gate for every pointer handler. SetModel sets it true. The animated entrances clear it until
    /// they finish. A click clears it and nothing in this class restores it except a later
    /// SetModel.
    /// </summary>
    private bool interactable;
    
    public override void CreateUI()
    {
        base.CreateUI();

        Pivot(0.5f, 0.5f);

        // The thumbnail covers vertical anchors 0.2 to 1, the top 80 percent. The title takes the
        // bottom 20 percent.
        Add(out thumb)
            .Anchor(0, 1, 0.2f, 1)
            .Finish();
        OpenStyle(StyleSheet.LevelItemText);
        Add(out title)
            .Margin(10, 10, 0, 0)
            .Alignment(TextAlignmentOptions.Midline)
            .Anchor(0, 1, 0, 0.2f)
            .Finish();
        CloseStyle();
        
        OpenStyle(StyleSheet.LevelItemOverlay);
        Add(out overlay)
            .Anchor(0, 1, 0, 1)
            .OpenStyle(StyleSheet.LevelItemDesc)
            .Add(out desc)
                .Alignment(TextAlignmentOptions.Midline)
                .Margin(40, 40, 0, 0)
                .Anchor(0, 1, 0.2f, 1)
                .Finish()
            .CloseStyle()
            .Finish();
        CloseStyle();
    }

    public override void Style()
    {
        OpenStyle(StyleSheet.LevelItemBackground);
        
        base.Style();
        
        CloseStyle();
    }

    /// <summary>
    /// Resets the card for reuse: interactable on, scale back to one, overlay hidden. The title
    /// comes from the string table under the map name, and the description under the map name plus
    /// ".desc".
    /// </summary>
    public void SetModel(Model m)
    {
        interactable = true;
        
        rectTransform.localScale = Vector3.one;

        overlay.gameObject.SetActive(false);
        
        title.Text(SS.Get(m.mapName));
        desc.Text(SS.Get(m.mapName + ".desc"));
        
        model = m;
    }

    internal void AnimateIn()
    {
        // Just completed: the card is locked, starts in the first colour and fades in. After 0.1 s
        // it tweens to the completed colour over 0.8375 s. A scale bounce of 0.5 + 0.25 + 0.0875 =
        // 0.8375 s runs alongside, so both end together, and only then is the card unlocked.
        if (GlobalSave.instance.IsJustCompleted(model.mapName))
        {
            interactable = false;
            
            Color(Utility.ColorFromHex(2504931));
            
            UITransitions.FadeIn(gameObject, () =>
            {
                Backbone.instance.PlaySound("level_complete_main_menu");

                StartCoroutine(Utility.DoWithDelay(0.1f, () =>
                {
                    Go.to(image, 0.8375f, 
                        new GoTweenConfig().colorProp("color", Utility.ColorFromHex(7515107), false).setEaseType(GoEaseType.Linear));
                    Go.to(rectTransform, 0.5f, 
                        new GoTweenConfig().scale(Vector3.one * 0.95f, false).setEaseType(GoEaseType.CubicOut))
                        .setOnCompleteHandler(t =>
                        {
                            Go.to(rectTransform, 0.25f, 
                                    new GoTweenConfig().scale(Vector3.one * 1.02f, false).setEaseType(GoEaseType.QuadOut))
                                .setOnCompleteHandler(t2 =>
                                {
                                    Go.to(rectTransform, 0.0875f, 
                                            new GoTweenConfig().scale(Vector3.one * 1f, false).setEaseType(GoEaseType.QuadIn))
                                        .setOnCompleteHandler(t3 =>
                                        {
                                            interactable = true;
                                        });
                                });
                        });
                }));
            });
        }
        else if (GlobalSave.instance.IsJustUnlocked(model.mapName))
        {
            // Just unlocked: shown in the first colour and locked. After a one second delay the
            // sound plays and the fade-in starts. The card is unlocked when the fade completes.
            Color(Utility.ColorFromHex(2504931));
            
            interactable = false;
            
            StartCoroutine(Utility.DoWithDelay(1f, () =>
            {
                Backbone.instance.PlaySound("level_new_available_main_menu");
                
                UITransitions.FadeIn(gameObject, 1, () =>
                {
                    interactable = true;
                });
            }));
        }
        else
        {
            // Plain entrance with no lock. The colour is the completed one or the first one,
            // depending on IsComplete.
            UITransitions.FadeIn(gameObject);

            if (GlobalSave.instance.IsComplete(model.mapName))
            {
                Color(Utility.ColorFromHex(7515107));
            }
            else
            {
                Color(Utility.ColorFromHex(2504931));
            }
        }
    }

    /// <summary>
    /// Loads the image at path from disk in a coroutine and hands it to SetThumbTexture, which then
    /// runs AnimateIn.
    /// </summary>
    public void SetThumb(string path)
    {
        StartCoroutine(Utility.GetTextureFromDisc(path, SetThumbTexture));
    }

    private void SetThumbTexture(Texture2D tex)
    {
        // An error applying the texture is logged as a new exception with a fixed message.
        // AnimateIn below still runs.
        try
        {
            thumb.Texture(tex);
        }
        catch (Exception)
        {
            Debug.LogException(new Exception("Error trying to show the screenshot for level item."));
        }
        
        AnimateIn();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (!interactable)
        {
            return;
        }
        
        Backbone.instance.PlaySound("click_level_item");
        
        interactable = false;
        
        // Press bounce: 0.95 in 0.4 s, 1.02 in 0.1 s, then 1 in 0.07 s. With the 0.2 s delay, the
        // load starts 0.77 s after the click. The cleared flag makes further clicks do nothing
        // meanwhile.
        Go.to(rectTransform, 0.4f, 
                new GoTweenConfig().scale(Vector3.one * 0.95f, false).setEaseType(GoEaseType.CubicOut))
            .setOnCompleteHandler(t =>
            {
                Go.to(rectTransform, 0.1f, 
                        new GoTweenConfig().scale(Vector3.one * 1.02f, false).setEaseType(GoEaseType.QuadOut))
                    .setOnCompleteHandler(t2 =>
                    {
                        Go.to(rectTransform, 0.07f, 
                                new GoTweenConfig().scale(Vector3.one * 1f, false).setEaseType(GoEaseType.QuadIn))
                            .setOnCompleteHandler(t3 =>
                            {
                                StartCoroutine(Utility.DoWithDelay(0.2f, () =>
                                {
                                    // The model is loaded with the difficulty currently set in the
                                    // campaign tab. The tab's map memory is cleared after the Load
                                    // call.
                                    Backbone.instance.Load(
                                        model.SetDifficulty(Backbone.instance.mainMenu.newGameTab.campaign.difficultySetting));
                                    
                                    Backbone.instance.mainMenu.newGameTab.ClearMapMemory();
                                }));
                            });
                    });
            });
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!interactable)
        {
            return;
        }
        
        Backbone.instance.PlaySound("hover_level_item");
        
        // Hover shows the description overlay and shrinks the card to 0.98 in 0.1 s. OnPointerExit
        // undoes both.
        overlay.gameObject.SetActive(true);
        
        Go.to(rectTransform, 0.1f, 
            new GoTweenConfig().scale(Vector3.one * 0.98f, false).setEaseType(GoEaseType.QuadInOut));
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (!interactable)
        {
            return;
        }
        
        overlay.gameObject.SetActive(false);
        
        Go.to(rectTransform, 0.1f, 
            new GoTweenConfig().scale(Vector3.one, false).setEaseType(GoEaseType.QuadInOut));
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        
    }

    /// <summary>
    /// Drops the model reference. AnimateIn and OnPointerClick read model, so SetModel must run
    /// again before them.
    /// </summary>
    internal void ClearMapMemory()
    {
        model = null;
    }
}
