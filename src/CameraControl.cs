/*
 * Drives a two-level camera rig. The root transform is the pivot and the map position, and a child
 * "Camera" sits CameraDepth behind it along its own view direction, so changing the root moves the
 * view while tilt and orbit swing the child around it. Each Update reports coarse view direction
 * to the model, runs either first-person mouse look or accelerating keyboard pan, orbit and zoom,
 * and refreshes the ground points under the screen centre and the mouse. LateUpdate tweens the
 * pitch and yaw into and out of plan mode. lastCameraData is one snapshot shared by plan mode,
 * mouse look and the whale shark cutscene, and the mouseLook and transitioning flags decide which
 * input paths may move the rig.
 */
using UnityEngine;

public class CameraControl : BaseGameObject {
	private Camera _cameraInstance;
	public Camera cameraInstance {
		get {
			// Each cached getter looks its component up only while the cache compares equal to
			// null. Unity's null comparison also treats a destroyed component as null, so the
			// lookup runs again. If a named child is missing, Find returns null and GetComponent
			// throws.
			if (_cameraInstance == null) {
				_cameraInstance = transform.Find("Camera").GetComponent<Camera>();
			}
			return _cameraInstance;
		}
	}

	private Camera _worldUICamera;
	public Camera worldUICamera {
		get {
			if (_worldUICamera == null) {
				// WorldUICamera is a child of the main camera, so it inherits the camera's
				// position and rotation and only needs its orthographic size synced.
				_worldUICamera = cameraInstance.transform.Find("WorldUICamera").GetComponent<Camera>();
			}
			return _worldUICamera;
		}
	}

	private LineManager _lineManager;
	public LineManager lineManager {
		get {
			if (_lineManager == null) {
				// Unlike the other lookups, this one reads the rig's own GameObject rather than
				// the camera child.
				_lineManager = gameObject.GetComponent<LineManager>();
			}
			return _lineManager;
		}
	}

	private TakeScreenshotCamera _takeScreenshotCamera;
	public TakeScreenshotCamera takeScreenshotCamera {
		get {
			if (_takeScreenshotCamera == null) {
				_takeScreenshotCamera = cameraInstance.GetComponent<TakeScreenshotCamera>();
			}
			return _takeScreenshotCamera;
		}
	}

	private CameraListener _cameraListener;
	public CameraListener cameraListener {
		get {
			if (_cameraListener == null) {
				_cameraListener = cameraInstance.transform.Find("Listener").GetComponent<CameraListener>();
			}
			return _cameraListener;
		}
	}

	private AudioSource _audioSource;
	public AudioSource audioSource {
		get {
			if (_audioSource == null) {
				// Both audio sources hang off the Listener child, so they move with the camera.
				_audioSource = cameraListener.gameObject.GetComponent<AudioSource>();
			}
			return _audioSource;
		}
	}
	
	private AudioSource _musicSource;
	public AudioSource musicSource {
		get {
			if (_musicSource == null) {
				_musicSource = cameraListener.transform.Find("MusicSource").GetComponent<AudioSource>();
			}
			return _musicSource;
		}
	}

	private UnityStandardAssets.ImageEffects.BlurOptimized _blur;
	public UnityStandardAssets.ImageEffects.BlurOptimized blur {
		get {
			if (_blur == null) {
				_blur = cameraInstance.GetComponent<UnityStandardAssets.ImageEffects.BlurOptimized>();
			}
			return _blur;
		}
	}

	private UnityStandardAssets.ImageEffects.ColorCorrectionCurves _colorCorrection;
	public UnityStandardAssets.ImageEffects.ColorCorrectionCurves colorCorrection {
		get {
			if (_colorCorrection == null) {
				_colorCorrection = cameraInstance.GetComponent<UnityStandardAssets.ImageEffects.ColorCorrectionCurves>();
			}
			return _colorCorrection;
		}
	}

	public float zoomFactor {
		get {
			// The zoom level is the main camera's orthographic size. Larger values show more of
			// the world.
			return cameraInstance.orthographicSize;
		}

		set {
			// Every zoom change, including the tweens that name "zoomFactor" by string, goes
			// through this setter. That keeps the world UI camera, the listener and the water
			// shader in step with the main camera.
			cameraInstance.orthographicSize = value;
			worldUICamera.orthographicSize = value;
			cameraListener.UpdateZoomLevel(value);
			UpdateWaterMaterial(value);
		}
	}

	/// <summary>
	/// Both points lie on the y = 0 ground plane and are recomputed each Update by
	/// UpdateWorldPositions.
	/// </summary>
	public Vector3 centreWorldPos;
	public Vector3 mouseWorldPos;
	public bool movementEnabled = false;
	public int xCount, zCount;

