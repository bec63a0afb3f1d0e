/*
 * Drives the app through the Loading, Title, Town and Stage states with an FSM that is set up on
 * registration and ticked from Update. Each state's FSM methods add modules to that state's module
 * group on entry and clean the group up on exit. Message handlers never switch inline; they call
 * ReserveSwitchTo, which defers the switch and then frees pooled prefabs and unused assets. A
 * stage start may wait for loading to end, route through Town, show the prepare dialog and only
 * then reserve Stage. Town and Stage register the shared GamePlay group and dispatch StateChanged
 * once their modules exist.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Melvezo;
using MT;
using Model = MT.Model;
using Debug = UnityEngine.Debug;

// This module controls the transition of scene during update .
public class AppStateModule : Module
{
	/// <summary>
	/// Loading is the state given to fsm.Setup; Loading leaves for Title through Exit.SwitchTo, and
	/// every other transition goes through ReserveSwitchTo.
	/// </summary>
	public enum State
	{
		Loading,
		Title,
		Stage,
		Town,
	}
	
	#region Message

	/// <summary>
	/// With SkipPrepareDialog set, PlayInfo is stored as given and no prepare dialog is shown.
	/// </summary>
	public class StartStageCall : MessageBase
	{
		public bool SkipPrepareDialog;
		public StagePlayInfo PlayInfo;
	}
	
	public class StartTownCall : MessageBase
	{
	}

	public class ExitCall : MessageBase
	{
		/// <summary>
		/// Sends a Stage exit to Title instead of Town.
		/// </summary>
		public bool ForceToReturnTitle;
	}

	/// <summary>
	/// Dispatched through the single reused stateChangedMsg, so its fields are overwritten on every
	/// dispatch.
	/// </summary>
	public class StateChanged : MessageBase
	{
		public State PrevState, State;
	}

	public class StateQuery : QueryBase
	{
		public State State;
	}

	#endregion


	public State CurrentState  	{ get { return fsm.CurrentState; } }
	/// <summary>
	/// Written inside the deferred switch, just before fsm.SwitchTo, so it holds the state being
	/// left.
	/// </summary>
	public State LastState { get; protected set; }
	
	private FSM<State> fsm = new FSM<State>();
	private StateChanged stateChangedMsg = new StateChanged();

	[Injection]
	private ToyModule toyModule;
	[Injection]
	private TransitionModule transitionModule;
	[Injection]
	private InputBlockModule inputBlockModule;

	/// <summary>
	/// Set by the StartStageCall handler and read when Stage sets up its StageDomain; refreshed
	/// from StageDomain.Initialized.
	/// </summary>
	private StagePlayInfo playInfo;

	public override void OnRegistered()
	{
		// The FSM is given this object, whose [FSM]-tagged methods supply the per-state callbacks.
		fsm.Setup(this, State.Loading);
	}

	public override void Update()
	{
		fsm.Update();
	}

	public override void OnUnregistering()
	{
        fsm.Cleanup(true);
    }

    [Handler]
    private void Handler(Execution.Quitting msg)
    {
        // Tears down the FSM and the GamePlay and Loaded groups, which outlive single states,
        // before this module unregisters itself.
        fsm.Cleanup(true);
        MTModuleGroup.GamePlay.Cleanup(false);
        MTModuleGroup.Loaded.Cleanup(false);
        GameSystem.UnregisterModule(this);
    }

	#region Message Handling

	[Handler]
	private IEnumerator Handler(StartStageCall msg)
	{
		// Any of the flag, the NoPrepareDialog stage option or a running Scouter skips the dialog.
		// In that case playInfo is the caller's own object.
		if (msg.SkipPrepareDialog || Model.StageOptions.NoPrepareDialog ||
			Scouter.IsActive())
		{
			playInfo = msg.PlayInfo;
		}
		else
		{
			// A boot-to-stage call comes during Loading; the dialog needs the town's modules
			// (WardrobeModule), so it opens over the town once its arrival (tutorial, cutscene,
			// popups) is done. With the tutorial off the town runs no arrival sequence, so only
			// the quest cutscene its load starts is waited for.
			while (fsm.CurrentState == State.Loading)
				yield return null;
			// When loading ends at Title, the town is entered first so the dialog can open over
			// it. In Town or Stage no switch is reserved here.
			if (fsm.CurrentState == State.Title)
			{
				ReserveSwitchTo(State.Town);
				if (Model.TutorialOptions.IsTutorialOn)
					yield return WaitFor.Message<TownPopupSequenceModule.Finished>();
				else
				{
					yield return WaitFor.Message<TownModule.LoadCompleted>();
					while (GameSystem.FindModule<TownCutscene>().IsOnPlaying())
						yield return null;
				}
			}
			// Built from the caller's info by CreateWithOther; the booster choices from the dialog
			// are written onto this object, not onto msg.PlayInfo.
			playInfo = StagePlayInfo.CreateWithOther(msg.PlayInfo);

			var stageFile = StageFile.Load(playInfo.StageFileName, true, playInfo.LoadFromHdd);
			// Main stages are adjusted before their objectives are read for the dialog.
			if (playInfo.Kind == MT.Protocol.StageKind.Main)
			{
				var stageAdjustModule = GameSystem.FindModule<StageAdjustModule>();
				stageAdjustModule.AdjustStage(playInfo.StageNumber, stageFile);
			}
			
			string stageTitle = playInfo.GetStageTitle();
			// GetOrDefault lets a stage with fewer than two objectives still open the dialog.
			var objective1 = stageFile.Objectives.GetOrDefault(0);
			var objective2 = stageFile.Objectives.GetOrDefault(1);
			
			// CannotClickNever is always passed. CannotClickBlocker is added except during the
			// tutorial step that hides the dialog's exit.
			bool isHiddenCancel = TownTutorial.GetCurrentKind() == TownTutorial.Kind.HideStagePrepareDialogExit;
			var dialog = StagePrepareDialog.Show(stageTitle, false, objective1, objective2, false, false, false, playInfo,
				DialogOptions.CannotClickNever | (isHiddenCancel ? DialogOptions.None : DialogOptions.CannotClickBlocker));
			yield return dialog.WaitForClose();
			// A cancel reserves no switch, so the app stays where it is. Stages whose group
			// contains "Repeat" also dispatch RunwayLevelPopupFinished.
			if (dialog.IsCanceled == true)
			{
                if (playInfo.Group.Contains("Repeat"))
                {
                    new PlayRepeatStageMenu.RunwayLevelPopupFinished().Dispatch();
                }
			    yield break;
			}
			
            // Hides the town menu, tagged with this module's string form.
            new TownMenu.SetVisibleCall { Tag = ToString(), VisibleStatus = MenuType.None }.Dispatch();

			playInfo.UseBooster1 = dialog.UseBooster1;
			playInfo.UseBooster2 = dialog.UseBooster2;
			playInfo.UseBooster3 = dialog.UseBooster3;
			playInfo.InfiniteBooster1 = dialog.InfiniteBooster1;
			playInfo.InfiniteBooster2 = dialog.InfiniteBooster2;
			playInfo.InfiniteBooster3 = dialog.InfiniteBooster3;
		}

		// Bonus Dialog
		if (Scouter.IsActive() == false)
		{
			if (Model.BasicStorage.UseStageBonus)
			{
				var dialog = RandomBonusDialog.Show(Model.BasicStorage.StageBonusType);
				yield return dialog.WaitForInput();
                yield return TransitionManager.TransitionOn(TransitionType.PatternSwipe);
                InputBlockModule.Block();
				dialog.Close();
				yield return dialog.WaitForClose();
			}
			else
			{
                yield return TransitionManager.TransitionOn(TransitionType.PatternSwipe);
                InputBlockModule.Block();
            }
		}

		playInfo.UpdatePartnerCharacter();
		// The only call that passes recurrentable as true.
		ReserveSwitchTo(State.Stage, true);
	}

	[Handler]
	private void Handler(StartTownCall msg)
	{
		ReserveSwitchTo(State.Town);
	}

	[Handler]
	private IEnumerator Handler(ExitCall msg)
	{
		// An exit from Title does nothing.
		if (fsm.CurrentState == State.Title)
		{
            yield break;
		}

		// Stage swipes and Town uses the focus transition. Loading starts no transition.
		switch (CurrentState)
		{
			case State.Stage:
				yield return TransitionManager.TransitionOn(TransitionType.PatternSwipe);
				InputBlockModule.Block();
                break;
			case State.Town:
				yield return TransitionManager.TransitionOn(TransitionType.Focus);
				InputBlockModule.Block();
                break;
		}

		// Town or a forced exit goes to Title, and Stage goes to Town. From Loading without force
		// nothing is reserved, but input is still re-allowed.
		if (fsm.CurrentState == State.Town || msg.ForceToReturnTitle)
		{
			ReserveSwitchTo(State.Title);
		}
		else if (fsm.CurrentState == State.Stage)
		{
			ReserveSwitchTo(State.Town);
		}

		// Waits one update before re-allowing input that was blocked above.
		yield return WaitFor.Update();
        InputBlockModule.Allow(true);
	}

	[Handler]
	private IEnumerator Handler(LogoutModule.AccountCleared msg)
	{
		if (CurrentState == State.Title)
		{
			yield break;
		}
		
		ReserveSwitchTo(State.Title);
	}

	[Handler]
	private bool Handler(StateQuery query)
	{
		query.State = CurrentState;
		return true;
	}

	#endregion

	#region Reserver

	/// <summary>
	/// DPC.Reserve with 0 runs the switch later rather than inside the caller. LastState is
	/// captured before SwitchTo, then pooled prefabs and unused assets are unloaded and a
	/// collection is forced.
	/// </summary>
	private void ReserveSwitchTo(State state, bool recurrentable = false)
	{
        DPC.Reserve(0, () =>
        {
            LastState = fsm.CurrentState;
            fsm.SwitchTo(state, recurrentable);
            PrefabPool.UnloadAllExceptMarked();
            Resources.UnloadUnusedAssets();
            GC.Collect();
        });
    }

	/// <summary>
	/// Reads PrevState from the FSM, which can differ from LastState.
	/// </summary>
	private void NotifyStateChanged()
	{
		stateChangedMsg.State = fsm.CurrentState;
		stateChangedMsg.PrevState = fsm.PrevState;
		stateChangedMsg.Dispatch();
	}

	#endregion

	private void RegisterGamePlayGroup()
	{
		// Going from Town to Stage finds the group active and adds nothing. Title's BeginState
		// cleans the group, so the next Town or Stage adds it again.
		if (MTModuleGroup.GamePlay.IsActivated())
		{
			return;
		}
			
		MTModuleGroup.GamePlay.Add(new PiggyBankModule());
		MTModuleGroup.GamePlay.Add(new ButterflyCollectingEventModule());
		MTModuleGroup.GamePlay.Add(new StagePlayStateModule());
		MTModuleGroup.GamePlay.Add(new CostumeDesignEventModule());
		MTModuleGroup.GamePlay.Add(new PlayerStatus());
	    // Runs only when the group has just been filled.
	    CorrectStorageData();
	}

    private void CorrectStorageData()
    {
        TownModule.CorrectLastVisitRegionId();
        CharacterViewModule.CorrectCharacterUnlockInfos();
        CharacterViewModule.CorrectCharacterArrangementHistory();
        WardrobeModule.CorrectSeenCostumes();
    }

    #region Loading

    [FSM(State.Loading)]
    private void Loading(BeginState e)
    {
        // Logs in during loading only on non-standalone player builds whose earlier launch
        // completed loading. The flag is set near the end of Updating.
        if (UnityPlatform.IsPlayer && !UnityPlatform.IsStandalone && Model.BasicStorage.IsLoadingFinished == true)
        {
            toyModule.LoginOnLoading();
        }

        var funnelOption = new Dictionary<string, object>();
        funnelOption.Add("SystemMemory", SystemInfo.systemMemorySize);
        Funnel.Send("AppLaunch", funnelOption);

        // Title's EndState makes the input blocker visible again.
        inputBlockModule.Visible = false;
        MTModuleGroup.Loading.Add(new LoadingController());
        MTModuleGroup.Loading.Add(new LoadingCanvasController());

        // After the LoadingController, which hides every canvas of the UI root as it registers.
        if (!GameSystem.IsConfigOn("SkipSplashScreen") && !UnityPlatform.IsStandalone)
        {
            GameSystem.RegisterModule(new SplashScreenController());
        }
    }

    [FSM(State.Loading)]
	private IEnumerator Loading(Updating e)
    {
		string startStage = null;
		
        yield return WaitFor.Message<LoadingCanvasController.ProgressCompleted>();

        // The editor test-play key is deleted as soon as it is read, so it starts a stage on one
        // launch only.
        startStage = EditorLocalPrefsAccess.GetString("StageEditor_TestPlayStage");
        EditorLocalPrefsAccess.DeleteKey("StageEditor_TestPlayStage");

        if (!startStage.IsNullOrEmpty())
        {
            bool autoPlay = EditorLocalPrefsAccess.GetBool("StageEditor_TestPlayAuto");
            EditorLocalPrefsAccess.DeleteKey("StageEditor_TestPlayAuto");

            if (autoPlay)
            {
                var stages = new List<string>() { startStage };
                var diffs = new List<string>() { Model.DifficultyOptions.Tier.ToString() };
                var scouter = GameSystem.FindModule<Scouter>();
                // Auto-play hands the single stage, at the current difficulty tier, to Scouter
                // instead of dispatching a StartStageCall.
                scouter.Setup(10, stages, diffs, null, null, null, null, null);
            }
            else
            {
                // The handler of this call waits out Loading before it uses the stage.
                new StartStageCall()
                {
                    PlayInfo = StagePlayInfo.CreateWithFileName(startStage),
                    SkipPrepareDialog = true
                }.DelayedDispatch(0.0f, null);
            }
        }
        else if (GameSystem.IsConfigOn("StageStart", false))
        {
            string startFileName = GameSystem.Config.Get("StartStage");
            // SkipPrepareDialog is not set here, so this start goes through Title, then Town, and
            // then the prepare dialog.
            new StartStageCall()
            {
                PlayInfo = StagePlayInfo.CreateWithFileName(startFileName)
            }.DelayedDispatch(0.0f, null);
        }

        // Cmmon bundle 와 Title Bundle 은 native loading 스킵을 위해서 boot 와 시간이 겹치는데 loaing 초기에 loading
        // 하면 boot 에 방해가 되기 때문에 loaing 후반에 로딩 한다.
        yield return SoundModule.LoadBundleSounds("CommonSoundGroups");
        yield return SoundModule.LoadBundleSounds("TitleSoundGroups");

        // The Completed handler below unregisters the splash, so a splash that already finished is
        // not waited for again.
        if (GameSystem.FindModule<SplashScreenController>() != null)
        {
            yield return WaitFor.Message<SplashScreenController.Completed>();
        }

        SoundModule.PlaySound("LoadStart_jingle", 1.0f, 0.0f);
        SoundModule.PlaySound("Vox_Jamie_RunwayStoryLong", 0.5f, 0.0f);
        SoundModule.PlaySound("Vox_Jerome_RunwayStoryLong", 0.5f, 0.0f);

        Model.BasicStorage.IsLoadingFinished = true;
        StorageModule.Save<Model.BasicStorage>();

        // Loading's only exit, and the one switch made directly rather than reserved.
        yield return Exit.SwitchTo(fsm, State.Title);
    }

    [FSM(State.Loading)]
    [Handler]
    private void Loading(SplashScreenController.Completed msg)
    {
        GameSystem.UnregisterModule<SplashScreenController>();
    }

    [FSM(State.Loading)]
    private void Loading(EndState e)
    {
        // Loaded-group modules stay registered until Quitting cleans them up.
        MTModuleGroup.Loading.Cleanup();

        // Loaded
        MTModuleGroup.Loaded.Add(new DebugMenuCanvasController());
        MTModuleGroup.Loaded.Add(new StageSelectionCanvasController());
        MTModuleGroup.Loaded.Add(new DifficultyDebugCanvasController());
        MTModuleGroup.Loaded.Add(new AdModule());
        MTModuleGroup.Loaded.Add(new SpineModule());
    }

    #endregion

    #region Title

    [FSM(State.Title)]
    private void Title(BeginState e)
    {
        MTModuleGroup.GamePlay.Cleanup();

        // Create title canvas controller directly. Scouter module needs to check the before state.
        var scouter = GameSystem.FindModule<Scouter>();
        // A title canvas is made only when Scouter does not take over play.
        if (!scouter.CheckPlayScouter())
        {
            MTModuleGroup.Title.Add(new TitleCanvasController());
        }
    }

    [FSM(State.Title)]
    private IEnumerator Title(Updating e)
    {
        if (!Scouter.IsActive())
        {
            // 앱 실행 후에 타이틀로 올때만 Bundle을 로딩해 준다.
            if (fsm.PrevState != State.Loading)
            {
                yield return SoundModule.LoadBundleSounds("TitleSoundGroups");
            }
            NotifyStateChanged();
        }

        // Turns off a transition that ExitCall or a reserved switch left on.
        if (transitionModule.State == TransitionState.TransitionOn)
        {
            TransitionManager.TransitionOff();
        }
    }

    [FSM(State.Title)]
    private void Title(EndState e)
    {
        // 가비지 발생 방지를 위 자주 쓰는 곳은 언로드 하지 않습니다
        SoundModule.UnloadBundleSounds("TitleSoundGroups");

        inputBlockModule.Visible = true;
        MTModuleGroup.Title.Cleanup();
    }

    #endregion

    #region Stage

    [FSM(State.Stage)]
    private IEnumerator Stage(Updating e)
    {
        RegisterGamePlayGroup();
		
		if (Scouter.IsActive() == false)
		{
            yield return SoundModule.LoadBundleSounds("StageSoundGroups");
        }
        // The domain is set up from playInfo as the StartStageCall handler left it.
        var module = new DomainModule<StageDomain>();
        module.Domain = new StageDomain();
        module.Domain.Setup(playInfo);
        MTModuleGroup.Stage.Add(module);

        MTModuleGroup.Stage.Add(new ItemModule());
        MTModuleGroup.Stage.Add(new StageInputModule());
        MTModuleGroup.Stage.Add(new StageCanvasController());
        MTModuleGroup.Stage.Add(new StageEffectCanvasController());
        MTModuleGroup.Stage.Add(new StageMenuCanvasController());
        MTModuleGroup.Stage.Add(new StageDirectorModule());
        MTModuleGroup.Stage.Add(new WardrobeModule());
        MTModuleGroup.Stage.Add(new UICharacterManager());
        MTModuleGroup.Stage.Add(new SummonModule());

        NotifyStateChanged();
    }

    [FSM(State.Stage)]
    private void Stage(EndState e)
    {
        // 가비지 발생 방지를 위 자주 쓰는 곳은 언로드 하지 않습니다
        if (Scouter.IsActive() == false)
        {
            SoundModule.UnloadBundleSounds("StageSoundGroups");
        }

        MTModuleGroup.Stage.Cleanup();
    }

    [FSM(State.Stage)]
    private void Stage(StageDomain.Initialized msg)
    {
        // Takes the play info back from the initialized domain.
        playInfo = msg.Domain.StageData.PlayInfo;
    }

    #endregion

    #region Town

    [FSM(State.Town)]
    private IEnumerator Town(Updating e)
    {
        RegisterGamePlayGroup();

        yield return SoundModule.LoadBundleSounds("TownSoundGroups");

        MTModuleGroup.Town.Add(new TownTutorial());
        MTModuleGroup.Town.Add(new CharacterViewModule());
        MTModuleGroup.Town.Add(new TownModule());
        MTModuleGroup.Town.Add(new TownPortalModule());
        Funnel.Send("Load_Town_Module_Complete");
        // Modules are added in three batches, with a 0.1-second wait between batches.
        yield return WaitFor.Seconds(0.1f);

        MTModuleGroup.Town.Add(new TownPopupSequenceModule());
        MTModuleGroup.Town.Add(new WorldMapModule());
        MTModuleGroup.Town.Add(new TownCutscene());
        MTModuleGroup.Town.Add(new StoryQuest());
        MTModuleGroup.Town.Add(new TownInteraction());
        MTModuleGroup.Town.Add(new HeartTransfer());
        MTModuleGroup.Town.Add(new CostumeThumbnailModule());
        Funnel.Send("Load_Thumbnail_Module_Complete");
        yield return WaitFor.Seconds(0.1f);

        MTModuleGroup.Town.Add(new UICharacterManager());
        MTModuleGroup.Town.Add(new NonstopEventModule());
        MTModuleGroup.Town.Add(new TicketMachineModule());
        MTModuleGroup.Town.Add(new RunwayCanvasController());
        MTModuleGroup.Town.Add(new TownCameraController());
        MTModuleGroup.Town.Add(new TownCanvasController());
        MTModuleGroup.Town.Add(new ScreenshotModule());
        MTModuleGroup.Town.Add(new LimitedCostumeModule());
        MTModuleGroup.Town.Add(new ComebackRewardModule());
        Funnel.Send("Load_All_Module_Complete");

        NotifyStateChanged();

        // While the first town cutscene runs, the transition is left on.
        if (transitionModule.State == TransitionState.TransitionOn && TownTutorial.IsFirstCutscene() == false)
        {
            TransitionManager.TransitionOff();
        }
    }

    [FSM(State.Town)]
    private void Town(EndState e)
    {
        SoundModule.UnloadBundleSounds("TownSoundGroups");
        MTModuleGroup.Town.Cleanup();
    }

    #endregion
}
