/*
 * Plays in-stage feedback: intense background music, voice messages and item-button focus calls,
 * driven by stage, objective and match messages. Each Stage.Stabled checks the unfinished
 * objectives to trigger the one-time "last one" and "few left" cues; otherwise it praises a large
 * chain. Tile destruction and completed matches add to the chain counters, which turn starts and
 * each stable check clear. Action-count changes record whether the final action was used and may
 * focus an item button once only a few actions remain. OnCleanup returns every flag and counter to
 * its start value.
 */
namespace MT
{
    using MT.Common;
    using Melvezo;

    /// <summary>
    /// 인게임 연출(주로 사운드 연출) 처리 담당 모듈
    /// </summary>
    public class StagePlayDirect : ResettableEntity 
    {
        [Injection]
        private Stage stage = null;
        [Injection]
        private StageData stageData = null;

        /// <summary>
        /// Set the first time intense music is played and cleared only by OnCleanup, so the track
        /// is started at most once per stage run.
        /// </summary>
        public bool IsPlayIntenseBGM { get; private set; }
        public const string INTENSE_BGM = "StageBgm_Intense";

        private const int ITEM_BUTTON_TWEEN_TURN_COUNT = 3;

        private bool isFewLeft = false;
        private bool isLastOne = false;
        /// <summary>
        /// Tiles whose destruction began since the last reset; compared with matchCount for the
        /// compliment voice.
        /// </summary>
        private int comboCount = 0;
        private int matchCount = 0;
        private bool isStageCleared = false;
        private bool isLastTurn = false;
        /// <summary>
        /// Remaining actions seen on the previous TweenItemButton call; -1 after cleanup, so the
        /// first call never focuses a button.
        /// </summary>
        private int lastTurnCount = -1;

        protected override bool OnSetup()
        {
            return true;
        }

        protected override void OnCleanup()
        {
            IsPlayIntenseBGM = false;

            isFewLeft = false;
            isLastOne = false;
            ResetComboCount();
            lastTurnCount = -1;

            isStageCleared = false;
            isLastTurn = false;
        }

        [Melvezo.Handler]
        private void Handler(Stage.Stabled msg)
        {
            // 진행중 목표가 하나만 남았는지 확인
            var objectives = Melvezo.EntitySystem.GetContainer<Objective>();
            var remainObjectiveCount = GetObjectiveRemainCount(objectives);

            // The one-time cues are considered only when exactly one objective is unfinished,
            // counting complete-reserved collectables as finished.
            if (remainObjectiveCount == 1)
            {
                // 타일 하나 남은 경우
                if (isLastOne == false && IsLastOne(objectives) == true)
                {
                    // 1회성 연출 플래그 설정
                    isLastOne = true;
                    isFewLeft = true;

                    // 긴장감 BGM 플레이
                    PlayIntenseBGM();

                    // 마지막 하나 남은 경우 버튼 연출 처리
                    TweenItemButton();

                    // 클리어가 아니라면 "마지막 하나 남았습니다"
                    if (IsVoiceAllowed() == true)
                    {
                        var isLastOneMsg = new LastOne();
                        isLastOneMsg.Dispatch();
                    }

                    // 마지막 하나는 연속 매칭 카운팅 정지
                    ResetComboCount();
                    return;
                }

                // 거의 다됐어요 연출은 Stage.Stabled 메시지를 기준으로 처리한다.
                int count;
                // Few left means at most 5 pieces with progress at least 0.7. For example, 4
                // pieces at 0.8 progress sends FewLeft with Count 4, while 6 pieces sends nothing.
                if (isFewLeft == false && IsFewLeft(objectives, out count) == true)
                {
                    // 1회성 연출 플래그 설정
                    isFewLeft = true;

                    // 긴장감 BGM 플레이
                    PlayIntenseBGM();
                    
                    if (IsVoiceAllowed() == true)
                    {
                        // "거의 다됐어요!"
                        var fewLeftMsg = new FewLeft();
                        fewLeftMsg.Count = count;
                        fewLeftMsg.Dispatch();
                    }

                    // 마지막 하나가 아닌 경우 매칭 횟수 카운팅 정지
                    ResetComboCount();
                    return;
                }
            }

            if(this.isLastOne == true)
            {
                // 마지막 하나 남은 경우 버튼 연출 처리
                TweenItemButton();
            }
            
            // The compliment needs at least 15 tiles destroyed and 3 matches since the last reset,
            // and voices must still be allowed.
            if (IsVoiceAllowed() == true && 
                15 <= comboCount && 
                3 <= matchCount)
            {
                var complimentMsg = new Compliment();
                complimentMsg.Count = comboCount;
                complimentMsg.Dispatch();
            }

            ResetComboCount();
        }