	/// <summary>
	/// These are per-frame ramp fractions of the target speed. Speeding up adds about 1/15 of the
	/// target each frame, and slowing down removes 0.15 of it, so a pan reaches full speed in about
	/// 15 frames and stops in about 7. The last step can overshoot the target by up to one
	/// increment.
	/// </summary>
	const float KeySpeedUp = 0.066666f;
	const float KeySpeedDown = 0.150f;
	/// <summary>
	/// This is the distance from the pivot to the camera along the view axis. With an orthographic
	/// camera it changes clipping, not apparent size.
	/// </summary>
	public const float CameraDepth = 100f;
	const float StartingTilt = 45f;
	const float StartingOrbit = 45f;
	const float StartingZoom = 12f;
	/// <summary>
	/// Degrees of pitch applied per unit of vertical input in Orbit.
	/// </summary>
	const float TiltSpeed = 2f/10.0f;
	const float MinTilt = 5f;
	const float MaxTilt = 90f;
	const float ZoomSpeed = 1f;
	/// <summary>
	/// The range Zoom clamps orthographic size to. The tweens in ZoomOutTo set the property
	/// directly and are not clamped.
	/// </summary>
	const float MinZoom = 0.5f;
	public const float MaxZoom = 20f;
	const float OrbitSpeed = 2f/10.0f;
	/// <summary>
	/// Height of the plane that TransitionToMouseLook drops the first-person eye onto.
	/// </summary>
	const float MouseLookHeight = 1.2f;
	const float MouseLookZoom = 2f;

	float updateQuartersTimer = 0;
	/// <summary>
	/// Eight ramped speeds: 0 left, 1 right, 2 down, 3 up, 4 clockwise, 5 anticlockwise, 6 zoom in,
	/// 7 zoom out. DoWalking reuses slots 0 to 3 for first-person movement.
	/// </summary>
	float[] keyScrollSpeed = new float[8];
	public bool mouseLook = false;
	/// <summary>
	/// The pose to return to after plan mode, mouse look or the cutscene. It is also what gets
	/// saved while mouse look is active.
	/// </summary>
	CameraData lastCameraData;
	bool mouseLookTransitioning = false;

	FadeManager.FadeSet fadeSet;
	/// <summary>
	/// The last quarter flags sent to the model. It stays null until the first Update that runs
	/// with a model.
	/// </summary>
	bool[] oldQuarters;

	/// <summary>
	/// planModeTarget is the requested state, planMode the state reached, and planModeTransitioning
	/// blocks new transitions and Orbit while a tween runs.
	/// </summary>
	public bool planMode = false;
	public bool planModeTarget = false;
	public bool planModeTransitioning = false;
	public float planTargetY = 0;
	bool pointBubblesWereOn;

	Vector2 _mouseAbsolute;
    Vector2 _smoothMouse;
	/// <summary>
	/// A clamp value of 360 or more disables clamping on that axis. The default allows unlimited
	/// yaw and ±90° of pitch.
	/// </summary>
	public Vector2 clampInDegrees = new Vector2(360, 180);
    public Vector2 sensitivity = new Vector2(2, 2);
    public Vector2 smoothing = new Vector2(3, 3);
	public bool lockCursor = false;
	public Vector2 targetDirection;


    public float tilt {
		get {
			return cameraInstance.transform.eulerAngles.x;
		}
		set {
			cameraInstance.transform.eulerAngles = new Vector3(value, cameraInstance.transform.eulerAngles.y, 0);
			// After the pitch changes, the camera is placed back CameraDepth units behind the
			// pivot along its new forward, so the pivot stays centred. For example, a tilt of 90
			// faces straight down and puts the camera at local (0, 100, 0).
			cameraInstance.transform.localPosition = cameraInstance.transform.rotation * new Vector3(0, 0, -CameraDepth);
		}
	}
	
	public float firstPersonTilt {
		get {
			return cameraInstance.transform.eulerAngles.x;
		}
		set {
			cameraInstance.transform.eulerAngles = new Vector3(value, cameraInstance.transform.eulerAngles.y, 0);
			// Same as tilt but only 3 units back, for the close perspective view used in the
			// cutscene.
			cameraInstance.transform.localPosition = cameraInstance.transform.rotation * new Vector3(0, 0, -3);
		}
	}
	
	public float orbit {
		get {
			return cameraInstance.transform.eulerAngles.y;
		}
		set {
			cameraInstance.transform.eulerAngles = new Vector3(cameraInstance.transform.eulerAngles.x, value, 0);
			// Yaw counterpart of tilt. LateUpdate tweens it by name as a relative "orbit" change.
			cameraInstance.transform.localPosition = cameraInstance.transform.rotation * new Vector3(0, 0, -CameraDepth);
		}
	}

	public float firstPersonOrbit {
		get {
			return cameraInstance.transform.eulerAngles.y;
		}
		set {
			cameraInstance.transform.eulerAngles = new Vector3(cameraInstance.transform.eulerAngles.x, value, 0);
			// The cutscene tweens this by name with a relative +360 for one full turn around the
			// followed point.
			cameraInstance.transform.localPosition = cameraInstance.transform.rotation * new Vector3(0, 0, -3);
		}
	}

	public void Init () {
		// Sets the starting 45°/45° view. Translate works in the camera's own axes, so it moves
		// the camera CameraDepth units back along its view direction from its current local
		// position.
		cameraInstance.transform.localRotation = Quaternion.Euler(StartingTilt, StartingOrbit, 0);
		cameraInstance.transform.Translate(0, 0, -CameraDepth);
		// Assigned through the setter so the secondary cameras, the listener and the water
		// material start at the same zoom.
		zoomFactor = StartingZoom;
	}

	internal void SwitchToMenuMode (bool value) {
		// Blur is enabled only where the image effect is supported. Colour correction is toggled
		// unconditionally.
		if (blur.IsSupported()) {
			blur.enabled = value;
		}
		colorCorrection.enabled = value;
		// Only keyboard movement checks movementEnabled. The mouse-look path and Pan, Orbit and
		// Zoom called from elsewhere do not.
		movementEnabled = !value;
	}

