/*
 * Drives a tutorial speech box made of child objects (Box, Box/Text, Box/Cursor, Character,
 * Touch), which it looks up by path each time they are used. Typing and cursor blinking each run
 * as one Chore held in a field. A new call cancels the old chore before starting another, and
 * OnDisable cancels both. The two sizing methods either give the character a fixed slice of the
 * width or hide it and give the box all of it. The pop-in scales the box from 0 up to exactly 1
 * over 0.3 seconds of frame time.
 */
using System.Collections;
using Melvezo;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// The tutorial speech box (prefab UI/TutorialTextBox): a sized box whose text types out, a
    /// guide character beside it, a blinking cursor when a tap is awaited, and a pop-in tween.
    /// </summary>
    public class TutorialTextBox : MonoBehaviour
    {
        const float CHARACTER_WIDTH = 200f;
        const float TWEEN_DURATION = 0.3f;

        Chore typingChore;
        Chore cursorChore;

        RectTransform Box { get { return transform.FindChildByPath<RectTransform>("Box"); } }
        RectTransform Character { get { return transform.FindChildByPath<RectTransform>("Character"); } }

        /// <summary>
        /// The text appears letter by letter over typingDuration seconds, at once when 0.
        /// </summary>
        public void SetText(string text, float typingDuration = 0f)
        {
            // Cancels a typing still in progress, so its later frames cannot overwrite the new
            // text.
            Smart.Cleanup(ref typingChore);
            var label = transform.FindChildByPath<Text>("Box/Text");
            // Null or empty text, or a duration of 0 or less, is set in one step with no
            // coroutine.
            if (typingDuration <= 0f || text.IsNullOrEmpty())
                label.SetText(text);
            else
                typingChore = Chore.Execute(Typing(label, text, typingDuration));
        }

        public void SetRect(float width, float height)
        {
            Character.SetActive(true);
            // The box gets the width left beside the character: a width of 900 gives a box 700
            // wide.
            Box.sizeDelta = new Vector2(width - CHARACTER_WIDTH, height);
        }

        public void SetRectWithoutCharacter(float width, float height)
        {
            Character.SetActive(false);
            // With the character hidden, the box takes the whole width given.
            Box.sizeDelta = new Vector2(width, height);
        }

        public void SetTouchEnable(bool enable)
        {
            transform.FindChildByPath<RectTransform>("Touch").SetActive(enable);
        }

        public void SetCursorBlink(bool blink)
        {
            // Stops any earlier blink first; the cursor then starts visible when blinking and
            // stays hidden otherwise.
            Smart.Cleanup(ref cursorChore);
            var cursor = transform.FindChildByPath<RectTransform>("Box/Cursor");
            cursor.SetActive(blink);
            if (blink)
                cursorChore = Chore.Execute(Blink(cursor));
        }

        public void SetCharacterSortingOrder(int order)
        {
            // Reuses a Canvas already on the character and adds one only the first time, so its
            // own sorting order can override the parent's.
            var canvas = Character.GetComponent<Canvas>();
            if (canvas == null)
                canvas = Character.gameObject.AddComponent<Canvas>();
            canvas.overrideSorting = true;
            canvas.sortingOrder = order;
        }

        public void PlayTween()
        {
            Chore.Execute(PlayTweenYield());
        }

        public IEnumerator PlayTweenYield()
        {
            var tracker = TimeTracker.Create(TWEEN_DURATION, ClockType.UnityFrameTime);
            while (!tracker.IsIntervalOver)
            {
                // Scale follows the eased rate of the elapsed interval, starting from 0.
                Box.localScale = Vector3.one * Easing.BackOut(tracker.IntervalRate01);
                yield return WaitFor.Update();
            }
            // Sets the exact final scale, since the last frame inside the loop can stop short of
            // the full rate.
            Box.localScale = Vector3.one;
        }

        void OnDisable()
        {
            Smart.Cleanup(ref typingChore);
            Smart.Cleanup(ref cursorChore);
        }

        IEnumerator Typing(Text label, string text, float duration)
        {
            var tracker = TimeTracker.Create(duration, ClockType.UnityFrameTime);
            while (!tracker.IsIntervalOver)
            {
                // Shows a prefix whose length is rounded up: 10 letters at rate 0.25 show
                // ceil(2.5) = 3 letters.
                label.SetText(text.Substring(0, Mathf.CeilToInt(text.Length * tracker.IntervalRate01)));
                yield return WaitFor.Update();
            }
            // Ends on the full text, whatever length the last frame showed.
            label.SetText(text);
        }

        IEnumerator Blink(RectTransform cursor)
        {
            while (true)
            {
                // Toggles every half second with no end of its own; only cancelling the chore
                // stops it.
                yield return WaitFor.Seconds(0.5f);
                cursor.SetActive(!cursor.gameObject.activeSelf);
            }
        }
    }
}