        [Melvezo.Handler]
        private void Handler(Stage.ActionCountChanged msg)
        {
            // The last turn is the one where the action count has reached its maximum; voices stop
            // from then on.
            isLastTurn = (msg.ActionCount == msg.MaxActionCount);

            // 남은 횟수에 따른 연출 처리
            TweenItemButton();
        }

        [Melvezo.Handler]
        private void Handler(Tile.DestroyBegined msg)
        {
            // 이펙트 개수 카운팅 시작
            ++comboCount;
        }

        [Melvezo.Handler]
        private void Handler(Match.Complete msg)
        {
            // 매칭 횟수 카운팅
            ++matchCount;
        }

        [Melvezo.Handler]
        private void Handler(TurnCounter.TurnStart msg)
        {
            // 매 턴 시작시 이펙트 계산을 초기화한다.
            ResetComboCount();
        }

        /// <summary>
        /// The stage counts as cleared once every objective is done; the flag stays set until
        /// OnCleanup.
        /// </summary>
        [Melvezo.Handler]
        private void Handler(Objective.Completed msg)
        {
            // 스테이지 클리어 판단
            if (CheckObjectivesCleared() == false)
                return;
            
            isStageCleared = true;
        }

        [Melvezo.Handler]
        private void Handler(CollectableObjective.CompleteReserved msg)
        {
            // 스테이지 클리어 판단
            if (CheckObjectivesCleared() == false)
                return;
            
            isStageCleared = true;
        }

        [Melvezo.Handler]
        private void Handler(Match.MatchBegin msg)
        {
            // 아이템 조각을 만들어 냈다면 포지티브 연출 보이스 출력
            if (msg.Match.BombType != BombType.None && stage.IsFinished == false)
            {
                // Cube bombs always get a voice and other bomb types half the time. The two names
                // are chosen 50/50, so each name has a 25% chance for a non-cube bomb.
                if (msg.Match.BombType == BombType.Cube || UnityEngine.Random.value < 0.5f)
                {
                    string voiceName = UnityEngine.Random.value < 0.5f ? "Yeah" : "Yes";
                    StageDirectorModule.PlayVoice(voiceName, 0.5f);
                }
            }
        }

        private int GetObjectiveRemainCount(Melvezo.ObjectContainer<Objective> objectives)
        {
            var count = 0;

            foreach (var obj in objectives)
            {
                if (IsCompleted(obj) == false)
                {
                    ++count;
                }
            }

            return count;
        }

        /// <summary>
        /// Uses the first unfinished objective; Stabled calls this only when exactly one remains.
        /// </summary>
        private bool IsLastOne(Melvezo.ObjectContainer<Objective> objectives)
        {
            foreach (var obj in objectives)
            {
                if (IsCompleted(obj) == false)
                    return obj.GetPieceCount() == 1;
            }

            return false;
        }

        private bool IsFewLeft(Melvezo.ObjectContainer<Objective> objectives, out int count)
        {
            foreach (var obj in objectives)
            {
                if (IsCompleted(obj) == false)
                {
                    count = obj.GetPieceCount();
                    // count receives the remaining pieces even when the few-left test fails.
                    return (obj.GetPieceCount() <= 5 && 0.7f <= obj.GetPieceProgress());
                }
            }

            count = 0;
            return false;
        }

