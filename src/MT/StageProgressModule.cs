/*
 * Takes the main stage cap and the repeat stage group from each successful sync reply and saves
 * the group when it changes.
 */
using Melvezo;
using MT.Model;
using MT.Protocol;

namespace MT
{
    /// <summary>
    /// The server's stage cap and repeat stage group, as of the last sync.
    /// </summary>
    public class StageProgressModule : Module
    {
        public class RepeatStageUnlocked : MessageBase
        {
        }

        public int MainStageNumberLimit { get; private set; }

        [ReplyHandler]
        void Handler(SyncReqV3 req)
        {
            if (!req.Success)
                return;
            MainStageNumberLimit = req.MainStageLimit;
            // An empty group is stored as null, so a missing group compares equal to a stored null
            // and nothing is saved.
            var group = string.IsNullOrEmpty(req.RepeatStageGroup) ? null : req.RepeatStageGroup;
            // An unchanged group is neither saved nor announced, and RepeatStageUnlocked fires
            // only when the group changes to a non-null value.
            if (group == BasicStorage.RepeatStageGroup)
                return;
            BasicStorage.RepeatStageGroup = group;
            StorageModule.Save<BasicStorage>();
            if (group != null)
                new RepeatStageUnlocked().Dispatch();
        }
    }
}
