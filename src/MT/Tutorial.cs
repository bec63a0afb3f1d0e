/*
 * Static helpers that record cleared tutorial ids in the set BasicStorage.Tutorial and save
 * storage whenever it changes. Gimmick tutorials share that set under a "GIMMICK_" prefix. The
 * main-stage checks ignore the stored set and compare table data with the player's current stage
 * number.
 */
using Melvezo;
using MT.Model;

namespace MT
{
    public class Tutorial
    {
        public static void AddCleared(string tutorialId)
        {
            // Duplicate ids are ignored, so storage is saved only when a new id is added.
            if (false == BasicStorage.Tutorial.Contains(tutorialId))
            {
                BasicStorage.Tutorial.Add(tutorialId);
                StorageModule.Save<BasicStorage>();
            }
        }

        public static bool IsCleared(string tutorialId)
        {
            return BasicStorage.Tutorial.Contains(tutorialId);
        }

        /// <summary>
        /// Applies only to ids in the stage table whose group is "Main". "Stage12" parses to 12 and
        /// counts as cleared once the current stage number is 13 or more; the current stage itself
        /// is not yet cleared.
        /// </summary>
        public static bool IsMainStageCleared(string tutorialId)
        {
            //check main stage

            if (GameDB.StageTable.IdMap.ContainsKey(tutorialId) && GameDB.StageTable[tutorialId].Group == "Main")
            {
                // A name that does not parse yields int.MaxValue, which is never below the stage
                // number, so the result is false.
                int stageNumber = tutorialId.Replace("Stage", string.Empty).ToInt(int.MaxValue);
                if (stageNumber < SyncResources.StageNumber)
                    return true;
                else
                    return false;
            }

            return false;
        }

        public static void AddGimmickCleared(string gimmick)
        {
            if (gimmick.IsNullOrEmpty())
                return;

            AddCleared("GIMMICK_" + gimmick);
        }

        public static bool IsGimmickCleared(string gimmick)
        {
            if (gimmick.IsNullOrEmpty())
                return false;

            return IsCleared("GIMMICK_" + gimmick);
        }

        public static bool IsMainStageGimmickCleared(string gimmick)
        {
            if (gimmick.IsNullOrEmpty())
                return false;

            // Any row for this gimmick whose main stage is below the current stage makes the
            // gimmick count as cleared.
            foreach (var domain in GameDB.TutorialGimmickTable.Rows)
            {
                if (domain.MainStageNumber < SyncResources.StageNumber && domain.TutorialGimmick == gimmick)
                    return true;
            }

            return false;
        }

        public static void ResetCleared()
        {
            BasicStorage.Tutorial.Clear();
            StorageModule.Save<BasicStorage>();
        }
    }
}
