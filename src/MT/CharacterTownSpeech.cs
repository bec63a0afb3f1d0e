/*
 * Shows one town speech bubble for a character, sized to its text and kept inside the screen.
 * PlaySpeech sets the text, grows the bubble with ResizeBubble, places it through
 * UpdateBubbleImpl, then scales and fades it in. It holds the bubble for a time derived from the
 * text length, plays the hide tween and deactivates it. UpdateBubbleImpl converts the character's
 * head and mouth screen points into canvas units, clamps the bubble to the border area and picks
 * one of four tip corners; UpdateBubblePivot and UpdateBubbleTip then apply that choice. Clicking
 * the bubble of an off-screen character focuses the camera on it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Melvezo;
using MT.Model;

namespace MT
{

    /// <summary>
    /// 거점 말풍선 클래스
    /// </summary>
    public class CharacterTownSpeech : EntityBase
    {
        //
        // 거점 캔버스 참조 (말풍선 근원지 참조)
        //
        [SceneObject("UIRoot/TownCanvas")]
        private Canvas townCanvas;

        //
        // 거점 캔버스 말풍선 관련 
        //
        [SceneObject("UIRoot/TownPanel/InteractionBubbleBorder")]
        private RectTransform bubbleBorder;

        //
        // 거점 캔버스 캐릭터 관련
        //
        [SceneObject("UIRoot/TownPanel/InteractionCharacterBorder")]
        private RectTransform characterBorder;

        //
        // 2D 카메라
        //
        [SceneObject("2DRoot/Camera")]
        private Camera camera2D;


        //
        // 거점 씬으로 생성되어 있는 말품선 
        //
        [PrefabPool("Cutscene/TownCutscene/TownBubble", "UIRoot/TownPanel/BubbleGroup", "TownBubble")]
        private RectTransform bubble;

        /// <summary>
        /// Bubble size limits in canvas units. ResizeBubble starts at the minimum and adds the
        /// increment factors, so width runs 80, 95, ... up to 380 in at most 20 steps, and height
        /// runs 60, 85, 110, 135, 160 in at most 4.
        /// </summary>
        private const float BUBBLE_MIN_WIDTH = 80f;
        private const float BUBBLE_MIN_HEIGHT = 60f;
        private const float BUBBLE_MAX_WIDTH = 380f;
        private const float BUBBLE_MAX_HEIGHT = 160f;
        private const float BUBBLE_WIDTH_INCREMENT_FACTOR = 15f;
        private const float BUBBLE_HEIGHT_INCREMENT_FACTOR = 25f;
        /// <summary>
        /// Pivot that the placement math assumes: UpdateBubbleImpl computes the bottom-left corner,
        /// and UpdateBubblePivot compensates from this pivot to the chosen one.
        /// </summary>
        private static readonly Vector2 BUBBLE_ORIGINAL_PIVOT = Vector2.zero;
        /// <summary>
        /// Offsets from the head point in canvas units, exact at an orthographic size of 2;
        /// CalcBubbleMargin scales them with the camera zoom.
        /// </summary>
        private const float BUBBLE_MARGIN_X = 20f;
        private const float BUBBLE_MARGIN_Y = 47f;
        /// <summary>
        /// Besides moving the tip, this value reserves vertical room for it: the lower clamp is
        /// raised and the upper clamp lowered by it.
        /// </summary>
        private const float BUBBLE_TIP_DEFAULT_OFFSET = 22f;   // 말풍선 꼬리 기본 옵셋 22 X

        private const float BUBBLE_ALPHA_DURATION = 0.17f;
        private const float BUBBLE_SCALE_DURATION = 0.2f;  // 0.2초후 
        /// <summary>
        /// Start and end scale for the show and hide tweens; z stays 1.
        /// </summary>
        private static readonly Vector3 BUBBLE_MIN_SCALE = new Vector3(0.1f, 0.1f, 1f);

        // 말풍선 visible 상태 시간;
        private const float BUBBLE_DEFAULT_ALIVE_DURATION = 3.35f;
        /// <summary>
        /// Up to 20 characters the bubble stays for the default time, and each started block of 10
        /// characters beyond that adds 0.7 s.
        /// </summary>
        private const float BUBBLE_ALIVE_DURATION_INCREMENT_FACTOR = 0.7f;
        private const int BUBBLE_DEFAULT_TEXT_LENGTH = 20;
        private const int BUBBLE_TEXT_LENGTH_UNIT = 10;

        /// <summary>
        /// Corner the bubble's tip sits on. UpdateBubblePivot maps it to a pivot, and
        /// UpdateBubbleTip maps it to a child named Tip followed by the value name.
        /// </summary>
        public enum TipType
        {
            LT,     // 좌상단
            LB,     // 좌하단
            RT,     // 우상단
            RB,     // 우하단
        }


        // 말풍선을 띄우는 캐릭터
        private Character character;

        // 말풍선 초기화
        public void Initialize(Character character_)
        {
            // The bubble starts hidden; it is shown only while PlaySpeech runs or through
            // SetBubbleActive.
            BeginInitialize();
            character = character_;
            bubble.SetActive(false);
            EndInitialize();
            return;
        }

        // 초기값 초기화
        protected override void OnCleanup()
        {
            character = null;
            return;
        }

        // 말풍선 클릭 작동
        [Handler("TownCanvas/TownBubble", ChoreScheme.Single)]
        private IEnumerator Handler(InputAssistant.Clicked msg)
        {
            // Clicks on other bubbles reach this handler as well, so only this instance's own
            // bubble is handled.
            if (msg.GameObject != this.bubble.gameObject)
            {
                yield break;
            }

            var screenSize = new Vector2(Screen.width, Screen.height);

            // 화면밖으로 존재하는 캐릭터를 위치로 이동하는 부분
            var min = camera2D.ScreenToWorldPoint(characterBorder.offsetMin * townCanvas.scaleFactor);
            // The border offsets are canvas units, so they are multiplied by the scale factor to
            // get pixels. offsetMax is measured from the top-right corner, hence the added screen
            // size. Both corners are then turned into world space to bound the visible area.
            var max = camera2D.ScreenToWorldPoint(characterBorder.offsetMax * townCanvas.scaleFactor + screenSize);

            var center = (min + max) * 0.5F;
            var size = max - min;

            var bounds = new Bounds(center, size);

            // 캐릭터가 화면 영역내에 있는가?
            var contains = character.CheckBoundsContainsRect(bounds, true);

            // A character already inside the visible area needs no camera move.
            if (contains)
            {
                yield break;
            }

            // 말풍선 click후 카메라를 fokus화면으로 바꿈
            TownCameraController.SetCameraMode(TownCameraController.State.Focus);
            // Focuses the camera on the character, then waits 0.8 s before handing the camera back
            // to idle mode.
            TownCameraController.FocusCharacter(character.CharacterId, camera2D.orthographicSize, Vector3.up, 0.7f);
            yield return Melvezo.WaitFor.Seconds(0.8f);

            TownCameraController.SetCameraMode(TownCameraController.State.Idle);
            yield break;
        }


        // 말풍선으로 대사 출력
        public IEnumerator PlaySpeech(string content)
        {
            bubble.SetActive(true);
            // 애니메이션 순서를 위한 호출이 필요할 것 같음.
            bubble.SetAsLastSibling();

            var bubbleText = bubble.GetComponentInChildren<Text>();
            // The text is set before resizing because ResizeBubble measures this text's preferred
            // size.
            bubbleText.SetText(content);
         
            this.ResizeBubble(bubble, bubbleText.GetComponent<RectTransform>());

            // Each step is yielded, so the speech runs as one sequence: show, hold, hide, and
            // finally the bubble is deactivated.
            yield return PlayShowBubble();

            yield return Melvezo.WaitFor.Seconds(this.CalcBubbleAliveDuration(content));

            yield return PlayHideBubble();

            bubble.SetActive(false);
            yield break;
        }

        /// <summary>
        /// Moves a visible bubble along with its character; an inactive bubble is left untouched.
        /// </summary>
        public void UpdateBubble()
        {
            if (!bubble.GetActiveSelf())
            {
                return;
            }

            UpdateBubbleImpl();
        }

        public void SetBubbleActive(bool isActive)
        {
            bubble.SetActive(isActive);
        }

        private IEnumerator PlayShowBubble()
        {
            // The text alpha is zeroed and the bubble placed before the tween starts, so the text
            // never shows at full opacity or at the old position.
            var textCanvas = bubble.FindChildByName<CanvasGroup>("Text");
            textCanvas.alpha = 0;

            UpdateBubbleImpl();

            // Scales the bubble from 0.1 to full size with a back-out ease and fades the text in.
            yield return TweenAnimation.Play(new List<TweenAnimation.Data>()
            {
                new TweenAnimation.Data()
                {
                    AnimType = TweenAnimation.AnimationType.Scale,
                    EasingFunc = Easing.BackOut,
                    RectTr = bubble,
                    ScaleFrom = BUBBLE_MIN_SCALE,
                    ScaleTo = Vector3.one,
                    Duration = BUBBLE_SCALE_DURATION,
                },
                new TweenAnimation.Data()
                {
                    AnimType = TweenAnimation.AnimationType.Alpha,
                    EasingFunc = Easing.SineIn,
                    CanvasGroup = textCanvas,
                    AlphaFrom = 0f,
                    AlphaTo = 1f,
                    Duration = BUBBLE_ALPHA_DURATION,
                },
            });
            yield break;
        }

        private IEnumerator PlayHideBubble()
        {
            // Reverse of the show tween: fades the text out and shrinks the bubble back to 0.1
            // scale with a back-in ease.
            yield return TweenAnimation.Play(new List<TweenAnimation.Data>()
            {
                new TweenAnimation.Data()
                {
                    AnimType = TweenAnimation.AnimationType.Alpha,
                    EasingFunc = Easing.SineOut,
                    CanvasGroup = bubble.FindChildByName<CanvasGroup>("Text"),
                    AlphaFrom = 1f,
                    AlphaTo = 0f,
                    Duration = BUBBLE_ALPHA_DURATION,
                },
                new TweenAnimation.Data()
                {
                    AnimType = TweenAnimation.AnimationType.Scale,
                    EasingFunc = Easing.BackIn,
                    RectTr = bubble,
                    ScaleFrom = Vector3.one,
                    ScaleTo = BUBBLE_MIN_SCALE,
                    Duration = BUBBLE_SCALE_DURATION,
                },
            });
            yield break;
        }

        /// <summary>
        /// Widens the bubble step by step until the text's preferred width fits its rect or the
        /// width reaches 380, then grows the height the same way up to 160. Each pass re-reads the
        /// text rect after the change. The size is reset first, so a short line following a long
        /// one gets a small bubble again.
        /// </summary>
        private void ResizeBubble(RectTransform bubble, RectTransform bubbleText)
        {
            bubble.sizeDelta = new Vector2(BUBBLE_MIN_WIDTH, BUBBLE_MIN_HEIGHT);

            while (bubble.sizeDelta.x < BUBBLE_MAX_WIDTH)
            {
                var rectWidth = bubbleText.rect.size.x;
                var prefferedWidth = LayoutUtility.GetPreferredWidth(bubbleText);
                if (prefferedWidth <= rectWidth)
                {
                    break;
                }

                bubble.sizeDelta = new Vector2(bubble.sizeDelta.x + BUBBLE_WIDTH_INCREMENT_FACTOR, bubble.sizeDelta.y);
                continue;
            }

            while (bubble.sizeDelta.y < BUBBLE_MAX_HEIGHT)
            {
                var rectHeight = bubbleText.rect.size.y;
                var prefferedHeight = LayoutUtility.GetPreferredHeight(bubbleText);
                if (prefferedHeight <= rectHeight)
                {
                    break;
                }

                bubble.sizeDelta = new Vector2(bubble.sizeDelta.x, bubble.sizeDelta.y + BUBBLE_HEIGHT_INCREMENT_FACTOR);
                continue;
            }
        }

        /// <summary>
        /// Worked example: 45 characters leave 25 over the default, ceil(2.5) gives 3 blocks, so
        /// the time is 3.35 + 3 × 0.7 = 5.45 s. 21 characters already add a full block, giving 4.05
        /// s. content must not be null.
        /// </summary>
        private float CalcBubbleAliveDuration(string content)
        {
            var duration = BUBBLE_DEFAULT_ALIVE_DURATION;
            if (content.Length <= BUBBLE_DEFAULT_TEXT_LENGTH)
            {
                return duration;
            }

            var remainLength = content.Length - BUBBLE_DEFAULT_TEXT_LENGTH;
            duration += Mathf.Ceil(remainLength / (float)BUBBLE_TEXT_LENGTH_UNIT) * BUBBLE_ALIVE_DURATION_INCREMENT_FACTOR;

            return duration;
        }

        /// <summary>
        /// Returns early when there is no character, which is the state after OnCleanup.
        /// </summary>
        private void UpdateBubbleImpl()
        {
            if (character == null)
            {
                return;
            }

            var headPoint = character.CalcScreenPoint("head");
            var mouthPoint = character.CalcScreenPoint("mouth");

            var tipType = TipType.LB;
            var offset = BUBBLE_TIP_DEFAULT_OFFSET;

            // Screen size in canvas units; dividing by the canvas scale factor converts pixels.
            var scaledWidth = Screen.width / townCanvas.scaleFactor;
            var scaledHeight = Screen.height / townCanvas.scaleFactor;

            // Allowed range for the bubble's bottom-left corner. The border offsets inset the
            // screen, the bubble size is subtracted from the upper bound so the whole bubble fits,
            // and the tip offset keeps room for the tip.
            var minPoint = new Vector2(bubbleBorder.offsetMin.x, bubbleBorder.offsetMin.y + offset);
            var maxPoint = new Vector2(
                scaledWidth + bubbleBorder.offsetMax.x - bubble.rect.width,
                scaledHeight + bubbleBorder.offsetMax.y - bubble.rect.height - offset);

            // Starts just beside the head, with margins that shrink as the camera zooms out; for
            // example, at orthographic size 4 they become 10 and 23.5.
            var position = new Vector2(
                headPoint.x / townCanvas.scaleFactor + CalcBubbleMargin(BUBBLE_MARGIN_X),
                headPoint.y / townCanvas.scaleFactor + CalcBubbleMargin(BUBBLE_MARGIN_Y));

            if (position.y < minPoint.y)
            {
                position.y = minPoint.y;
            }
            else if (maxPoint.y < position.y)
            {
                // 말꼬리 타입 계산(상단)
                var mouthY = mouthPoint.y / townCanvas.scaleFactor - bubble.rect.height;
                // The tip moves to the top-left only when a bubble with its top edge at the mouth
                // would still lie above the upper clamp; otherwise the bottom-left tip is kept.
                if (maxPoint.y < mouthY)
                {
                    tipType = TipType.LT;
                }

                position.y = maxPoint.y;
            }

            if (position.x < minPoint.x)
            {
                position.x = minPoint.x;
            }
            else if (maxPoint.x < position.x)
            {
                // Right overflow. If the overflow is under half the bubble width, the bubble is
                // clamped and the tip slides right to stay near the head: width 200 and overflow
                // 50 give offset 72. A larger overflow switches to a right-side tip with a
                // negative offset: overflow 150 gives 150 − 200 − 22 = −72, and an overflow of the
                // full width or more gives −22.
                var distance = position.x - maxPoint.x;
                if (distance < bubble.rect.width / 2)
                {
                    offset = distance + BUBBLE_TIP_DEFAULT_OFFSET;
                }
                else
                {
                    // LB becomes RB and LT becomes RT, which keeps the vertical choice made above.
                    tipType = tipType == TipType.LB ? TipType.RB : TipType.RT;
                    offset = distance < bubble.rect.width ? distance - bubble.rect.width : 0f;
                    offset -= BUBBLE_TIP_DEFAULT_OFFSET;
                }

                position.x = maxPoint.x;
            }

            // The position is still the bottom-left corner; the pivot update afterwards shifts it
            // so the rect does not move.
            bubble.anchoredPosition = position;
            this.UpdateBubblePivot(tipType);
            this.UpdateBubbleTip(this.bubble, tipType, offset);
        }

        private void UpdateBubblePivot(TipType tipType)
        {
            Vector2 pivot;
            switch (tipType)
            {
                case TipType.LT:
                    pivot = new Vector2(0, 1);
                    break;
                case TipType.LB:
                    pivot = new Vector2(0, 0);
                    break;
                case TipType.RT:
                    pivot = new Vector2(1, 1);
                    break;
                case TipType.RB:
                    pivot = new Vector2(1, 0);
                    break;
                default:
                    Debug.LogError("유효하지 않은 말풍선 꼬리 타입입니다. type: " + tipType);
                    return;
            }

            bubble.pivot = pivot;

            // Changing the pivot would move the rect, so anchoredPosition is shifted by pivot ×
            // size. For example, RT on a 200 × 100 bubble adds (200, 100), leaving the bubble
            // where the bottom-left calculation put it.
            var adder = BUBBLE_ORIGINAL_PIVOT - pivot;
            var position = new Vector2(adder.x * bubble.rect.size.x, adder.y * bubble.rect.size.y);
            this.bubble.anchoredPosition -= position;
        }

        private void UpdateBubbleTip(RectTransform bubble, TipType type, float offset)
        {
            string tipName;
            switch (type)
            {
                case TipType.LT:
                case TipType.LB:
                case TipType.RT:
                case TipType.RB:
                    // Child names are Tip followed by the enum name, such as TipRB.
                    tipName = "Tip" + type;
                    break;
                default:
                    Debug.LogError("유효하지 않은 말풍선 꼬리 타입입니다. type: " + type);
                    return;
            }

            // Without a Tip container, no tip is shown or moved.
            var tins = bubble.Find("Tip");
            if (tins == null)
            {
                return;
            }

            // The matching tip is activated and shifted horizontally by the offset; every other
            // tip is hidden, so tips from an earlier placement do not stay visible.
            foreach (Transform tip in tins)
            {
                if (tip.name == tipName)
                {
                    var rect = tip.RectTransform();

                    var pos = rect.anchoredPosition;
                    pos.x = offset;
                    rect.anchoredPosition = pos;

                    tip.SetActive(true);
                }
                else
                {
                    tip.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Scales a margin by 2 / orthographic size, so it is unchanged at size 2 and halved at
        /// size 4.
        /// </summary>
        private float CalcBubbleMargin(float margin)
        {
            var ratio = 2f / camera2D.orthographicSize;
            return margin * ratio;
        }
    }

}
