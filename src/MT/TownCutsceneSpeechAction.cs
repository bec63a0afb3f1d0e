/*
 * Shows a localized line in a speech bubble over the character with CharacterId and waits for the
 * speech to finish. It is passed over when no character has that id.
 */
using System.Collections;
using MT.Model;

namespace MT
{
    /// <summary>
    /// A character says the text of TextKey in a bubble.
    /// </summary>
    public class TownCutsceneSpeechAction : TownCutsceneAction
    {
        public string CharacterId;
        public string TextKey;
        public CharacterSpeech.SpeechType SpeechType;
        public CharacterSpeech.BubbleType BubbleType;

        public override ActionType Type => ActionType.Speech;

        public override IEnumerator Play(TownCutscene cutscene)
        {
            var character = cutscene.CharacterViewModule.FindCharacter(CharacterId);
            if (character == null) yield break;
            // The text is looked up by key when the step plays.
            yield return character.PlaySpeech(SpeechType, BubbleType, I18N.GetText(TextKey));
        }
    }
}
