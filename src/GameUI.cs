/*
 * Builds the in-game UI root, registers itself as Backbone's gameUI, creates every in-game window
 * and bar as a child with a Z depth, and then hides the popups until they are needed. Objects
 * entering or leaving the game pass through AssignToGameUI and UnassignFromGameUI, which start or
 * stop animal monitoring and register a pipe-drawing handler for pumps and tanks with
 * highlightManager. Pipe handling reads model data inside ModelThread.Do and changes lines inside
 * RenderThread.Do, so model state is read on the model thread and the lines are drawn on the
 * render thread.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameUI : UIObject
{
    public WindowManager windowManager;
    public GameBar gameBar;
    public ResearchWindow ecologyWindow;
    public ResearchWindow scienceWindow;
    public LevelUpWindow levelUpWindow;
    public PrestigeWindow prestigeWindow;
    public MessageWindow messageWindow;
    public DayAnnouncer dayAnnouncer;
    public BuildWindow buildWindow;
    public ZoneUI zoneUI;
    public TopRightBar topRightBar;
    public ObjectiveToggles objectiveToggles;
    public Tooltip tooltip;
    public StaffTooltip staffTooltip;
    public FloatTextManager floatTextManager;
    public NotificationBox notificationBox;
    public HandWindow hand;
    public NewMessage newMessage;
    public EmergencyWarning emergencyWarning;
    public ConfirmationDialog dialog;
    /// <summary>
    /// Holds only Ecology and Science.
    /// </summary>
    public Dictionary<PointType, ResearchWindow> researchWindowByPointType;

    public HighlightManager highlightManager = new HighlightManager();

    public GameUI() { }

    public override void CreateUI()
    {
        // Assigned first because the SetWindow calls below read the windows back through
        // Backbone.instance.gameUI.
        SingletonPrefab<Backbone>.instance.gameUI = this;
        // Z offsets step from -500 down to -750 in creation order, with tooltip and staffTooltip
        // sharing -720.
        Anchor(UIAnchor.Stretch).OpenStyle(StyleSheet.GameUI)
            .Add(out windowManager).Finish()
            .Add(out notificationBox).Finish()
            .Add(out buildWindow).Z(-500).Finish()
            .Add(out zoneUI).Z(-500).Finish()
            .Add(out topRightBar).Z(-500).Finish()
            .Add(out objectiveToggles).Z(-500).Finish()
            .Add(out gameBar).Z(-500).Finish()
            .Add(out emergencyWarning).Z(-500).Finish()
            .Add(out ecologyWindow).PointType(PointType.Ecology).Z(-600).Finish()
            .Add(out scienceWindow).PointType(PointType.Science).Z(-615).Finish()
            .Add(out levelUpWindow).Z(-630).Finish()
            .Add(out prestigeWindow).Z(-660).Finish()
            .Add(out messageWindow).Z(-675).Finish()
            .Add(out newMessage).Z(-690).Finish()
            .Add(out dayAnnouncer).Z(-705).Finish()
            .Add(out tooltip).Z(-720).Finish()
            .Add(out staffTooltip).Z(-720).Finish()
            .Add(out hand).Z(-735).Finish()
            .Add(out floatTextManager).Z(-750).Finish()
        .CloseStyle();
        // These start hidden; windowManager, notificationBox, buildWindow, zoneUI, topRightBar,
        // objectiveToggles, gameBar and floatTextManager stay active, and floatTextManager must be
        // active or its float requests are dropped.
        ecologyWindow.gameObject.SetActive(false);
        scienceWindow.gameObject.SetActive(false);
        levelUpWindow.gameObject.SetActive(false);
        prestigeWindow.gameObject.SetActive(false);
        messageWindow.gameObject.SetActive(false);
        newMessage.gameObject.SetActive(false);
        dayAnnouncer.gameObject.SetActive(false);
        tooltip.gameObject.SetActive(false);
        staffTooltip.gameObject.SetActive(false);
        hand.gameObject.SetActive(false);
        emergencyWarning.gameObject.SetActive(false);
        gameBar.ecologyBar.SetWindow(SingletonPrefab<Backbone>.instance.gameUI.ecologyWindow);
        gameBar.scienceBar.SetWindow(SingletonPrefab<Backbone>.instance.gameUI.scienceWindow);
        researchWindowByPointType = new Dictionary<PointType, ResearchWindow>
        {
            { PointType.Ecology, ecologyWindow },
            { PointType.Science, scienceWindow }
        };
    }

    public override void Style()
    {
    }

    /// <summary>
    /// Like WorldUI's bubbles, the open windows, the hand and the emergency warning refresh every
    /// frame.
    /// </summary>
    void Update()
    {
        UpdateValues();
    }

    public void UpdateValues()
    {
        windowManager.UpdateValues();
        hand.UpdateValues();
        PipeConnectorTool.instance.UpdateLines();
        prestigeWindow.UpdateValues();
        emergencyWarning.UpdateValues();
    }

    /// <summary>
    /// A pump and a tank get the same handler; an object with both specs simply overwrites its own
    /// entry, because indexer assignment replaces an existing key instead of throwing.
    /// </summary>
    internal void AssignToGameUI(ObjectData o)
    {
        if (o.animal != null)
        {
            // Animal monitoring is posted to the render thread, where the emergency warning lives.
            RenderThread.Do(() => emergencyWarning.MonitorAnimal(o));
        }
        if (o.HasSpec("pump"))
        {
            highlightManager.doOnHighlight[o] = DrawPipesTank;
        }
        if (o.HasSpec("tank"))
        {
            highlightManager.doOnHighlight[o] = DrawPipesTank;
        }
    }

    /// <summary>
    /// addRemove true draws lines and false removes them. The pipes-off setting suppresses only
    /// drawing, so removal still happens. On the model thread, dead objects are skipped; a node
    /// that belongs to a pool affects every node in that pool, and otherwise only the node itself.
    /// </summary>
    private void DrawPipesTank(ObjectData o, bool addRemove)
    {
        if (SingletonPrefab<Backbone>.instance.worldUI.pipeLinesOff && addRemove)
        { //don't draw pipe lines on addition if pipes setting is off
            return;
        }
        ModelThread.Do(() =>
        {
            if (!o.isAlive) return;
            SystemNode node = ModelThread.model.systemManager.GetNode(o);
            if (node.systemPool != null)
            {
                foreach (SystemNode n in node.systemPool.nodeObjects)
                {
                    if (addRemove)
                    {
                        DrawPipesForNode(n);
                    }
                    else
                    {
                        RemovePipesForNode(n);
                    }
                }
            }
            else
            {
                if (addRemove)
                {
                    DrawPipesForNode(node);
                }
                else
                {
                    RemovePipesForNode(node);
                }
            }
        });
    }

    /// <summary>
    /// Performs the same pool-wide removal as DrawPipesTank but reads node.systemPool on the
    /// calling thread, with no liveness check.
    /// </summary>
    public void RemovePoolPipesModelThread(SystemNode node)
    {
        if(node.systemPool != null)
        {
            foreach(SystemNode n in node.systemPool.nodeObjects)
            {
                RemovePipesForNode(n);
            }
        }
        else
        {
            RemovePipesForNode(node);
        }
    }

    /// <summary>
    /// Only nodes whose main object is a pump draw lines. The pump's connected UIDs are resolved to
    /// objects on the model thread into a list of pairs, and the render thread then draws one line
    /// per pair; tanks get their lines through the pumps that connect to them.
    /// </summary>
    private void DrawPipesForNode(SystemNode node)
    {
        if (node.mainObject.pump != null)
        {
            List< Tuple<ObjectData, ObjectData> > pumpList = new List<Tuple<ObjectData, ObjectData>>();
            foreach (int id in node.mainObject.pump.connectedToUID)
            {
                pumpList.Add(new Tuple<ObjectData, ObjectData>(node.mainObject, ModelThread.model.GetObjectByUID(id)));
            }
            RenderThread.Do(() =>
            {
                foreach (Tuple<ObjectData, ObjectData> pair in pumpList)
                {
                    PipeConnectorTool.instance.DrawLineBetween(pair.obj1, pair.obj2, false);
                }
            });
        }
    }

    /// <summary>
    /// Removes every line tied to the node's main object; the removal is posted to the render
    /// thread.
    /// </summary>
    public void RemovePipesForNode(SystemNode node)
    {
        RenderThread.Do(() =>
        {
            PipeConnectorTool.instance.RemoveLineAssociatedWith(node.mainObject);
        });
    }

    /// <summary>
    /// The highlight entry is removed on the render thread, while AssignToGameUI adds it on the
    /// calling thread.
    /// </summary>
    internal void UnassignFromGameUI(ObjectData o)
    {
        if (o.animal != null)
        {
            RenderThread.Do(() => emergencyWarning.UnmonitorAnimal(o));
        }
        if (o.HasSpec("pump") || o.HasSpec("tank"))
        {
            RenderThread.Do(() =>
            {
                highlightManager.doOnHighlight.Remove(o);
            });
        }
    }

    /// <summary>
    /// Removes every pipe line at once.
    /// </summary>
    internal void ClearUp()
    {
        PipeConnectorTool.instance.RemoveAllLines();
    }
}
