/*
 * Describes an ad unit's reward: its kind and the amount shown.
 */
using MT.Common;
using MT.Model;

namespace MT
{
    public class AdReward
    {
        public AdRewardKind Kind;
        public int Amount;
    }
}
