/*
 * Runs a simulation model on a background thread that loops forever: it runs queued callbacks,
 * advances the model one tick, and sleeps to keep a fixed tick period. Other threads enqueue work
 * with Do, which only stages it; PushActions moves staged work under the lock into pending
 * collections that the loop takes each pass. The loop tracks how late each pass starts and
 * shortens later sleeps to catch up. It also measures the tick rate and sends diagnostics and
 * results to RenderThread. StopExistingThreadIfAny and StopCurrentModel end the loop and then
 * reset queues and speed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Debug = UnityEngine.Debug;
using UnityEngine;

public static class ModelThread {

	private static List<Action> actionsList;
	private static Dictionary<string, Action> actionsDict;
	private static List<Action> newActionsList = new List<Action>();
	private static Dictionary<string, Action> newActionsDict = new Dictionary<string, Action>();
	private static List<Action> lateActions = new List<Action>();
	private static object Lock = new object();

	public static Model model;

	private static int gameSpeed = 1;

	/// <summary>
	/// Swaps the pending collections out under the lock and nulls them, so PushActions starts new
	/// ones. The actions then run outside the lock, so slow actions never block callers. List
	/// actions run before keyed ones, and each exception is logged without stopping the rest.
	/// </summary>
	private static void DoActions() {
		List<Action> actionsCopy;
		Dictionary<string, Action> actionsDictCopy;
		// Used to avoid huge latency spikes when enqueuing actions; might be unnecessary if actions are infrequent (?)
		lock (Lock) {
			actionsCopy = actionsList;
			actionsDictCopy = actionsDict;
			actionsList = null;
			actionsDict = null;			
		}
		if (actionsCopy != null)
			foreach (Action a in actionsCopy)
				try { a.Invoke(); } catch (Exception e) { Debug.LogException(e); }
		if (actionsDictCopy != null)
			foreach (Action a in actionsDictCopy.Values)
				try { a.Invoke(); } catch (Exception e) { Debug.LogException(e); }
	}
	
	
	/// <summary>
	/// Runs after DoActions in each pass, so actions added with DoLate while queued actions run
	/// still execute in the same pass.
	/// </summary>
	private static void DoLateActions() {
		foreach (Action a in lateActions)
			try { a.Invoke(); } catch (Exception e) { Debug.LogException(e); }
		lateActions.Clear();
	}

	
	// Add all enqueued actions to the action queue to be executed on the model thread
	public static void PushActions() {
		lock (Lock) {
			// If the loop has already taken the previous batch, the staging list itself becomes
			// the pending list; otherwise it is appended.
			if (actionsList == null) {
				actionsList = newActionsList;
			} else {
				actionsList.AddRange(newActionsList);
			}
			if (actionsDict == null) {
				actionsDict = newActionsDict;
			} else {
				actionsDict.AddDictionary(newActionsDict);
			}
			// New staging collections are needed because the old ones may now be the pending ones.
			newActionsList = new List<Action>();
			newActionsDict = new Dictionary<string, Action>();
		}
	}
	
	
	// Simplest command - enqueue the Action to the queue for the model thread
	public static void Do(Action a) {
		lock (Lock) {
			newActionsList.Add(a);
		}
	}
	
	public static void Do(string id, Action a) {
		lock (Lock) {
			// Assigning by key lets a later call replace an earlier one before a push: Do("x", a)
			// then Do("x", b) runs only b.
			newActionsDict[id] = a;
		}
	}

	public static void DoLate(Action a) {
		lateActions.Add(a);
	}

	public static void RemoveAction(string id) {
		lock (Lock) {
			// Only affects staged actions; an action already pushed under this id still runs.
			newActionsDict.Remove(id);
		}
	}

	public static void ClearActions() {
		lock (Lock) {
			newActionsList.Clear();
			newActionsDict.Clear();
			// Drops pushed batches that the loop has not taken yet; a batch DoActions already
			// copied still runs.
			actionsList = null;
			actionsDict = null;
		}
	}

	
	//-----
	// Rest of model thread stuff
	//-----

	
	public static Thread GetThread()
	{
		return thread;
	}
	


	public static void AssignNewModel (Model newModel) {
		Debug.Log("AssignNewModel (called on RenderThread), add model.Init to ModelThread action queue.");
		model = newModel;
		Do(() => {
			Debug.Log("model.Init() (called on ModelThread)");
			model.Init();
		});
		// Pushing at once lets Init run on the next loop pass along with anything already staged.
		// Setting lastTime to -1 skips one lateness update.
		PushActions();
		lastTime = -1;
	}
    
	private static Thread thread;
	/// <summary>
	/// Volatile because another thread writes it and the loop reads it.
	/// </summary>
	private static volatile bool stop = false;
	public static bool limitModelThread = false;
	

	public static void StartModel() {
		thread = new Thread(Run);
		thread.Start();
	}

	
	public static IEnumerator StopCurrentModel() {
		StopExistingThreadIfAny();
		// Run clears this flag after its loop exits, so the queues are cleared only once the old
		// thread is done.
		while (threadHasNotStoppedYet) {
			yield return null;
		}
		gameSpeed = 1;
		ClearActions();
		RenderThread.ClearActions();
	}
	
	public static int workHard = 0;
	public static bool inMenu = false;
	private static bool renderThreadReady = false;
	
	const float MaxAccumulatorValue = 320;
	static float latenessAccumulator = 0f;
	private static Stopwatch stopwatch;
	const float gameSpeedAdjustment = 0.94f; // we adjust speed so that the game runs faster than real time, to compensate for nondeterministic lagging
	static float actualGameSpeed;
	/// <summary>
	/// Milliseconds per tick at speed 1, e.g. 20 when TicksInSecond is 50.
	/// </summary>
	private static float timeStep = 1000 / Model.TicksInSecond;
	private static long lastTime;
	private static bool threadHasNotStoppedYet;

	private static int startTickNumber;
	private static long startTimer;
	private static long UpdatePeriod = 200;
	private static long animationSpeedCalcTimer;
	private static long animationSpeedCalcTicks;
	
	public static bool profileFromRender = false;
	public static bool profile = false;
	public static void Run() {
		Debug.Log("Starting new model thread");
		try {
			stopwatch = Stopwatch.StartNew();
			startTimer = 0;
			startTickNumber = 0;
			animationSpeedCalcTimer = 0;
			animationSpeedCalcTicks = 0;
			renderThreadReady = false;
			while (!stop) {
				long startRunTick = stopwatch.ElapsedMilliseconds;
			
				try {
					DoActions();
				} catch (Exception e) {
					Debug.LogException(new Exception("Error during ModelThread.DoActions", e));
				}
			
				try {
					DoLateActions();
				} catch (Exception e) {
					Debug.LogException(new Exception("Error during ModelThread.DoLateActions", e));
				}		

				DoDiagnostics();

				// In a menu, nothing updates. When paused or before SetRenderThreadReady,
				// UpdatePaused-style work runs through model.UpdateWhilePaused instead of a tick.
				if (!inMenu) {
					if (!model.isPaused && renderThreadReady) {

						CalcAnimationSpeed();
					
						try {
							DoTick();
						} catch (Exception e) {
							Debug.LogException(new Exception("Error during ModelThread.DoTick", e));
						}
					}	else {
						try {
							model.UpdateWhilePaused();
						} catch (Exception e) {
							Debug.LogException(new Exception("Error during ModelThread.UpdateWhilePaused", e));
						}
					}
				}
			
				// Makes this pass's RenderThread work, including diagnostics, visible to the
				// render side.
				RenderThread.PushActions();

				// If at previous loop we actually adjusted game speed, record how long has passed, so we adjust game speed even more if the thread keeps lagging behind
				if (lastTime != -1) {
					// A pass expects timeStep / gameSpeed ms since the last one. Example: with a
					// step of 20 and speed 1, a 25 ms gap adds 5, so the next target is start +
					// 15. Speed 2 expects 10 ms, so the accumulator grows until sleeps shrink to
					// match. Only the upper bound of 320 is applied.
					latenessAccumulator += startRunTick - lastTime - (timeStep / gameSpeed);
					latenessAccumulator = Mathf.Min(latenessAccumulator, MaxAccumulatorValue);
				}
			
			
			
				lastTime = startRunTick;

				var targetTime = startRunTick + Mathf.RoundToInt(timeStep - latenessAccumulator);

				var afterTime = stopwatch.ElapsedMilliseconds;
				var sleepTime = (int)(targetTime - afterTime);

				// Zero or negative means the pass is already behind, so it does not sleep.
				if (sleepTime > 0)
					Thread.Sleep(sleepTime);
			}
		} catch (Exception e) {
			Debug.LogException(e);
		}
		
		// Resetting this shared state lets StopCurrentModel's wait finish and lets StartModel
		// begin a new thread.
		model = null;
		stop = false;
		threadHasNotStoppedYet = false;
		thread = null;
		Debug.Log("Model thread stopped");
	}

	static float targetGameSpeed = 1.0f;
	
	// Measures and updates diagnostic UI every UpdatePeriod milliseconds (not limited by gameSpeed)
	private static void DoDiagnostics() {
		if (stopwatch.ElapsedMilliseconds >= startTimer + UpdatePeriod) {
			// Ticks per second over the window, e.g. 10 ticks in 200 ms gives 50.
			float fps = (model.tickNumber - startTickNumber) / (float)(stopwatch.ElapsedMilliseconds - startTimer) * 1000;
			startTimer = stopwatch.ElapsedMilliseconds;
			startTickNumber = model.tickNumber;
			RenderThread.Do(
				() => { SingletonPrefab<Backbone>.instance.diagnosticUI.SetModelFPS(fps, actualGameSpeed); });
		}
	}
	
	private static void CalcAnimationSpeed() {
		// This system adjusts the game speed to run a bit faster than 60 fps (unity framerate), making sure that the game is never waiting
		if (stopwatch.ElapsedMilliseconds >= animationSpeedCalcTimer + UpdatePeriod) {
			// The target only updates when the window closed within 10% of 200 ms; longer gaps,
			// such as after a pause, keep the old target. Example: at 50 ticks per second a window
			// expects 10 ticks, and 10 measured gives 0.94.
			if (Math.Abs(stopwatch.ElapsedMilliseconds - animationSpeedCalcTimer - UpdatePeriod) < 0.1 * UpdatePeriod) {
				// normal case
				targetGameSpeed = gameSpeedAdjustment * ((float) model.tickNumber - animationSpeedCalcTicks) / (UpdatePeriod * Model.TicksInSecond / 1000);
			}
			if (targetGameSpeed < 0f) {
				Debug.LogWarning("Game speed negative! tickNumber: " + model.tickNumber + ", actualGameSpeedTicks: " + animationSpeedCalcTicks);
			}
			animationSpeedCalcTimer = stopwatch.ElapsedMilliseconds;
			animationSpeedCalcTicks = model.tickNumber;
		}
		// Moves 5% of the way toward the target each pass, smoothing the value the render thread
		// reads.
		actualGameSpeed += (targetGameSpeed - actualGameSpeed) * 0.05f;
	}

	
	private static void DoTick() {
		model.Update();
		// Copied to a local so the lambda shows this tick's number, not a later one.
		int tn = model.tickNumber;
		RenderThread.Do(
			() => { SingletonPrefab<Backbone>.instance.diagnosticUI.SetTickNumber(tn); });
	}

	
	
	public static void StopExistingThreadIfAny() {
		if (thread != null) {
			Debug.Log("Stopping old model thread.");
			// Only raises flags; Run exits when its loop next checks stop.
			stop = true;
			threadHasNotStoppedYet = true;
		}
	}


	public static void TogglePausedModelThread() {
		SetPaused(!model.isPaused);
		// Read after the change so the indicator matches the model.
		bool paused = model.isPaused;
		RenderThread.Do(
			() => { SingletonPrefab<Backbone>.instance.gameUI.gameBar.dateAndTimeControls.SetPauseIndicator(paused); });
	}


	public static void SetPaused(bool pauseStatus) {
		model.isPaused = pauseStatus;
	}


	internal static bool IsPaused() {
		// A missing model counts as paused.
		return (model == null || model.isPaused || model.GetTempSavePause());
	}

	internal static int GetGameSpeed() {
		return gameSpeed;
	}

	internal static void SetSpeed(int v) {
		gameSpeed = v;
		// CalcAnimationSpeed overwrites this at its next normal window.
		targetGameSpeed = v;
	}

	internal static bool IsPausedOrInMenu() {	 
		return IsPaused() || inMenu;
	}

	internal static void SetRenderThreadReady() {
		renderThreadReady = true;
	}

	// returns how many ticks per second that the model thread is running, used by render thread to animate at a compatible frequency
	internal static float GetActualGameSpeed() {
		return actualGameSpeed;
	}

}
