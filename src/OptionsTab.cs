/*
 * Hosts the five options pages in one vertical panel offset 373 units from the left, and starts
 * with every page hidden. OnTabChanged shows or hides one page from a toggle's value, so a page is
 * visible only while its tab toggle is on.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class OptionsTab : LayoutPanel
{
    public ToggleGroup optionsToggleGroup;

    public GeneralOptions generalOptions;
    public GraphicsOptions graphicsOptions;
    public KeyAssignmentOptions keyAssignment;
    public SoundOptions soundOptions;
    public InterfaceOptions interfaceOptions;

    public OptionsTab() { }

    public override void CreateUI()
    {
        base.CreateUI();
        Vertical();
        Offset(373, 0, 0, 0).Anchor(UIAnchor.Fill);

        optionsToggleGroup = this.gameObject.AddComponent<ToggleGroup>();
        Add<GeneralOptions>(out generalOptions).Finish();
        Add<GraphicsOptions>(out graphicsOptions).Finish();
        Add<KeyAssignmentOptions>(out keyAssignment).Finish();
        Add<SoundOptions>(out soundOptions).Finish();
        Add<InterfaceOptions>(out interfaceOptions).Finish();

        // The pages stay hidden until OnTabChanged switches one on.
        generalOptions.gameObject.SetActive(false);
        graphicsOptions.gameObject.SetActive(false);
        keyAssignment.gameObject.SetActive(false);
        soundOptions.gameObject.SetActive(false);
        interfaceOptions.gameObject.SetActive(false);
    }

    public override void Style()
    {
        base.Style();
    }

    public void OnTabChanged(UIObject subTab, bool value)
    {
        subTab.gameObject.SetActive(value);
    }
}