	void Update () {
		// Quarter changes are pushed into the model, so they are computed only once a model
		// exists.
		if (ModelThread.model != null) {
			updateQuartersTimer += Time.deltaTime;
			UpdateCameraQuarters();
			updateQuartersTimer = 0f;
		}

		if (mouseLook) {
			UpdateMouseLook();
		} else {
			// Outside mouse look the cursor mode is re-read from settings every frame, which
			// undoes the lock UpdateMouseLook applies.
			Cursor.lockState = GlobalSave.instance.GetCursorMode();
			Cursor.visible = true;
		}
		// Runs before the key handling below, so the orbit and zoom pivot uses this frame's view
		// centre.
		UpdateWorldPositions();

		if (movementEnabled && !mouseLook) {
			// Center camera
			if (backbone.control.IsKeyDown(Control.Key.CENTER_CAMERA)) {
				// Tweens the pivot to the fixed point (-14, 0, 0) and marks didHome in the
				// scenario data.
				CenterOn(new Vector3(-14f, 0, 0));
				ModelThread.Do(()=>{
					ModelThread.model.playerData.scenario.didHome = true;
				});
			}
			// Pan speed is multiplied by zoom here and divided by zoom in the Pan call, so the
			// pixel offset per frame does not depend on zoom. With a setting of 0.30 at 60 fps,
			// full speed is 0.3 × 1800 / 60 = 9 pixels per frame.
			float keySpeed = ((float)GlobalSave.instance.GetGenericSetting<double>("keyScrollSensitivity", 0.30f))*zoomFactor;
			// Not scaled by zoom here because Zoom multiplies its delta by zoomFactor/5 itself.
			float keyZoomSpeed = (float)GlobalSave.instance.GetGenericSetting<double>("keyScrollSensitivity", 0.30f);

			// Pan horizontal.
			if ( backbone.control.IsKey(Control.Key.LEFT) ) {
				// Each axis uses the same ramp. While the key is held the speed grows toward
				// keySpeed. After release it falls by a larger step, and once it is no longer
				// positive it is reset to exactly 0.
				if (keyScrollSpeed[0] < keySpeed) {
					keyScrollSpeed[0] += keySpeed * KeySpeedUp;
				}
			} else if (keyScrollSpeed[0] > 0) {
				keyScrollSpeed[0] -= keySpeed * KeySpeedDown;
			} else {
				keyScrollSpeed[0] = 0;
			}

			if ( backbone.control.IsKey(Control.Key.RIGHT) ) {
				if (keyScrollSpeed[1] < keySpeed) {
					keyScrollSpeed[1] += keySpeed * KeySpeedUp;
				}
			} else if (keyScrollSpeed[1] > 0) {
				keyScrollSpeed[1] -= keySpeed * KeySpeedDown;
			} else {
				keyScrollSpeed[1] = 0;
			}

			// Pan vertical.
			if ( backbone.control.IsKey(Control.Key.DOWN) ) {
				if (keyScrollSpeed[2] < keySpeed) {
					keyScrollSpeed[2] += keySpeed * KeySpeedUp;
				}
			} else if (keyScrollSpeed[2] > 0) {
				keyScrollSpeed[2] -= keySpeed * KeySpeedDown;
			} else {
				keyScrollSpeed[2] = 0;
			}

			if ( backbone.control.IsKey(Control.Key.UP) ) {
				if (keyScrollSpeed[3] < keySpeed) {
					keyScrollSpeed[3] += keySpeed * KeySpeedUp;
				}
			} else if (keyScrollSpeed[3] > 0) {
				keyScrollSpeed[3] -= keySpeed * KeySpeedDown;
			} else {
				keyScrollSpeed[3] = 0;
			}
			// Opposing keys cancel through the subtractions. Pan returns early when the result is
			// zero.
			Pan(new Vector2(keyScrollSpeed[0]-keyScrollSpeed[1], keyScrollSpeed[2]-keyScrollSpeed[3])/zoomFactor*1800*Time.deltaTime);

			// Orbit horizontal.
			if ( backbone.control.IsKey(Control.Key.ROTATE_CAMERA_CLOCKWISE) ) {
				if (keyScrollSpeed[4] < keySpeed) {
					keyScrollSpeed[4] += keySpeed * KeySpeedUp;
				}
			} else if (keyScrollSpeed[4] > 0) {
				keyScrollSpeed[4] -= keySpeed * KeySpeedDown;
			} else {
				keyScrollSpeed[4] = 0;
			}
			// The orbit speed is zoom-scaled like pan speed. At setting 0.30 and zoom 12, full
			// speed is 3.6 × OrbitSpeed = 0.72° of yaw per frame.
			Orbit(new Vector2(keyScrollSpeed[4], 0), centreWorldPos);

			if ( backbone.control.IsKey(Control.Key.ROTATE_CAMERA_ANTICLOCKWISE) ) {
				if (keyScrollSpeed[5] < keySpeed) {
					keyScrollSpeed[5] += keySpeed * KeySpeedUp;
				}
			} else if (keyScrollSpeed[5] > 0) {
				keyScrollSpeed[5] -= keySpeed * KeySpeedDown;
			} else {
				keyScrollSpeed[5] = 0;
			}
			// Anticlockwise is a separate negated call, and Orbit ignores a zero delta.
			Orbit(new Vector2(-keyScrollSpeed[5], 0), centreWorldPos);

			// Zoom
			if ( backbone.control.IsKey(Control.Key.ZOOM_IN) ) {
				if (keyScrollSpeed[6] < keyZoomSpeed) {
					keyScrollSpeed[6] += keyZoomSpeed * KeySpeedUp;
				}
			} else if (keyScrollSpeed[6] > 0) {
				keyScrollSpeed[6] -= keyZoomSpeed * KeySpeedDown;
			} else {
				keyScrollSpeed[6] = 0;
			}

			if ( backbone.control.IsKey(Control.Key.ZOOM_OUT) ) {
				if (keyScrollSpeed[7] < keyZoomSpeed) {
					keyScrollSpeed[7] += keyZoomSpeed * KeySpeedUp;
				}
			} else if (keyScrollSpeed[7] > 0) {
				keyScrollSpeed[7] -= keyZoomSpeed * KeySpeedDown;
			} else {
				keyScrollSpeed[7] = 0;
			}
			// At full zoom-in speed with setting 0.30 the delta is 0.3 × 0.3 = 0.09, which Zoom
			// scales to 0.216 at zoom 12, taking the size from 12 to 11.784.
			Zoom(centreWorldPos, (keyScrollSpeed[6]-keyScrollSpeed[7]) * 30f/100f);
		}
	}

