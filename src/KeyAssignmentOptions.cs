/*
 * Lists one rebinding row per control key inside a scroll view; the player rebinds a key by
 * switching its row on and pressing a key. All rows share one ToggleGroup, so at most one is
 * active. The active row becomes currentButton, and main menu escape is disabled while it waits.
 * Update polls the keyboard for that row, saves the new binding and turns every toggle off. A
 * reset button opens a confirmation dialog that restores default bindings and refreshes each row.
 * KeyButton is the row itself: a label plus a toggle button whose text shows the binding saved in
 * GlobalSave.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class KeyAssignmentOptions : UIObject
{
    List<Control.Key> keyList;
    List<KeyCode> allKeyCodes;
    ToggleGroup buttonGroup;

    public KeyAssignmentOptions()
    {
        // The order of this list is the order of the rows on the page.
        keyList = new List<Control.Key>() { Control.Key.UP, Control.Key.LEFT, Control.Key.DOWN, Control.Key.RIGHT, Control.Key.ROTATE_CAMERA_CLOCKWISE, Control.Key.ROTATE_CAMERA_ANTICLOCKWISE, Control.Key.ORBIT_MODIFIER, Control.Key.ZOOM_IN, Control.Key.ZOOM_OUT, Control.Key.ZOOM_MODIFIER, Control.Key.CENTER_CAMERA, Control.Key.ROTATE_ANTICLOCKWISE, Control.Key.ROTATE_CLOCKWISE, Control.Key.DELETE, Control.Key.MOVE, Control.Key.EXPAND, Control.Key.FILL_IN, Control.Key.WALLS, Control.Key.PLATFORMS, Control.Key.STAIRS, Control.Key.PAUSE, Control.Key.TOGGLE_SPEED, Control.Key.PRINT_SCREEN, Control.Key.PRINT_SCREEN_NO_UI, Control.Key.BUILD_MENU_SEARCH };
        buttons = new List<KeyButton>();
    }

    public override void CreateUI()
    {
        buttonGroup = gameObject.AddComponent<ToggleGroup>();

        // The container is handed to the scroll view as its scrollable area and sized to its
        // preferred height, so the list scrolls once the rows outgrow the view.
        Add<ScrollViewWrapper>(out scrollView).AddScrollBar(18).Anchor(UIAnchor.Fill).Finish();
        Add<Layout>(out container).Vertical().DisableChildForceExpandWidth().Padding(200, 200, 80, 80).Spacing(5).Anchor(UIAnchor.Fill).Finish();
        container.contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

        scrollView.SetScrollableArea(container.rectTransform);

        foreach (Control.Key key in keyList)
        {
            KeyButton b;
            // b is declared inside the loop so each lambda captures its own row; Key sets the
            // row's label and reads that key's saved binding for the button text.
            container.Add<KeyButton>(out b).OnValueChanged((bool active) => OnValueChanged(b, active)).Key(key).SetToggleGroup(buttonGroup).Finish();
            buttons.Add(b);
        }
        // Switch-off must be allowed so that SetAllTogglesOff in Update, or a second click on the
        // active row, can leave no row active.
        buttonGroup.allowSwitchOff = true;


        // Cached once, so Update can check every KeyCode value without calling Enum.GetValues
        // again.
        allKeyCodes = new List<KeyCode>((KeyCode[])System.Enum.GetValues(typeof(KeyCode)));

        container.Add<Spacer>().Height(45).Finish();

        OpenStyle(StyleSheet.DifficultyButtons);
        // A width of 950 matches a full row: the 550 label plus the 400 button.
        container.Add<FlatTextButton>().Text(SS.Get("resetToDefault")).OnClick(OpenResetToDefaultDialog).Width(950).Height(45).Finish();
        CloseStyle();

    }

    public override void Style()
    {

    }

    void OnValueChanged(KeyButton k, bool b)
    {
        // A switch-off clears state only when it comes from the row being edited, so turning an
        // older row off does not cancel a newer one.
        if (b == false)
        {
            if (currentButton == k)
            {
                currentButton = null;
                SingletonPrefab<Backbone>.instance.mainMenu.escapeDisabled = false;
            }
        }
        else
        {
            // Escape is disabled while a row waits because Update uses Escape to clear that row's
            // binding.
            SingletonPrefab<Backbone>.instance.mainMenu.escapeDisabled = true;
            currentButton = k;
        }
    }

    KeyButton currentButton;
    Layout container;
    ScrollViewWrapper scrollView;

    List<KeyButton> buttons;

    void Update()
    {
        if (currentButton == null) return;

        bool updateKey = false;
        KeyCombination keyComb = null;

        // Escape is checked first and saves a null combination, so the row then shows empty text.
        if (Input.GetKey(KeyCode.Escape))
        {
            //Clear key assignment.
            updateKey = true;
            keyComb = null;
        }
        else
        {
            // Every held key overwrites keyComb, so with several keys held the last one in KeyCode
            // enum order wins; holding A and B together binds B.
            foreach (KeyCode c in allKeyCodes)
            {
                if (Input.GetKey(c))
                {
                    updateKey = true;
                    keyComb = new KeyCombination(c);
                }
            }
        }

        if (updateKey)
        {
            currentButton.SetKey(keyComb);
            // Turning the toggles off fires OnValueChanged(false) for the active row, which clears
            // currentButton so polling stops on the next Update.
            buttonGroup.SetAllTogglesOff();
            SingletonPrefab<Backbone>.instance.mainMenu.escapeDisabled = false;
        }
    }

    private void OpenResetToDefaultDialog()
    {
        // The three styles are opened in nesting order and closed three times after the dialog is
        // built, which keeps the style stack balanced.
        OpenStyle(StyleSheet.Global);
        OpenStyle(StyleSheet.MainMenu);
        OpenStyle(StyleSheet.ConfirmationDialog);

        ConfirmationDialog dialog;
        SingletonPrefab<Backbone>.instance.mainMenu.Add<ConfirmationDialog>(out dialog).Title(SS.Get("resetToDefault")).Text(SS.Get("resetToDefaultText")).FlatTextButton(SS.Get("cancel"), null).FlatTextButton(SS.Get("confirm"), () =>
        {
            // Each row keeps its own button text, so after the reset every row rereads its binding
            // from the settings.
            GlobalSave.instance.ResetKeyBindingsToDefault();
            foreach(KeyButton k in buttons)
            {
                k.UpdateButtonTextFromSettings();
            }
        }, true).Finish();

        CloseStyle();
        CloseStyle();
        CloseStyle();

        UITransitions.FadeIn(dialog.gameObject);
    }
}

public class KeyButton : Layout
{
    FlatTextToggleButton b;
    TextWrapperPanel label;

    Control.Key key;

    public KeyButton() { }

    public override void CreateUI()
    {
        base.CreateUI();

        Horizontal().DisableChildForceExpandWidth().Height(45);

        OpenStyle(StyleSheet.DifficultyTitle);
        Add<TextWrapperPanel>(out label).Alignment(TextAlignmentOptions.MidlineLeft).Margin(30, 0, 0, 0).Width(550).Finish();
        CloseStyle();

        OpenStyle(StyleSheet.DifficultyButtons);
        Add<FlatTextToggleButton>(out b).Width(400).Finish();
        CloseStyle();
    }

    public override void Style()
    {
        base.Style();
    }

    /// <summary>
    /// Uses label and b, which CreateUI creates. Stores the key for SetKey and
    /// UpdateButtonTextFromSettings, and shows the currently saved binding.
    /// </summary>
    public KeyButton Key(Control.Key k)
    {
        label.Text(SS.Get("key." + k.ToString()));
        key = k;

        UpdateButtonText(GlobalSave.instance.GetKeyCombination(k));
        return this;
    }

    public void SetKey(KeyCombination keyComb)
    {
        // The binding is saved first and the same combination is then shown; a null combination
        // leaves the button empty.
        GlobalSave.instance.SaveKeyCombination(key, keyComb);
        UpdateButtonText(keyComb);
    }

    public void UpdateButtonTextFromSettings()
    {
        UpdateButtonText(GlobalSave.instance.GetKeyCombination(key));
    }

    private void UpdateButtonText(KeyCombination keyComb)
    {
        string text;
        
        if (keyComb == null)
        {
            text = string.Empty;
        }
        else
        {
            // A key with an entry under keyName plus its enum name shows that text; otherwise the
            // raw enum name is shown, so KeyCode.Space shows "Space" when no keyName.Space entry
            // exists.
            string keyName = "keyName." + keyComb.key.ToString();
            if (SS.Exists(keyName))
            {
                text = SS.Get(keyName);
            }
            else
            {
                text = keyComb.key.ToString();
            }
        }

        b.Text(text);
    }

    public KeyButton OnValueChanged(UnityEngine.Events.UnityAction<bool> v)
    {
        b.OnValueChanged(v);
        return this;
    }

    internal KeyButton SetToggleGroup(ToggleGroup buttonGroup)
    {
        b.SetToggleGroup(buttonGroup);
        return this;
    }
}
