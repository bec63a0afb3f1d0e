/*
 * One tutorial gimmick, paired with a main stage number.
 */
using System;

namespace MT.Model
{
    [Serializable]
    public class TutorialGimmickRow
    {
        public string Id;
        public string TutorialGimmick;
        public int MainStageNumber;
    }
}