	internal void DoWhaleSharkCutscene () {
		ObjectData wsObj = ModelThread.model.GetObjectBySpecId("88_whale_shark");
		VisualObject whaleVO = wsObj.GetVisualObject();
		// The whole sequence runs inside RenderThread.Do and behind a one-second transition, so
		// the swap to the first-person view happens while the screen is covered.
		RenderThread.Do(()=>{
			SingletonPrefab<Backbone>.instance.transitionScreen.DoTransition(1f, ()=>{
				SingletonPrefab<Backbone>.instance.gameUI.gameObject.SetActive(false);
				worldUICamera.enabled = false;
				SwitchToMenuMode(true);
				ModelThread.model.isPaused = false;
				ModelThread.SetSpeed(1);
				SingletonPrefab<Backbone>.instance.control.hotkeyAndToolsDisabled = true;
				cameraInstance.orthographic = false;
				// This overwrites the same snapshot that plan mode and mouse look use, and is
				// restored by the completion handler below. The orthographic flag is not part of
				// CameraData, so it is restored separately.
				lastCameraData = GetCameraData();
				cameraListener.SetFirstPerson();
				// The camera is placed around the whale by moving the rig root. The firstPerson
				// setters then put the camera 3 units back from it.
				transform.position = whaleVO.transform.position;
				firstPersonTilt = 30f;
				firstPersonOrbit = 45f;
				SingletonPrefab<Backbone>.instance.soundManager.PlayGameMusic(4);
				SingletonPrefab<Backbone>.instance.uiBaseLayer.enabled = false;
				NoTool.instance.HideHighlight();
				UIKit.OpenStyle(StyleSheet.Credits);
					TextWrapper credits;
					// With a bottom anchor and a top pivot, the text starts just below the screen.
					// The tween then raises it by 3.2 screen heights over 75 seconds.
					UIKit.uiCanvas.Add<TextWrapper>(out credits)
						.Text(SS.Get("credits"))
						.Alignment(TMPro.TextAlignmentOptions.Top)
						.Anchor(UIAnchor.BottomLeft, false)
						.Pivot(UIAnchor.TopLeft)
						.Width(UIKit.screenWidth)
						.Finish();
				UIKit.CloseStyle();
				GoTween tween = Go.to(credits.rectTransform, 75f, new GoTweenConfig()
				 .vector2Prop("anchoredPosition", new Vector2(0, UIKit.screenHeight*3.2f), true)
				 .setEaseType(GoEaseType.Linear));
				// The 78-second, 360° orbit is the tween whose handlers end the cutscene.
				tween = Go.to(this, 78, new GoTweenConfig()
				.floatProp("firstPersonOrbit", 360f, true)
				.setEaseType(GoEaseType.Linear));
				tween.setOnUpdateHandler((t2)=>{
					// Re-snapping the root to the whale on every tween step makes the orbiting
					// camera follow a moving whale.
					transform.position = whaleVO.transform.position;
				});
				tween.setOnCompleteHandler((t2)=>{
					// The restore mirrors the setup in reverse behind a second transition.
					// SetCameraData brings back pan, zoom, local position and rotation.
					SingletonPrefab<Backbone>.instance.transitionScreen.DoTransition(1f, ()=>{
						SwitchToMenuMode(false);
						cameraInstance.orthographic = true;
						SetCameraData(lastCameraData);
						worldUICamera.enabled = true;
						SingletonPrefab<Backbone>.instance.gameUI.gameObject.SetActive(true);
						SingletonPrefab<Backbone>.instance.uiBaseLayer.enabled = true;
						Destroy(credits.gameObject);
						SingletonPrefab<Backbone>.instance.control.hotkeyAndToolsDisabled = false;
					}, true);
				});
			}, true);
		});
	}

	internal void CenterOnObject(ObjectData obj) {
		if (obj == null) {
			return;
		}
		// The position is read inside ModelThread.Do and the camera move is handed back through
		// RenderThread.Do. A null object or a null coordinate leaves the camera unchanged.
		ModelThread.Do(()=>{
			Coord c = obj.Get<Coord>(Events.GetPositionCoord);
			if (c == null) {
				return;
			}
			RenderThread.Do(()=>{
				CenterOn(c.ToVector());
			});
		});
	}

