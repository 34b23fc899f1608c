/*
 * Advances the in-game clock by one tick per UpdateDateAndTime call and runs the end-of-day
 * sequence. That sequence fires home-time, bill and new-day events on every model object and
 * raises the matching Action hooks. It also keeps a queue of forced pauses: the first one records
 * whether the game was already paused, and the last one cleared restores that state. Init must
 * supply the model, and dayTick must be set before ticking.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using Newtonsoft.Json;
public class DateAndTimeData {
	public DayTick dayTick;

	[JsonIgnore]
	public static int TicksInGameMinute = 14;
	[JsonIgnore]
	public static int MinutesInClockIncrement = 10;

	[JsonIgnore]
	public static int GameMinutesInGameDay = 480;

	[JsonIgnore]
	public static int DayStartTimeInMinutes = 9*60;

	/// <summary>
	/// With 14 ticks per minute and 480 minutes per day, a day is 6720 ticks, half a day is 3360
	/// and an hour is 840.
	/// </summary>
	public static int TicksInHalfDay { get { return TicksInDay/2; } }

	public static int TicksInDay { get { return TicksInGameMinute * GameMinutesInGameDay; } }
	
	public static int TicksInHour { get { return TicksInGameMinute * 60; } }

	public List<ForcedPause> forcedPauses = new List<ForcedPause>();
	public bool pausedBeforeForcePause;
	
	[JsonIgnore] public Action OnNewDay, OnHomeTime, OnPreDaySummary, OnOpenDoors;
	
	private Model model;
	
	public DateAndTimeData() {}
	
	public void Init(Model model) {
		this.model = model;
	}
	
	public void UpdateDateAndTime() {
		dayTick.timeTickNumber++;
		
		// Update clock clockface
		if (dayTick.timeTickNumber % TicksInGameMinute == 0 && SingletonPrefab<Backbone>.instance.gameUI != null) {
			SingletonPrefab<Backbone>.instance.gameUI.gameBar.dateAndTimeControls.UpdateValuesModelThread();
		}
		
		if(dayTick.timeTickNumber >= TicksInDay) {
			// Each pass iterates over a copy of the object set, so handlers can add or remove
			// objects without breaking the loop.
			foreach(var o in new HashSet<ObjectData>(model.objects)){
				o.Do(Events.HomeTime);
			}
			
			if(OnHomeTime != null) {
				OnHomeTime();
			}
			
			foreach(var o in new HashSet<ObjectData>(model.objects)){
				o.Do(Events.PostHomeTime);
			}	
				
			
			// Calculate bill
			foreach(var o in new HashSet<ObjectData>(model.objects)){
				// Bill exceptions are logged per object so the remaining objects still run.
				// Exceptions in the home-time passes are not caught.
				try {
					o.Do(Events.PreDaySummary);
				}
				catch (Exception e) {
					Debug.LogException (new Exception("Error during PreDaySummary", e));
				}
			}

			// Calculate bill 2 
			foreach (var o in new HashSet<ObjectData>(model.objects)) {
				try {
					o.Do(Events.PreDaySummary2);
				}
				catch (Exception e) {
					Debug.LogException (new Exception("Error during PreDaySummary2", e));
				}
			}

			if (OnPreDaySummary != null) {
				OnPreDaySummary();
			}

			StartNewDay();
			
			// The new-message count is taken on the model thread. The announced day number is read
			// when the render thread runs the lambda.
			int nMessages = model.playerData.logManager.messages.Count(m => m.isNew);
			RenderThread.Do(() => {
				SingletonPrefab<Backbone>.instance.gameUI.dayAnnouncer.SetDay(dayTick.dayNumber + 1, nMessages);
			});
		}
	}

	/// <summary>
	/// Pauses queue in arrival order, and only the head is shown. The pre-pause state is captured
	/// only when the queue goes from empty to one.
	/// </summary>
	internal void AddForcedPausedState(ForcedPause forcedPause) {
		forcedPauses.Add(forcedPause);
		if (forcedPauses.Count == 1) { // It's the first!
			pausedBeforeForcePause = ModelThread.IsPaused();
			DoForcedPause();

		}
	}

	/// <summary>
	/// Removes the head pause. If others remain, the next one is shown; once the queue is empty,
	/// the recorded pause state is restored.
	/// </summary>
	public void ClearForcedPause() {
		if(forcedPauses.Count > 0) {
			forcedPauses.RemoveAt(0);
			if (forcedPauses.Count == 0) { // We have no need for pause!
				ModelThread.SetPaused(pausedBeforeForcePause);
				SingletonPrefab<Backbone>.instance.gameUI.gameBar.dateAndTimeControls.ClearForcedPauseModelThread();
			} else {
				DoForcedPause();

			}
		}
	}

	/// <summary>
	/// forcedPauses[0] is read inside the render-thread lambda, so it sees the queue head at the
	/// time that code runs.
	/// </summary>
	private void DoForcedPause() {
		ModelThread.SetPaused(true);
		RenderThread.Do(()=>{
			SingletonPrefab<Backbone>.instance.gameUI.gameBar.dateAndTimeControls.UpdateForcedPauseState(forcedPauses[0]);
			forcedPauses[0].GetCallback()();
		});
	}

	internal int GetTickBucket() {
		// Splits the day into 120-tick buckets, which gives 0 to 55 over 6720 ticks.
		return dayTick.timeTickNumber/120;
	}

	public bool IsForcedPaused() {
		return forcedPauses.Count > 0;
	}

	public void OpenDoors() {
		if (OnOpenDoors != null) {
			OnOpenDoors();
		}
		foreach(var o in new HashSet<ObjectData>(model.objects)){
			o.Do(Events.OpenDoors);
		}
	}
	
	/// <summary>
	/// Resets the tick to 0 before the NewDay events fire, so handlers see the new day.
	/// </summary>
	internal void StartNewDay() {
		dayTick.timeTickNumber = 0;
		dayTick.dayNumber++;
		
		if (OnNewDay != null) {
			OnNewDay();
		}
		
		foreach(var o in new HashSet<ObjectData>(model.objects)){
			o.Do(Events.NewDay);
		}
		
		foreach(var o in new HashSet<ObjectData>(model.objects)){
			o.Do(Events.PostNewDay);
		}
	}
	
	internal bool IsResearchForcePausedAlready(PointType type) {
		foreach(var fp in forcedPauses) {
			if(fp.IsResearchType(type)) {
				return true;
			}
		}
		return false;
	}

	internal bool IsAlreadyRankUpForcePause() {
		foreach(var fp in forcedPauses) {
			if(fp.statementCode == "rankUpPrestige") {
				return true;
			}
		}
		return false;
	}
}
