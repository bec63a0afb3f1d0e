namespace MT.Common
{
    /// <summary>
    /// Server tuning of one stage: another file, turn count, colour count or objective counts.
    /// </summary>
    public class StageAdjustRow
    {
        public int StageNumber;
        public string File;
        public int Turn;
        public int ColorCount;
        public int Objective1Count;
        public int Objective2Count;
    }
}