	internal void CenterOn(Vector3 p) {
		// Go to
		Go.to(transform, 0.4f, new GoTweenConfig().position(p)
			.setEaseType(GoEaseType.CubicInOut));
	}

	/// <summary>
	/// Captures pivot position, orthographic size and the camera's local offset and Euler rotation.
	/// </summary>
	internal CameraData GetCameraData () {
		return new CameraData {
			pan = (SerializableVector3)transform.position,
			zoomLevel = cameraInstance.orthographicSize,
			localPosition = (SerializableVector3)cameraInstance.transform.localPosition,
			localRotation = (SerializableVector3)cameraInstance.transform.localEulerAngles
		};
	}

	internal CameraData GetCameraDataForSave () {
		if (mouseLook) {
			// While in mouse look, the pre-mouse-look pose is returned, so a save stores the
			// normal overhead view rather than the first-person one.
			return lastCameraData;
		}
		return GetCameraData();
	}

	internal void SetCameraData (CameraData data) {
		if (data != null) {
			transform.position = data.pan;
			// Routed through the setter so the dependent cameras and materials are updated too. A
			// null snapshot is ignored entirely.
			zoomFactor = data.zoomLevel;
			cameraInstance.transform.localPosition = data.localPosition;
			cameraInstance.transform.localEulerAngles = data.localRotation;
		}
	}

