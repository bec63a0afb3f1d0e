/*
 * Defines the serializable row descriptions and a list view of story rows that animates its
 * changes. AddItemWithAnimation and RemoveItemWithAnimation are coroutines that add or remove rows
 * through the base list and build TweenAnimation data for them. They update the layout while rows
 * change size. The check, shake and alpha helpers reach the row components by index, and each row
 * draws itself from a ListViewTownStoryDescriptionV2.
 */
namespace MT
{
    using System;
    using System.Collections.Generic;
    using Melvezo;
    using MT.Model;
    using UnityEngine;
    using UnityEngine.UI;
    using UIWidgets;
    
    /// <summary>
    /// Row data with a sprite icon and an ad flag. The list view below takes
    /// ListViewTownStoryDescriptionV2 instead.
    /// </summary>
    [Serializable]
    public class ListViewTownStoryDescription
    {
        [SerializeField]
        public string QuestId;
        [SerializeField]
        public Sprite Icon;
        [SerializeField]
        public string Name;
        [SerializeField]
        public int StarCost;
        [SerializeField]
        public bool IsAdItem;
    }

    /// <summary>
    /// Data for one V2 row. IsAdItem and IsCompleteItem pick the ad or completed layout. Other rows
    /// show QuestType's icon and badge, Name, StarCost and the ClientId portrait.
    /// </summary>
    [Serializable]
    public class ListViewTownStoryDescriptionV2
    {
        [SerializeField]
        public string QuestId;
        [SerializeField]
        public StoryQuestDB.QuestType QuestType;
        [SerializeField]
        public string Name;
        [SerializeField]
        public int StarCost;
        [SerializeField]
        public bool IsAdItem;
        [SerializeField]
        public bool IsCompleteItem;
        [SerializeField]
        public string ClientId;
    }

    public class ListViewTownStoryV2 : ListViewCustom<ListViewTownStoryComponentV2, ListViewTownStoryDescriptionV2>
    {
        const float REMOVE_ALPHA_ANIMATION_DURATION = 0.5f;
        const float REMOVE_SCALE_ANIMATION_DURATION = 0.3f;
        const float ADD_SCALE_ANIMATION_DURATION = 0.3f;
        const float ADD_POSITION_ANIMATION_DURATION = 0.6f;
        const float ADD_POSITION_ANIMATION_DELAY = 0.15f;
        const float CHECK_ANIMATION_DURATION = 0.55f;

        /// <summary>
        /// Guards Init so that base setup and the pivot change happen once.
        /// </summary>
        bool isInited;

        public override void Init()
        {
            if (isInited)
                return;

            isInited = true;
            base.Init();
            // A top-center pivot keeps the container's top edge fixed when its height changes, so
            // rows grow and shrink downward.
            Container.RectTransform().pivot = new Vector2(0.5f, 1f);
        }

