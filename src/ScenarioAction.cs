/*
 * Holds the effects that one scenario step can trigger, as public fields left at their defaults
 * unless set, and ToString uses reflection to write out the fields that hold values.
 */
using UnityEngine;

public class ScenarioAction
{
	public string popupMessage;
	public MessageData message = null;
	public string moveOnToSection;
	public int money = 0;
	public ResetOpenLock setOpenLock;
	public string activateTrigger;
	public string deactivateTrigger;
	public string sideObjectiveAvailable;
	public string sideObjectiveStart;
	public int maxRank = 0;
	public bool returnToCampaignScreen = false;
	public bool unpause = false;
	public string unlock;
	public string[] unlockMany = null;
	public int basePrestige = 0;
	public bool completeLevel = false;
	public MerchantData merchant = null;
	public string[] newStaff = null;
	public string available;
	public string makeAGuest;
	public EnableMoodletAtRank enableMoodletAtRank = null;
	public bool whaleSharkCutscene = false;

	public override string ToString ()
	{
		// Write all the FIELDS
		
		string returnString = string.Empty;
		// GetFields with no binding flags returns only public fields, in an order that reflection
		// does not guarantee.
		System.Reflection.FieldInfo[] info = this.GetType().GetFields();
		foreach (System.Reflection.FieldInfo fieldInfo in info)
		{
			object val = fieldInfo.GetValue(this);
			if (val.IsDefault() == false)
			{
				// Pairs are joined with no separator, so money=5 followed by unpause=True gives
				// "money=5unpause=True".
				returnString += fieldInfo.Name + "=" + val.ToString();
			}
		}
		return returnString;
	}
}