	void UpdateWorldPositions () {
		Vector3 mousePos = Input.mousePosition;
		// Converts pixel coordinates to the 0–1 viewport range that ViewportPointToRay expects.
		mousePos.x /= cameraInstance.pixelWidth;
		mousePos.y /= cameraInstance.pixelHeight;
		Ray ray = cameraInstance.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0)),
			mouseRay = cameraInstance.ViewportPointToRay(mousePos);

		Plane plane = new Plane(Vector3.up, Vector3.zero);
		float dist;

		// The result of Raycast is not checked, so a ray missing the ground leaves whatever
		// distance Raycast wrote.
		plane.Raycast(ray, out dist);
		centreWorldPos = ray.GetPoint(dist);

		plane.Raycast(mouseRay, out dist);
		mouseWorldPos = mouseRay.GetPoint(dist);
	}

	public void SetPlanMode (bool value) {
		// Only records the request. LateUpdate starts the tween once no mouse look or plan
		// transition is running.
		planModeTarget = value;
	}
	
	void LateUpdate () {
		if (mouseLook || mouseLookTransitioning || planModeTransitioning) {
			return;
		}

		// A mismatch between requested and reached state starts exactly one transition, and
		// planModeTransitioning blocks further ones until its completion handler runs.
		if (planMode != planModeTarget) {
			planModeTransitioning = true;
			if (planModeTarget) {
				// Go to plan mode.
				lastCameraData = GetCameraData();
				UITransitions.FadeOut(SingletonPrefab<Backbone>.instance.worldUI.gameObject);
				// Tilting to MaxTilt (90°) gives a straight-down view.
				Go.to(this, 0.5f, new GoTweenConfig().floatProp("tilt", MaxTilt)
					.setEaseType(GoEaseType.QuadInOut));
				// Signed shortest turn to the nearest multiple of 90°. For example, yaw 130
				// divides to 1.44, rounds to 1 and targets 90, so DeltaAngle gives -40.
				planTargetY = Mathf.DeltaAngle(cameraInstance.transform.eulerAngles.y, (float)(Mathf.RoundToInt(cameraInstance.transform.eulerAngles.y / 90)*90));
				// The true flag makes the orbit tween relative, adding planTargetY to the current
				// yaw.
				Go.to(this, 0.5f, new GoTweenConfig().floatProp("orbit", planTargetY, true)
				.setEaseType(GoEaseType.QuadInOut))
				.setOnCompleteHandler((t2)=>{
					planMode = true;
					planModeTransitioning = false;
					// A request that arrived mid-tween is still in planModeTarget, so the next
					// LateUpdate sees the mismatch and starts the opposite transition.
					if (planModeTarget != planMode) {
						SetPlanMode(planModeTarget);
					}
				});
			} else {
				// Leave plan mode.
				planTargetY = Mathf.DeltaAngle(cameraInstance.transform.eulerAngles.y, lastCameraData.localRotation.y);
				UITransitions.FadeIn(SingletonPrefab<Backbone>.instance.worldUI.gameObject);
				Go.to(this, 0.5f, new GoTweenConfig().floatProp("orbit", planTargetY, true)
					.setEaseType(GoEaseType.QuadInOut));
				// Pitch is tweened absolutely back to the saved value, and this tween's completion
				// ends the transition.
				Go.to(this, 0.5f, new GoTweenConfig().floatProp("tilt", lastCameraData.localRotation.x)
					.setEaseType(GoEaseType.QuadInOut))
				.setOnCompleteHandler((t2)=>{
					planMode = false;
					planModeTransitioning = false;
					if (planModeTarget != planMode) {
						SetPlanMode(planModeTarget);
					}
				});
			}
		}
	}

	public void Pan (Vector2 scrollDelta) {
		if (mouseLook || mouseLookTransitioning || scrollDelta == Vector2.zero) {
			return;
		}
		// Pan takes a pixel offset. Rays from the viewport corner and from the offset point hit
		// the ground plane, and the root is moved by the difference between the two hits, so the
		// ground shifts by exactly that many pixels at any zoom.
		Vector3 newD = new Vector3(scrollDelta.x / cameraInstance.pixelWidth, scrollDelta.y / cameraInstance.pixelHeight);
		Ray ray = cameraInstance.ViewportPointToRay(Vector3.zero);
		Ray scrollRay = cameraInstance.ViewportPointToRay(newD);
		
		Plane plane = new Plane(Vector3.up, Vector3.zero);
		float dist, scrollDist;
		
		plane.Raycast(ray, out dist);
		plane.Raycast(scrollRay, out scrollDist);
		
		transform.Translate(ray.GetPoint(dist) - scrollRay.GetPoint(scrollDist));
		// The scenario flag is set on every non-zero pan.
		ModelThread.Do(()=>{
			ModelThread.model.playerData.scenario.didPan = true;
		});
	}

	float GetScaleFactorBasedOnResolutionAndZoom () {
		// World units per screen pixel for an orthographic camera. For example, size 12 on a
		// 1080-pixel-tall view gives 24/1080 ≈ 0.022.
		return zoomFactor * 2f / cameraInstance.pixelHeight;
	}
	
	internal void Orbit (Vector2 delta, Vector3 orbitAround) {
		// Orbit is refused in plan mode and during its transitions, while Pan is not.
		if (mouseLook || mouseLookTransitioning || planMode || planModeTransitioning || delta == Vector2.zero) {
			return;
		}

		// Vertical input is clamped using how far the current pitch is from MaxTilt and MinTilt
		// before it is scaled by TiltSpeed.
		delta.y = Mathf.Clamp(delta.y, cameraInstance.transform.localEulerAngles.x - MaxTilt, cameraInstance.transform.localEulerAngles.x - MinTilt);
		// RotateAround changes both position and rotation, so the camera keeps its distance from
		// the pivot. Pitch turns about the camera's right axis, and yaw about world up.
		cameraInstance.transform.RotateAround(transform.position, cameraInstance.transform.localRotation * Vector3.right, -delta.y * TiltSpeed);
		cameraInstance.transform.RotateAround(transform.position, Vector3.up, delta.x * OrbitSpeed);
		ModelThread.Do(()=>{
			ModelThread.model.playerData.scenario.didOrbit = true;
		});
	}

	void UpdateCameraQuarters () {
		// Rounding can give 360, so the modulo folds it back to 0.
		int yRot = Mathf.RoundToInt(cameraInstance.transform.localEulerAngles.y) % 360;
		bool[] quarters = new bool[4];
		// Most yaws set two adjacent flags; for example, 45 sets 3 and 0. The exact values 90, 180
		// and 270 set only one: 0, 1 and 2 respectively.
		if (yRot < 90 || yRot > 270) {
			quarters[3] = true;
		}
		if (yRot < 180) {
			quarters[0] = true;
		}
		if (yRot > 90 && yRot < 270) {
			quarters[1] = true;
		}
		if (yRot > 180) {
			quarters[2] = true;
		}
		// A fresh array is built every frame, so the stored reference and the one captured for the
		// model are never changed afterwards.
		if (oldQuarters == null || QuartersNotEqual(oldQuarters, quarters)) {
			oldQuarters = quarters;
			ModelThread.Do("UpdateCameraQuarters", ()=>{
				ModelThread.model.CameraUpdated(quarters);
			});
		}
	}

	internal bool[] GetOldQuarters () {
		return oldQuarters;
	}

	static bool QuartersNotEqual (bool[] oldQuarters, bool[] quarters) {
		// Both arrays always have four entries here.
		for (int i = 0; i < quarters.Length; i++) {
			if (oldQuarters[i] != quarters[i]) {
				return true;
			}
		}
		return false;
	}

	public void Zoom (Vector3 zoomTowards, float zoomDelta) {
		if (mouseLookTransitioning || zoomDelta == 0f) {
			return;
		}

		// A positive delta zooms in. At the minimum size, further zoom-in switches to mouse look
		// when first-person mode is enabled, and is otherwise ignored.
		if (zoomDelta > 0 && zoomFactor <= MinZoom) {
			if (!mouseLook && Parameters.values.firstPersonMode) {
				TransitionToMouseLook();
			}
			return;
		} else if (zoomDelta < 0 && zoomFactor >= MaxZoom) {
			return;
		}

		// Scaling by zoomFactor/5 makes each step proportional to the current size. With delta 1
		// at zoom 10, the size drops by 2 and fromCam is 0.2, so the pivot moves 20% toward the
		// target. This 0.8 ratio on both keeps the target point fixed on screen.
		zoomDelta = zoomDelta * zoomFactor/5f;

		float fromCam = (1f/zoomFactor)*zoomDelta;
		transform.position += (zoomTowards - transform.position) * fromCam;
		// When the clamp engages, the pivot has still moved by the full fraction.
		zoomFactor = Mathf.Clamp(zoomFactor - zoomDelta, MinZoom, MaxZoom);
		ModelThread.Do(()=>{
			ModelThread.model.playerData.scenario.didZoom = true;
		});
	}

	void TransitionFromMouseLook () {
		// The return is tweened, and mouseLookTransitioning blocks Pan, Orbit and Zoom until the
		// tween completes.
		MouseLookTransition(
			lastCameraData.pan,
			lastCameraData.localPosition,
			lastCameraData.localRotation,
			lastCameraData.zoomLevel,
			false
		);
		mouseLook = false;
		SingletonPrefab<Backbone>.instance.FadeInGameUI();
		// Undoes the point-float change made on entry, using the flag recorded there.
		if (pointBubblesWereOn) {
			SingletonPrefab<Backbone>.instance.gameScene.SetPointFloatOff(true);
		}
	}

	void TransitionToMouseLook () {
		// Snapshot taken before anything moves, so leaving returns to this overhead pose.
		lastCameraData = GetCameraData();
		Vector3 mousePos = Input.mousePosition;
		mousePos.x /= cameraInstance.pixelWidth;
		mousePos.y /= cameraInstance.pixelHeight;
		Ray mouseRay = cameraInstance.ViewportPointToRay(mousePos);
		// The eye is placed where the mouse ray meets a plane MouseLookHeight above the ground.
		Plane plane = new Plane(Vector3.up, new Vector3(0, MouseLookHeight, 0));
		float dist;
		plane.Raycast(mouseRay, out dist);
		Vector3 pos = mouseRay.GetPoint(dist);
		MouseLookTransition(
			pos,
			Vector3.zero,
			Vector3.zero,
			MouseLookZoom,
			true
		);
		SingletonPrefab<Backbone>.instance.FadeOutGameUI();
		// The flag is set when the toggle is not on. In that case the point float is switched here
		// and switched back on exit.
		pointBubblesWereOn = !SingletonPrefab<Backbone>.instance.gameUI.topRightBar.pointBubbleToggle.isOn;
		if (pointBubblesWereOn) {
			SingletonPrefab<Backbone>.instance.gameScene.SetPointFloatOff(false);
		}
		mouseLook = true;
		// First-person input goes through FirstPersonTool until the exit tween completes and
		// restores NoTool.
		SingletonPrefab<Backbone>.instance.control.currentTool = FirstPersonTool.instance;
	}

	void MouseLookTransition (Vector3 position, Vector3 localPosition, Vector3 rotation, float zoom, bool goingIn) {
		mouseLookTransitioning = true;
		// Going in is immediate, without a tween, so the transitioning flag is cleared within the
		// same call.
		if (goingIn) {
			cameraInstance.orthographic = false;
			// Mouse look starts from the current pitch and yaw, with the accumulated mouse offset
			// reset.
			targetDirection = cameraInstance.transform.localRotation.eulerAngles;
			_mouseAbsolute = Vector2.zero;
			transform.position = position;
			cameraInstance.transform.localPosition = localPosition;
			mouseLookTransitioning = false;
			cameraListener.SetFirstPerson();
			ModelThread.Do (()=>{
				foreach (ObjectData data in ModelThread.model.GetObjectsByHasSpec(Specs.dropaway)) {
					data.dropaway.FirstPersonMode(true);
				}
			});
		} else {
			// Going out tweens only the rotation, over 0.5 s. Position and projection snap back
			// when the tween completes.
			GoTween tween = Go.to(cameraInstance.transform, 0.5f, new GoTweenConfig().rotation(Quaternion.Euler(rotation), false)
				.setEaseType(GoEaseType.QuadInOut));
			tween.setOnCompleteHandler((t)=>{
				cameraInstance.orthographic = true;
				this.transform.position = position;
				cameraInstance.transform.localPosition = localPosition;
				mouseLookTransitioning = false;
				SingletonPrefab<Backbone>.instance.control.currentTool = NoTool.instance;
				// Re-assigning the current value runs the setter again, pushing the size to the
				// world UI camera, the listener and the water material after the perspective view.
				zoomFactor = zoomFactor;
				ModelThread.Do (()=>{
					// Every object with the dropaway spec is told that first-person mode has
					// ended.
					foreach (ObjectData data in ModelThread.model.GetObjectsByHasSpec(Specs.dropaway)) {
						data.dropaway.FirstPersonMode(false);
					}
				});
			});
		}
	}

	internal bool IsInView (Vector3 position) {
		Vector2 viewportPos = cameraInstance.WorldToViewportPoint(position);
		if (!mouseLook) {
			// Allows a 20% viewport margin on each side, so objects just off screen still count as
			// in view. Mouse look uses a taller vertical band.
			return (viewportPos.x >= -0.2f && viewportPos.x <= 1.2f && viewportPos.y >= -0.2f && viewportPos.y <= 1.2f);
		}
		return (viewportPos.x >= -0.2f && viewportPos.x <= 1.2f && viewportPos.y >= -1f && viewportPos.y <= 1.5f);
	}

	// Is the zoom higher than roughSize*35, meaning it will be smoothed
	internal bool IsZoomedOutLOD (float roughSize) {
		// For example, roughSize 0.5 gives a threshold of 17.5, within the MaxZoom of 20.
		return zoomFactor > (35f*(roughSize));
	}

	void UpdateMouseLook () {
		// Scrolling down, releasing the right button or pressing Escape leaves mouse look before
		// any rotation is applied this frame.
		if (Input.mouseScrollDelta.y < 0f || Input.GetMouseButtonUp(1) || Input.GetKeyDown(KeyCode.Escape)) {
			TransitionFromMouseLook();
			return;
		}
		Cursor.lockState = CursorLockMode.Locked;
		Cursor.visible = false;
		
        //allow the script to clamp based on a desired target value.
        var targetOrientation = Quaternion.Euler(targetDirection);
		
        // get the mouse delta.  This is not in the range -1...1
        var mouseDelta = new Vector2(Input.GetAxisRaw("Mouse X"), Input.GetAxisRaw("Mouse Y"));
        // Scaling by smoothing before lerping by 1/smoothing keeps the sensitivity the same. With
        // both at the default, a raw delta of 1 becomes 6, and the first frame applies 2.
        mouseDelta = Vector2.Scale(mouseDelta, new Vector2(sensitivity.x * smoothing.x, sensitivity.y * smoothing.y));
		
        // interpolate mouse movement over time to apply smoothing delta.
        _smoothMouse.x = Mathf.Lerp(_smoothMouse.x, mouseDelta.x, 1f / smoothing.x);
        _smoothMouse.y = Mathf.Lerp(_smoothMouse.y, mouseDelta.y, 1f / smoothing.y);
		
        // find the absolute mouse movement value from point zero.
        _mouseAbsolute += _smoothMouse;
		
        // clamp the x value.
        if (clampInDegrees.x < 360)
            _mouseAbsolute.x = Mathf.Clamp(_mouseAbsolute.x, -clampInDegrees.x * 0.5f, clampInDegrees.x * 0.5f);
		
        // clamp the y value.
		if (clampInDegrees.y < 360)
			_mouseAbsolute.y = Mathf.Clamp(_mouseAbsolute.y, -clampInDegrees.y * 0.5f, clampInDegrees.y * 0.5f);
		
        // Pitch is applied about the starting orientation's right axis.
        var xRotation = Quaternion.AngleAxis(-_mouseAbsolute.y, targetOrientation * Vector3.right);
        cameraInstance.transform.localRotation = xRotation * targetOrientation;
		
        // World up is converted into the camera's local axes, so yaw turns around the true
        // vertical and adds no roll.
        cameraInstance.transform.localRotation *= Quaternion.AngleAxis(_mouseAbsolute.x, cameraInstance.transform.InverseTransformDirection(Vector3.up));
		// Walking runs after the rotation so it moves along this frame's heading.
		DoWalking();
	}

	void DoWalking () {
		float keySpeed = 0.03f;
		if ( backbone.control.IsKey(Control.Key.LEFT) ) {
			// Mathf.Min caps the speed exactly at 0.03, and the ramp takes 15 frames to reach it.
			keyScrollSpeed[0] = Mathf.Min(keySpeed, keyScrollSpeed[0] + keySpeed * KeySpeedUp);
		} else if (keyScrollSpeed[0] > 0) {
			keyScrollSpeed[0] -= keySpeed * KeySpeedDown;
		} else {
			keyScrollSpeed[0] = 0;
		}
		
		if ( backbone.control.IsKey(Control.Key.RIGHT) ) {
			keyScrollSpeed[1] = Mathf.Min(keySpeed, keyScrollSpeed[1] + keySpeed * KeySpeedUp);
		} else if (keyScrollSpeed[1] > 0) {
			keyScrollSpeed[1] -= keySpeed * KeySpeedDown;
		} else {
			keyScrollSpeed[1] = 0;
		}
		
		if ( backbone.control.IsKey(Control.Key.DOWN) ) {
			keyScrollSpeed[2] = Mathf.Min(keySpeed, keyScrollSpeed[2] + keySpeed * KeySpeedUp);
		} else if (keyScrollSpeed[2] > 0) {
			keyScrollSpeed[2] -= keySpeed * KeySpeedDown;
		} else {
			keyScrollSpeed[2] = 0;
		}
		
		if ( backbone.control.IsKey(Control.Key.UP) ) {
			keyScrollSpeed[3] = Mathf.Min(keySpeed, keyScrollSpeed[3] + keySpeed * KeySpeedUp);
		} else if (keyScrollSpeed[3] > 0) {
			keyScrollSpeed[3] -= keySpeed * KeySpeedDown;
		} else {
			keyScrollSpeed[3] = 0;
		}

		Vector3 moveVector = new Vector3(keyScrollSpeed[1]-keyScrollSpeed[0], 0f, keyScrollSpeed[3]-keyScrollSpeed[2]);
		// Only the yaw rotates the movement, so walking stays level. Multiplying by deltaTime × 60
		// makes 0.03 per 60 Hz frame, about 1.8 units per second.
		moveVector = Quaternion.Euler(0, cameraInstance.transform.eulerAngles.y, 0) * moveVector * Time.deltaTime * 60f;
		gameObject.transform.Translate(moveVector);
	}

	void UpdateWaterMaterial (float value) {
		// The wobble magnitude is inversely proportional to zoom: 40/12 ≈ 3.3 at the starting zoom
		// and 80 at MinZoom.
		backbone.resourceManager.materialByName["WaterTransparentWobble"].SetFloat("_Magnitude", 40f/value);
	}

	public void ZoomOutTo (float level, float duration) {
		// Three chained tweens use 15%, 70% and 15% of the duration. For example, from 10 to level
		// 20 over 2 s, the zoom goes to 9 in 0.3 s, to 22.2 in 1.4 s, then settles to 20 in 0.3 s.
		GoTween tween = Go.to(this, duration*0.15f, new GoTweenConfig().floatProp("zoomFactor", zoomFactor * 0.9f)
			.setEaseType(GoEaseType.CubicInOut));
			tween.setOnCompleteHandler((t)=>{
				GoTween tween2 = Go.to(this, duration*0.7f, new GoTweenConfig().floatProp("zoomFactor", level/0.9f)
					.setEaseType(GoEaseType.CubicInOut));
				tween2.setOnCompleteHandler((t2)=>{
					GoTween tween3 = Go.to(this, duration*0.15f, new GoTweenConfig().floatProp("zoomFactor", level)
						.setEaseType(GoEaseType.CubicInOut));
				});
			});
	}
}