        private void PlayIntenseBGM()
        {
            if(IsPlayIntenseBGM == false)
            {
                SoundModule.PlayBGM(INTENSE_BGM);
            }

            IsPlayIntenseBGM = true;
        }

        /// <summary>
        /// Sends a focusing call to an item button when the last piece remains and the remaining
        /// actions are 3 or fewer and have not risen since the last call. An equal count also
        /// passes, so both callers can fire the call for the same count.
        /// </summary>
        private void TweenItemButton()
        {
            // 스테이지 종료시, 남은 액션 카운팅 없는 경우는 처리하지 않는다.
            int remainActionCount = stage.MaxActionCount - stage.ActionCount;

            if (stage.IsFinished == true ||　remainActionCount == 0)
                return;

            // 마지막 타일 남은 상태에서 액션 카운팅이 하나씩 내려가는 상황에서 ITEM_BUTTON_TWEEN_TURN_COUNT 횟수만큼 액션 카운팅 남은 경우
            if (isLastOne == true && remainActionCount <= lastTurnCount && remainActionCount <= ITEM_BUTTON_TWEEN_TURN_COUNT)
            {
                // A Dye objective focuses the partner's button; the stage-number thresholds apply
                // only to the Main group. Any other objective type focuses the eraser button.
                if (GetRemainedObjectiveType() == ObjectiveType.Dye)
                {
                    StagePlayInfo stagePlayInfo = this.stageData.PlayInfo;
                    if (stagePlayInfo.Partner == PartnerCharacter.Jamie)
                    {
                        if(stagePlayInfo.Group != "Main" || 17 <= stagePlayInfo.StageNumber)
                            new ScissorsButton.FocusingCall().Dispatch();
                    }
                    else if (stagePlayInfo.Partner == PartnerCharacter.Jerome)
                    {
                        if(stagePlayInfo.Group != "Main" || 21 <= stagePlayInfo.StageNumber)
                            new HammerButton.FocusingCall().Dispatch();
                    }
                }
                else
                {
                    new EraserButton.FocusingCall().Dispatch();
                }
            }

            // Updated on every non-returning call, including calls that do not focus a button.
            this.lastTurnCount = remainActionCount;
        }

        /// <summary>
        /// Finished means completed, or, for a collectable, complete-reserved.
        /// </summary>
        private bool IsCompleted(Objective obj)
        {
            if (obj.IsCompleted == true)
                return true;

            CollectableObjective collectObj = obj as CollectableObjective;

            if (collectObj != null && collectObj.IsCompleteReserved == true)
                return true;

            return false;
        }

        private bool IsVoiceAllowed()
        {
            return (isStageCleared == false) && (isLastTurn == false);
        }

        /// <summary>
        /// Collectables are judged only by IsCompleteReserved and other objectives by IsCompleted;
        /// with no objectives the result is true.
        /// </summary>
        private bool CheckObjectivesCleared()
        {
            foreach (Objective obj in Melvezo.EntitySystem.Enumerable<Objective>())
            {
                CollectableObjective cObj = obj as CollectableObjective;

                if (cObj != null)
                {
                    if (cObj.IsCompleteReserved == false)
                        return false;
                }
                else
                {
                    if (obj.IsCompleted == false)
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the type of the first unfinished objective in enumeration order, or None when
        /// all are finished.
        /// </summary>
        private ObjectiveType GetRemainedObjectiveType()
        {
            foreach (Objective obj in Melvezo.EntitySystem.Enumerable<Objective>())
            {
                CollectableObjective cObj = obj as CollectableObjective;

                if (cObj != null)
                {
                    if (cObj.IsCompleteReserved == false)
                        return obj.Info.ObjectiveType;
                }
                else
                {
                    if (obj.IsCompleted == false)
                        return obj.Info.ObjectiveType;
                }
            }

            return ObjectiveType.None;
        }

        private void ResetComboCount()
        {
            comboCount = 0;
            matchCount = 0;
        }

        public class Compliment : MessageBase
        {
            public int Count;
        }

        public class FewLeft : MessageBase
        {
            public int Count;
        }

        public class LastOne : MessageBase
        {
        }
    }
}
