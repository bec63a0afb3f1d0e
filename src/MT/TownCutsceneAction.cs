using System.Collections;

namespace MT
{
    /// <summary>
    /// One step of a town cutscene script.
    /// </summary>
    public abstract class TownCutsceneAction
    {
        public enum ActionType
        {
            Map,
            Spawn,
            Move,
            Animation,
            Speech,
            Prop,
            Reward,
        }

        public abstract ActionType Type { get; }

        public abstract IEnumerator Play(TownCutscene cutscene);
    }
}
