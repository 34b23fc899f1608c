/*
 * Polls rebindable hotkeys each frame, turns them into game actions, passes the per-frame update
 * to the active mouse tool, and converts screen positions to world points and hit objects.
 * Bindings come from GlobalSave into a map with a primary (false) and secondary (true) slot per
 * action. IsKeyDown, IsKeyUp and IsKey test both slots against the modifiers being held. IsKeyDown
 * and IsKeyUp each report at most one match per frame through flags that LateUpdate clears. The
 * key queries find no binding until LoadControlSettings has built the map. A tool lock lets one
 * tool stop the current tool's updates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

public class Control : MonoBehaviour {
	/// <summary>
	/// Starts as NoTool.instance, so currentTool is never null until something assigns null.
	/// </summary>
	private MouseTool _currentTool = NoTool.instance;
	public MouseTool currentTool {
		get {
			return _currentTool;
		}
		set {
			// Select and deselect hooks run only on a real change: the old tool is deselected
			// before the new one is selected, and reassigning the same tool calls neither.
			if (value != _currentTool) {
				_currentTool.OnDeselectTool();
				value.OnSelectTool();
			}
			_currentTool = value;
		}
	}


	/// <summary>
	/// A binding's mod must equal one of these strings exactly for the modifier checks in the key
	/// queries to treat it as requiring that modifier.
	/// </summary>
	public const string COMMAND = "command";
	public const string SHIFT = "shift";
	public const string CONTROL = "control";

	/// <summary>
	/// LoadControlSettings walks every member, so a new member gets both slots filled with whatever
	/// GlobalSave returns for it.
	/// </summary>
	public enum Key {
		UP,
		DOWN,
		LEFT,
		RIGHT,
		ZOOM_IN,
		ZOOM_OUT,
		PRINT_SCREEN,
		PRINT_SCREEN_NO_UI,
		ROTATE_CLOCKWISE,
		ROTATE_ANTICLOCKWISE,
		SAVE_GAME_1,
		SAVE_GAME_2,
		SAVE_GAME_3,
		SAVE_GAME_4,
		SAVE_GAME_5,
		SAVE_GAME_6,
		SAVE_GAME_7,
		SAVE_GAME_8,
		SAVE_GAME_9,
		SAVE_GAME_0,
		LOAD_GAME_1,
		LOAD_GAME_2,
		LOAD_GAME_3,
		LOAD_GAME_4,
		LOAD_GAME_5,
		LOAD_GAME_6,
		LOAD_GAME_7,
		LOAD_GAME_8,
		LOAD_GAME_9,
		LOAD_GAME_0,
		PAUSE,
		SPEED_UP,
		SPEED_DOWN,
		ROTATE_CAMERA_CLOCKWISE,
		ROTATE_CAMERA_ANTICLOCKWISE,
		CENTER_CAMERA,
		MONEY,
		ECOLOGY,
		SCIENCE,
		TEST_SOMETHING,
		ORBIT_MODIFIER,
		ZOOM_MODIFIER,
		DELETE,
		MOVE,
		EXPAND, 
		FILL_IN,
		WALLS,
		PLATFORMS,
		STAIRS,
		RETURN_TO_MENU,
		ZOOM_OUT_SLIDE,
		TOGGLE_UI,
		TOGGLE_SPEED,
		BUILD_MENU_SEARCH
	}

	UIBaseLayer uiBaseLayer;

	/// <summary>
	/// Tool holding the lock; while it is set and differs from currentTool, Update skips the
	/// current tool's Update.
	/// </summary>
	MouseTool currentLock;

	/// <summary>
	/// The inner bool selects the secondary (true) or primary (false) binding. This stays null
	/// until LoadControlSettings runs; lookups before then throw, and the queries catch that as no
	/// binding.
	/// </summary>
	Dictionary<Key, Dictionary<bool, KeyCombination> /* secondary */> keyCombinations;

	/// <summary>
	/// Slots are tried primary first, so when both would match in one frame the primary decides.
	/// </summary>
	bool[] primarySecondary = new bool[] { false, true };
	
	/// <summary>
	/// Set by the first true IsKeyUp or IsKeyDown of a frame, so later queries of any action return
	/// false until LateUpdate clears them. The order of checks in Update therefore decides which
	/// hotkey wins a frame.
	/// </summary>
	private bool keyUpAlready = false;
	private bool keyDownAlready = false;

	/// <summary>
	/// When true, tool updates are skipped and all three key queries, plus the Escape check, return
	/// false.
	/// </summary>
	public bool hotkeyAndToolsDisabled = false;
	
	/// <summary>
	/// One-shot flag: the next Update clears it and returns right after the tool update, skipping
	/// every hotkey for that frame.
	/// </summary>
	public bool inputJustFinishedEditing = false;
	
	/// <summary>
	/// The tool update runs before any hotkey check in this method.
	/// </summary>
	void Update () {
		if (!hotkeyAndToolsDisabled) {
			if (currentTool != null && !IsToolLocked()) currentTool.Update ();
		}

		if (inputJustFinishedEditing) {
			inputJustFinishedEditing = false;
			return;
		}
		
		// Cheat keys do not change resources here; each change is handed to ModelThread.Do as an
		// action.
		if (Parameters.values.cheats) {
			if (IsKeyUp (Key.MONEY)) ModelThread.Do(() => ModelThread.model.playerData.resources.ChangeMoneyAtMouse (500, ResourceData.MoneyType.None));
			if (IsKeyUp (Key.ECOLOGY)) ModelThread.Do(() => ModelThread.model.playerData.resources.ChangePointsAtMouse (PointType.Ecology, 500));
			if (IsKeyUp (Key.SCIENCE)) ModelThread.Do(() => ModelThread.model.playerData.resources.ChangePointsAtMouse (PointType.Science, 500));
			if (IsKeyUp (Key.TEST_SOMETHING)) ModelThread.Do(() => ModelThread.model.playerData.resources.AddBasePrestige(100));
		}
		
		// Escape is read from raw Input rather than a binding. It is ignored when a key-down was
		// already consumed this frame, hotkeys are disabled, there is no game UI, the build window
		// or a dialog is open, or mouse look is active.
		if (Input.GetKeyDown(KeyCode.Escape) && !keyDownAlready && !hotkeyAndToolsDisabled && Backbone.instance.gameUI != null && !Backbone.instance.gameUI.buildWindow.IsOpen() && Backbone.instance.gameUI.dialog == null && !Backbone.instance.worldCamera.mouseLook) { // DONT FIRE IF MENU OPEN
			// First press drops the active tool through the property, so its OnDeselectTool runs.
			// A press with no tool active autosaves and leaves to the menu.
			if (currentTool != NoTool.instance) currentTool = NoTool.instance; // Escape keypress
			else Backbone.instance.AutosaveThenGotoMenu();
		}
		
		if (IsKeyUp(Key.PAUSE)) {
			Backbone.instance.gameUI.gameBar.dateAndTimeControls.ButtonClicked();
		}
		
		if (IsKeyUp(Key.PRINT_SCREEN)) {
			// The name is the screenshot path, then the culture-formatted short date with '/'
			// turned into '-', then the long time with ':' turned into '-', so neither separator
			// reaches the file name.
			ScreenCapture.CaptureScreenshot(TakeScreenshotCamera.Path + System.DateTime.Now.ToShortDateString().Replace('/', '-') + " " + System.DateTime.Now.ToLongTimeString().Replace(':', '-') + ".png");
		}
		if (IsKeyUp(Key.PRINT_SCREEN_NO_UI)) {
			// Only the target path is stored and the screenshot camera component enabled; no
			// capture call is made here.
			Backbone.instance.worldCamera.takeScreenshotCamera.captureSaveScreen = TakeScreenshotCamera.Path + System.DateTime.Now.ToShortDateString().Replace('/', '-') + " " + System.DateTime.Now.ToLongTimeString().Replace(':', '-') + ".png";
			Backbone.instance.worldCamera.takeScreenshotCamera.enabled = true;
		}
		
		// Each build-tool toggle flips isOn on key down. Because IsKeyDown reports one match per
		// frame, at most one of these toggles can fire in a frame.
		if (Backbone.instance.gameUI != null) {
			if (IsKeyDown(Key.DELETE)) Backbone.instance.gameUI.buildWindow.deleteTool.isOn = !Backbone.instance.gameUI.buildWindow.deleteTool.isOn;
			if (IsKeyDown(Key.MOVE)) Backbone.instance.gameUI.buildWindow.moveTool.isOn = !Backbone.instance.gameUI.buildWindow.moveTool.isOn;
			if (IsKeyDown(Key.EXPAND)) Backbone.instance.gameUI.buildWindow.expandTool.isOn = !Backbone.instance.gameUI.buildWindow.expandTool.isOn;
			if (IsKeyDown(Key.FILL_IN)) Backbone.instance.gameUI.buildWindow.fillInTool.isOn = !Backbone.instance.gameUI.buildWindow.fillInTool.isOn;
			if (IsKeyDown(Key.WALLS)) Backbone.instance.gameUI.buildWindow.wallTool.isOn = !Backbone.instance.gameUI.buildWindow.wallTool.isOn;
			if (IsKeyDown(Key.PLATFORMS)) Backbone.instance.gameUI.buildWindow.platformTool.isOn = !Backbone.instance.gameUI.buildWindow.platformTool.isOn;
			if (IsKeyDown(Key.STAIRS)) Backbone.instance.gameUI.buildWindow.stairsTool.isOn = !Backbone.instance.gameUI.buildWindow.stairsTool.isOn;
			
			if (IsKeyUp(Key.RETURN_TO_MENU)) {
				Backbone.instance.ExitGameAndReturnToMenu();
			}

			if (IsKeyUp(Key.ZOOM_OUT_SLIDE)) {
				Backbone.instance.worldCamera.ZoomOutTo(13, 0.66f);
			}

			if (IsKeyUp(Key.TOGGLE_SPEED)) {
				Backbone.instance.gameUI.gameBar.fastForwardButton.isOn = !Backbone.instance.gameUI.gameBar.fastForwardButton.isOn;
			}

			if (IsKeyDown(Key.BUILD_MENU_SEARCH)) {
				Backbone.instance.gameUI.buildWindow.searchButton.isOn = !Backbone.instance.gameUI.buildWindow.searchButton.isOn;
			}

		}
		
		// The UI toggle is only available with debug info enabled; it hides the UI by disabling
		// the UI camera.
		if (Parameters.values.showDebugInfo) {
			if (IsKeyUp(Key.TOGGLE_UI)) Backbone.instance.uiCamera.enabled = !Backbone.instance.uiCamera.enabled;
		}
	}

	/// <summary>
	/// Unity runs LateUpdate after every Update of the frame, so every Update sees the same
	/// consumed flags. Clearing them here re-arms both queries for the next frame.
	/// </summary>
	public void LateUpdate () {
		keyUpAlready = false;
		keyDownAlready = false;
	}
	
	/// <summary>
	/// Builds a new map, discarding earlier bindings, and fills both slots of every Key; a null
	/// result from GlobalSave is stored and later skipped by the queries.
	/// </summary>
	public void LoadControlSettings() {
		keyCombinations = new Dictionary<Key, Dictionary<bool, KeyCombination>>();

		GlobalSave globalSave = GlobalSave.instance;

		foreach (Key key in System.Enum.GetValues(typeof(Key))) {
			keyCombinations[key] = new Dictionary<bool, KeyCombination>();
			keyCombinations[key][false] = globalSave.GetKeyCombination(key, false);
			keyCombinations[key][true] = globalSave.GetKeyCombination(key, true);
		}
	}

	/// <summary>
	/// The choice is saved to GlobalSave before the live map is updated. This indexes the existing
	/// inner map, so LoadControlSettings must have run first.
	/// </summary>
	public void SaveKeyCombination(Key key, KeyCombination keyCombination, bool secondary) {
		GlobalSave.instance.SaveKeyCombination(key, keyCombination, secondary);
		keyCombinations[key][secondary] = keyCombination;
	}

	/// <summary>
	/// Returns null for an unbound slot and also before the map exists, because the lookup
	/// exception is swallowed.
	/// </summary>
	public KeyCombination GetKeyCombination(Key key, bool secondary) {
		try {
			return keyCombinations[key][secondary];
		}
		catch (Exception) {
			return null;
		}
	}

	/// <summary>
	/// A slot matches only if the held modifiers agree with it. Holding Shift needs mod SHIFT or
	/// the bound key itself to be a Shift key, and not holding Shift rejects a SHIFT binding;
	/// Control and Command work the same way. So with binding (S, null), pressing Shift+S fails,
	/// and with (S, "shift"), pressing S alone fails. Shift+S and S can therefore drive different
	/// actions.
	/// </summary>
	public bool IsKeyDown (Key key) {
		if (keyDownAlready || hotkeyAndToolsDisabled) return false;

		foreach (bool secondary in primarySecondary) {
			KeyCombination keyCombination;
			try {
				keyCombination = keyCombinations[key][secondary];
			}
			catch (Exception) {
				keyCombination = null;
			}

			if (keyCombination == null) continue;

			if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) {
				if (keyCombination.mod != SHIFT && keyCombination.key != KeyCode.LeftShift && keyCombination.key != KeyCode.RightShift) continue;
			} else {
				if (keyCombination.mod == SHIFT) continue;
			}
			
			if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) {
				if (keyCombination.mod != CONTROL && keyCombination.key != KeyCode.LeftControl && keyCombination.key != KeyCode.RightControl) continue;
			} else {
				if (keyCombination.mod == CONTROL) continue;
			}
			
			if (Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand)) {
				if (keyCombination.mod != COMMAND && keyCombination.key != KeyCode.LeftCommand && keyCombination.key != KeyCode.RightCommand) continue;
			} else {
				if (keyCombination.mod == COMMAND) continue;
			}

			// Enter-bound actions return false outright, without trying the other slot, while any
			// ConfirmationDialog exists in the scene.
			if (Input.GetKeyDown(keyCombination.key)) {
				if (keyCombination.key == KeyCode.Return || keyCombination.key == KeyCode.KeypadEnter) {
					if (FindObjectOfType<ConfirmationDialog>() != null) return false;
				}
				keyDownAlready = true;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Same matching as IsKeyDown but on release, with its own per-frame flag. Modifiers are read
	/// at release time: a Shift+S binding fails if Shift was let go in an earlier frame than S.
	/// </summary>
	public bool IsKeyUp (Key key) {
		if (keyUpAlready || hotkeyAndToolsDisabled) return false;

		foreach (bool secondary in primarySecondary) {
			KeyCombination keyCombination;
			try {
				keyCombination = keyCombinations[key][secondary];
			}
			catch (Exception) {
				keyCombination = null;
			}

			if (keyCombination == null) continue;

			if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) {
				if (keyCombination.mod != SHIFT && keyCombination.key != KeyCode.LeftShift && keyCombination.key != KeyCode.RightShift) continue;
			} else {
				if (keyCombination.mod == SHIFT) continue;
			}
			
			if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) {
				if (keyCombination.mod != CONTROL && keyCombination.key != KeyCode.LeftControl && keyCombination.key != KeyCode.RightControl) continue;
			} else {
				if (keyCombination.mod == CONTROL) continue;
			}
			
			if (Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand)) {
				if (keyCombination.mod != COMMAND && keyCombination.key != KeyCode.LeftCommand && keyCombination.key != KeyCode.RightCommand) continue;
			} else {
				if (keyCombination.mod == COMMAND) continue;
			}

			if (Input.GetKeyUp(keyCombination.key)) {
				if (keyCombination.key == KeyCode.Return || keyCombination.key == KeyCode.KeypadEnter) {
					if (FindObjectOfType<ConfirmationDialog>() != null) return false;
				}
				keyUpAlready = true;
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// The held-state check sets no flag, so it can be true for several actions in one frame and on
	/// every frame the key stays down.
	/// </summary>
	public bool IsKey (Key key) {
		if (hotkeyAndToolsDisabled) return false;

		foreach (bool secondary in primarySecondary) {
			KeyCombination keyCombination;
			try {
				keyCombination = keyCombinations[key][secondary];
			}
			catch (Exception) {
				keyCombination = null;
			}

			if (keyCombination == null) continue;

			if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) {
				if (keyCombination.mod != SHIFT && keyCombination.key != KeyCode.LeftShift && keyCombination.key != KeyCode.RightShift) continue;
			} else {
				if (keyCombination.mod == SHIFT) continue;
			}
			
			if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) {
				if (keyCombination.mod != CONTROL && keyCombination.key != KeyCode.LeftControl && keyCombination.key != KeyCode.RightControl) continue;
			} else {
				if (keyCombination.mod == CONTROL) continue;
			}
			
			if (Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand)) {
				if (keyCombination.mod != COMMAND && keyCombination.key != KeyCode.LeftCommand && keyCombination.key != KeyCode.RightCommand) continue;
			} else {
				if (keyCombination.mod == COMMAND) continue;
			}

			if (Input.GetKey(keyCombination.key)) {
				if (keyCombination.key == KeyCode.Return || keyCombination.key == KeyCode.KeypadEnter) {
					if (FindObjectOfType<ConfirmationDialog>() != null) return false;
				}
				return true;
			}
		}
		return false;
	}
	
	// General Use Functions
	
	public Vector3 CalculateWorldPosition (Vector2 pixelPos, float y = 0f) {
		
		// Pixel coordinates become 0–1 viewport coordinates by dividing by the UI canvas pixel
		// rect; for example, (960, 540) on a 1920×1080 rect gives (0.5, 0.5), the screen centre.
		pixelPos.x /= UIKit.uiCanvas.pixelRect.width;
		pixelPos.y /= UIKit.uiCanvas.pixelRect.height;

		Ray ray0 = Backbone.instance.worldCamera.cameraInstance.ViewportPointToRay(pixelPos);
		// Intersects the view ray with a horizontal plane at height y. The Raycast result is not
		// checked: for a ray parallel to the plane dist is 0, and GetPoint returns the ray origin.
		Plane p = new Plane (Vector3.up, new Vector3(0, y, 0));
		float dist;
		p.Raycast(ray0, out dist);
		Vector3 mouseWorldPos = ray0.GetPoint(dist);
		return mouseWorldPos;
		
	}
	
	/// <summary>
	/// Uses the same viewport conversion as CalculateWorldPosition. Returns the VisualObject of the
	/// SubCollider on the chosen hit, or null when nothing is hit or the hit has no SubCollider.
	/// </summary>
	public VisualObject RayCastForVisualObject (Vector2 pixelPos, bool inside = false) {

		pixelPos.x /= UIKit.uiCanvas.pixelRect.width;
		pixelPos.y /= UIKit.uiCanvas.pixelRect.height;
		
		Ray ray = Backbone.instance.worldCamera.cameraInstance.ViewportPointToRay((Vector3)pixelPos);
		RaycastHit hit;
		if (Physics.Raycast(ray, out hit)) {
			// With inside, the nearest contained object (an animal in its tank), or other object
			// hosted in a container hit (a feeder, a plant in a tank), within the box hit is picked
			// before the box that holds it.
			if (inside) {
				Bounds box = hit.collider.bounds;
				SubCollider boxCollider = hit.transform.GetComponent<SubCollider>();
				// The hit object counts as a container only if its spec has a container; otherwise
				// only objects whose spec has contained can replace the hit.
				ObjectData container = boxCollider != null && boxCollider.GetVisualObject().spec.container != null ? boxCollider.GetVisualObject().GetAssignedObjectData() : null;
				bool found = false;
				foreach (RaycastHit h in Physics.RaycastAll(ray)) {
					SubCollider c = h.transform.GetComponent<SubCollider>();
					// The box holds the bounds of the first hit and stays fixed during the loop. A
					// candidate's bounds centre must lie inside it. The first qualifying hit is
					// taken, and after that only nearer ones replace it.
					if (c != null && (c.GetVisualObject().spec.contained != null || container != null && c.GetVisualObject().GetAssignedObjectData()?.hosting?.hostObject == container) && box.Contains(h.collider.bounds.center) && (!found || h.distance < hit.distance)) {
						hit = h;
						found = true;
					}
				}
			}
			SubCollider subCollider = hit.transform.GetComponent<SubCollider>();
			if (subCollider != null) {
				return subCollider.GetVisualObject();
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// The lock holder itself keeps updating; only other tools are blocked.
	/// </summary>
	public bool IsToolLocked() {
		return currentLock != null && currentLock != currentTool;
	}
	
	/// <summary>
	/// Locking replaces any current holder. Unlocking clears the lock only when called by its
	/// holder; any other caller just gets a log line.
	/// </summary>
	public void SetToolLocked(MouseTool tool, bool value) {
		if (value) currentLock = tool;
		else {
			if (currentLock == tool) currentLock = null;
			else Debug.Log(tool.ToString() + " is no longer the current tool, ignoring call to unlock.");
		}
	}

	/// <summary>
	/// Returns the first bound slot's key as " (name)". The name comes from SS
	/// "keyName.&lt;KeyCode&gt;" when that entry exists, otherwise the KeyCode name, so KeySpace
	/// without an entry gives " (Space)". The modifier is not shown, and the result is empty when
	/// neither slot is bound.
	/// </summary>
	internal string GetTranslatedHotkeyFor(Key key) {
		// Gets the translated first key
		
		foreach (bool secondary in primarySecondary) {
			KeyCombination keyCombination;
			try {
				keyCombination = keyCombinations[key][secondary];
			}
			catch (Exception) {
				keyCombination = null;
			}

			if (keyCombination == null) continue;

			string keyString = "keyName." + keyCombination.key.ToString();

			string key2;
			if (SS.Exists(keyString)) key2 = SS.Get(keyString);
			else key2 = keyCombination.key.ToString();

			return " (" + key2 + ")";
		}
		return String.Empty;
	}
}
