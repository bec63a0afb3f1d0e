namespace MT
{
    /// <summary>
    /// What a rewarded ad gives.
    /// </summary>
    public enum AdRewardKind
    {
        Coin,
        Heart,
        BatteryPack,
    }
}
