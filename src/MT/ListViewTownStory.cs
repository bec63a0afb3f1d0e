/*
 * Adds list-level animations for town story quests: sliding a removed quest out, sliding new
 * quests in and stamping a quest. Each one is a coroutine that builds TweenAnimation data from an
 * item component's QuestLayout, CanvasGroup or Stamp and yields until TweenAnimation.Play
 * finishes. RemoveItemWithAnimation and PlayStampAnimation use the component at the given index
 * without a null check.
 */
using MT.Common;
using MT.Localize;
using MT.Model;
using MT.View;
using MT.View.UI;
using System.Collections;
using System.Collections.Generic;
using UIWidgets;
using UnityEngine;
using Melvezo;

namespace MT
{
    public class ListViewTownStory : ListViewCustom<ListViewTownStoryComponent, ListViewTownStoryDescription>
    {
        bool isInited = false;
        /// <summary>
        /// Durations in seconds; ADD_ANIMATION_DEFAULT_DELAY also serves as the stamp's shake
        /// duration and as its final wait.
        /// </summary>
        const float CLEAR_ANIMATION_DURATION = 0.7f;
        const float SCROLL_ANIMATION_DURATION = 0.3f;
        const float ADD_ANIMATION_DURATION = 0.7f;
        const float ADD_ANIMATION_DEFAULT_DELAY = 0.2f;
        public override void Init()
        {
            if (isInited) return;
            isInited = true;
            base.Init();
        }

        public virtual IEnumerator RemoveItemWithAnimation(int index)
        {
            // The component and its position are captured before the data row is removed, and the
            // tween keeps using them afterwards.
            var component = GetItemComponent(index);
            RectTransform rectTr = component.QuestLayout.RectTransform();
            CanvasGroup canvasGroup = component.GetComponent<CanvasGroup>();
            float posX = rectTr.transform.localPosition.x;
            float duration = CLEAR_ANIMATION_DURATION;

            var tweens = new List<TweenAnimation.Data>
            {
                new TweenAnimation.Data
                {
                    // Slides 2500 units to the left with a BackIn ease while fading out over 0.7
                    // s.
                    AnimType = TweenAnimation.AnimationType.Position | TweenAnimation.AnimationType.Alpha,
                    EasingFunc = Easing.BackIn,
                    RectTr = rectTr,
                    CanvasGroup = canvasGroup,
                    PositionFrom = new Vector2(posX, rectTr.transform.localPosition.y),
                    PositionTo = new Vector2(posX - 2500f, rectTr.transform.localPosition.y),
                    OvershotMagnitude = 0.9f,
                    AlphaFrom = 1f,
                    AlphaTo = 0f,
                    Duration = duration
                }
            };

            // The data row is removed through the no-callback variant before the tween starts.
            DataSource.RemoveAtNoCallback(index);

            yield return TweenAnimation.Play(tweens);
        }

        public virtual IEnumerator AddItemWithAnimation(List<ListViewTownStoryDescription> dataList)
        {
            List<TweenAnimation.Data> tweens = new List<TweenAnimation.Data>();
            foreach (var data in dataList)
            {
                DataSource.Add(data);
            }
            // Yields one frame before reading the components for the added rows.
            yield return null;

            // The entry animation runs only while fewer than five rows exist; otherwise tweens
            // stays empty and only the final waits remain.
            if (DataSource.Count < 5)
            {
                int addCount = 0;
                for (int i = 0; i < 5; i++)
                {
                    var component = GetItemComponent(i);
                    if (null == component)
                        continue;

                    // Rows at index Count - dataList.Count and beyond are the new ones; earlier
                    // rows are only made fully opaque.
                    if (i >= (DataSource.Count - dataList.Count)) 
                    {
                        RectTransform rectTr = component.QuestLayout.RectTransform();
                        CanvasGroup canvasGroup = component.GetComponent<CanvasGroup>();

                        float posX = rectTr.transform.localPosition.x;
                        // Only the first two new rows animate. The first starts clipWidth left of
                        // its place and runs 0.7 s; the second starts clipWidth - 350 left and
                        // runs 1.0 s after a 0.2 s delay. For a 1000-wide list that is 1000 and
                        // 650 units.
                        float duration = ADD_ANIMATION_DURATION + (addCount * SCROLL_ANIMATION_DURATION);

                        var clipWidth = (this.transform as RectTransform).rect.size.x;
                        if (addCount < 2)
                        {
                            TweenAnimation.Data newTween = new TweenAnimation.Data
                            {
                                AnimType = TweenAnimation.AnimationType.Position | TweenAnimation.AnimationType.Alpha,
                                EasingFunc = Easing.BackOut,
                                RectTr = rectTr,
                                CanvasGroup = canvasGroup,
                                PositionFrom = new Vector2(posX - (clipWidth - addCount * 350f), rectTr.transform.localPosition.y),
                                PositionTo = new Vector2(posX, rectTr.transform.localPosition.y),
                                OvershotMagnitude = 0.9f,
                                AlphaFrom = 0f,
                                AlphaTo = 1f,
                                Duration = duration,
                                Delay = addCount * ADD_ANIMATION_DEFAULT_DELAY
                            };
                            tweens.Add(newTween);
                            addCount++;
                        }
                    }
                    else
                    {
                        component.GetComponent<CanvasGroup>().alpha = 1f;
                    }
                    // Yields a frame after each index it checks.
                    yield return null;
                }
            }
            yield return TweenAnimation.Play(tweens);
            // Adds half a second of game time after the tweens finish.
            yield return WaitFor.GameSeconds(0.5f);
        }

        public IEnumerator PlayStampAnimation(int index)
        {
            var component = GetItemComponent(index);
            var origin = component.Stamp.RectTransform();
            // The clone is parented to the scroll rect's transform at the stamp's world position
            // and made the last sibling, so it draws above the list rows.
            var cloned = Instantiate(origin, this.GetScrollRect().transform);
            cloned.transform.position = origin.transform.position;
            cloned.SetAsLastSibling();

            cloned.SetActive(true);
            CanvasGroup canvasGroup = cloned.GetComponent<CanvasGroup>();
            canvasGroup.alpha = 0f;
            Vector3 originalScale = cloned.localScale;

            // Shrinks from 2.2 times scale while fading in, with a 0.1 s delay, 0.25 s duration
            // and a CubicIn ease.
            yield return TweenAnimation.Play(new TweenAnimation.Data
            {
                AnimType = TweenAnimation.AnimationType.Scale | TweenAnimation.AnimationType.Alpha,
                EasingFunc = Easing.CubicIn,
                RectTr = cloned,
                CanvasGroup = canvasGroup,
                AlphaFrom = 0f,
                AlphaTo = 1f,
                ScaleFrom = (originalScale * 2.2f),
                ScaleTo = originalScale,
                Duration = 0.25f,
                Delay = 0.1f
            });

            // Then shakes by 5 units for 0.2 s.
            yield return TweenAnimation.Play(new TweenAnimation.Data
            {
                AnimType = TweenAnimation.AnimationType.ShakePosition,
                EasingFunc = Easing.ExpoOut,
                RectTr = cloned,
                ShakePositionAmount = 5f,
                Duration = ADD_ANIMATION_DEFAULT_DELAY
            });


            // The real stamp is shown and the clone destroyed, which leaves the stamp on the row.
            origin.SetActive(true);
            cloned.SetActive(false);
            Destroy(cloned.gameObject);

            yield return (WaitFor.GameSeconds(ADD_ANIMATION_DEFAULT_DELAY));
        }
    }
}
