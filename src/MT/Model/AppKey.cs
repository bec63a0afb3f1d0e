/*
 * Holds the fixed identifiers that the game's ad, push, achievement, leaderboard and server code
 * read by name, so those literals live in one static class. Nothing here is computed except the
 * AdminSecret getter, and only one field can be written.
 */
namespace MT.Model
{
	public static class AppKey
	{
		/// <summary>
		/// Each const here is copied into any assembly that reads it when that assembly compiles,
		/// so changing a value means rebuilding those callers.
		/// </summary>
		public const string ADMOB_APP_ID = "ADMOB_APP_ID_PLACEHOLDER";

		public const string TEST_REWARD_AD_UNIT_ID = "ca-app-pub-3940256099942544/5224354917";

		public const string TEST_INTERSTITIAL_AD_UNIT_ID = "ca-app-pub-3940256099942544/1033173712";

		/// <summary>
		/// The six ad unit IDs TIER1 through TIER6 are numbered in order; callers decide which tier
		/// to use.
		/// </summary>
		public const string TIER1_AD_UNIT_ID = "TIER1_AD_UNIT_ID_PLACEHOLDER";

		public const string TIER2_AD_UNIT_ID = "TIER2_AD_UNIT_ID_PLACEHOLDER";

		public const string TIER3_AD_UNIT_ID = "TIER3_AD_UNIT_ID_PLACEHOLDER";

		public const string TIER4_AD_UNIT_ID = "TIER4_AD_UNIT_ID_PLACEHOLDER";

		public const string TIER5_AD_UNIT_ID = "TIER5_AD_UNIT_ID_PLACEHOLDER";

		public const string TIER6_AD_UNIT_ID = "TIER6_AD_UNIT_ID_PLACEHOLDER";

		public const string INTERSTITIAL_AD_UNIT_ID = "INTERSTITIAL_AD_UNIT_ID_PLACEHOLDER";

		public const string PUSH_PUSH_SENDER_ID = "PUSH_SENDER_ID_PLACEHOLDER";

		/// <summary>
		/// Stage achievements exist only for the stage numbers in their names (1, 13, 31, 35), not
		/// for every stage.
		/// </summary>
		public const string ACHIEVEMENT_STAGE_1_CLEAR = "ACHIEVEMENT_STAGE_1_CLEAR_ID_PLACEHOLDER";

		public const string ACHIEVEMENT_STAGE_13_CLEAR = "ACHIEVEMENT_STAGE_13_CLEAR_ID_PLACEHOLDER";

		public const string ACHIEVEMENT_STAGE_31_CLEAR = "ACHIEVEMENT_STAGE_31_CLEAR_ID_PLACEHOLDER";

		public const string ACHIEVEMENT_STAGE_35_CLEAR = "ACHIEVEMENT_STAGE_35_CLEAR_ID_PLACEHOLDER";

		public const string ACHIEVEMENT_ZONE_1_CLEAR = "ACHIEVEMENT_ZONE_1_CLEAR_ID_PLACEHOLDER";

		public const string ACHIEVEMENT_ZONE_2_CLEAR = "ACHIEVEMENT_ZONE_2_CLEAR_ID_PLACEHOLDER";

		public const string ACHIEVEMENT_ZONE_3_CLEAR = "ACHIEVEMENT_ZONE_3_CLEAR_ID_PLACEHOLDER";

		public const string ACHIEVEMENT_ZONE_4_CLEAR = "ACHIEVEMENT_ZONE_4_CLEAR_ID_PLACEHOLDER";

		public const string ACHIEVEMENT_UNLOCK_CHAMPION = "ACHIEVEMENT_UNLOCK_CHAMPION_ID_PLACEHOLDER";

		public const string ACHIEVEMENT_UNLOCK_EDITOR = "ACHIEVEMENT_UNLOCK_EDITOR_ID_PLACEHOLDER";

		public const string ACHIEVEMENT_UNLOCK_CLASSIC = "ACHIEVEMENT_UNLOCK_CLASSIC_ID_PLACEHOLDER";

		public const string ACHIEVEMENT_UNLOCK_ALL_CHARACTER = "ACHIEVEMENT_UNLOCK_ALL_CHARACTER_ID_PLACEHOLDER";

		public const string ACHIEVEMENT_PUBLISH_MAP = "ACHIEVEMENT_PUBLISH_MAP_ID_PLACEHOLDER";

		public const string ACHIEVEMENT_PLAY_RANDOM_STAGE = "ACHIEVEMENT_PLAY_RANDOM_STAGE_ID_PLACEHOLDER";

		public const string LEADERBOARD_TOTAL_SCORE = "LEADERBOARD_TOTAL_SCORE_ID_PLACEHOLDER";

		/// <summary>
		/// Every call returns null, so any reader of AdminSecret gets null.
		/// </summary>
		public static string AdminSecret
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// Unlike the const members, this is a writable static field, so code can replace it at
		/// runtime and every later reader sees the new value.
		/// </summary>
		public static string ServerSignPostUrl = "https://cdn.example/MT/SignPost/Server";

		public const string BUNDLE_ID = "com.example.runwaystory";

		public const string PRODUCT_NAME = "Runway Story";
	}
}
