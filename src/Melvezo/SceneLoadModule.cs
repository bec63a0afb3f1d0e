/*
 * Queues scene load requests by priority and runs them one at a time in a chore. While a job runs,
 * the chore reports progress through callbacks and messages. It can hold a load at stand-by until
 * Apply sends ApplyCall, and it replies to the request when the job ends. The head of jobs is
 * always the running or next job, and it stays in the list until it finishes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Melvezo
{
	/// <summary>
	/// 씬로딩을 여러개로 중첩돼 호출되어도 순서대로 처리해주고, 씬로딩 진도율등의 기능을 제공한다.
	/// </summary>
	public class SceneLoadModule : Module
	{
		public class LoadRequest : RequestBase
		{
			public string SceneName;
			public int Priority;
			public bool StandBy;
			public bool Additive;

			public System.Action<string, bool, float> OnCompleted;	// sceneName, success, elapsed
			public System.Action<string, float> OnProgress;	// sceneName, rate
			public System.Action<string> OnStandBy;	// sceneName

			[Reply]
			public bool Success;
			[Reply]
			public float Elapsed;
		}

		public class LoadStarted : MessageBase
		{
			public string SceneName;
		}

		public class LoadCompleted : MessageBase
		{
			public string SceneName;
			public bool Success;
			public float Elapsed;
		}

		public class LoadProgress : MessageBase
		{
			public string SceneName;
			public float Rate;
		}

		public class LoadStandBy : MessageBase
		{
			public string SceneName;
		}

		public class ApplyCall : MessageBase
		{
		}

		class Job
		{
			public LoadRequest Request;
			public float StartTime;

			public bool Started;
			public AsyncOperation Op;
		}

		public string CurrentLoadingScene { get; private set; }
		public bool Paused { get; set; }

		/// <summary>
		/// Ordered by descending Priority, with equal priorities kept in arrival order.
		/// </summary>
		List<Job> jobs = new List<Job>();

		Chore loadingChore;

		#region [Message Send Only Objects]
		/// <summary>
		/// These instances are reused for every dispatch, so their fields are overwritten by the
		/// next load.
		/// </summary>
		LoadStarted startedMsg = new LoadStarted();
		LoadProgress progressMsg = new LoadProgress();
		LoadCompleted completedMsg = new LoadCompleted();
		LoadStandBy standByMsg = new LoadStandBy();
		#endregion


		#region [Module Overrides]
		public override void OnRegistered()
		{
			loadingChore = Chore.Create(LoadingChore);
		}

		public override void Update()
		{
		}

		public override void OnUnregistering()
		{
		}
		#endregion //[Module Overrides]
		
		#region [Message Handlers]
		[RequestHandler]
		void Handler_LoadRequest(LoadRequest req)
		{
			AddJob(req);
		}
		#endregion

		#region [Chores]
		IEnumerator LoadingChore()
		{
			while (jobs.Count > 0)
			{
				// Pause is checked only between jobs and before a job starts, so a load in
				// progress continues while paused.
				if (Paused)
				{
					yield return null;
					continue;
				}
				
				Job job = jobs[0];
				LoadRequest req = job.Request;
				CurrentLoadingScene = req.SceneName;

				job.Started = true;
				job.StartTime = TimeEx.RealtimeSinceStartup;
				// Reset so that a null AsyncOperation still completes the job, reporting failure.
				req.Success = false;

				startedMsg.SceneName = req.SceneName;
				startedMsg.Dispatch(startedMsg.SceneName);
				
				// The head job is not removed until its end, which lets AddJob see it as started
				// and never insert in front of it.
				job.Op = SceneManager.LoadSceneAsync(req.SceneName, req.Additive ? LoadSceneMode.Additive : LoadSceneMode.Single);
				if (job.Op != null)
				{
					job.Op.allowSceneActivation = !req.StandBy;
 					yield return null;	// wait at least one frame.

					while (!job.Op.isDone)
					{
						// While activation is held back, Unity's load progress stops at 0.9 and
						// isDone stays false, so stand-by loads leave the loop at that point.
						if (req.StandBy &&
						    job.Op.progress >= 0.9f) break;
						
						if (req.OnProgress != null) req.OnProgress(req.SceneName, job.Op.progress);
						
						progressMsg.SceneName = req.SceneName;
						progressMsg.Rate = job.Op.progress;
						progressMsg.Dispatch(progressMsg.SceneName);
						
						yield return null;
					}

					if (req.StandBy)
					{
						if (req.OnStandBy != null) req.OnStandBy(req.SceneName);

						standByMsg.SceneName = req.SceneName;
						standByMsg.Dispatch(standByMsg.SceneName);

						yield return WaitFor.Message<ApplyCall>(); // Wait forever until apply call.
						job.Op.allowSceneActivation = true;

						// it is essential in order to prevent reinitializing issue.
						yield return null;
					}

					// Set without checking isDone after activation; the stand-by path waits one
					// frame after activation.
					req.Success = true;
				}
				
				float elapsed = TimeEx.RealtimeSinceStartup - job.StartTime;
				// Order at the end: OnCompleted callback, then reply, then LoadCompleted message,
				// and only then removal, so a job added meanwhile still sees this one at the head.
				if (req.OnCompleted != null) req.OnCompleted(req.SceneName, req.Success, elapsed);

				req.Elapsed = elapsed;
				req.Reply();

				completedMsg.SceneName = req.SceneName;
				completedMsg.Success = req.Success;
				completedMsg.Elapsed = elapsed;
				completedMsg.Dispatch(completedMsg.SceneName);

				jobs.RemoveAt(0);
			}
		}
		#endregion
		
		#region [Message Calls]
		public void Load(string sceneName, int priority = 0, bool additive = false, bool standBy = false,
			System.Action<string, bool, float> onCompleted = null,
			System.Action<string, float> onProgress = null,
			System.Action<string> onStandBy = null)
		{
			LoadRequest req = new LoadRequest();
			req.SceneName = sceneName;
			req.Priority = priority;
			req.StandBy = standBy;
			req.OnCompleted = onCompleted;
			req.OnProgress = onProgress;
			req.OnStandBy = onStandBy;
			req.Additive = additive;
			// Adds the request directly rather than dispatching it, so no other handler sees it.
			req.Filter = this;
			
			AddJob(req);
		}

		public bool Apply()
		{
			// Returns the dispatch result; a stand-by job waiting for ApplyCall then activates its
			// scene.
			return new ApplyCall().Dispatch(null);
		}
		#endregion

		#region [Internal Methods]
		void AddJob(LoadRequest req)
		{
			Job job = new Job();
			job.Request = req;
			job.Started = false;

			// Search the proper place that have a higher priority.
			int position = -1;
			// For example, with jobs of priority [1 (started), 0], adding 5 skips index 0 because
			// it has started and stops at index 1, giving [1, 5, 0]. If no lower-priority job is
			// found, position stays -1.
			for (int i = 0; i < jobs.Count; i++)
			{
				Job info = jobs[i];

				// Find the one that has a lower priority.
				if (info.Request.Priority < req.Priority)
				{
					// But current job has already started, ignore.
					if (i == 0 && info.Started) continue;
						
					position = i;
					break;
				}
			}

			jobs.InsertOrAdd(position, job);

			// Starts the chore that drains jobs; the chore loop ends once the list is empty.
			loadingChore.Execute();
		}
		#endregion
	}
}
