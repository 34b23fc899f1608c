/*
 * Holds the string keys that name bubble types, grouped into creature pills, plant bubbles and
 * miscellaneous types. Each field is static but not readonly, so code can reassign it at run time.
 */
namespace InfoBubbleComponents
{
    public static class Type
	{
		public static string Capacity = "Capacity";

		public static string Mechanical = "Mechanical";

		public static string Skimming = "Skimming";

		public static string NitrateReacting = "NitrateReacting";

		public static string UV = "UV";

		// Creature Pills
		public static string Mood = "Mood";

		/// <summary>
		/// Values do not always match field names: this key is lowercase, and Heating and Chilling
		/// below store "lowHeating" and "lowChilling".
		/// </summary>
		public static string WaterQuality = "waterQuality";

		public static string Heating = "lowHeating";

		public static string Chilling = "lowChilling";

		public static string Disconnected = "Disconnected";

		public static string Points = "Points";

		public static string Accessible = "Accessible";

		//Plant Bubble Types

		public static string Plant = "Plant";

		public static string Rock = "Rock";

		public static string Cave = "Cave";

		public static string Coral = "Coral";

		public static string Lighting = "Lighting";

		//Misc Bubble Types
		public static string RiskOfDeath = "RiskOfDeath";

		/// <summary>
		/// The field name and the stored value differ here too.
		/// </summary>
		public static string ViewRate = "ViewPercentage";
	}
}
