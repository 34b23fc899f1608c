/*
 * Builds a grid of toggles for one staff member. There is one toggle per item from unlocked item
 * dispensers, plus skill-level icons, each showing whether that staff may use it. Toggles come
 * from a static pool shared by every grid; unused toggles wait under an inactive object on the UI
 * canvas. SetupForStaff computes the list and skips the rebuild when the staff and list match the
 * cache. Otherwise it queues a RenderThread.Do delegate that returns the old toggles and takes new
 * ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class TaskFilterGrid : GridLayoutWrapper
{
	private List<TaskFilterToggle> toggles = new List<TaskFilterToggle>();
	/// <summary>
	/// Static and shared by all grids; it is created lazily by the first CreateUI.
	/// </summary>
	private static ObjectPool<TaskFilterToggle> objectPool;
	private static RectTransform objectPoolParent;
	private ObjectData lastStaffData;
	private List<Data> cachedData;

	public override void CreateUI()
	{
		base.CreateUI();
		SetupGlobalObjectButtonPool();
		Spacing(0, 0).Anchor(UIAnchor.TopLeft, false);
	}

	public override void Style()
	{
		OpenStyle(StyleSheet.ObjectGridBackground);
		base.Style();
		CloseStyle();
	}

	/// <summary>
	/// Can be called repeatedly; each part is built only while it is still null.
	/// </summary>
	static void SetupGlobalObjectButtonPool()
	{
		if (objectPool == null) 
		{
			objectPool = new ObjectPool<TaskFilterToggle>(CreateObject);
		}
		if (objectPoolParent == null) {
			var go = new GameObject();
			objectPoolParent = go.AddComponent<RectTransform>();
			objectPoolParent.SetParent(UIKit.uiCanvas.transform);
			objectPoolParent.localScale = Vector3.one;
			objectPoolParent.localPosition = Vector3.zero;
			go.layer = LayerMask.NameToLayer("UI");
			// Keeping the parent inactive hides every pooled toggle parked under it.
			go.SetActive(false);
			go.name = "UnusedTaskFilterToggles";
		}
	}

	static TaskFilterToggle CreateObject()
	{
		UIKit.OpenStyle(StyleSheet.GameUI);
		UIKit.OpenStyle(StyleSheet.ContentsGridButtons);
		var objectButton = UIKit.CreateUI<TaskFilterToggle>(objectPoolParent, null);
		objectButton.Finish();
		UIKit.CloseStyle();
		UIKit.CloseStyle();
		return objectButton;
	}

	public TaskFilterGrid SetupForStaff(ObjectData staffObject)
	{
		var newFilterList = GenerateFilterList(staffObject);
		// SequenceEqual uses Data.Equals, so a changed allowed flag forces a rebuild, but a
		// changed order value alone does not.
		if (staffObject == lastStaffData && cachedData != null && Enumerable.SequenceEqual(cachedData, newFilterList))
		{
			return this;
		}
		lastStaffData = staffObject;
		cachedData = newFilterList;
		RenderThread.Do(delegate {
		ReturnTogglesToPool();
		foreach (var d in newFilterList)
		{
			var toggle = objectPool.GetInstance();
			toggle.Setup(d, staffObject);
			toggle.rectTransform.SetParent(rectTransform);
			toggle.rectTransform.localPosition = Vector3.zero;
			toggles.Add(toggle);
		}

		});
		return this;
	}

	List<Data> GenerateFilterList(ObjectData staffObject)
	{
		// The set removes items that appear in more than one dispenser.
		var set = new HashSet<Data>();
		foreach (var o in SingletonPrefab<Backbone>.instance.store.GetSpecsWithTag("taskItemDispenser"))
		{
			if (ModelThread.model.playerData.unlockableManager.IsUnlocked(o) && o.itemBox.items != null)
			{
				foreach (var id in o.itemBox.items)
				{
					set.Add(new Data(SingletonPrefab<Backbone>.instance.store.allObjectSpecs[id], staffObject.staff.IsAllowedToUseItem(id)));
				}
			}
		}

		AddSkillIcon(staffObject, set, "skill_1", 1);
		AddSkillIcon(staffObject, set, "skill_2", 2);
		AddSkillIcon(staffObject, set, "skill_3", 3);

		// Sorts ascending by order: plain items by value, then tools, then refills, then skill
		// icons.
		return set.OrderBy(d=>d.order).ToList();
	}

	/// <summary>
	/// For each unlocked spec with this tag, adds the icon and also skill_0. The set keeps skill_0
	/// once even if several skill levels are unlocked.
	/// </summary>
	static void AddSkillIcon(ObjectData staffObject, HashSet<Data> set, string iconName, int order)
	{
		foreach (var o in SingletonPrefab<Backbone>.instance.store.GetSpecsWithTag(iconName))
		{
			if (ModelThread.model.playerData.unlockableManager.IsUnlocked(o))
			{
				set.Add(new Data(iconName, order, staffObject.staff.IsAllowedToDoSkillNumber(iconName)));
				set.Add(new Data("skill_0", 0, staffObject.staff.IsAllowedToDoSkillNumber("skill_0")));
			}
		}
	}

	void ReturnTogglesToPool()
	{
		foreach (var toggle in toggles)
		{
			objectPool.ReturnToPool(toggle);
			// Moves the toggle back under the hidden parent, so it leaves this grid's layout.
			toggle.GetRectTransform().SetParent(objectPoolParent.transform, false);
		}
		toggles.Clear();
	}

	public class Data : IEquatable<object>
	{
		public ObjectSpec itemSpec;
		public string difficultyIcon;
		public int order;
		public bool allowed;

		public Data(ObjectSpec spec, bool allowed)
		{
			this.itemSpec = spec;
			// Example: an itemValue of 1.25 gives 12 after truncation, and a tool with that value
			// gets 2012. Refills add 10000.
			this.order = (int)(spec.item.itemValue*10);
			if (this.itemSpec.HasTag("tool"))
			{
				this.order += 2000;
			}
			if (this.itemSpec.HasTag("refill"))
			{
				order += 10000;
			}
			this.allowed = allowed;
		}
		public Data(string difficultyIcon, int order, bool allowed)
		{
			this.difficultyIcon = difficultyIcon;
			// Example: skill_2 gets 20002 and skill_0 gets 20000, so skill icons always sort after
			// items.
			this.order = 20000 + order;
			this.allowed = allowed;
		}

		public override bool Equals(object other)
		{
			Data o = other as Data;
			if (o == null)
			{
				return false;
			}
			// The order value is not compared, so two entries with the same spec, icon and flag
			// count as duplicates.
			return itemSpec == o.itemSpec && difficultyIcon == o.difficultyIcon && allowed == o.allowed;
		}

		public override int GetHashCode()
		{
			return (itemSpec == null ? 0 : itemSpec.id.GetHashCode()) + (difficultyIcon == null ? 0 : difficultyIcon.GetHashCode() * 3739) + (allowed ? 1 : 0);
		}

		/// <summary>
		/// The casts to object avoid calling this operator again while checking for null.
		/// </summary>
		public static bool operator ==(Data one, Data two) 
		{
			if ((object)one == null || (object)two == null)
			{
				return object.Equals(one, two);
			}
			return one.Equals(two);
		}

		public static bool operator !=(Data one, Data two) 
		{
			return !(one == two);
		}
	}
}
