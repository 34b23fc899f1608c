/*
 * Describes one queued forced pause and picks the window it opens. A message is checked first,
 * then the prestige window, then a staff level-up, and otherwise the research window for
 * researchWindow. IsResearchType matches only pauses that carry no message.
 */
using System;
public class ForcedPause {
	public string statementCode;
	public string image;
	public PointType researchWindow;
	public bool ignoreColorBlock;
	public bool finishedCurrent;
	public MessageData message;
	public int staffObjectUID;

	internal Action GetCallback() {
		if(message != null) {
			return () => SingletonPrefab<Backbone>.instance.gameUI.newMessage.Open(message);
		} else if(researchWindow == PointType.Prestige) {
			return () => SingletonPrefab<Backbone>.instance.gameUI.prestigeWindow.Open(true);
		} else if(statementCode == "staffLevelUp") {
			return () => SingletonPrefab<Backbone>.instance.gameUI.levelUpWindow.SetStaffModelThread(ModelThread.model.GetObjectByUID(staffObjectUID));
		} else {
			return () => SingletonPrefab<Backbone>.instance.gameUI.researchWindowByPointType[researchWindow].Open(true);			
		}
	}

	public bool IsResearchType(PointType type) {
		return (message == null && researchWindow == type);
	}
}
