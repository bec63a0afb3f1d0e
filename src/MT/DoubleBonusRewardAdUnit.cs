using System;
using MT.Common;
using MT.Model;

namespace MT
{
	/// <summary>
	/// Doubles the stage-clear bonus; the reward is given by the stage result, so it has no reward
	/// object of its own.
	/// </summary>
	public class DoubleBonusRewardAdUnit : AdUnit
	{
		public override AdKind Kind => AdKind.DoubleBonusReward;
		public override AdReward Reward => null;
		public override DateTime LastWatchTime
		{
			get => BasicStorage.LastWatchTimeForStageDoubleRewardAd;
			protected set => BasicStorage.LastWatchTimeForStageDoubleRewardAd = value;
		}
		public override int CumulativeWatchCount
		{
			get => StashStorage.GetInt(StorageKey.DOUBLE_BONUS_REWARD_AD_WATCH_COUNT, 0);
			protected set => StashStorage.SetInt(StorageKey.DOUBLE_BONUS_REWARD_AD_WATCH_COUNT, value);
		}
	}
}
