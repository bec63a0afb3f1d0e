using System.Collections;
using Melvezo;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// A town character's cutscene speech: a bubble over its head showing the text, until the
    /// foreground is tapped (Talk) or for a time that grows with the text (Auto).
    /// </summary>
    public class CharacterSpeech
    {
        public enum SpeechType
        {
            Talk,
            Auto,
        }

        /// <summary>
        /// The look of the bubble: the child of that name is shown.
        /// </summary>
        public enum BubbleType
        {
            Normal,
            Think,
            Shout,
        }

        private const string BUBBLE_PREFAB = "Cutscene/TownCutscene/TownBubble";
        private const string BUBBLE_PARENT = "UIRoot/TownPanel/BubbleGroup";
        private const float AUTO_BASE_DURATION = 1.5f;
        private const float AUTO_DURATION_PER_CHAR = 0.05f;

        private Character character;
        private GameObject bubble;
        private bool isOnSpeech;

        public void Initialize(Character character)
        {
            this.character = character;
        }

        /// <summary>
        /// Keeps the bubble over the character's head as it moves.
        /// </summary>
        public void Update()
        {
            if (bubble != null) bubble.transform.position = character.CalcScreenPoint(CharacterParts.HEAD);
        }

        public void Cleanup()
        {
            StopSpeech();
            character = null;
        }

        public bool IsOnSpeech()
        {
            return isOnSpeech;
        }

        public IEnumerator PlaySpeech(SpeechType speechType, BubbleType bubbleType, string content)
        {
            StopSpeech();
            isOnSpeech = true;
            bubble = PrefabPool.Spawn(BUBBLE_PREFAB, BUBBLE_PARENT, "TownBubble");
            foreach (BubbleType type in System.Enum.GetValues(typeof(BubbleType)))
            {
                var look = bubble.transform.Find(type.ToString());
                if (look != null) look.gameObject.SetActive(type == bubbleType);
            }
            var text = bubble.GetComponentInChildren<Text>();
            if (text != null) text.text = content;
            Update();

            if (speechType == SpeechType.Auto)
            {
                var end = Time.time + AUTO_BASE_DURATION + AUTO_DURATION_PER_CHAR * content.Length;
                while (isOnSpeech && Time.time < end) yield return WaitFor.Update();
            }
            else
            {
                var msg = WaitFor.Message<TownCutscene.ForegroundClicked>();
                while (isOnSpeech && !msg.IsTriggered) yield return WaitFor.Update();
                msg.Cancel();
            }
            StopSpeech();
        }

        public void StopSpeech()
        {
            isOnSpeech = false;
            if (bubble == null) return;
            PrefabPool.Despawn(bubble);
            bubble = null;
        }
    }
}
