/*
 * Moves the character with CharacterId to the point (X, Y) and waits until the move ends. The step
 * finishes at once when no character has that id.
 */
using System.Collections;
using Melvezo;

namespace MT
{
    /// <summary>
    /// Walks a character to the cell (X, Y).
    /// </summary>
    public class TownCutsceneMoveAction : TownCutsceneAction
    {
        public string CharacterId;
        public float X;
        public float Y;

        public override ActionType Type => ActionType.Move;

        public override IEnumerator Play(TownCutscene cutscene)
        {
            var character = cutscene.CharacterViewModule.FindCharacter(CharacterId);
            if (character == null) yield break;
            yield return character.PlayMove(new PointF(X, Y));
        }
    }
}