        /// <summary>
        /// Adds all rows first, the first one hidden at zero alpha and zero scale, then animates them
        /// together. The first new row fades in and grows; each later one slides in from the left,
        /// delayed by 0.15 seconds times its position, so the third row starts at 0.3 seconds.
        /// </summary>
        public System.Collections.IEnumerator AddItemWithAnimation(List<ListViewTownStoryDescriptionV2> dataList)
        {
            var componentList = new List<ListViewTownStoryComponentV2>();
            foreach (var data in dataList)
            {
                var before = GetItemsCount();
                Add(data);
                // If Add leaves the count unchanged, this data produced no row and gets no
                // animation.
                if (before == GetItemsCount())
                    continue;

                // The newly added row is the last one.
                var component = GetItemComponent(GetItemsCount() - 1);
                // Only the first new row starts hidden, for its fade and grow; the later rows keep
                // full alpha and scale, so the layout places them where their slide-in ends.
                if (componentList.Count == 0)
                {
                    component.GetComponent<CanvasGroup>().alpha = 0f;
                    component.transform.localScale = Vector3.zero;
                }
                componentList.Add(component);
            }

            var animList = new List<TweenAnimation.Data>();
            if (componentList.Count == 0)
            {
                yield break;
            }
            else if (componentList.Count == 1)
            {
                var target = componentList[0];
                var targetTr = target.RectTransform();
                var targetCanvasGroup = target.GetComponent<CanvasGroup>();
                
                var alphaAnim = new TweenAnimation.Data();
                alphaAnim.AnimType = TweenAnimation.AnimationType.Alpha;
                alphaAnim.EasingFunc = Easing.CubicOut;
                alphaAnim.CanvasGroup = targetCanvasGroup;
                alphaAnim.AlphaFrom = 0;
                alphaAnim.AlphaTo = 1;
                // The fade uses the 0.6-second position duration, so it runs twice as long as the
                // 0.3-second grow.
                alphaAnim.Duration = ADD_POSITION_ANIMATION_DURATION;
                animList.Add(alphaAnim);

                var scaleAnim = new TweenAnimation.Data();
                scaleAnim.AnimType = TweenAnimation.AnimationType.Scale;
                scaleAnim.EasingFunc = Easing.BackOut;
                scaleAnim.RectTr = targetTr;
                scaleAnim.ScaleFrom = Vector3.zero;
                scaleAnim.ScaleTo = Vector3.one;
                scaleAnim.Duration = ADD_SCALE_ANIMATION_DURATION;
                // Relayout on each scale step so that rows below follow the growing row.
                scaleAnim.UpdateFunc = () => { Layout.UpdateLayout(); };
                animList.Add(scaleAnim);
            }
            else if (1 < componentList.Count)
            {
                // Builds the same fade and grow for the first row as the single-row case, followed
                // by slide-ins for the rest.
                var target = componentList[0];
                var targetTr = target.RectTransform();
                var targetCanvasGroup = target.GetComponent<CanvasGroup>();
                
                var alphaAnim = new TweenAnimation.Data();
                alphaAnim.AnimType = TweenAnimation.AnimationType.Alpha;
                alphaAnim.EasingFunc = Easing.CubicOut;
                alphaAnim.CanvasGroup = targetCanvasGroup;
                alphaAnim.AlphaFrom = 0;
                alphaAnim.AlphaTo = 1;
                alphaAnim.Duration = ADD_POSITION_ANIMATION_DURATION;
                animList.Add(alphaAnim);

                var scaleAnim = new TweenAnimation.Data();
                scaleAnim.AnimType = TweenAnimation.AnimationType.Scale;
                scaleAnim.EasingFunc = Easing.BackOut;
                scaleAnim.RectTr = targetTr;
                scaleAnim.ScaleFrom = Vector3.zero;
                scaleAnim.ScaleTo = Vector3.one;
                scaleAnim.Duration = ADD_SCALE_ANIMATION_DURATION;
                scaleAnim.UpdateFunc = () => { Layout.UpdateLayout(); };
                animList.Add(scaleAnim);
                
                // The later rows' end points are read with the first row at full size, where the
                // layout puts them once it has grown.
                targetTr.localScale = Vector3.one;
                Layout.UpdateLayout();
                for (var i = 1; i < componentList.Count; ++i)
                {
                    var component = componentList[i];
                    var tr = component.RectTransform();
                    // Each later row starts one full width to the left, at its final height. A
                    // 600-wide row laid out at y = -200 slides from x = -600 to its laid-out x.
                    var movStartPos = new Vector3(-tr.sizeDelta.x, tr.anchoredPosition.y);
                    var movEndPos = tr.anchoredPosition;
                    tr.anchoredPosition = movStartPos;

                    var anim = new TweenAnimation.Data();
                    anim.AnimType = TweenAnimation.AnimationType.Move;
                    anim.EasingFunc = Easing.CubicOut;
                    anim.Delay = ADD_POSITION_ANIMATION_DELAY * i;
                    anim.RectTr = tr;
                    anim.MoveFrom = movStartPos;
                    anim.MoveTo = movEndPos;
                    anim.Duration = ADD_POSITION_ANIMATION_DURATION;
                    animList.Add(anim);
                }
                // Set back to zero so the first row matches the scale animation's starting value
                // when playback begins.
                targetTr.localScale = Vector3.zero;
            }
            
            // All tweens start together, and the per-row Delay values stagger the slides.
            yield return TweenAnimation.Play(animList);
        }

