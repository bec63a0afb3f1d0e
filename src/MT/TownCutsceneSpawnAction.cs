using System.Collections;
using Melvezo;

namespace MT
{
    /// <summary>
    /// Unlocks a character in the current region and puts it on the cell (X, Y).
    /// </summary>
    public class TownCutsceneSpawnAction : TownCutsceneAction
    {
        public string CharacterId;
        public float X;
        public float Y;

        public override ActionType Type => ActionType.Spawn;

        public override IEnumerator Play(TownCutscene cutscene)
        {
            cutscene.CharacterViewModule.UnlockCharacter(CharacterId);
            var character = cutscene.FindOrCreateCharacter(CharacterId);
            if (character == null) yield break;
            character.ChangeState(Character.State.PlayCutscene);
            character.SetPosition(new PointF(X, Y));
        }
    }
}
