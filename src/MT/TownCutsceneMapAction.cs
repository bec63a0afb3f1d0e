using System.Collections;

namespace MT
{
    /// <summary>
    /// Moves the town to a region (EpisodeId) and map; the steps after it take place there.
    /// </summary>
    public class TownCutsceneMapAction : TownCutsceneAction
    {
        public string EpisodeId;
        public string Map;

        public override ActionType Type => ActionType.Map;

        public override IEnumerator Play(TownCutscene cutscene)
        {
            cutscene.TownModule.LoadScene(EpisodeId, Map, false, false);
            yield break;
        }
    }
}
