/*
 * Turns pointer events on the stage's screen panel into Tap, Swipe, DoubleTap, Canceled and
 * Clicked messages for the match grid. Each press is mapped to a cell through the 2D camera, and
 * then handled in one of two ways. A drag past Model.StageOptions.SwipeDistance becomes a swipe. A
 * press-and-release becomes either a tap or, when it follows a release on an adjacent cell, a
 * swipe between the two cells. The press handler and the drag and release handlers share the
 * down/tapped/last-cell flags, and Reset returns them to a state where no chained move is
 * possible. Tutorial messages fill a restriction state that every Dispatch method checks before
 * sending to Receiver.
 */
namespace MT
{
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using Melvezo;

    /// <summary>
    /// Registration creates the long-press chore and calls Reset, so the first press never pairs
    /// with an earlier cell.
    /// </summary>
    public class StageInputModule : Melvezo.Module
    {
        [Melvezo.SceneObject("UIRoot/ScreenCanvas")]
        private RectTransform canvasTr = null;
        [Melvezo.SceneObject("2DRoot/Camera")]
        private Camera camera = null;
        [Melvezo.PrefabPool("Stage/Focus", "2DRoot")]
        private Transform focusTr = null;
        /// <summary>
        /// Grid is used for ActiveCells (cells that accept input) and GetTile (the tile on a cell,
        /// or null).
        /// </summary>
        [Melvezo.Injection]
        protected Grid Grid = null;

        /// <summary>
        /// The setter dispatches StateChanged only on a real change; the StateChanged handler below
        /// then calls Reset when input becomes disabled.
        /// </summary>
        public static bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value)
                    return;

                isEnabled = value;

