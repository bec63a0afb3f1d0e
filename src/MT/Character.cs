/*
 * Drives one character on the town grid by wrapping a composite Spine view, keeping its grid cell
 * registered for sorting, and running a state machine whose handlers pick idle animations and tear
 * down running work. Initialize must run first. After that, Update turns toward any traced target,
 * then ticks speech and the FSM each frame. Walking and animation run as chores held in walkChore
 * and playAnimChore; the old chore is cleaned up before a new one is started, and both are cleaned
 * up when cutscene or interaction states end. MoveTo walks a path from the grid map one point at a
 * time, lerping position and re-registering the cell whenever it changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using DG.Tweening;
using MT.Common;
using MT.Model;
using UnityEngine;
using Random = UnityEngine.Random;

namespace MT
{
    /// <summary>
    /// 캐릭터의 정보를 담는 Entity
    /// </summary>
    public class Character : EntityBase
    {
        public enum MoveDirection
        {
            LeftDown,
            RightDown,
            LeftUp,
            RightUp,
        }

        public enum State
        {
            /// <summary>
            /// 대기 상태
            /// </summary>
            Idle,

            /// <summary>
            /// VisualNovelManager 에서 CharacterActionBlock 4종을 설정한 액션을 재생하는 상태
            /// </summary>
            PlayCutscene,

            /// <summary>
            /// 애니메이션을 재생하는 상태
            /// </summary>
            Animate,

            /// <summary>
            /// 일시정지 상태
            /// </summary>
            Pause,

            /// <summary>
            /// 타운하우스 상호작용 상태
            /// </summary>
            TownInteraction
        }

        /// <summary>
        /// Recomputed from the world position on every read, whereas CellMoveDestination stays
        /// MinusOne whenever no walk is in progress.
        /// </summary>
        public PointI CellPosition => gridMap.TransWorldToCellBaseCoord(gameObject.transform.position);
        public PointI CellMoveDestination { get; private set; }

        /// <summary>
        /// Fractional cell coordinate of the current world position, used for facing decisions and
        /// default-position comparisons.
        /// </summary>
        public PointF Position => gridMap.TransWorldToCellCoord(gameObject.transform.position);
        public PointF MoveDestination { get; private set; }

        /// <summary>
        /// Only two facings are reported, read back from the sprite flip: flipped reads as
        /// LeftDown, unflipped as RightDown.
        /// </summary>
        public MoveDirection Direction => composite.FlipX ? MoveDirection.LeftDown : MoveDirection.RightDown;
        public CharacterSpecialty Specialty { get; private set; }
        public string CharacterId { get; private set; }

        [SceneObject("2DRoot")]
        private GameObject root;
        [SceneObject("2DRoot/Camera")]
        private Camera camera2D;
        [SceneObject("2DRoot/GridMap")]
        private GridMap gridMap;

        [Injection]
        private WardrobeModule wardrobeModule;
        [Injection]
        private TownModule townModule;
        [Injection]
        private CharacterViewModule viewModule;

        /// <summary>
        /// Seconds to cross one cell unit; CalcWalkDuration scales it by the distance walked.
        /// </summary>
        private const float WALK_CELL_DURATION = 0.65f;

        // SceneObjects
        private GameObject gameObject;
        private CompositeSpineCharacter composite;

        // Sub modules which have self finite state machine.
        private CharacterAnimation animation;
        private CharacterSpeech speech;

        // FSM
        private FSM<State> fsm = new FSM<State>();

        /// <summary>
        /// While set, Update turns this character toward the target every frame; a fixed
        /// SetDirection call and the end of a cutscene or interaction clear it.
        /// </summary>
        private Character directionTraceTarget = null;

        /// <summary>
        /// Cleaned with Smart.Cleanup before each reassignment, so a new walk or animation replaces
        /// the previous one instead of running alongside it.
        /// </summary>
        [Managed]
        private Chore walkChore;

        [Managed]
        private Chore playAnimChore;

        /// <summary>
        /// Placement data: whether to snap to the cell centre, a fractional cell position and a
        /// facing.
        /// </summary>
        public struct ArrangementInfo
        {
            public bool UseCellCenter;
            public PointF Position;
            public MoveDirection Direction;
        }

        /// <summary>
        /// Identity, view and sub-modules are set between BeginInitialize and EndInitialize.
        /// UpdateCharacterParts needs CharacterId and composite, so it runs after both are set. An
        /// empty or unknown id gets CharacterSpecialty.None instead of a table lookup. The FSM is
        /// set up last, after the animation and speech it drives are initialized.
        /// </summary>
        public void Initialize(string characterId, CompositeSpineCharacter composite_)
        {
            // Entity
            BeginInitialize();
            {
                CharacterId = characterId;

                // SceneObjects
                composite = composite_;
                gameObject = composite_.Tr.gameObject;

                // Sub Modules
                animation = new CharacterAnimation();
                speech = new CharacterSpeech();

                // Input
                CellMoveDestination = PointI.MinusOne;

                // Data
                if (!characterId.IsNullOrEmpty() && GameDB.CharacterTable.IdMap.ContainsKey(characterId))
                    Specialty = GameDB.CharacterTable.IdMap[characterId].Specialty;
                else
                    Specialty = CharacterSpecialty.None;

                // Initialize
                UpdateCharacterParts();

                animation.Initialize(composite);
                speech.Initialize(this);

                fsm.Setup(this, State.Idle);
            }
            EndInitialize();
        }

        public override void Update()
        {
            // Does nothing unless a trace target is set, and runs before speech and the FSM are
            // ticked.
            TraceTargetDirection();

            speech.Update();
            fsm.Update();
        }

        protected override void OnCleanup()
        {
            // The grid entry is removed first, so the map no longer lists a character whose game
            // object is destroyed at the end.
            GridMap.RemoveCharacterGridInfo(CharacterId);

            fsm.Cleanup(false);
            animation.Cleanup();
            speech.Cleanup();
            composite.Cleanup();

            directionTraceTarget = null;

            GameObject.Destroy(gameObject);
        }

        #region State Machine Methods

        /// <summary>
        /// Entering Idle clears the walk destination marker and plays the standing idle.
        /// </summary>
        [FSM]
        private void Idle(BeginState e)
        {
            // Input
            CellMoveDestination = PointI.MinusOne;

            // Animation
            animation.PlayIdle(CharacterAnimation.IdleAnimType.Standing);
        }

        [FSM]
        private void PlayCutscene(BeginState e)
        {
            // Animation
            animation.PlayIdle(CharacterAnimation.IdleAnimType.Talking);
        }

        /// <summary>
        /// Leaving a cutscene stops any walk, animation and speech it started and drops the facing
        /// target, so the next state begins with a still character.
        /// </summary>
        [FSM]
        private void PlayCutscene(EndState e)
        {
            Smart.Cleanup(ref walkChore);
            Smart.Cleanup(ref playAnimChore);

            if (speech.IsOnSpeech())
                speech.StopSpeech();

            directionTraceTarget = null;
        }

        /// <summary>
        /// Handled only while in PlayCutscene, and messages for other characters are ignored.
        /// Cancelling a move, animation or speech all reset to the talking idle; other action types
        /// fall through the switch without effect.
        /// </summary>
        [FSM] [Handler]
        private void PlayCutscene(TownCutscene.CharacterActionCanceled msg)
        {
            if (msg.CharacterId != CharacterId)
                return;

            switch (msg.ActionType)
            {
            case TownCutsceneAction.ActionType.Move:
            case TownCutsceneAction.ActionType.Animation:
            case TownCutsceneAction.ActionType.Speech:
                Smart.Cleanup(ref walkChore);
                Smart.Cleanup(ref playAnimChore);

                if (speech.IsOnSpeech())
                    speech.StopSpeech();

                animation.PlayIdle(CharacterAnimation.IdleAnimType.Talking);
                break;
            }
        }

        /// <summary>
        /// A finished animation while in Animate returns the character to Idle; Animate(AnimType)
        /// is what enters this state.
        /// </summary>
        [FSM] [Handler]
        private void Animate(CharacterAnimation.AnimationCompleted msg)
        {
            fsm.SwitchTo(State.Idle);
        }

        /// <summary>
        /// Pausing stops speech and the animation but does not clean up the walk or animation
        /// chores.
        /// </summary>
        [FSM]
        private void Pause(BeginState e)
        {
            if (speech.IsOnSpeech())
                speech.StopSpeech();

            animation.Stop();
        }

        [FSM]
        private void TownInteraction(BeginState e)
        {
            // 타운 하우스 상호작용시 등장하는 캐릭터들의 Animation
            animation.PlayIdle(CharacterAnimation.IdleAnimType.Talking);
        }

        /// <summary>
        /// Same teardown as leaving a cutscene.
        /// </summary>
        [FSM]
        private void TownInteraction(EndState e)
        {
            Smart.Cleanup(ref walkChore);
            Smart.Cleanup(ref playAnimChore);

            if (speech.IsOnSpeech()) 
                speech.StopSpeech();

            directionTraceTarget = null;
        }
        #endregion // State Machine Methods

        #region Getters
        public GameObject GetGameObject() { return gameObject; }

        /// <summary>
        /// Picks the name column for the current language, then falls back to the English name,
        /// then to the raw id when both are empty. An unknown id logs a warning and returns an
        /// empty string, and a language code outside the seven listed throws.
        /// </summary>
        public string GetCharacterName()
        {
            if (!GameDB.CharacterTable.IdMap.ContainsKey(CharacterId))
            {
                Debug.LogWarning("Character DB에 존재하지 않는 캐릭터입니다. " + CharacterId);
                return string.Empty;
            }

            CharacterRow data = GameDB.CharacterTable.IdMap[CharacterId];
            string name;

            switch (I18N.Code)
            {
                case LangCode.KO: name = data.Name; break;
                case LangCode.EN: name = data.Name_EN; break;
                case LangCode.ZH_CN: name = data.Name_ZH_CN; break;
                case LangCode.ZH_TW: name = data.Name_ZH_TW; break;
                case LangCode.DE: name = data.Name_DE; break;
                case LangCode.FR: name = data.Name_FR; break;
                case LangCode.ES: name = data.Name_ES; break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            if (!string.IsNullOrEmpty(name))
                return name;

            if (!string.IsNullOrEmpty(data.Name_EN))
                return data.Name_EN;

            return data.Id;
        }
        #endregion // Getters

        #region Composite Spine Methods

        /// <summary>
        /// 캐릭터 의상 교체하기
        /// </summary>
        public bool SetCostume(CostumeItem costumeItem)
        {
            // Apply runs only when SetCostume reports true.
            bool flag = composite.SetCostume(costumeItem);
            if (flag)
                composite.Apply();
            return flag;
        }

        /// <summary>
        /// 캐릭터 착용중인 의상 갱신하기
        /// </summary>
        public void UpdateCharacterParts()
        {
            wardrobeModule.UpdateCharacterParts(CharacterId, composite);
        }
        #endregion // Composite Spine Methods

        #region Input Methods

        /// <summary>
        /// recurrentable is handed to the FSM unchanged; what happens when switching to the current
        /// state is decided there.
        /// </summary>
        public void ChangeState(State nextState, bool recurrentable = false)
        {
            fsm.SwitchTo(nextState, recurrentable);
        }

        public IEnumerator PlayMove(PointI destination, bool noAnim = false)
        {
            // An integer cell is shifted by half a cell on each axis before the fractional
            // overload runs, so cell (3,4) is walked to as (3.5,4.5).
            var destinationCenter = PointF.FromBaseOffset(destination, Vector2.one / 2f);
            yield return PlayMove(destinationCenter, noAnim);
        }

        public IEnumerator PlayMove(PointF destination, bool noAnim = false)
        {
            // Any running animation and earlier walk are stopped first, so a move always takes
            // over; the caller then waits on the new walk chore.
            Smart.Cleanup(ref playAnimChore);
            Smart.Cleanup(ref walkChore);
            walkChore = Chore.Execute(MoveTo(destination, noAnim));
            yield return WaitFor.Chore(walkChore);
        }

        public IEnumerator PlayAnimation(CharacterAnimation.AnimType animType, bool skipWhenForegroundClicked, int repeat = 1)
        {
            // An animation request made during a walk is dropped, not queued, and the enumerator
            // just ends.
            if (walkChore != null && walkChore.IsExecuting)
                yield break;

            Smart.Cleanup(ref playAnimChore);
            playAnimChore = Chore.Execute(PlayAnimationImpl(animType, skipWhenForegroundClicked, repeat));
            yield return WaitFor.Chore(playAnimChore);
        }

        public IEnumerator PlaySpeech(CharacterSpeech.SpeechType speechType, CharacterSpeech.BubbleType bubbleType, string content)
        {
            yield return speech.PlaySpeech(speechType, bubbleType, content);
        }

        #endregion // Input Methods

        #region Position Methods

        public void SetPosition(PointI position)
        {
            // After moving the transform, the grid entry and sorting order are refreshed.
            gameObject.transform.localPosition = gridMap.TransCellCenterToWorldCoord(position);

            UpdateCellPosition();
        }

        public void SetPosition(PointF position)
        {
            gameObject.transform.localPosition = gridMap.TransCellToWorldCoord(position);

            UpdateCellPosition();
        }

        /// <summary>
        /// Returns MinusOne without moving when the grid gives no free cell.
        /// </summary>
        public PointI SetRandomMovablePosition()
        {
            var position = gridMap.GetRandomMovablePosition();
            if (position == PointI.MinusOne)
                return PointI.MinusOne;

            SetPosition(position);

            return position;
        }

        /// <summary>
        /// Reads the configured world position for this character in the current town and converts
        /// it to cell coordinates; it expects the town's list to hold an entry whose Name equals
        /// CharacterId.
        /// </summary>
        public PointF GetDefaultPosition()
        {
            TownWorld currentTownWorld = townModule.GetCurrentTownWorld();
            TownCharacter characterInTown = currentTownWorld.CharacterList.Find(x => x.Name == CharacterId);
            return gridMap.TransWorldToCellCoord(characterInTown.Position);
        }

        /// <summary>
        /// A main character found at the target is displaced and re-placed by its own call, which
        /// can chain through several main characters. Any other occupant makes this character go to
        /// a random free cell instead.
        /// </summary>
        public void TrySetDefaultPosition()
        {
            // 캐릭터의 지정된 좌표
            PointF defaultPosition = GetDefaultPosition();

            // 캐릭터가 위치할 셀 좌표
            PointI targetCell = new PointI(defaultPosition);

            // 현재 캐릭터의 배치 좌표와 지정된 좌표가 같다면 리턴
            if (this.Position.Approximately(defaultPosition))
                return;

            // 지정좌표에 다른 캐릭터가 있는지 확인 후, 없다면 배치하고 리턴
            var characterView = viewModule.FindCharacterByCellPosition(targetCell);
            // A cell occupied by this same character counts as free.
            if (characterView == null || characterView.CharacterId == CharacterId)
            {
                SetPosition(defaultPosition);
                return;
            }

            // 지정좌표에 주요 캐릭터가 있다면, 이동하고 충돌된 캐릭터의 TrySetDefaultPosition 실행
            // Note. 상호작용 없을 시 주요 캐릭터끼리는 항상 지정 좌표에 위치하는 규칙이 있습니다.
            if (CharacterViewModule.MAIN_CHARACTER_LIST.Contains(characterView.CharacterId))
            {
                SetPosition(defaultPosition);
                characterView.TrySetDefaultPosition();
                return;
            }

            // 다른 타운하우스에서 리프레시 시에도, 다른 캐릭터들의 TrySetDefaultPosition 실행 자체는 되어버리고
            // 거기서, 새로 배치될 캐릭터의 위치를 or 문 등으로 검사하지 못하니
            // 알아서 충돌나지 않도록 랜덤으로 돌려버립니다.
            var position = SetRandomMovablePosition();
            if (position == PointI.MinusOne)
                Debug.LogWarning("중복된 위치를 피해 이동할 수 있는 랜덤한 좌표가 없습니다.");
        }

        #endregion // Position Methods

        #region Character View

        /// <summary>
        /// A fixed facing stops target tracing, which Update would otherwise overwrite on the next
        /// frame.
        /// </summary>
        public void SetDirection(MoveDirection direction)
        {
            directionTraceTarget = null;

            SetCharacterDirection(direction);
        }

        /// <summary>
        /// Only records the target; the turn itself happens each frame in TraceTargetDirection.
        /// </summary>
        public void SetDirection(Character targetCharacter)
        {
            directionTraceTarget = targetCharacter;
        }

        /// <summary>
        /// Projects the named bone's world position to screen pixels through the 2D camera.
        /// </summary>
        public Vector2 CalcScreenPoint(string parts)
        {
            return camera2D.WorldToScreenPoint(composite.GetBonePosition(parts));
        }

        public void SetSortingOrder(int order)
        {
            composite.SortingOrder = order;
        }

        public int GetSortingOrder()
        {
            return composite.SortingOrder;
        }

        #endregion // Character View

        #region Interface Methods

        public bool CheckRectContainsPoint(Vector3 point)
        {
            // 이미 깊이(레벨) 연산 이후의 좌표들로 비교를 하므로 차원이 하나 높아진 Contains 메서드를 사용 못함.
            return GetBounds().Contains((Vector2)point);
        }

        /// <summary>
        /// Tests this character's bounds corners, x and y only, against the given bounds. All four
        /// corners must lie inside, or any one when allowOnePoint is true. A character half inside
        /// returns false normally and true with allowOnePoint.
        /// </summary>
        public bool CheckBoundsContainsRect(Bounds bounds, bool allowOnePoint = false)
        {
            Bounds other = GetBounds();

            List<Vector2> points = new List<Vector2>()
            {
                new Vector2(other.min.x, other.min.y),
                new Vector2(other.min.x, other.max.y),
                new Vector2(other.max.x, other.min.y),
                new Vector2(other.max.x, other.max.y),
            };

            bool result = true;
            foreach (Vector2 point in points)
            {
                if (bounds.Contains(point))
                {
                    if (allowOnePoint == true)
                        return true;
                }
                else
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Ignored during a cutscene, where PlayAnimation is used instead. Otherwise the FSM
        /// switches to Animate before the clip starts, so the completion message reaches the
        /// Animate handler.
        /// </summary>
        public void Animate(CharacterAnimation.AnimType anim)
        {
            if (fsm.CurrentState == State.PlayCutscene)
                return;

            fsm.SwitchTo(State.Animate);

            animation.Play(anim);
        }

        public Bounds GetBounds()
        {
            return composite.GetBounds();
        }

        public void UpdateCellPosition()
        {
            // Registered as a one-cell object; AncillaryOrder is 10000 plus the sibling index, so
            // sibling 3 gives 10003.
            var info = new GridMap.TownObjectInfo
            {
                Type = GridMap.TownObjectType.Character,
                Name = CharacterId,
                GameObject = gameObject,
                MinCell = CellPosition,
                MaxCell = CellPosition,
                AncillaryOrder = 10000 + gameObject.transform.GetSiblingIndex()
            };
            GridMap.AddOrChangeCharacterGridInfo(info);

            // Sorting for the whole 2D root is recomputed after each registration.
            GridMap.UpdateSortingOrder(root, true);
        }

        /// <summary>
        /// 소녀(t01) 여부
        /// </summary>
        public bool IsHumanType()
        {
            return composite.IsHumanType();
        }

        /// <summary>
        /// 캐릭터 체형
        /// </summary>
        public BodyType GetBodyType()
        {
            return composite.GetBodyType();
        }

        public SpineCharacter GetSpineCharacter()
        {
            return composite.GetSpineCharacter();
        }
        #endregion // Interface Methods


        #region Private Methods

        /// <summary>
        /// 목적지가 될 수 있는 좌표들을 추려낸 다음 목적지까지 길찾기를 수행하고 이동 및 애니메이션 설정
        /// </summary>
        private IEnumerator MoveTo(PointF destination, bool noAnim = false)
        {
            // noAnim places the character at the destination at once, leaving the move destination
            // fields, animation and facing unchanged.
            if (noAnim)
            {
                gameObject.transform.localPosition = gridMap.TransCellToWorldCoord(destination);
                UpdateCellPosition();
                yield break;
            }
            
            MoveDestination = destination;
            CellMoveDestination = new PointI(destination);
            // Each path point is walked by one Move, with its facing chosen from the current
            // position to that point.
            List<PointF> path = gridMap.CalcMovePath(this, destination);

            foreach (var next in path)
                yield return Move(DecideCharacterDirection(next), next);

            // 원래의 캐릭터 방향으로 복구
            MoveDestination = new PointF(-1f, -1f);
            CellMoveDestination = PointI.MinusOne;
            // The idle after a walk matches the state: talking in a cutscene or interaction,
            // standing otherwise.
            animation.PlayIdle(
                fsm.CurrentState == State.PlayCutscene || fsm.CurrentState == State.TownInteraction ? 
                    CharacterAnimation.IdleAnimType.Talking : CharacterAnimation.IdleAnimType.Standing
                );

            // Re-applies the current flip, so the final facing is left or right as set by the last
            // step.
            InitializeCharacterDirection();
        }

        /// <summary>
        /// 한 칸씩 이동하며 애니메이션 설정 및 Grid Map 정보 갱신
        /// </summary>
        private IEnumerator Move(MoveDirection direction, PointF destination)
        {
            // Remembers the starting cell so the grid is updated only when the lerp crosses into
            // another cell, not every frame.
            var originalCellPosition = CellPosition;

            // 캐릭터 방향 설정
            SetCharacterDirection(direction);

            // 걷기 애니메이션 실행
            animation.Play(CharacterAnimation.AnimType.Walk, true);

            // 이동 전 캐릭터의 위치
            Vector3 startPosition = gameObject.transform.position;

            // 이동할 곳의 위치
            Vector3 endPosition = gridMap.TransCellToWorldCoord(destination);

            // 캐릭터 이동
            float startTime = Time.time;
            float elapsedTime = 0f;

            // Duration follows world distance, so diagonal and straight steps move at the same
            // speed per unit; a zero-length step skips the loop entirely.
            float duration = CalcWalkDuration((endPosition - startPosition).magnitude);

            // Elapsed time is refreshed before lerping, so on the last pass t clamps to 1 and the
            // character lands exactly on endPosition before the loop exits.
            while (elapsedTime < duration)
            {
                // 한 칸 벗어난 지점에 도착하면 Grid Map 정보 갱신
                elapsedTime = Time.time - startTime;
                float t = Easing.Linear(Mathf.Clamp01(elapsedTime / duration));
                gameObject.transform.position = Vector3.LerpUnclamped(startPosition, endPosition, t);

                if (originalCellPosition != CellPosition)
                {
                    UpdateCellPosition();
                    originalCellPosition = CellPosition;
                }

                yield return WaitFor.Update();
            }
        }

        /// <summary>
        /// A distance of two cell units takes 2 × 0.65 = 1.3 seconds.
        /// </summary>
        private float CalcWalkDuration(float distance)
        {
            return (distance / gridMap.CalcCellUnitDistance()) * WALK_CELL_DURATION;
        }

        private IEnumerator PlayAnimationImpl(CharacterAnimation.AnimType animType, bool skipWhenForegroundClicked, int repeat)
        {
            // A repeat of 0 loops the clip. Without skipWhenForegroundClicked the chore ends at
            // once, leaving the loop playing, and the idle below is never reached.
            if (repeat == 0) // 무한 반복 재생
            {
                animation.Play(animType, true);

                if (skipWhenForegroundClicked == true)
                {
                    yield return WaitFor.Message<TownCutscene.ForegroundClicked>();
                }
                else
                {
                    yield break;
                }
            }
            else
            {
                // Each pass waits for the clip to complete or, when allowed, for a foreground
                // click, and a click ends all remaining repeats. With repeat 3 and a click during
                // the second clip, the third never plays; a negative repeat goes straight to idle.
                for (int i = 0; i < repeat; ++i)
                {
                    animation.Play(animType);

                    ChoreSignalMessages msg = WaitFor.Messages();
                    msg.Kind<CharacterAnimation.AnimationCompleted>(animation);

                    if (skipWhenForegroundClicked == true)
                        msg.Kind<TownCutscene.ForegroundClicked>();
                    
                    yield return msg;

                    if (msg.Message is TownCutscene.ForegroundClicked)
                        break;
                }
            }

            animation.PlayIdle(
                fsm.CurrentState == State.PlayCutscene || fsm.CurrentState == State.TownInteraction ?
                    CharacterAnimation.IdleAnimType.Talking : CharacterAnimation.IdleAnimType.Standing
                );
        }

        /// <summary>
        /// Only the horizontal half matters: left-facing directions flip the sprite, right-facing
        /// ones unflip it.
        /// </summary>
        private void SetCharacterDirection(MoveDirection moveDirection)
        {
            switch (moveDirection)
            {
            case MoveDirection.LeftDown:
            case MoveDirection.LeftUp:
                composite.FlipX = true;
                break;
            case MoveDirection.RightDown:
            case MoveDirection.RightUp:
                composite.FlipX = false;
                break;
            }
        }

        /// <summary>
        /// Maps the offset from the current position to one of four directions. A zero offset gives
        /// LeftDown. Equal x and y give LeftDown when negative and LeftUp otherwise. Equal
        /// magnitudes with opposite signs give LeftDown or RightDown by the sign of x. Otherwise
        /// the larger axis decides: mostly-x steps go LeftDown or RightUp by the sign of x, and
        /// mostly-y steps go RightDown or LeftUp by the sign of y. For example (2,-0.5) has
        /// gradient -0.25 and gives RightUp.
        /// </summary>
        private MoveDirection DecideCharacterDirection(PointF destination)
        {
            PointF dir = new PointF(destination.x - Position.x, destination.y - Position.y);

            // 입력값에 따른 연산 조건
            if (dir.Approximately(PointF.Zero)) // 똑같다면?
                return MoveDirection.LeftDown;
            if (Mathf.Approximately(dir.x, dir.y)) // 직선으로 대각선만 이동하였다면?
            {
                if (dir.x < 0)
                    return  MoveDirection.LeftDown;

                return MoveDirection.LeftUp;
            }
            if (Mathf.Approximately(Mathf.Abs(dir.x), Mathf.Abs(dir.y))) // 직선으로 좌 하, 우 상으로만 이동하였다면?
            {
                if (dir.x < 0)
                    return MoveDirection.LeftDown;

                return MoveDirection.RightDown;
            }
            if (Mathf.Approximately(dir.x, 0)) // x 가 0으로 수렴한다면?
            {
                return dir.y < 0 ? MoveDirection.RightDown : MoveDirection.LeftUp;
            }
            if (Mathf.Approximately(dir.y, 0)) // y 가 0으로 수렴한다면?
            {
                return dir.x < 0 ? MoveDirection.LeftDown : MoveDirection.RightUp;
            }
            // 방향을 위에서 변환하지 못했다면, 완벽한 대각선은 아님.
            var gradient = dir.y / dir.x; // 기울기 m 을 구하고
            if(-1f < gradient && gradient < 1f) // 기울기가 -1~1 범위 안에 존재한다면
                return dir.x < 0 ? MoveDirection.LeftDown : MoveDirection.RightUp; // y/x 결과로 비교.

            // 기울기도 번위 밖에 존재한다면
            return dir.y < 0 ? MoveDirection.RightDown : MoveDirection.LeftUp;
        }

        /// <summary>
        /// Collapses the facing to LeftDown or RightDown according to the current flip.
        /// </summary>
        private void InitializeCharacterDirection()
        {
            SetCharacterDirection(composite.FlipX ? MoveDirection.LeftDown : MoveDirection.RightDown);
        }

        /// <summary>
        /// Faces the target along the dominant axis, with ties going to x; a target at offset
        /// (-1,3) is steeper, and positive y gives LeftUp. A target whose gameObject field is null
        /// is skipped but stays set.
        /// </summary>
        private void TraceTargetDirection()
        {
            if (directionTraceTarget == null)
                return;

            if (directionTraceTarget.gameObject == null)
                return;

            var targetPosition = directionTraceTarget.Position;
            var diff = targetPosition - this.Position; // diff>0 상대편이 눈에 보이는 쪽에 존재(왼쪽:오른쪽,위쪽:아래쪽)

            // 캐릭터가 y방향은 정면과 정수여야 함
            MoveDirection moveDir;
            if (Mathf.Abs(diff.y) <= Mathf.Abs(diff.x))
            {
                moveDir = diff.x <= 0f ? MoveDirection.LeftDown : MoveDirection.RightUp;
            }
            else
            {
                moveDir = diff.y <= 0f ? MoveDirection.RightDown : MoveDirection.LeftUp;
            }
            SetCharacterDirection(moveDir);
        }
        #endregion // Private Methods
    }
}
