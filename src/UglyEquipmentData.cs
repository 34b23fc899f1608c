/*
 * Makes guests notice this equipment once the player's rank meets a game-parameter threshold.
 * Viewing holds the guest for 60 and reports the equipment to it.
 */
using UnityEngine;


public class UglyEquipmentData : ObjectDataChild {
	
	public UglyEquipmentData () {}
	
	public override void RegisterCallbacks () {
		o.RegisterGet<ObjectData, bool>(this, Events.IsAttractedByMe, IsAttractedByMe);
		o.RegisterDo<ObjectData>(this, Events.AttractionViewedBy, AttractionViewedBy);
    }

	bool IsAttractedByMe (ObjectData guestObject) {
		// Rank is compared one-based: rankNumber 2 with a threshold of 3 passes. When the roll
		// falls under the ignore chance, the guest records this object as visited and is not
		// attracted.
		if ((guestObject.HasSpec("guest")) && (o.model.playerData.resources.rankNumber + 1) >= o.model.gameParameters.GetGuestsDislikeEquipmentRank()) {
			if (o.model.RandomRange(0, 100) < o.model.gameParameters.GetGuestIgnoreEquipmentChance()) {
				guestObject.guest.attractionsVisitedUID.Add(o.uid);
				return false;
			}
			return true;
		}
		return false;
    }	

	void AttractionViewedBy (ObjectData viewingObject) { 
		viewingObject.guest.SetViewing(60);
		viewingObject.guest.ViewedEquipment(o);
	}
}