        /// <summary>
        /// Fades the row out over 0.5 seconds. Unless it is the only row, it then shrinks the row
        /// over 0.3 seconds while relaying out, so rows below close the gap. The index must refer
        /// to an existing row.
        /// </summary>
        public System.Collections.IEnumerator RemoveItemWithAnimation(int index)
        {
            var target = GetItemComponent(index);
            var targetTr = target.RectTransform();
            var targetCanvasGroup = target.GetComponent<CanvasGroup>();
            
            var alphaAnim = new TweenAnimation.Data();
            alphaAnim.AnimType = TweenAnimation.AnimationType.Alpha;
            alphaAnim.EasingFunc = Easing.CubicOut;
            alphaAnim.CanvasGroup = targetCanvasGroup;
            alphaAnim.AlphaFrom = 1;
            alphaAnim.AlphaTo = 0;
            alphaAnim.Duration = REMOVE_ALPHA_ANIMATION_DURATION;
            yield return TweenAnimation.Play(alphaAnim);

            //마지막 남은 컴포넌트인 경우만 축소 애니메이션을 실행하지 않음
            if (1 < GetItemsCount())
            {
                var scaleAnim = new TweenAnimation.Data();
                scaleAnim.AnimType = TweenAnimation.AnimationType.Scale;
                scaleAnim.EasingFunc = Easing.CubicOut;
                scaleAnim.RectTr = targetTr;
                scaleAnim.ScaleFrom = Vector3.one;
                scaleAnim.ScaleTo = Vector3.zero;
                scaleAnim.Duration = REMOVE_SCALE_ANIMATION_DURATION;
                scaleAnim.UpdateFunc = UpdateLayout;
                yield return TweenAnimation.Play(scaleAnim);
            }
            
            // Full scale and alpha are restored before Remove so the component is not left at
            // zero.
            targetTr.localScale = Vector3.one;
            targetCanvasGroup.alpha = 1f;
            Remove(index);
        }

        /// <summary>
        /// Shows the row's check mark and waits 0.55 seconds of game time. SetQuestComponent hides
        /// the mark again on the next quest bind.
        /// </summary>
        public System.Collections.IEnumerator PlayCheckAnimation(int index)
        {
            var component = GetItemComponent(index);
            component.CheckImage.transform.SetActive(true);
            yield return WaitFor.GameSeconds(CHECK_ANIMATION_DURATION);
        }

        /// <summary>
        /// Asks every non-null row to play the animator state of its active layout.
        /// </summary>
        public void PlayShakeAnimation()
        {
            for (var i = 0; i < GetItemsCount(); ++i)
            {
                ListViewTownStoryComponentV2 component = GetItemComponent(i);
                if (component == null)
                {
                    continue;
                }
                component.PlayShakeAnimation();
            }
        }

        /// <summary>
        /// Sets the CanvasGroup alpha of every non-null row. With no argument it restores full
        /// opacity.
        /// </summary>
        public void SetComponentAlphaAll(float alpha = 1f)
        {
            for (var i = 0; i < GetItemsCount(); ++i)
            {
                var component = GetItemComponent(i);
                if (component == null)
                {
                    continue;
                }
                var canvasGroup = component.GetComponent<CanvasGroup>();
                canvasGroup.alpha = alpha;
            }
        }

        /// <summary>
        /// A named method so it can be passed as the remove animation's UpdateFunc.
        /// </summary>
        void UpdateLayout()
        {
            Layout.UpdateLayout();
        }
    }
}
