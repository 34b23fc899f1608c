/*
 * Picks a description key for a staff member by testing the rules stored in this dictionary in a
 * random order. Rules marked tryLast are tested only after every other rule has failed. A rule
 * matches when its gender parity equals the staff member's and each listed talent and skill lies
 * within its inclusive min/max range. If no rule matches, a fixed key chosen by gender parity is
 * returned.
 */
using System.Collections.Generic;
using UnityEngine;


public class StaffDescriptionFitter : Dictionary<string, StaffDescriptionFitter.StaffFit> {

    List<KeyValuePair<string,StaffFit>> orderToTry;
    List<KeyValuePair<string, StaffFit>> orderToTryLast;

	public string GetDescriptionCode (StaffData staff, System.Func<int, int, int> randomFunction) {
		// Both lists are built from the dictionary only on the first call, so entries added later
		// are never tried.
		if (orderToTry == null) {
			orderToTry = new List<KeyValuePair<string, StaffFit>>();
			orderToTryLast = new List<KeyValuePair<string, StaffFit>>();
			foreach (var item in this) {
				if (item.Value.tryLast) {
					orderToTryLast.Add(item);
				} else {
					orderToTry.Add(item);
				}
			}
		}
		// Shuffling on every call means a staff member who matches several rules gets a random one
		// of them, not always the same one.
		Utility.KnuthShuffle(orderToTry, randomFunction);
		Utility.KnuthShuffle(orderToTryLast, randomFunction);

		foreach (KeyValuePair<string, StaffFit> desc in orderToTry) {
			if (desc.Value.Fits(staff)) {
				return desc.Key;
			}
		}
		foreach (KeyValuePair<string, StaffFit> descLast in orderToTryLast) {
			if (descLast.Value.Fits(staff)) {
				return descLast.Key;
			}
		}
		// Fallback depends only on gender parity: gender 4 gives "staff48Desc", gender 3 gives
		// "staff8Desc".
		if (staff.appearance.gender % 2 == 0) {
			return "staff48Desc";
		}
		return "staff8Desc";
	}

	public class StaffFit {
		public int gender;
		public Dictionary<string, Fit> talents;
		public Dictionary<string, Fit> skills;
		public bool tryLast;

		internal bool Fits (StaffData staff) {
			// Rule gender is compared with appearance.gender modulo 2, so rules hold 0 or 1.
			if (gender != staff.appearance.gender % 2)
				return false;

			if (talents != null) {
				foreach (KeyValuePair<string, Fit> fit in talents) {
					int v = staff.talents[fit.Key];
					if (fit.Value.min > v || fit.Value.max < v) {
						return false;
					}
				}
			}
			if (skills != null) {
				foreach (KeyValuePair<string, Fit> fit in skills) {
					int v;
					// A skill the staff member lacks leaves v at 0, so it passes only when min is
					// 0.
					staff.skills.TryGetValue(fit.Key, out v);
					if (fit.Value.min > v || fit.Value.max < v) {
						return false;
					}
				}
			}	

			return true;
		}			
	}

	public class Fit {
		public int min;
		/// <summary>
		/// With min defaulting to 0 and max to 10, a Fit that sets neither accepts any value from 0
		/// to 10.
		/// </summary>
		public int max = 10;			
	}

}
