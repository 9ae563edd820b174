using System;
using CodeStage.AntiCheat.ObscuredTypes;

namespace Global
{
	public static class GlobalMethods
	{
		/// <summary>In the order of the T_OBJECTCLASSES texts.</summary>
		public enum TREASURE_TYPE
		{
			COMMON,
			MAGICAL,
			RARE
		}

		const double BASE_ENEMY_COINS = 10;
		const double ENEMY_COINS_GROWTH = 1.15;

		/// <summary>
		/// Coins an enemy gives at the highest level reached: 10 at level 1, 15% more each level, plus the
		/// gold value artifact's share.
		/// </summary>
		public static double GetHighestEnemyCoinValue()
		{
			return BASE_ENEMY_COINS * Math.Pow(ENEMY_COINS_GROWTH, LevelController.highestLevel - 1) * (1 + Enemy.GoldValueArtifactEffect);
		}

		/// <summary>Seconds since 1970, UTC.</summary>
		public static long GetCurrentTime()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		}

		public static void SaveCurrentTime(long time)
		{
			ObscuredPrefs.SetLong(GlobalConstants.LAST_TIME, time);
		}
	}
}
