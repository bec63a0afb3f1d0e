/*
 * Runs a fixed sequence of flow checkpoints as one chore: next scene, cube booster, gift box,
 * shuffle, stage finish, adviser. At each step, listeners answer a shared FlowControlRequest to
 * continue, restart or stop. Stage entry, stabilization, finish and DoFlowControlCall messages
 * reserve a pass, but only while the stage is stable. A request arriving mid-pass is picked up by
 * the chore's loop once the current sequence ends.
 */
using System.Collections;
using Melvezo;


namespace MT
{
	/// <summary>
	/// 스테이지 플레이 도중 Flow를 기존 연출 진행 함수에서 후킹해가로 채는 용도의 클래스.
	/// </summary>
	public class FlowControl : ResettableEntity
	{
		[Managed]
		private Chore flowControlChore;
		/// <summary>
		/// flowControlReserved marks a pending pass; flowControlAvailable mirrors whether the stage
		/// is stable.
		/// </summary>
		private bool flowControlReserved;
		private bool flowControlAvailable;

		private FlowControlRequest flowControlReq = new FlowControlRequest();

		public FlowControl()
		{
		}

		protected override bool OnSetup()
		{
			flowControlChore = Chore.Create(FlowControlChore);

			var stageStateQry = new Stage.StateQuery();
			// Availability is queried here because a Stabled message may have been sent before
			// this entity was set up.
			flowControlAvailable = stageStateQry.Query() && stageStateQry.IsStable;

			return true;
		}

		protected override void OnCleanup()
		{
		}

		[Handler]
		void Handler(StageDirectorModule.StageEntered msg)
		{
			DoFlowControl();
		}

		[Handler]
		void Handler(Stage.Stabled msg)
		{
			flowControlAvailable = true;
			DoFlowControl();
		}

		[Handler]
		void Handler(Stage.Unstabled msg)
		{
			flowControlAvailable = false;
		}

		[Handler]
		void Handler(Stage.Finished msg)
		{
			DoFlowControl();
		}

		[Handler]
		void Handler(DoFlowControlCall msg)
		{
			DoFlowControl();
		}

		IEnumerator FlowControlChore()
		{
			// The flag is cleared before the steps run, so a reservation made during the pass
			// triggers one more full pass.
			while (flowControlReserved)
			{
				flowControlReserved = false;

				yield return DoFlowControl(Step.NextScene);
				yield return DoFlowControl(Step.CubeBooster);
				yield return DoFlowControl(Step.GiftBox);
				yield return DoFlowControl(Step.Shuffle);
				yield return DoFlowControl(Step.StageFinish);
				yield return DoFlowControl(Step.ActiveAdviser);
			}
		}

		IEnumerator DoFlowControl(Step step)
		{
			flowControlReq.Step = step;
			// Continue is the default, so a step proceeds unless a listener writes another reply.
			flowControlReq.Control = Control.Continue;
			yield return WaitFor.Reply(flowControlReq, step);

			switch (flowControlReq.Control)
			{
				// Reset reserves a pass and hands off to a fresh FlowControlChore starting at
				// NextScene; Stop waits for a resume before the next step.
				case Control.Reset:
					flowControlReserved = true;
					yield return Exit.AndContinue(FlowControlChore());
					break;
				case Control.Stop:
					yield return WaitFor.Resume();
					break;
			}
		}

		void DoFlowControl()
		{
			// flow 제어가 불가능한 상태면 재개 예약을 하는 곳에서 체크해야 한다.
			if (!flowControlAvailable)
			{
				return;
			}

			flowControlReserved = true;
			// A running chore is not restarted; the reserved flag makes its loop repeat instead.
			if (!flowControlChore.IsExecuting)
			{
				flowControlChore.Execute();
			}
		}

		public enum Step
		{
			NextScene,
			CubeBooster,
			GiftBox,
			Shuffle,
			StageFinish,
			ActiveAdviser,
		}

		public enum Control
		{
			Continue,
			Reset,
			Stop,
		}

		public class FlowControlRequest : RequestBase
		{
			public Step Step;
			[Reply]
			public Control Control;
		}

		public class DoFlowControlCall : MessageBase
		{
		}
	}
}
