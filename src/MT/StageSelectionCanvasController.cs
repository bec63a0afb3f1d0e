using Melvezo;
using MT.Model;

namespace MT
{
    /// <summary>
    /// Opens a stage by its number in a stage group: finds its row and asks AppStateModule to
    /// start it (the prepare dialog comes first).
    /// </summary>
    public class StageSelectionCanvasController : Module
    {
        public class OpenStageCall : MessageBase
        {
            public int StageNumber;
            public string Group;
        }

        [Handler]
        private void Handler(OpenStageCall msg)
        {
            var row = GameDB.FindStage(msg.StageNumber, msg.Group);
            if (row == null)
                return;
            new AppStateModule.StartStageCall { PlayInfo = StagePlayInfo.CreateWithId(row.Id) }.Dispatch();
        }
    }
}
