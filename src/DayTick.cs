/*
 * Holds a game time as a day number plus a tick within that day. The constructors and arithmetic
 * operators carry whole days out of the tick count. The comparison operators order by day first
 * and then by tick. Equality compares both fields, and the hash code is built from both.
 */
using System;
using UnityEngine;
public class DayTick {
	public int dayNumber;
	public int timeTickNumber;
	
	public DayTick() {}
	
	/// <summary>
	/// Carries overflow into days, so (2, 7000) becomes day 3, tick 280. A negative tick first
	/// moves the day back: (5, -100) becomes day 4, with the tick wrapped by Utility.Mod.
	/// </summary>
	public DayTick(int dayNumber, int timeTickNumber) {
		if(timeTickNumber < 0) {
			dayNumber -= 1 + (-timeTickNumber / DateAndTimeData.TicksInDay);
			timeTickNumber = Utility.Mod(timeTickNumber, DateAndTimeData.TicksInDay);
		}
		this.dayNumber = dayNumber + timeTickNumber / DateAndTimeData.TicksInDay;
		this.timeTickNumber = timeTickNumber % DateAndTimeData.TicksInDay;
	}
	
	/// <summary>
	/// For example, tick 6000 plus 1000 ticks adds one extra day and leaves tick 280.
	/// </summary>
	public DayTick(DayTick current, int plusDays, int plusTicks) {
		dayNumber = current.dayNumber + plusDays + ((current.timeTickNumber + (plusTicks)) / DateAndTimeData.TicksInDay);
		timeTickNumber = (current.timeTickNumber + (plusTicks)) % DateAndTimeData.TicksInDay;
	}
	
	public override string ToString () {
		return string.Format("Day {0}, Tick {1}", dayNumber, timeTickNumber);
	}
	
	public string ToDaysAndHours () {
		// Hours are rounded up, so tick 1 counts as 1 hour and only tick 0 gives 0 hours.
		var hour = (int)Mathf.CeilToInt((float)timeTickNumber / DateAndTimeData.TicksInHour);
		if (dayNumber > 0) {
			return SS.Get("daysAndHours", dayNumber, dayNumber == 1 ? SS.Get("day") : SS.Get("days"), hour, hour == 1 ? SS.Get("hour") : SS.Get("hours"));
		}
		return SS.Get("justHours", hour, hour == 1 ? SS.Get("hour") : SS.Get("hours"));
	}

	public string ToDays () {
		return SS.Get("justDays", dayNumber, dayNumber == 1 ? SS.Get("day") : SS.Get("days"));
	}

	public static string ToDays (int d) {
		return SS.Get("justDays", d, d == 1 ? SS.Get("day") : SS.Get("days"));
	}

	/// <summary>
	/// Counts days from the argument to this tick and ignores the ticks within each day.
	/// </summary>
	internal string DaysBetween (DayTick currentDayTick) {
		var daysOffset = dayNumber - currentDayTick.dayNumber;
		return SS.Get("justDays", daysOffset, daysOffset == 1 ? SS.Get("day") : SS.Get("days"));
	}

	public static DayTick operator+ (DayTick x, DayTick y) {
		return new DayTick(x.dayNumber + y.dayNumber, x.timeTickNumber + y.timeTickNumber);
	}

	/// <summary>
	/// For example, (3,100) − (1,200) gives (2,−100), which the constructor normalises back into
	/// day 1.
	/// </summary>
	public static DayTick operator- (DayTick x, DayTick y) {
		return new DayTick(x.dayNumber - y.dayNumber, x.timeTickNumber - y.timeTickNumber);
	}

	public static bool operator<= (DayTick x, DayTick y) {
		return x < y || x == y;
	}
	
	public static bool operator>= (DayTick x, DayTick y) {
		return x > y || x == y;
	}
	
	public static bool operator< (DayTick x, DayTick y) {
		return x.dayNumber < y.dayNumber || (x.dayNumber == y.dayNumber && x.timeTickNumber < y.timeTickNumber);
	}
	
	public static bool operator> (DayTick x, DayTick y) {
		return x.dayNumber > y.dayNumber || (x.dayNumber == y.dayNumber && x.timeTickNumber > y.timeTickNumber);
	}
	
	public override bool Equals (object other) {
		if(other == null) {
			return false;
		}
		// other must be a DayTick, otherwise the cast throws.
		var otherDT = (DayTick)other;
		return Equals(dayNumber, otherDT.dayNumber) && Equals(timeTickNumber, otherDT.timeTickNumber);
	}
	
	public override int GetHashCode () {
		return 937 * dayNumber + 123425 * timeTickNumber;
	}

	internal int ToTicks() {
		return dayNumber * DateAndTimeData.TicksInDay + timeTickNumber;
	}
	
	public static bool operator==(DayTick x, DayTick y) {
		// Casting to object avoids calling this operator recursively when checking for null.
		if((object)x == null || (object)y == null) {
			return object.Equals(x, y);
		}
		
		return x.Equals(y);
	}
	
	public static bool operator!=(DayTick x, DayTick y) {
		return !(x == y);
	}
}
