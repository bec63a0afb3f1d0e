namespace MT
{
    /// <summary>
    /// What playing costs, in battery packs.
    /// </summary>
    public static class ConsumeType
    {
        public const int BatteryStage = 1;
    }
}