                stateChangedMsg.Dispatch();
            }
        }

        private static bool isEnabled;

        /// <summary>
        /// Message objects are reused for every dispatch; their fields are overwritten just before
        /// each send.
        /// </summary>
        private Swipe swipeMsg = new Swipe();
        private Tap tapMsg = new Tap();
        private DoubleTap doubleTapMsg = new DoubleTap();
        private Canceled canceledMsg = new Canceled();
        private Clicked clickedMsg = new Clicked();

        /// <summary>
        /// The fractional cell position of the last press that was accepted, used as the origin for
        /// drag vectors.
        /// </summary>
        private Vector2 downCellPos = Vector2.zero;
        /// <summary>
        /// The cell of the last accepted press; the next press measures its taxi distance from
        /// here.
        /// </summary>
        private PointI downCell;
        /// <summary>
        /// The cell of the previous completed press, which a following press on an adjacent cell
        /// can swap with.
        /// </summary>
        private PointI lastDownCell;
        /// <summary>
        /// The candidate cell for a deferred tap; it is sent only on release over the same cell or
        /// when a drag passes the swipe distance.
        /// </summary>
        private PointI tappedCell;
        /// <summary>
        /// While false, the next press on or next to lastDownCell is read as a tap-to-swap
        /// follow-up; Reset, a long press or a second finger set it true to stop that chaining.
        /// </summary>
        private bool isLastDownCellUsed = false;
        private bool isDragged = false;
        private bool isRightButton = false;
        private bool isDowned = false;
        private bool isTapped = false;
        private int lastPointerId;

        [Melvezo.Managed]
        private Melvezo.Chore longPressChore = null;

        private List<PointI> notRestrictedCells = new List<PointI>();
        private bool isTutorialWaitForStable = false;
        private bool isTutorialDelay = false;
        private bool isRestrictControl = false;
        private bool isSwapProhibited = false;
        private bool isBurstProhibited = false;

        /// <summary>
        /// Tap, Swipe and DoubleTap are sent to this object through DispatchTo; Clicked and
        /// Canceled use plain Dispatch.
        /// </summary>
        public static object Receiver { get; set; } = null;

        public override void OnRegistered()
        {
            canvasTr.SetActive(true);

            // 매니저 등록되어 있는 상태에서는 롱프레스 체크 Chore 객체 만들어 둔다.
            longPressChore = Melvezo.Chore.Create(LongPressChore);

            Reset();
        }

        /// <summary>
        /// Clears tutorial control restrictions and hides the input canvas; the tutorial wait and
        /// delay flags keep their values.
        /// </summary>
        public override void OnUnregistering()
        {
            isRestrictControl = false;
            notRestrictedCells.Clear();
            isSwapProhibited = false;
            isBurstProhibited = false;

            canvasTr.SetActive(false);
        }

        [Melvezo.Handler("ScreenCanvas/ScreenPanel")]
        private void Handler_ScreenPanel(Melvezo.InputAssistant.PointerDown msg)
        {
            // 무조건 전송
            clickedMsg.Dispatch();

            if (IsEnabled == false)
                return;

            // The screen position becomes a fractional cell position, and rounding gives the cell
            // that was hit.
            var fp = Coordinates.ScreenToCellPos(msg.Data.position, camera);
            PointI hitCell = Coordinates.RoundToCell(fp);

            // 제어 제한 상태 또는 튜토리얼 연출 중
            if ((isRestrictControl == true && notRestrictedCells.Contains(hitCell) == false) ||
                isTutorialWaitForStable == true || isTutorialDelay == true)
                return;

            // 마지막 입력한 손가락을 뗐는지 판단
            if (isDowned == true && lastPointerId != msg.Data.pointerId)
                isLastDownCellUsed = true;   // 다른 손가락으로 움직이면서 누르는 경우 무효처리

            // 손가락 입력을 처음하면
            if (isDowned == false || lastPointerId != msg.Data.pointerId)
            {
                // 입력 관련 기본처리
                isDowned = true;
                isDragged = false;

                // 마지막 손가락 식별 ID 등록
                lastPointerId = msg.Data.pointerId;
            }

            // 허용되지 않은 영역을 누르는 경우
            if(Grid.ActiveCells.Contains(hitCell) == false)
            {
                // 스와이프 처리 무효화
                Reset();

                canceledMsg.TargetCell = hitCell;
                canceledMsg.Dispatch();

                return;
            }

            // 이미 스와이프 무효화되어 탭핑 처리가 가능하도록 처리된 상황이라면
            int cellDistance = downCell.TaxiDistance(hitCell);
            var hitTile = Grid.GetTile(hitCell);

            // The press becomes a deferred tap in two cases: an empty cell more than one step away
            // while chaining is still allowed, or a tile that cannot be swapped. downCell and
            // downCellPos are left unchanged in both cases.
            if ((hitTile == null && cellDistance > 1 && isLastDownCellUsed == false) ||
                (hitTile != null && hitTile.IsSwapable() == false))
            {
                // 누른 곳을 기준으로 타일에 따라 탭핑 보내지는지 여부 결과를 결정한다.
                this.tappedCell = hitCell;
                this.isTapped = true;
                return;
            }

            downCellPos = fp;
            downCell = hitCell;

            // A fresh selection shows the focus marker at once. A press next to the previous cell,
            // or on the same cell, starts the long-press timer instead, which keeps open a
            // follow-up swap on release.
            if (hitTile != null)
            {
                if ((isLastDownCellUsed == true) || (cellDistance > 1))
                {
                    focusTr.SetActive(true);
                    focusTr.SetLocalPositionXY(Coordinates.CellToWorld(hitCell));
                }
                else
                {
                    longPressChore.Execute();
                }
            }
        }

        [Melvezo.Handler("ScreenCanvas/ScreenPanel")]
        private void Handler_ScreenPanel(Melvezo.DragAssistant.Dragged msg)
        {
            if (IsEnabled == false)
                return;

            // Drags from fingers other than the one that pressed, or after Reset, are ignored.
            if (isDowned == false || lastPointerId != msg.Data.pointerId)
                return;

            var fp = Coordinates.ScreenToCellPos(msg.Data.position, camera);

            // Drag vector in cell units from the last accepted press position.
            var vector = fp - this.downCellPos;

            // 타일 누르고 이미 스와이프 무시되어 탭핑 처리가 가능한 상황
            if (isTapped == true)
            {
                // 스와이프 판정 거리 넘는 경우
                if(Model.StageOptions.SwipeDistance < Dest.Math.Vector2ex.Length(vector))
                {
                    // 이전 선택 지점에 탭핑 처리
                    DispatchTap(this.tappedCell);

                    // 이후 처리는 무시하고 종료한다.
                    Reset();
                }

                return;
            }

            // 드래그 위치와 누른 위치차이로 스와이프 판단
            isRightButton = (msg.Data.button == PointerEventData.InputButton.Right);

            // The x axis is checked before y, so a diagonal drag favours horizontal. For example,
            // with SwipeDistance 0.5, (0.6, 0.9) gives Right and (0.3, -0.7) gives Top;
            // DispatchSwipe then calls Reset, so later drags of this press are ignored.
            if (vector.x < -Model.StageOptions.SwipeDistance)
            {
                DispatchSwipe(downCell, PointI.Left);
            }
            else if (vector.x > Model.StageOptions.SwipeDistance)
            {
                DispatchSwipe(downCell, PointI.Right);
            }
            else if (vector.y < -Model.StageOptions.SwipeDistance)
            {
                DispatchSwipe(downCell, PointI.Top);
            }
            else if (vector.y > Model.StageOptions.SwipeDistance)
            {
                DispatchSwipe(downCell, PointI.Bottom);
            }
        }

        [Melvezo.Handler("ScreenCanvas/ScreenPanel")]
        private void Handler_ScreenPanel(Melvezo.InputAssistant.PointerUp msg)
        {
            if (IsEnabled == false)
                return;

            if (isDowned == false || lastPointerId != msg.Data.pointerId)
                return;

            // 터치 누른 후에 터치 UP 발생한 경우.
            if (isTapped == true)
            {
                var fp = Coordinates.ScreenToCellPos(msg.Data.position, camera);
                PointI releaseCell = Coordinates.RoundToCell(fp);

                if(tappedCell == releaseCell)
                {
                    DispatchTap(releaseCell);
                }

                // 탭핑 처리되어야 하는 상황이라면 이후 처리 무시한다.
                Reset();
                return;
            }


            // 관통해서 터치된 연속된 경우가 아니며
            if (isLastDownCellUsed == false)
            {
                if(lastDownCell == downCell)
                {
                    // 폭탄 타일 위치인지 확인
                    Tile tile = Grid.GetTile(downCell);
                    if(tile is BombTile)
                    {
                        DispatchDoubleTap(downCell);
                        Reset();
                    }
                    else
                    {
                        // 최초 터지는 조각인 경우 터치 처리
                        DispatchTap(downCell);
                    }
                    return;
                }
                else if(lastDownCell == downCell.NextLeft)
                {
                    // lastDownCell lies at downCell.NextLeft, so it moves Right into downCell; the
                    // three branches below mirror this for the other sides.
                    DispatchSwipe(lastDownCell, PointI.Right);
                    return;
                }
                else if (lastDownCell == downCell.NextRight)
                {
                    DispatchSwipe(lastDownCell, PointI.Left);
                    return;
                }
                else if (lastDownCell == downCell.NextTop)
                {
                    DispatchSwipe(lastDownCell, PointI.Bottom);
                    return;
                }
                else if (lastDownCell == downCell.NextBottom)
                {
                    DispatchSwipe(lastDownCell, PointI.Top);
                    return;
                }
            }


            // 마지막 스와이프 판단이 안되면
            // 최초 터치한 위치에 탭핑처리한다.
            if (isDragged == false)
            {
                DispatchTap(downCell);
            }

            // 입력 비활성화
            if (isDowned)
            {
                // Storing the cell lets the next press pair with it.
                lastDownCell = downCell;

                // 입력 가능한 셀이 터졌다면 연속으로 스와이프 허용 차단
                Tile tile = Grid.GetTile(downCell);
                // If the pressed cell no longer holds a tile, chaining from it is blocked.
                isLastDownCellUsed = (tile == null);

                isDowned = false;
            }

            longPressChore.Reset();
        }

        [Melvezo.Handler]
        private void Handler(Match.Setuped msg)
        {
            // A match that involves the currently pressed cell cancels the press in progress.
            if (msg.Match.Cells.Contains(downCell))
            {
                Reset();
            }
        }

        [Melvezo.Handler]
        private void Handler(Bomb.Spawned msg)
        {
            if (msg.Bomb.Cell == downCell)
            {
                Reset();
            }
        }

        [Melvezo.Handler]
        private void Handler(ItemButton.Activated msg)
        {
            Reset();
        }

        [Melvezo.Handler]
        private void Handler(ItemButton.Deactivaed msg)
        {
            Reset();
        }

        [Melvezo.Handler]
        private void Handler(StageTutorial.RestrictControlBegin msg)
        {
            isRestrictControl = true;
            // Cells are appended, so several Begin messages accumulate until an End message clears
            // the list.
            notRestrictedCells.AddRange(msg.ControlCells);
            isSwapProhibited = msg.ProhibitSwap;
            isBurstProhibited = msg.ProhibitBurst;
        }

        [Melvezo.Handler]
        private void Handler(StageTutorial.RestrictControlEnd msg)
        {
            isRestrictControl = false;
            notRestrictedCells.Clear();
            isSwapProhibited = false;
            isBurstProhibited = false;
        }

        [Melvezo.Handler]
        private void Handler(StageTutorial.TutorialWaitForStableBegin msg)
        {
            isTutorialWaitForStable = true;
        }

        [Melvezo.Handler]
        private void Handler(StageTutorial.TutorialWaitForStableEnd msg)
        {
            isTutorialWaitForStable = false;
        }

        [Melvezo.Handler]
        private void Handler(StageTutorial.TutorialDelayBegin msg)
        {
            isTutorialDelay = true;
        }

        [Melvezo.Handler]
        private void Handler(StageTutorial.TutorialDelayEnd msg)
        {
            isTutorialDelay = false;
        }

        [Melvezo.Handler]
        private void Handler(StageInputModule.StateChanged msg)
        {
            if (IsEnabled == false)
                Reset();
        }

        [Melvezo.Handler]
        private void Handler(Stage.ClearReserved msg)
        {
            // Disabling through the property dispatches StateChanged, whose handler clears the
            // press.
            IsEnabled = false;
        }

        /// <summary>
        /// Runs while a finger is held near the previous cell. After LongPressInterval it gives up
        /// the chained swap and moves the focus marker to the held cell; Reset and release stop it
        /// before then.
        /// </summary>
        private System.Collections.IEnumerator LongPressChore()
        {
            yield return Melvezo.WaitFor.Seconds(Model.StageOptions.LongPressInterval);

            // 스와이프 무시하고 누를 수 있도록 예외 처리
            isLastDownCellUsed = true;
            focusTr.SetLocalPositionXY(Coordinates.CellToWorld(downCell));
        }

        /// <summary>
        /// Clears the press, blocks chaining from the last cell, hides the focus marker and stops
        /// the long-press timer.
        /// </summary>
        public void Reset()
        {
            isDowned = false;
            isLastDownCellUsed = true;
            isTapped = false;
            focusTr.SetActive(false);

            longPressChore.Reset();
        }

        /// <summary>
        /// 탭핑 신호 전송
        /// </summary>
        private void DispatchTap(PointI targetCell)
        {
            // 터치 제한 확인
            if (IsControlRestricted() == false || notRestrictedCells.Contains(targetCell) == true)
            {
                tapMsg.TargetCell = targetCell;
                tapMsg.DispatchTo(Receiver);
            }
        }

        /// <summary>
        /// 스와이프 신호 전송
        /// </summary>
        private void DispatchSwipe(PointI from, PointI dir)
        {
            // Marks that this press produced a swipe, so the release handler will not also tap.
            this.isDragged = true;

            PointI fromPos = from;
            PointI toPos = from + dir;

            // When this flag is true the swipe is not sent. That happens when swapping is
            // prohibited, or under restriction when either end cell is outside the allowed list.
            bool dispatchable = false;

            if (isSwapProhibited == true)
            {
                dispatchable = true;
            }
            else if (IsControlRestricted() == true)
            {
                if (notRestrictedCells.Contains(fromPos) == false || notRestrictedCells.Contains(toPos) == false)
                {
                    dispatchable = true;
                }
            }

            if(dispatchable == false)
            {
                swipeMsg.TargetCell = fromPos;
                swipeMsg.OtherCell = toPos;
                swipeMsg.IsRightButton = isRightButton;
                swipeMsg.DispatchTo(Receiver);
            }
            
            // 스와이프 결과로 입력 처리를 완료한다.
            Reset();
        }

        /// <summary>
        /// 더블 탭핑 신호 전송
        /// </summary>
        private void DispatchDoubleTap(PointI targetCell)
        {
            // True means the DoubleTap is withheld. That happens when bursting is prohibited, or
            // under restriction when the target is not an allowed cell.
            bool dispatchable = false;

            if (isBurstProhibited == true)
            {
                dispatchable = true;
            }
            else if (IsControlRestricted() == true && notRestrictedCells.Contains(targetCell) == false)
            {
                dispatchable = true;
            }

            if(dispatchable == false)
            {
                doubleTapMsg.TargetCell = targetCell;
                doubleTapMsg.DispatchTo(Receiver);
            }
        }

        /// <summary>
        /// True while a tutorial restriction, wait or delay is active.
        /// </summary>
        private bool IsControlRestricted()
        {
            // 튜토리얼 연출 상태에서는 무조건 터치 입력 차단한다.
            if (isRestrictControl == true || isTutorialDelay == true || isTutorialWaitForStable == true)
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// 드래그 한 방향 처리 메시지
        /// </summary>
        public class Swipe : Melvezo.MessageBase
        {
            /// <summary>
            /// 선택한 셀 좌표
            /// </summary>
            public PointI TargetCell;
            /// <summary>
            /// 입력 방향을 가진 인접 셀 좌표
            /// </summary>
            public PointI OtherCell;
            /// <summary>
            /// Copied from the button of the last drag event.
            /// </summary>
            public bool IsRightButton;
        }
        
        /// <summary>
        /// 셀 선택 처리 메시지
        /// </summary>
        public class Tap : Melvezo.MessageBase
        {
            public PointI TargetCell;
        }

        /// <summary>
        /// 폭탄 타일 사용 처리 메시지
        /// </summary>
        public class DoubleTap : Melvezo.MessageBase
        {
            public PointI TargetCell;
        }

        /// <summary>
        /// 입력 취소 처리 메시지
        /// </summary>
        public class Canceled : Melvezo.MessageBase
        {
            public PointI TargetCell;
        }

        /// <summary>
        /// 임의로 클릭한 지점 처리 메시지
        /// </summary>
        public class Clicked : Melvezo.MessageBase
        {
        }

        private static StateChanged stateChangedMsg = new StateChanged();
        public class StateChanged : Melvezo.MessageBase
        {
        }
    }
}
