/*
 * Shared string constants: the pref keys that game state is saved under, lists that group those
 * keys by stored type for cloud upload and download, and the names of the localized text tables.
 */
namespace Global
{
	public static class GlobalConstants
	{
		// Pref keys
		public const string TUTORIAL_STATUS_ = "TUTORIAL_STATUS_";
		public const string ART_ID = "ART_ID";
		public const string TRS_ID = "TRS_ID";
		public const string CREW = "CREW";
		public const string PLAYFAB_ID = "PLAYFAB_ID";
		public const string LAST_REWARD = "LAST_REWARD";
		public const string LAST_REWARD_TIME = "LAST_REWARD_TIME";
		public const string LAST_SESSION_WAS_ONLINE = "LAST_SESSION_WAS_ONLINE";
		public const string NOTIFICATIONS = "NOTIFICATIONS";
		public const string MAX_TREASURES = "MAX_TREASURES";
		public const string STORE_SLOT_ID = "STORE_SLOT_ID";
		public const string NUM_ARTIFACTS = "NUM_ARTIFACTS";
		public const string NUM_TREASURES = "NUM_TREASURES";
		public const string MONEY = "MONEY";
		public const string FAME = "FAME";
		public const string GOLD_DAILY_BONUS = "GOLD_DAILY_BONUS";
		public const string DPS_DAILY_BONUS = "DPS_DAILY_BONUS";
		public const string HIGHEST_LEVEL = "HIGHEST_LEVEL";
		public const string WAREHOUSE_BOXES = "WAREHOUSE_BOXES";
		/// <summary>
		/// GlobalMethods.SaveCurrentTime writes this key through ObscuredPrefs.SetLong, and it is
		/// listed in LONG_KEYS.
		/// </summary>
		public const string LAST_TIME = "LAST_TIME";

		/// <summary>Catalog id prefix of the treasure slots: the catalog holds SLOT_ID + 1 to SLOT_ID + 9.</summary>
		public const string SLOT_ID = "slot_";

		// Every saved key by type, so that a cloud upload and download carry the player's progress.
		public static readonly string[] STRING_KEYS = { LAST_REWARD_TIME, MONEY, GOLD_DAILY_BONUS, DPS_DAILY_BONUS };
		/// <summary>
		/// MONEY and the two daily bonuses sit in STRING_KEYS instead, because GameController
		/// stores them as invariant-culture strings. FAME and HIGHEST_LEVEL are stored with SetInt.
		/// </summary>
		public static readonly string[] INT_KEYS = { LAST_REWARD, LAST_SESSION_WAS_ONLINE, NOTIFICATIONS, MAX_TREASURES, STORE_SLOT_ID, NUM_ARTIFACTS, NUM_TREASURES, FAME, HIGHEST_LEVEL, WAREHOUSE_BOXES };
		public static readonly string[] LONG_KEYS = { LAST_TIME };
		/// <summary>
		/// Empty, so no saved key is carried as a bool.
		/// </summary>
		public static readonly string[] BOOL_KEYS = { };

		// Text tables
		public const string T_DAILY_REWARDS = "DailyRewards";
		public const string T_OPTIONS = "Options";
		public const string T_UI = "UI";
		public const string T_OBJECTCLASSES = "ObjectClasses";
		public const string T_ARTIFACT_STORIES = "ArtifactStories";
		public const string T_TREASURE_SUBSTITUTION = "TreasureSubstitution";
	}
}
