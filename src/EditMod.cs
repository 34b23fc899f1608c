/*
 * Browses the ".data" JSON files under the game data folder and edits one object entry at a time
 * through a tree of rows built by reflection. EditMod lists the files as toggle buttons; picking
 * one deserializes it into a DataFile and adds a spec button for each element of its objects list.
 * Picking a spec walks that object's public fields, dictionaries and lists, and places one pooled
 * JsonBox per node under its parent's box. A JsonBox writes edits, copies, deletions and added
 * fields straight into the loaded object graph, then asks the mod manager tab to save and reload.
 * SaveAndReload writes the whole file back to disk and reads it again, so every edit rebuilds the
 * rows from a freshly deserialized graph.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class EditMod : LayoutPanel
{
    #region Variables
    ToggleGroup fileButtonGroup;
    ObjectPoolContainer fileButtonPool;
    /// <summary>
    /// File buttons taken from the pool by Load and returned in Dismiss.
    /// </summary>
    List<FlatTextToggleButton> currentFileButtons;
    GridLayoutWrapper fileButtonLayout;
    GridLayoutWrapper specButtonLayout;
    ToggleGroup specButtonGroup;
    ObjectPoolContainer specButtonPool;
    /// <summary>
    /// Spec buttons for the current file, in the same order as the objects list, so the i-th button
    /// carries the id "objects,i".
    /// </summary>
    List<FlatTextToggleButton> currentSpecButtons;
    ObjectPoolContainer jsonBoxPool;
    /// <summary>
    /// Every box shown in the editor, kept so ClearEditorArea and Dismiss can return them all to
    /// the pool.
    /// </summary>
    List<JsonBox> currentJsonBoxes;
    /// <summary>
    /// Maps each displayed object to its box, so a child node can find the layout it attaches to.
    /// Cleared together with the boxes.
    /// </summary>
    Dictionary<object, JsonBox> boxByObj = new Dictionary<object, JsonBox>();
    /// <summary>
    /// Actions that copy each boxed vector back into the field that holds it. SaveAndReload runs
    /// them just before serializing, and ClearEditorArea drops them.
    /// </summary>
    List<Action> vectorWriteBacks = new List<Action>();
    Layout editor;
    ScrollViewWrapperPanel scrollView;

    /// <summary>
    /// Object graph deserialized from the selected file. Every JsonBox edit mutates it directly,
    /// and SaveAndReload serializes it whole.
    /// </summary>
    DataFile currentFile;
    /// <summary>
    /// Name of the loaded file. LoadFile compares against it to decide whether the spec buttons
    /// must be rebuilt, and Dismiss resets it to null.
    /// </summary>
    string currentFileName;
    /// <summary>
    /// Id of the last looked-up spec, in the "objects,i" form. It is set as a side effect of
    /// GetSpecCollectionAndListNumber and redrawn after a reload.
    /// </summary>
    string currentSpecName;
    #endregion

    public EditMod() : base()
    {
    }

    public override void CreateUI()
    {
        base.CreateUI();

        Vertical().DisableChildForceExpandHeight();

        // Set up pools
        Add(out fileButtonPool).SetCreateMethod(CreateFileButton).Finish();
        // The pools are created before any button or box is drawn, because each pool's create
        // method adds into the layouts built below.
        currentFileButtons = new List<FlatTextToggleButton>();

        Add(out specButtonPool).SetCreateMethod(CreateSpecButton).Finish();
        currentSpecButtons = new List<FlatTextToggleButton>();

        Add(out jsonBoxPool).SetCreateMethod(CreateJsonBox).Finish();
        currentJsonBoxes = new List<JsonBox>();

        // Make stuff!
        OpenStyle(StyleSheet.SaveLoadTitle);
        this.Add<TextWrapper>().Text(SS.Get("editMod")).Alignment(TextAlignmentOptions.Midline).Height(66).Finish();
        CloseStyle();

        Add(out fileButtonLayout).CellSize(150, 55).FlexibleHeight().Finish();
        this.Add<BackgroundImage>().FixedHeight(3);

        Add(out specButtonLayout).CellSize(150, 55).FlexibleHeight().Finish();
        this.Add<BackgroundImage>().FixedHeight(3);

        Add(out scrollView).AddScrollBar(18f).SetScrollSpeed(80).Anchor(UIAnchor.StretchAll, false).Finish();
        Add(out editor).Vertical().Spacing(20).Padding(20, 38, 20, 20).Anchor(UIAnchor.HorStretchTop, false).Finish();

        // The editor grows to its preferred height, so the scroll view can scroll over a spec tree
        // of any length.
        scrollView.SetScrollableArea(editor.rectTransform);
        editor.contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

        // Each button grid gets its own ToggleGroup, so only one file and one spec can be switched
        // on at a time.
        fileButtonGroup = fileButtonLayout.gameObject.AddComponent<ToggleGroup>();
        specButtonGroup = specButtonLayout.gameObject.AddComponent<ToggleGroup>();
    }

    public override void Style()
    {
        base.Style();
    }

    /// <summary>
    /// Number keys filter the spec buttons by unlock level. Keys 1 to 9 pick levels 1 to 9, key 0
    /// picks level 10, and holding left Shift adds 10, so Shift+3 shows level 13. Nothing happens
    /// while escape is disabled in the main menu.
    /// </summary>
    void Update()
    {
        if(!SingletonPrefab<Backbone>.instance.mainMenu.escapeDisabled)
        {
            // Typing digits into a focused input field must not also trigger the filter, so the
            // method returns early in that case.
            GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            TMP_InputField field = selected != null ? selected.GetComponent<TMP_InputField>() : null;
            if (field != null && field.isFocused)
                return;

            int offset = 0;
            if (Input.GetKey(KeyCode.LeftShift))
                offset = 10;

            if (Input.GetKeyDown(KeyCode.Alpha1))
                ShowSpecsLevel(1 + offset);
            if (Input.GetKeyDown(KeyCode.Alpha2))
                ShowSpecsLevel(2 + offset);
            if (Input.GetKeyDown(KeyCode.Alpha3))
                ShowSpecsLevel(3 + offset);
            if (Input.GetKeyDown(KeyCode.Alpha4))
                ShowSpecsLevel(4 + offset);
            if (Input.GetKeyDown(KeyCode.Alpha5))
                ShowSpecsLevel(5 + offset);
            if (Input.GetKeyDown(KeyCode.Alpha6))
                ShowSpecsLevel(6 + offset);
            if (Input.GetKeyDown(KeyCode.Alpha7))
                ShowSpecsLevel(7 + offset);
            if (Input.GetKeyDown(KeyCode.Alpha8))
                ShowSpecsLevel(8 + offset);
            if (Input.GetKeyDown(KeyCode.Alpha9))
                ShowSpecsLevel(9 + offset);
            if (Input.GetKeyDown(KeyCode.Alpha0))
                ShowSpecsLevel(10 + offset);
        }
    }

    /// <summary>
    /// Shows only the spec buttons whose object's unlockable has exactly this availableLevel;
    /// buttons for objects without an unlockable are hidden. Every button is switched on first, so
    /// each key press replaces the previous filter instead of narrowing it further.
    /// </summary>
    void ShowSpecsLevel(int level)
    {
        foreach (FlatTextToggleButton button in currentSpecButtons)
        {
            button.gameObject.SetActive(true);
            int n;
            object k, collection;
            // The out arguments arrive in the order spec, collection, index, so the local named
            // collection holds the spec itself and k holds the list. The call also overwrites
            // currentSpecName with each button's id.
            GetSpecCollectionAndListNumber(button.id, out collection, out k, out n);

            ObjectSpec o = (ObjectSpec)collection;
            if (o.unlockable != null && o.unlockable.availableLevel == level)
            {
            }
            else
                button.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Adds one toggle button per .data file in the Data folder, labelled and identified by the
    /// file name. It appends to currentFileButtons without returning earlier buttons; Dismiss is
    /// what clears the previous set.
    /// </summary>
    public void Load()
    {
        DirectoryInfo dir = new DirectoryInfo(Backbone.GAME_DATA_PATH + "Data/");
        FileInfo[] info = dir.GetFiles("*.data");
        foreach (FileInfo f in info)
        {
            FlatTextToggleButton instance = fileButtonPool.GetInstance<FlatTextToggleButton>();
            instance.rectTransform.SetParent(fileButtonLayout.rectTransform, false);
            instance.Text(f.Name);
            instance.id = f.Name;
            currentFileButtons.Add(instance);
        }
    }

    /// <summary>
    /// Pool factory for file buttons. Each button joins the file toggle group and loads its file
    /// when switched on.
    /// </summary>
    FlatTextToggleButton CreateFileButton()
    {
        FlatTextToggleButton button;
        OpenStyle(StyleSheet.MainMenu);
        fileButtonLayout.Add(out button)
            .Finish();

        button.SetToggleGroup(fileButtonGroup);
        button.OnValueChanged(value =>
        {
            OnFileSelected(button, value);
        });
        CloseStyle();

        return button;
    }

    /// <summary>
    /// Pool factory for spec buttons. It builds the button inside the file grid, but LoadFile
    /// reparents every instance into the spec grid after taking it from the pool.
    /// </summary>
    FlatTextToggleButton CreateSpecButton()
    {
        FlatTextToggleButton button;
        OpenStyle(StyleSheet.MainMenu);
        fileButtonLayout.Add(out button)
            .Finish();

        button.SetToggleGroup(specButtonGroup);
        button.OnValueChanged(value =>
        {
            OnSpecSelected(button, value);
        });
        CloseStyle();

        return button;
    }

    void OnFileSelected(FlatTextToggleButton button, bool value)
    {
        // Switching one toggle on in a group also reports the others switching off, so only the on
        // state loads a file.
        if (value)
        {
            LoadFile(button.id);
        }
    }

    /// <summary>
    /// Always re-reads and deserializes the file from disk, replacing currentFile, and clears the
    /// rows first because they point into the old graph. If the same file is loaded again without
    /// forceRefresh, the spec list is kept and the current spec is redrawn. Otherwise the spec
    /// buttons are rebuilt from currentFile.objects.
    /// </summary>
    void LoadFile(string name, bool forceRefresh = false)
    {
        ClearEditorArea();

        Debug.Log("Load file " + name);
        currentFile = JsonConvert.DeserializeObject<DataFile>(File.ReadAllText(Backbone.GAME_DATA_PATH + "Data/" + name));

        if (currentFileName == name && !forceRefresh)
        {
            //Show spec if selected. It will get overriden otherwise.
            if (currentSpecName != null)
                ShowSpec(currentSpecName);
        }
        else
        {
            currentFileName = name;
            int i = 0;
            ClearSpecButtons();
            foreach (ObjectSpec s in currentFile.objects)
            {
                FlatTextToggleButton instance = specButtonPool.GetInstance<FlatTextToggleButton>();
                // A button may have been hidden by ShowSpecsLevel before it went back to the pool,
                // so it is switched on again here.
                instance.gameObject.SetActive(true);
                instance.rectTransform.SetParent(specButtonLayout.rectTransform, false);
                instance.Text(s.GetModifiedId());
                // The id is the DataFile field name plus the list index, which
                // GetSpecCollectionAndListNumber parses back. For the third object it is
                // "objects,2".
                instance.id = "objects," + i;
                currentSpecButtons.Add(instance);
                i++;
            }
        }
    }

    void OnSpecSelected(FlatTextToggleButton button, bool value)
    {
        if(value)
        {
            ShowSpec(button.id);
        }
    }

    /// <summary>
    /// Draws the spec at depth 0 as an element of its list. That gives it duplicate and delete
    /// buttons, and its box attaches straight to the editor because the list itself has no box.
    /// </summary>
    void ShowSpec(string name)
    {
        ClearEditorArea();

        Debug.Log("Show spec " + name);
        int n;
        object k, collection;
        GetSpecCollectionAndListNumber(name, out collection, out k, out n);

        DisplayCollectionElement(collection, k, n, 0);
    }

    /// <summary>
    /// Resolves an id such as "objects,4": it splits on the comma, reads the public DataFile field
    /// named "objects" by reflection and takes element 4 of it as an IList. It throws on an id
    /// without a comma, a non-numeric index, an unknown field name or an index out of range.
    /// </summary>
    public void GetSpecCollectionAndListNumber(string name, out object spec, out object collection, out int listNumber)
    {
        currentSpecName = name;
        string[] splitId = name.Split(',');
        string type = splitId[0];
        listNumber = int.Parse(splitId[1]);

        collection = currentFile.GetType().GetField(type).GetValue(currentFile);

        spec = ((IList)collection)[listNumber];
    }

    /// <summary>
    /// Adds one box for a value reached through a field of parent, then recurses into its contents.
    /// The type tests run in a fixed order: SerializableVector3 comes before ValueType so a vector
    /// is expanded rather than edited as one value, string comes before IEnumerable so text is not
    /// split into characters, and IDictionary comes before IEnumerable so entries keep their keys.
    /// </summary>
    void DisplayObj(object obj, object parent, FieldInfo fieldInfoOfParent, int depth)
    {
        // Depth counts nested boxes. Past 10, the node and everything below it is skipped, which
        // also ends any loop of objects that refer back to each other.
        depth++;
        if(depth > 10)
        {
            Debug.LogWarning("Reached max depth");
            return;
        }

        JsonBox box = jsonBoxPool.GetInstance<JsonBox>();
        currentJsonBoxes.Add(box);
        boxByObj[obj] = box;

        // A null parent means a top-level node. Otherwise the parent's box is registered before
        // its children are drawn, so the lookup finds it.
        Layout parentLayout = parent == null ? editor : boxByObj[parent];
        box.rectTransform.SetParent(parentLayout.rectTransform, false);

        // A map spec gets only a label row with no write info, so it can be neither edited nor
        // deleted here.
        if (obj is MapSpec)
            box.Text(fieldInfoOfParent.Name + " : { (Map editing not currently supported)", null);
        else if (obj is SerializableVector3)
        {
            var vector = (SerializableVector3) obj;
            box.Text(fieldInfoOfParent.Name + " : {", null);

            // The x, y and z components are drawn as plain fields of the vector box. SetWriteInfo
            // then writes to the boxed vector object, which is copied back into the field that
            // holds the vector when saving.
            vectorWriteBacks.Add(() => fieldInfoOfParent.SetValue(parent, obj));
            DisplayObj(vector.x, obj, typeof(SerializableVector3).GetField("x"), depth);
            DisplayObj(vector.y, obj, typeof(SerializableVector3).GetField("y"), depth);
            DisplayObj(vector.z, obj, typeof(SerializableVector3).GetField("z"), depth);
        }
        else if (obj is ValueType || obj is string)
        {
            // A leaf value shows its text and writes straight back through the field on parent;
            // for vector components, parent is the boxed vector.
            box.Text(fieldInfoOfParent.Name, obj);
            box.SetWriteInfo(fieldInfoOfParent, parent);
        }
        else if (obj is IDictionary)
        {
            // Each entry is drawn as a collection element, keyed by its dictionary key.
            box.Text(fieldInfoOfParent.Name + " : {", null);
            var dict = (IDictionary) obj;
            foreach (object key in dict.Keys)
            {
                DisplayCollectionElement(dict[key], dict, key, depth);
            }
        }
        else if(obj is IEnumerable)
        {
            box.Text(fieldInfoOfParent.Name + " : [", null);
            // List items are keyed by position, so edits and deletions can address them by index.
            int index = 0;
            foreach (object element in (IEnumerable) obj)
            {
                DisplayCollectionElement(element, obj, index, depth);
                index++;
            }
        }
        else
        {
            if(fieldInfoOfParent == null)
                box.Text("{", null);
            else
                box.Text(fieldInfoOfParent.Name + " : {", null);
            // An object node can be deleted through its parent field, and it can gain any field
            // whose value is still null or default.
            box.SetupAddFieldButton(obj);
            box.SetWriteInfo(fieldInfoOfParent, parent);
            // Only public fields not marked JsonIgnore are shown. Null and default values are
            // hidden here and reached through the add button instead.
            foreach(FieldInfo fi in obj.GetType().GetFields().Where(f => !f.IsDefined(typeof(JsonIgnoreAttribute), false) && f.IsPublic))
            {
                object value = fi.GetValue(obj);
                if (value != null && !value.IsDefault())
                    DisplayObj(value, obj, fi, depth);
            }
        }
    }

    /// <summary>
    /// Same walk as DisplayObj, but for a value held in a dictionary or list, labelled by its key
    /// or index instead of a field name. Leaf and object rows get collection info, which turns on
    /// duplicate and delete and lets edits write back by key.
    /// </summary>
    void DisplayCollectionElement(object obj, object collection, object key, int depth)
    {
        depth++;
        if (depth > 10)
        {
            Debug.LogWarning("Reached max depth");
            return;
        }

        JsonBox box = jsonBoxPool.GetInstance<JsonBox>();
        currentJsonBoxes.Add(box);
        boxByObj[obj] = box;

        // The top-level list in currentFile has no box of its own, so a spec's box falls back to
        // the editor root.
        Layout parentLayout = collection == null || !boxByObj.ContainsKey(collection) ? editor : boxByObj[collection];
        box.rectTransform.SetParent(parentLayout.rectTransform, false);

        // Vectors inside collections get only a label.
        if (obj is SerializableVector3)
            box.Text(key + " : { (Collections of Vector3 are not currently supported)", null);
        else if (obj is ValueType || obj is string)
        {
            box.Text(key.ToString(), obj);
            box.SetCollectionInfo(key, collection, obj);
        }
        else if (obj is IDictionary)
        {
            box.Text(key + " : {", null);
            var dict = (IDictionary)obj;
            foreach (object innerKey in dict.Keys)
            {
                DisplayCollectionElement(dict[innerKey], dict, innerKey, depth);
            }
        }
        else if (obj is IEnumerable)
        {
            box.Text(key + " : [", null);
            int index = 0;
            foreach (object element in (IEnumerable)obj)
            {
                DisplayCollectionElement(element, obj, index, depth);
                index++;
            }
        }
        else
        {
            box.Text(key + " : {", null);
            box.SetCollectionInfo(key, collection, obj);
            box.SetupAddFieldButton(obj);
            foreach (FieldInfo fi in obj.GetType().GetFields().Where(f => !f.IsDefined(typeof(JsonIgnoreAttribute), false) && f.IsPublic))
            {
                object value = fi.GetValue(obj);
                if (value != null && !value.IsDefault())
                    DisplayObj(value, obj, fi, depth);
            }
        }
    }

    /// <summary>
    /// Pass forceRefresh when the set of specs has changed, as after duplicating or deleting an
    /// ISpec, so the spec buttons are rebuilt from the reloaded list.
    /// </summary>
    internal void SaveAndReload(bool forceRefresh = false)
    {
        if (currentFileName != null)
        {
            string path = Backbone.GAME_DATA_PATH + "Data/" + currentFileName;
            Debug.Log("Saving file out to: {0}".Insert(path));
            // The vector write-backs must run before serializing; otherwise component edits stay
            // in the boxed copies and never reach the graph.
            foreach (Action writeBack in vectorWriteBacks)
                writeBack();
            File.WriteAllText(path, JsonConvert.SerializeObject(currentFile, Formatting.Indented, Model.SETTINGS));

            // Reloading re-reads the file just written, so the tree on screen matches what was
            // saved.
            LoadFile(currentFileName, forceRefresh);
        }
    }

    /// <summary>
    /// Resets each box and returns it to the pool, then forgets the object map and the vector
    /// write-backs, which refer to the graph about to be replaced.
    /// </summary>
    void ClearEditorArea()
    {
        foreach (JsonBox child in currentJsonBoxes)
        {
            child.Clear();
            jsonBoxPool.ReturnToPool(child);
        }

        currentJsonBoxes.Clear();
        boxByObj.Clear();
        vectorWriteBacks.Clear();
    }

    /// <summary>
    /// Pool factory for boxes. Each box is built under the editor with the game, main menu and JSON
    /// box styles stacked, which are closed again in reverse order; the Display methods then
    /// reparent each instance.
    /// </summary>
    JsonBox CreateJsonBox()
    {
        OpenStyle(StyleSheet.GameUI);
        OpenStyle(StyleSheet.MainMenu);
        OpenStyle(StyleSheet.JsonBox);

        JsonBox box;
        editor.Add(out box).Finish();

        CloseStyle();
        CloseStyle();
        CloseStyle();

        return box;
    }

    /// <summary>
    /// Returns the file buttons, spec buttons and editor boxes to their pools and resets
    /// currentFileName, so the next LoadFile of any file rebuilds its spec buttons.
    /// </summary>
    public override void Dismiss()
    {
        foreach (FlatTextToggleButton child in currentFileButtons)
        {
            fileButtonPool.ReturnToPool(child);
        }
        ClearSpecButtons();
        currentFileName = null;
        currentFileButtons.Clear();

        foreach (JsonBox child in currentJsonBoxes)
        {
            child.Clear();
            jsonBoxPool.ReturnToPool(child);
        }
        currentJsonBoxes.Clear();
    }

    void ClearSpecButtons()
    {
        foreach (FlatTextToggleButton child in currentSpecButtons)
        {
            specButtonPool.ReturnToPool(child);
        }
        currentSpecButtons.Clear();
    }
}

/// <summary>
/// One row of the editor tree. A row either edits a leaf value through a field (SetWriteInfo) or
/// through a collection slot (SetCollectionInfo), or is a label for a container. Which buttons show
/// depends on which setters were called since the last Clear.
/// </summary>
public class JsonBox : LayoutPanel, IPointerClickHandler
{
    #region Variables
    /// <summary>
    /// Runtime type of the displayed value, used to turn edited text back into the same type.
    /// </summary>
    Type type;
    FieldInfo fieldInfoToWrite;
    /// <summary>
    /// Object that owns fieldInfoToWrite. When it is set, it takes priority over collection for
    /// edits and deletions.
    /// </summary>
    object objToWrite;
    /// <summary>
    /// Dictionary key or list index of this row within collection.
    /// </summary>
    object collectionKey;
    object collection;
    /// <summary>
    /// The element itself. Duplicate copies it, and its ISpec check decides whether the spec
    /// buttons need rebuilding.
    /// </summary>
    object objectToDuplicate;
    /// <summary>
    /// Object whose null or default fields can be added from the dropdown; it is set only when
    /// there is at least one such field.
    /// </summary>
    object fieldAddObject;

    FlatTextButton duplicateButton;
    FlatTextButton deleteButton;
    FlatTextButton addField;

    TextWrapper fieldName;
    TextWrapper placeholder;
    InputWrapper input;

    /// <summary>
    /// Text shown for a leaf value. It stays null for label rows, which stops them from opening the
    /// input on click.
    /// </summary>
    string valueString;
    /// <summary>
    /// Value as first shown. It decides between plain string and JSON parsing, and it is the item
    /// removed from a HashSet.
    /// </summary>
    object oldValue;
    #endregion

    public JsonBox() : base()
    {
    }

    public override void CreateUI()
    {
        base.CreateUI();

        Vertical().DisableChildForceExpandHeight().DisableChildForceExpandWidth().Padding(30, 0, 0, 0);

        // Create duplicate/delete/add field buttons
        this.Add<Layout>().Horizontal().DisableChildForceExpandHeight().DisableChildForceExpandWidth().Height(30)
            .OpenStyle(StyleSheet.ReverseButton)
            .Add(out duplicateButton).Text("+").OnClick(Duplicate).Anchor(UIAnchor.MiddleRight, false).Width(20).Finish()
            .Add(out deleteButton).Text("-").OnClick(ConfirmDelete).Anchor(UIAnchor.MiddleRight, false).Width(20).Finish()
            .OpenStyle(StyleSheet.AddFieldButton)
            .Add(out addField).Text("add").OnClick(ShowFieldDropdown).Anchor(UIAnchor.MiddleRight, false).Width(40).Finish()
            .CloseStyle()
            .CloseStyle()
        .Add(out fieldName).Alignment(TextAlignmentOptions.MidlineLeft).Height(30).Width(400).Finish()
        .Add(out input).OnFinished(OnChange).Alignment(TextAlignmentOptions.MidlineLeft).Height(30).Width(400).Finish()
        .Add(out placeholder).Alignment(TextAlignmentOptions.MidlineLeft).Height(30).Width(400).Finish()
        .Finish();

        // The input starts hidden behind the placeholder text, and the three buttons stay hidden
        // until a setter turns them on.
        input.gameObject.SetActive(false);
        duplicateButton.gameObject.SetActive(false);
        deleteButton.gameObject.SetActive(false);
        addField.gameObject.SetActive(false);
    }

    public override void Style()
    {
        base.Style();
    }

    /// <summary>
    /// Resets a pooled row for reuse: it forgets every target, hides the buttons and the input, and
    /// leaves the empty placeholder visible.
    /// </summary>
    public JsonBox Clear()
    {
        type = null;
        fieldInfoToWrite = null;
        objToWrite = null;
        collectionKey = null;
        collection = null;
        valueString = null;
        oldValue = null;
        objectToDuplicate = null;
        fieldAddObject = null;

        duplicateButton.gameObject.SetActive(false);
        deleteButton.gameObject.SetActive(false);
        addField.gameObject.SetActive(false);

        placeholder.Text(string.Empty);
        input.gameObject.SetActive(false);
        placeholder.gameObject.SetActive(true);
        return this;
    }

    public JsonBox SetWriteInfo(FieldInfo fi, object obj)
    {
        this.fieldInfoToWrite = fi;
        this.objToWrite = obj;
        // Rows backed by a field can be deleted but not duplicated.
        deleteButton.gameObject.SetActive(true);

        return this;
    }

    internal void SetCollectionInfo(object collectionKey, object collection, object objectItself)
    {
        this.collection = collection;
        this.collectionKey = collectionKey;
        objectToDuplicate = objectItself;
        duplicateButton.gameObject.SetActive(true);
        deleteButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// Shows the add button only if at least one public, non-JsonIgnore field of the object is null
    /// or default; these are the same fields ShowFieldDropdown offers.
    /// </summary>
    public void SetupAddFieldButton(object objectItself)
    {
        int n = objectItself.GetType().GetFields()
            .Where(f =>
            {
                object value;
                return !f.IsDefined(typeof(JsonIgnoreAttribute), false)
                    && f.IsPublic
                    && ((value = f.GetValue(objectItself)) == null || value.IsDefault());
            })
            .Count();

        if (n > 0)
        {
            this.fieldAddObject = objectItself;
            this.addField.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// A null value makes a label row with no editable text. Strings are shown as they are and
    /// other values as JSON, so an int 5 shows as 5 and a bool as true.
    /// </summary>
    public JsonBox Text(string fieldName, object value)
    {
        this.fieldName.Text(fieldName + " : ");
        if (value != null)
        {
            type = value.GetType();
            if (value is string)
                valueString = value.ToString();
            else
                valueString = JsonConvert.SerializeObject(value);
            placeholder.Text(valueString);
            oldValue = value;
        }

        return this;
    }

    /// <summary>
    /// Called when editing ends. Unchanged text only swaps the input back for the placeholder.
    /// Changed text is parsed, written to the field or collection slot, and then the whole file is
    /// saved and reloaded, which rebuilds this row.
    /// </summary>
    void OnChange(string newText)
    {
        if(newText == placeholder.text.text)
        {
            placeholder.gameObject.SetActive(true);
            input.gameObject.SetActive(false);
        }
        else
        {
            placeholder.Text(newText);
            object value = null;

            if (oldValue is string)
            {
                value = newText;
            }
            else
            {
                // Non-string values are parsed as JSON into the original type, so "12" becomes 12
                // for an int. Text that does not parse throws here, before anything is written.
                value = JsonConvert.DeserializeObject(newText, type);
            }

            // A field target wins over a collection target.
            if (objToWrite != null)
                fieldInfoToWrite.SetValue(objToWrite, value);
            else if (collection != null)
            {
                if (collection is IDictionary)
                {
                    var dict = collection as IDictionary;
                    dict[collectionKey] = value;
                }
                else if (collection is IList)
                {
                    var list = collection as IList;
                    // collectionKey is the list index, boxed as an object by
                    // DisplayCollectionElement.
                    list[(int) collectionKey] = value;
                }
                else if (collection.GetType().IsGenericType &&
                         collection.GetType().GetGenericTypeDefinition() == typeof(HashSet<>))
                {
                    // HashSet has no indexer, so the old value is removed and the new one added by
                    // calling the set's own Remove and Add through reflection.
                    var removeMethod = collection.GetType().GetMethod("Remove");
                    removeMethod.Invoke(collection, new object[] {oldValue});

                    var addMethod = collection.GetType().GetMethod("Add");
                    addMethod.Invoke(collection, new object[] {value});
                }
            }

            SingletonPrefab<Backbone>.instance.mainMenu.modManagerTab.SaveAndReloadEditTab(false);
        }
    }

    /// <summary>
    /// Clicking a leaf row swaps the placeholder for a focused input, prefilled with the current
    /// text.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (valueString != null)
        {
            placeholder.gameObject.SetActive(false);
            input.gameObject.SetActive(true);
            input.Select();
            input.Text(valueString);
        }
    }

    /// <summary>
    /// Copies the element by serializing it to JSON and back with Model.SETTINGS, giving a deep
    /// copy that shares nothing with the original. For a list, the copy is appended at the end.
    /// </summary>
    void Duplicate()
    {
        object dupeValue = JsonConvert.DeserializeObject(JsonConvert.SerializeObject(objectToDuplicate, Formatting.Indented, Model.SETTINGS), objectToDuplicate.GetType());
        if (collection is IDictionary)
        {
        }
        else if (collection is IList)
        {
            var list = collection as IList;
            list.Add(dupeValue);
        }
        else if (collection.GetType().IsGenericType &&
                 collection.GetType().GetGenericTypeDefinition() == typeof(HashSet<>))
        {
        }

        // Copying an ISpec adds a spec to the file, so the reload is forced to rebuild the spec
        // buttons.
        SingletonPrefab<Backbone>.instance.mainMenu.modManagerTab.SaveAndReloadEditTab(typeof(ISpec).IsAssignableFrom(objectToDuplicate.GetType()));
    }

    /// <summary>
    /// Delete runs only from the dialog's delete button; the cancel button has no action.
    /// </summary>
    void ConfirmDelete()
    {
        OpenStyle(StyleSheet.Global);
        OpenStyle(StyleSheet.MainMenu);
        OpenStyle(StyleSheet.ConfirmationDialog);

        ConfirmationDialog dialog;
        SingletonPrefab<Backbone>.instance.mainMenu.Add(out dialog).Title(SS.Get("confirmDelete")).Text(SS.Get("confirmDeleteText"))
            .FlatTextButton(SS.Get("cancel"), null, false)
            .FlatTextButton(SS.Get("delete"), () =>
            {
                Delete();
            }, true)
            .Finish();

        CloseStyle();
        CloseStyle();
        CloseStyle();
    }

    /// <summary>
    /// A row backed by a field resets that field to the default of its field type. A collection row
    /// removes its entry by key, by index or, for a HashSet, by its old value.
    /// </summary>
    void Delete()
    {
        if (objToWrite != null)
        {
            fieldInfoToWrite.SetValue(objToWrite, fieldInfoToWrite.FieldType.GetDefault());
            SingletonPrefab<Backbone>.instance.mainMenu.modManagerTab.SaveAndReloadEditTab(false);
        }
        else
        {
            if (collection is IDictionary)
            {
                var dict = collection as IDictionary;
                dict.Remove(collectionKey);
            }
            else if (collection is IList)
            {
                var list = collection as IList;
                // Removing an item shifts later list items down one index; the reload redraws them
                // with their new keys.
                list.RemoveAt((int)collectionKey);
            }
            else if (collection.GetType().IsGenericType &&
                     collection.GetType().GetGenericTypeDefinition() == typeof(HashSet<>))
            {
                var removeMethod = collection.GetType().GetMethod("Remove");
                removeMethod.Invoke(collection, new object[] { oldValue });
            }

            SingletonPrefab<Backbone>.instance.mainMenu.modManagerTab.SaveAndReloadEditTab(typeof(ISpec).IsAssignableFrom(objectToDuplicate.GetType()));
        }
    }

    /// <summary>
    /// Fills the shared dropdown with the names of unset fields and registers what happens when one
    /// is picked. The chosen field gets a non-default starting value, so the redraw after saving
    /// shows it: value types get JSON "1" parsed into the field type, strings get "temp", and other
    /// types get a new instance from their parameterless constructor.
    /// </summary>
    void ShowFieldDropdown()
    {
        SingletonPrefab<Backbone>.instance.dropdownAtHand.SetOnSelected(d =>
        {
            SingletonPrefab<Backbone>.instance.dropdownAtHand.gameObject.SetActive(false);

            var fieldToChange = fieldAddObject.GetType().GetField(d.id);

            if (fieldToChange.FieldType.IsValueType)
            {
                try
                {
                    fieldToChange.SetValue(fieldAddObject, JsonConvert.DeserializeObject("1", fieldToChange.FieldType));
                }
                catch (Exception)
                {
                    // Rethrown with the field type in the message, so the failing type is visible.
                    throw new Exception("Could not deserialize '1' to this value type. Type = " + fieldToChange.FieldType);
                }
            }
            else if(fieldToChange.FieldType == typeof(string))
                fieldToChange.SetValue(fieldAddObject, "temp");
            else
                fieldToChange.SetValue(fieldAddObject, Activator.CreateInstance(fieldToChange.FieldType));

            SingletonPrefab<Backbone>.instance.mainMenu.modManagerTab.SaveAndReloadEditTab(false);
        });

        var options = new List<DropdownData>();
        foreach (FieldInfo fi in fieldAddObject.GetType().GetFields().Where(f => !f.IsDefined(typeof(JsonIgnoreAttribute), false) && f.IsPublic))
        {
            object value = fi.GetValue(fieldAddObject);
            if (value == null || value.IsDefault())
            {
                string text = fi.Name;
                options.Add(new DropdownData(text, text));
            }
        }

        SingletonPrefab<Backbone>.instance.dropdownAtHand.SetOptions(options);
        // The dropdown's current entry is a prompt, not a field name.
        SingletonPrefab<Backbone>.instance.dropdownAtHand.SetCurrentDropdownData(new DropdownData("Add...", "Add..."));
    }
}
