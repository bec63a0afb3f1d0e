using UnityEngine;
using Melvezo;

namespace MT.Model {
    /// <summary>
    /// Stage tuning values exposed to the developer variable panel; changes take effect wherever
    /// they are next read.
    /// </summary>
    [DevVariableGroup]
    public static class StageOptions {
        // 의뢰 다이얼로그 없이 바로 시작한다.
        public static bool NoPrepareDialog;

        // 액션 수에 관계없이 교체 가능
        public static bool FreeSwapMode;

        // 의뢰 무시, 플레이 시간이 5초로 강제 조정됨
        public static bool NoObjective;

        // 어드바이저(콤보이드) UI 디버깅
        public static bool ShowAdviserDebug;

        // 말풍선 UI 디버깅
        public static bool ShowButterflyDebug;

        // 매칭 UI 디버깅 (매칭 기즈모 그림)
        public static bool ShowMatchDebug;

        // 파편을 pooing 하지 않습니다.
        public static bool NotPoolingFragment;


        /// <summary>
        /// Coins rewarded for basic and difficult stages.
        /// </summary>
        public static int RewardCoinForBasic = 50;
        public static int RewardCoinForDifficult = 100;

        /// <summary>
        /// Times in seconds.
        /// </summary>
        public static float SummaryDisplayTime = 2.0f;
        public static float StageStartDelay = 0.5f;

        #region
        /// <summary>
        /// 스크롤 스피드
        /// </summary>
        public static float ScrollSpeed = 8f;

        /// <summary>
        /// 스크롤 진행 방향 딜레이
        /// </summary>
        public static float ScrollTurnDelay = 0.5f;

        /// <summary>
        /// 스와이프를 인식하는 거리(여기의 10분의 1)
        /// </summary>
        public static float SwipeDistance = 0.25f;

        /// <summary>
        /// 롱 프레스를 인식하는 시간. 이 값 이상으되면 Up에서 Click 처리하지 않습니다.
        /// </summary>
        public static float LongPressInterval = 0.8f;

        /// <summary>
        /// 매칭되는 조각이 있는지 알아볼 최대 탐색 시간(초)
        /// </summary>
        public static float MatchMaxWaitTime = 0.8f;
        
        /// <summary>
        /// 액션의 결과로서 매치 실행하기 전에 기다리는 시간. SwipeDistance와 다름.
        /// </summary>
        public static float MatchExecuteDelay = 0.25f;

        /// <summary>
        /// 액션의 결과로서 폭탄이 매치 실행하기 전에 기다리는 시간.
        /// </summary>
        public static float MatchExecuteDelayForBomb = 0.35f;
                
        /// <summary>
        /// 플레이어의 액션의 결과로서 매치 실행하기 전에 기다리는 시간. 자동으로 실행되는 것과 player의
        /// action에 의한 것을 구분합니다.
        /// </summary>
        public static float MatchExecuteDelayByPlayerAction = 0.05f;

        /// <summary>
        /// 플레이어의 액션의 결과로서 폭탄이 매치 실행하기 전에 기다리는 시간.
        /// </summary>
        public static float MatchExecuteDelayByPlayerActionForBomb = 0.075f;
        #endregion

        /// <summary>
        /// 조각 종류 갯수
        /// </summary>
        public static int UsableColorCount = 5;

        /// <summary>
        /// 아이템이 드랍될 때의 초기 수직 속도
        /// </summary>
        public static float InitialVeloecity = 5.0f;

        /// <summary>
        /// 아이템이 드랍될 때의 중력 가속도
        /// </summary>
        public static float GravitationalAccel = 30.0f;

        /// <summary>
        /// 아이템이 드랍될 때의 최대 속도
        /// </summary>
        public static float TerminalVelocity = 20.0f;

        /// <summary>
        /// 매치되었던 조각이 사라지고 빈자리에 새로운 조각이 드랍되기까지 기다리는 시간.
        /// 드랍될 새로운 조각이 생성되는데 걸리는 시간이 DrapDelay보다 짧기 때문에
        /// 화면에서 보기에는 매치되었던 조각이 사라지고 그 자리에 새로운 조각이 나타나는 것 처럼 보이게 됩니다.
        /// </summary>
        public static float DropDelay = 0.07f;

        /// <summary>
        /// 매치 액션의 실행 후 다시 조각을 드랍하기 전까지 기다리는 시간
        /// </summary>
        public static float ReDropDelay = 0.03f;

        /// <summary>
        /// 최대 액션 수
        /// </summary>
        public static int MaxActionCount = 20;

        /// <summary>
        /// 게임 내에서 이어하기 했을 때 추가되는 액션 수
        /// </summary>
        public static int ContinueAddActionCount = 5;

        /// <summary>
        /// 실행 가능한 매치를 상기시키쇼!
        /// 이 값이 0보다 크면 실행 가능한 매치가 하나도 보이지 않는 동안 콤보이드가 해당 매치를 보여준다.
        /// </summary>
        public static float AdviseDelay = 3.5f;

        #region
        /// <summary>
        /// 스테이지 빌더가 섞기를 실행할 최대 횟수
        /// </summary>
        public static int StageBuilderRetryLimit = 100;

        /// <summary>
        /// 스테이지 셔플 스토리가 섞기를 실행할 최대 횟수
        /// </summary>
        public static int StageShuffleRetryLimit = 100;

        /// <summary>
        /// 플레이 속도 가중치
        /// </summary>
        public static float PlaySpeedMultiply = 1.0f;
        #endregion

        /// <summary>
        /// 선물 상자가 생성될 확률(%)
        /// </summary>
        public static int GiftBoxSpawnProbability = 30;

        /// <summary>
        /// 플레이어가 볼 수 있는 마지막 결과 페이지
        /// </summary>
        public static int ResultSkippableLevel = 4;

        /// <summary>
        /// 라운드 전환 시 폭탄 파편 동작 후 대기 시간
        /// </summary>
        public static float RoundBombWaitTime = 1.5f;

        /// <summary>
        /// 라운드 전환 시 라운드 파편 동작 후 대기 시간
        /// </summary>
        public static float RoundRoundComboWaitTime = 1.5f;

        /// <summary>
        /// 라운드 전환 시 로켓 파편 동작 후 대기 시간
        /// </summary>
        public static float RoundRocketComboWaitTime = 2.0f;

        /// <summary>
        /// 라운드 전환 시 미끄러지는 나비 파편 동작 후 대기 시간
        /// </summary>
        public static float RoundButterflyComboWaitTime = 1.2f;
    }
}
