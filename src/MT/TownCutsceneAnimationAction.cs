using System.Collections;

namespace MT
{
    /// <summary>
    /// Plays a character animation Repeat times (0 loops until the foreground is tapped).
    /// </summary>
    public class TownCutsceneAnimationAction : TownCutsceneAction
    {
        public string CharacterId;
        public CharacterAnimation.AnimType AnimType;
        public int Repeat = 1;

        public override ActionType Type => ActionType.Animation;

        public override IEnumerator Play(TownCutscene cutscene)
        {
            var character = cutscene.CharacterViewModule.FindCharacter(CharacterId);
            if (character == null) yield break;
            yield return character.PlayAnimation(AnimType, true, Repeat);
        }
    }
}
