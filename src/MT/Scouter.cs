/*
 * Drives unattended stage runs from command-line arguments and records the outcomes as CSV.
 * CheckPlayScouter parses the arguments into parallel per-stage lists and hands them to Setup (one
 * CSV per stage, with per-play turn and progress rows) or SetupIterator (one CSV for the whole
 * run). Both speed up the game, mute sound and start the first stage through CallNextStage. The
 * game then reports back through NextTest, ShuffleFailed or the Update timeout, and NextTest
 * decides whether to replay, advance stageIndex, write a file or quit. Progress messages caught by
 * the handlers fill tempDict between plays, and all writing goes through one shared CSVWriter
 * whose header must match the rows added later.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using JetBrains.Annotations;
using Melvezo;

namespace MT
{
	public class Scouter : Melvezo.Module
	{
		/// <summary>
		/// Milestones in descending order; PrepareCSVWriter's header labels and WriteLine's row
		/// values both walk this array, so their columns line up only while both use it.
		/// </summary>
		private static readonly int[] ACHIEVE_PERCENT = { 80, 60, 40, 20 };

		/// <summary>
		/// Parallel per-stage lists: entry i of each describes stage i, and CallNextStage,
		/// WriteToFile and GetDaString read them by stageIndex, falling back to defaults when an
		/// optional list is shorter.
		/// </summary>
		private List<string> stageNameList = new List<string>();
		private List<string> difficultyList = new List<string>();
		private List<int> daCheckList = new List<int>();
		private List<int> daProgressList = new List<int>();
		private List<int> daTierStepList = new List<int>();
		private List<string> boosterList = new List<string>();
		private List<string> powerupList = new List<string>();
		private List<string> setList = new List<string>();
		/// <summary>
		/// Per-play scratch filled by the CurrentProgress handler: percent keys such as "80" map to
		/// the first turn past that progress, and milestone keys such as "5T" map to the progress
		/// fraction at that turn; NextTest clears it after every play.
		/// </summary>
		private Dictionary<string, float> tempDict = new Dictionary<string, float>();

		/// <summary>
		/// Static so IsActive can be queried without an instance; Update and NextTest do nothing
		/// while it is false.
		/// </summary>
		private static bool isActivated = false;
		private bool isBatchmode = false;

		/// <summary>
		/// In normal mode this counts plays finished on the current stage; in one-by-one mode it
		/// counts completed passes over the whole stage list. totalCount is the target in either
		/// case.
		/// </summary>
		private int loopCount = 0;
		private int totalCount = 0;
		private int stageIndex = 0;

		private bool useStageId = false;
		/// <summary>
		/// Accumulates Time.deltaTime, which already includes Time.timeScale; CallNextStage resets
		/// it at each stage start.
		/// </summary>
		private float currentStageTime = 0.0f;

		/// <summary>
		/// Once this is ORIGINAL, CallNextStage stops overwriting it, so the stored difficulty
		/// level is used for every remaining stage.
		/// </summary>
		public static string CurrentDifficulty = string.Empty;

		/// <summary>
		/// Per-stage failure tallies; WriteFailed or WriteLineIterator writes them and sets them
		/// back to zero.
		/// </summary>
		private int failedByError = 0;
		private int failedByShuffle = 0;
		/// <summary>
		/// Last count reported by VerifiedBoosterTargetsCount; reset after each iterator row.
		/// </summary>
		private int boosterSpace = 0;

		private bool isIteratorMode = false;
		/// <summary>
		/// Result path without extension; WriteToFileIterator appends ".csv".
		/// </summary>
		private string iteratorResultFile = null;

		/// <summary>
		/// vSyncCount saved by Accelate so Deaccelate can restore it.
		/// </summary>
		private int vsyncCount = 0;
		private CSVWriter writer = null;

		/// <summary>
		/// Relative paths, so they resolve against the process working directory.
		/// </summary>
		private const string WRITE_DIR = "Tools/Scouter/result/";
		private const string LIST_DIR = "Tools/Scouter/";
		private const int PROGRESS_LENGTH = 100;

		private const float IDLE_WAIT_LIMIT = 15.0f;

		private const string DEFAULT_TIER = "Tier0";
		private const string ACHIEVE_STRING = "달성도 {0}%";
		private const string ORIGINAL_DIFFICULTY = "ORIGINAL";
		private const string P_5T = "5T";
		private const string P_10T = "10T";
		private const string P_X_10T = "X-10T";
		private const string P_X_5T = "X-5T";
		private const string P_XT = "XT";

		/// <summary>
		/// One-by-one mode repeats each stage until it succeeds. A maxTryCount of 0 means no cap,
		/// tryCount counts attempts on the current stage, and totalTryCount sums them over one
		/// pass.
		/// </summary>
		private static bool oneByOne = false;
		private int maxTryCount = 0;
		private int tryCount = 0;
		private int totalTryCount = 0;

		public Scouter() { }

		/// <summary>
		/// Normal-mode entry. Lists are appended rather than replaced, and optional lists may be
		/// null or shorter than the stage list, in which case CallNextStage uses defaults. The
		/// order is: writer header, speed-up, optional difficulty reset, then the first stage
		/// starts immediately.
		/// </summary>
		public void Setup(int playCount, List<string> stageFileNameList_, List<string> difficultyList_, [CanBeNull] List<int> daCheckList_ = null, [CanBeNull] List<int> daProgressList_ = null, [CanBeNull] List<int> daTierStepList_ = null, [CanBeNull] List<string> boosterList_ = null, [CanBeNull] List<string> powerupList_ = null)
		{
			// The isBatchmode guard means BatchModeStarted is sent only once, even if setup runs
			// again.
			if (!isBatchmode && IsArg("-scouter") && IsArg("-batchmode"))
			{
				isBatchmode = true;
				new BatchModeStarted().Dispatch();
			}

			stageNameList.AddRange(stageFileNameList_);
			difficultyList.AddRange(difficultyList_);
			if (daCheckList_ != null) daCheckList.AddRange(daCheckList_);
			if (daProgressList_ != null) daProgressList.AddRange(daProgressList_);
			if (daTierStepList_ != null) daTierStepList.AddRange(daTierStepList_);
			if (boosterList_ != null) boosterList.AddRange(boosterList_);
			if (powerupList_ != null) powerupList.AddRange(powerupList_);
			stageIndex = 0;
			totalCount = playCount;
			loopCount = 0;

			isActivated = true;

			PrepareCSVWriter();

			Watcher.EditVariable("UIOptions.ShowFps", true);
			Watcher.EditVariable("ScouterOptions.EnableAutoPlay", true);
			Accelate();
			SoundModule.DisableAllSound();

			// With ORIGINAL difficulty the stored difficulty state is reset, so the first stage
			// starts from the default level.
			if (UseOriginalDifficulty())
			{
				ResetDifficulty();
			}

			CallNextStage();
		}

		/// <summary>
		/// Iterator-mode entry. Unlike Setup, it leaves stageIndex as it is and does not turn on
		/// the FPS display. The header is written after the lists are filled because the one-by-one
		/// header lists every stage name.
		/// </summary>
		public void SetupIterator(int playCount, List<string> stageNameList_, List<string> difficultyList_, List<int> daCheckList_, List<int> daProgressList_, List<int> daTierStepList_, List<string> boosterList_, List<string> powerupList_)
		{
			if (!isBatchmode && IsArg("-scouter") && IsArg("-batchmode"))
			{
				isBatchmode = true;
				new BatchModeStarted().Dispatch();
			}

			stageNameList.AddRange(stageNameList_);
			difficultyList.AddRange(difficultyList_);
			if (daCheckList_ != null) daCheckList.AddRange(daCheckList_);
			if (daProgressList_ != null) daProgressList.AddRange(daProgressList_);
			if (daTierStepList_ != null) daTierStepList.AddRange(daTierStepList_);
			if (boosterList_ != null) boosterList.AddRange(boosterList_);
			if (powerupList_ != null) powerupList.AddRange(powerupList_);
			totalCount = playCount;
			loopCount = 0;

			isActivated = true;

			tryCount = 0;
			totalTryCount = 0;

			PrepareCSVWriterIterator();
			Watcher.EditVariable("ScouterOptions.EnableAutoPlay", true);
			Accelate();
			SoundModule.DisableAllSound();

			if (UseOriginalDifficulty())
			{
				ResetDifficulty();
			}

			CallNextStage();
		}

		/// <summary>
		/// Watchdog for plays that never report back.
		/// </summary>
		public override void Update()
		{
			if (!isActivated)
				return;

			currentStageTime += Time.deltaTime;
			float waitLimit;
			if (isBatchmode)
			{
				if (Application.platform == RuntimePlatform.OSXPlayer)
				{
					waitLimit = 30.0f;
				}
				else
				{
					waitLimit = IDLE_WAIT_LIMIT;
				}
			}
			else
			{
				waitLimit = 75.0f;
			}

			// Both sides are in scaled time: at a time scale of 10, the non-macOS batch limit of
			// 15 becomes 150 of accumulated deltaTime, roughly 15 real seconds. The forced finish
			// counts as an error failure and passes turn 0, so no result row is written.
			if (waitLimit * Time.timeScale < currentStageTime)
			{
				Debug.Log(string.Format("##### {0}sec TAKEN -> FORCE FINISH #####", waitLimit));
				failedByError++;
				NextTest(0, false);
			}
		}

		/// <summary>
		/// Undoes Setup's option changes and empties the stage list. The writer content is cleared
		/// here, so any file must be written before this call.
		/// </summary>
		public void CleanUp()
		{
			isActivated = false;
			if (writer != null)
				writer.CleanUp();
			stageNameList.Clear();
			setList.Clear();

			Watcher.EditVariable("UIOptions.ShowFps", false);
			Watcher.EditVariable("ScouterOptions.EnableAutoPlay", false);
			Deaccelate();
			SoundModule.EnableAllSound();
		}

		public static bool IsActive()
		{
			return isActivated;
		}

		/// <summary>
		/// Case-insensitive, so "original" also matches.
		/// </summary>
		public static bool UseOriginalDifficulty()
		{
			return CurrentDifficulty.ToUpper() == ORIGINAL_DIFFICULTY;
		}

		/// <summary>
		/// Returns the one-by-one flag.
		/// </summary>
		public static bool UseOriginalTurn()
		{
			return oneByOne;
		}

		/// <summary>
		/// Called after every play with the turn count reached; turn 0 marks a failed play. The
		/// success flag is read only in the one-by-one branch.
		/// </summary>
		public void NextTest(int turn, bool success = true)
		{
			if (!isActivated)
				return;

			if (oneByOne)
			{
				// Counted before logging, so the first attempt logs as 1.
				tryCount++;
				DifficultyController da = Melvezo.EntitySystem.Get<DifficultyController>();
				Debug.LogFormat("STAGE {0}_{1} stageIndex = {2}/{3} tryCount = {4}/{5} loopRemain = {6}  {7} {8}",
					stageNameList[stageIndex],
					UseOriginalDifficulty() ? da.DifficultyLevel.ToString() : CurrentDifficulty,
					stageIndex + 1,
					stageNameList.Count,
					tryCount,
					maxTryCount == 0 ? "무제한" : maxTryCount.ToString(),
					totalCount - loopCount - 1,
					GetDaString(),
					GetOneByOneProgressString()
				);
				// A success records this stage's attempt count and moves on. A failure leaves
				// stageIndex unchanged, so CallNextStage replays the same stage.
				if (success)
				{
					WriteOneByOne();
					stageIndex++;
				}
				else
				{
					// When the cap is reached, the partial results are written and the app quits
					// instead of advancing.
					if (maxTryCount != 0 && maxTryCount <= tryCount)
					{
						WriteOneByOne();
						WriteToFileIterator();
						Application.Quit();
					}
				}
				tempDict.Clear();

				// A pass over every stage is finished: the pass's total attempts are added at
				// index loopCount + 1. Then either a new pass starts with a fresh line (resetting
				// stored difficulty under ORIGINAL), or the file is written and the app quits.
				if (stageNameList.Count <= stageIndex)
				{
					writer.AddValue(loopCount + 1, totalTryCount.ToString());
					loopCount++;
					if (loopCount < totalCount)
					{
						WriteOneByOneNewLine();
						stageIndex = 0;

						if (UseOriginalDifficulty())
						{
							ResetDifficulty();
						}

						CallNextStage();
					}
					else
					{
						WriteToFileIterator();
						CleanUp();
						Application.Quit();
					}
				}
				else
				{
					CallNextStage();
				}
			}
			else
			{
				// Incremented first, so WriteLine's first column is 1-based: the first play of a
				// stage writes 1.
				loopCount++;
				// Failed plays (turn 0) write no per-play row, and neither does iterator mode,
				// which keeps only failure counts.
				if (turn != 0 && !isIteratorMode)
				{
					WriteLine(turn);
				}
				tempDict.Clear();
				DifficultyController da = Melvezo.EntitySystem.Get<DifficultyController>();
				Debug.LogFormat("STAGE {0}_{1} RESULT turn = {2} / loopRemain = {3}  {4} {5}", stageNameList[stageIndex], UseOriginalDifficulty() ? da.DifficultyLevel.ToString() : CurrentDifficulty, turn, totalCount - loopCount, GetDaString(), GetProgressString());
				// All plays of this stage are done, so its summary is written before moving on.
				// Trace with totalCount 3 and two stages: plays 1–3 of stage 0, file written,
				// stageIndex becomes 1, loopCount goes back to 0, plays 1–3 of stage 1, then quit
				// or exit.
				if (totalCount <= loopCount)
				{
					if (isIteratorMode)
					{
						WriteLineIterator();
					}
					else
					{
						WriteFailed();
						WriteToFile();
					}
					stageIndex++;

					if (UseOriginalDifficulty())
					{
						ResetDifficulty();
					}

					if (stageIndex < stageNameList.Count)
					{
						if (!isIteratorMode)
						{
							// Each stage in normal mode gets a fresh header because WriteToFile
							// writes one file per stage.
							PrepareCSVWriter();
						}
						loopCount = 0;
						CallNextStage();
					}
					else
					{
						if (isIteratorMode)
						{
							WriteToFileIterator();
						}
						CleanUp();
						// Command-line batch runs quit the application; other runs dispatch
						// ExitCall instead.
						if (IsArg("-batchmode") && IsArg("-scouter"))
						{
							Application.Quit();
						}
						else
						{
							new AppStateModule.ExitCall().Dispatch();
						}
					}
				}
				else
				{
					CallNextStage();
				}
			}
		}

		public bool IsScouterBatchMode()
		{
			return (IsArg("-scouter") && IsArg("-batchmode"));
		}

		/// <summary>
		/// Parses the command line and starts a run. Returns false when the process was not
		/// launched with both -scouter and -batchmode, or when the arguments are unusable; in the
		/// second case it has already called Application.Quit. Iterator mode takes its stage names
		/// from one source, checked in this order: stage list file, wildcard, numeric range.
		/// </summary>
		public bool CheckPlayScouter()
		{
			if (!IsArg("-scouter") || !IsArg("-batchmode"))
			{
				return false;
			}

			// Only the exact value "1" turns on stage ids; stage names are then looked up in the
			// stage table.
			useStageId = "1" == GetArg("-useStageId");

			if (IsArg("-iteratorMode"))
			{
				isIteratorMode = true;

				bool isUseStageList = GetArg("-iterateUseStageList") == "1";
				bool isWildCard = GetArg("-iterateWildcard") == "1";
				bool isFormatMode = GetArg("-iterateFormatMode") == "1";

				if (!isUseStageList && !isWildCard && !isFormatMode)
				{
					Debug.LogFormat("Launch Scouter Iterator Mode Not Selected");
					Application.Quit();
					return false;
				}

				// A missing -loop becomes an empty string before ToInt.
				int count = (GetArg("-loop") ?? string.Empty).ToInt();
				string difficulty = GetArg("-difficulty");
				string daCheck = GetArg("-daCheck");
				string daProgress = GetArg("-daProgress");
				string daTierStep = GetArg("-daTierStep");
				string booster = GetArg("-booster");
				string powerup = GetArg("-powerup");

				CurrentDifficulty = ValidateDifficulty(difficulty);

				oneByOne = GetArg("-iterateOneByOne") == "1";
				maxTryCount = (GetArg("-iterateMaxTryCount") ?? string.Empty).ToInt();

				List<string> stageKeyList = new List<string>();
				List<string> difficultyList = new List<string>();
				List<int> daCheckList = new List<int>();
				List<int> daProgressList = new List<int>();
				List<int> daTierStepList = new List<int>();
				List<string> boosterList = new List<string>();
				List<string> powerupList = new List<string>();

				// Each non-empty line contributes only its first comma-separated field. All other
				// settings come from the shared arguments, unlike the normal-mode list file.
				if (isUseStageList)
				{
					string stageList = GetArg("-iterateStageList");
					if (stageList.IsNullOrEmpty())
					{
						Debug.LogFormat("Launch Scouter StageList Need StageList Name");
						Application.Quit();
						return false;
					}

					string stageListFile = string.Format("{0}{1}", LIST_DIR, stageList);
					string[] stages = File.ReadAllLines(stageListFile);

					if (count == 0 || stages.Length < 1)
					{
						Debug.LogFormat("Launch Scouter Failed stageList={0} / count={1}", stageList, count);
						Application.Quit();
						return false;
					}

					// Without -iterateResultFile, the name encodes mode, loop count and launch
					// time under WRITE_DIR; a given path is used as is.
					iteratorResultFile = GetArg("-iterateResultFile") ?? WRITE_DIR + string.Format("ITERATOR#LIST#loop_{0}#{1}", count, DateTime.Now.ToString("yyyy-MM-ddTHH-mm-ss"));

					Debug.LogFormat(">>>>> RUN SCOUTER ITERATOR STAGELIST >>>>> LISTFILE={0} / loop={1}", stageList, count);
					

					foreach (string stage in stages)
					{
						if (!stage.IsNullOrEmpty())
						{
							string[] contents = stage.Split(',');
							string stageName = contents[0];

							CheckStageFile(stageName);

							stageKeyList.Add(stageName);
							difficultyList.Add(ValidateDifficulty(difficulty));
							// Clamped into range: -daCheck 150 becomes 100 and -5 becomes 0, and a
							// missing argument gives 0. The tier step is clamped to 0–4.
							daCheckList.Add(daCheck != null ? Math.Max(Math.Min(daCheck.ToInt(), 100), 0) : 0);
							daProgressList.Add(daProgress != null ? Math.Max(Math.Min(daProgress.ToInt(), 100), 0) : 0);
							daTierStepList.Add(daTierStep != null ? Math.Max(Math.Min(daTierStep.ToInt(), 4), 0) : 0);
							boosterList.Add(booster ?? string.Empty);
							powerupList.Add(powerup ?? string.Empty);
						}
					}
				}
				else if (isWildCard)
				{
					string pattern = GetArg("-iterateWildCardParameter");
					if (pattern == null || count == 0)
					{
						Debug.LogFormat("Launch Scouter Wildcard Iterator StageList Name");
						Application.Quit();
						return false;
					}

					// Table keys are stage ids, so wildcard mode forces id lookup.
					if (!useStageId)
					{
						Debug.LogWarning("WILDCARD MUST USE WITH STAGE ID");
						useStageId = true;
					}

					iteratorResultFile = GetArg("-iterateResultFile") ?? WRITE_DIR + string.Format("ITERATOR#{0}_WILDCARD#loop_{1}#{2}", pattern, count, DateTime.Now.ToString("yyyy-MM-ddTHH-mm-ss"));

					Debug.LogFormat(">>>>> RUN SCOUTER ITERATOR WILDCARD >>>>> KEY={0} / loop={1}", pattern, count);

					foreach (KeyValuePair<string, MT.Model.StageRow> stage in MT.Model.GameDB.StageTable.IdMap)
					{
						// A plain substring match, not a glob: the pattern "10" matches every id
						// containing "10".
						if (stage.Key.Contains(pattern))
						{
							stageKeyList.Add(stage.Key);
							difficultyList.Add(ValidateDifficulty(difficulty));
							daCheckList.Add(daCheck != null ? Math.Max(Math.Min(daCheck.ToInt(), 100), 0) : 0);
							daProgressList.Add(daProgress != null ? Math.Max(Math.Min(daProgress.ToInt(), 100), 0) : 0);
							daTierStepList.Add(daTierStep != null ? Math.Max(Math.Min(daTierStep.ToInt(), 4), 0) : 0);
							boosterList.Add(booster ?? string.Empty);
							powerupList.Add(powerup ?? string.Empty);
						}
					}
				}
				else if (isFormatMode)
				{
					string prefix = GetArg("-iteratePrefix");
					string numberFormat = GetArg("-iterateNumberFormat");
					string from = GetArg("-iterateFrom");
					string to = GetArg("-iterateTo");
					int fromInt = from.ToInt();
					int toInt = to.ToInt();
					if (prefix == null || numberFormat == null || count == 0 || from == null || to == null || !from.IsIntFormat() || !to.IsIntFormat())
					{
						Debug.LogFormat("Launch Scouter Iterator Failed prefix={0} / numberFormat={1} / from={2} / to={3} / loop={4}", prefix, numberFormat, from, to, count);
						Application.Quit();
						return false;
					}

					iteratorResultFile = GetArg("-iterateResultFile") ?? WRITE_DIR + string.Format("ITERATOR#{0}_{1}_to_{2}#loop_{3}#{4}", prefix, fromInt, toInt, count, DateTime.Now.ToString("yyyy-MM-ddTHH-mm-ss"));

					Debug.LogFormat(">>>>> RUN SCOUTER ITERATOR >>>>> from={0} / to={1} / loop={2}", fromInt, toInt, count);

					// Inclusive range, and prefix is a composite format string. For example,
					// prefix "stage_{0}", numberFormat "000" and a range of 1 to 3 give stage_001,
					// stage_002 and stage_003. If from is greater than to, nothing is added and
					// the empty-list check below quits.
					for (int i = fromInt; i <= toInt; i++)
					{
						string stageName = string.Format(prefix, i.ToString(numberFormat));

						CheckStageFile(stageName);

						stageKeyList.Add(stageName);
						difficultyList.Add(ValidateDifficulty(difficulty));
						daCheckList.Add(daCheck != null ? Math.Max(Math.Min(daCheck.ToInt(), 100), 0) : 0);
						daProgressList.Add(daProgress != null ? Math.Max(Math.Min(daProgress.ToInt(), 100), 0) : 0);
						daTierStepList.Add(daTierStep != null ? Math.Max(Math.Min(daTierStep.ToInt(), 4), 0) : 0);
						boosterList.Add(booster ?? string.Empty);
						powerupList.Add(powerup ?? string.Empty);
					}
				}
				
				if (stageKeyList.Count == 0)
				{
					Debug.LogFormat("No Matching Stages");
					Application.Quit();
					return false;
				}

				SetupIterator(count, stageKeyList, difficultyList, daCheckList, daProgressList, daTierStepList, boosterList, powerupList);
			}
			else
			{
				// In normal mode, -stageName wins over -stageList when both are given, and either
				// one needs -loop.
				string stageName = GetArg("-stageName");
				string stageList = GetArg("-stageList");
				string count = GetArg("-loop");
				string difficulty = GetArg("-difficulty");
				string daCheck = GetArg("-daCheck");
				string daProgress = GetArg("-daProgress");
				string daTierStep = GetArg("-daTierStep");
				string booster = GetArg("-booster");
				string powerup = GetArg("-powerup");

				CurrentDifficulty = ValidateDifficulty(difficulty);

				int loopCount;

				List<string> stageKeyList = new List<string>();
				List<string> difficultyList = new List<string>();
				List<int> daCheckList = new List<int>();
				List<int> daProgressList = new List<int>();
				List<int> daTierStepList = new List<int>();
				List<string> boosterList = new List<string>();
				List<string> powerupList = new List<string>();

				Debug.LogFormat(">>>>> RUN SCOUTER >>>>> stageName={0} / stageList={1} / loop={2}", stageName, stageList, count);
				if (stageName != null && count != null)
				{
					CheckStageFile(stageName);

					loopCount = count.ToInt();
					if (loopCount == 0)
					{
						Debug.LogFormat("Launch Scouter Failed stageName={0} / count={1}", stageName, count);
						Application.Quit();
						return false;
					}

					stageKeyList.Add(stageName);
					difficultyList.Add(ValidateDifficulty(difficulty));
					daCheckList.Add(daCheck != null ? Math.Max(Math.Min(daCheck.ToInt(), 100), 0) : 0);
					daProgressList.Add(daProgress != null ? Math.Max(Math.Min(daProgress.ToInt(), 100), 0) : 0);
					daTierStepList.Add(daTierStep != null ? Math.Max(Math.Min(daTierStep.ToInt(), 4), 0) : 0);
					boosterList.Add(booster ?? string.Empty);
					powerupList.Add(powerup ?? string.Empty);
				}
				else if (stageList != null && count != null)
				{
					string stageListFile = string.Format("{0}{1}", LIST_DIR, stageList);
					string[] stages = File.ReadAllLines(stageListFile);

					loopCount = count.ToInt();
					if (loopCount == 0 || stages.Length < 1)
					{
						Debug.LogFormat("Launch Scouter Failed stageList={0} / count={1}", stageList, count);
						Application.Quit();
						return false;
					}

					foreach (string stage in stages)
					{
						if (!stage.IsNullOrEmpty())
						{
							// Line format is
							// stage,difficulty,daCheck,daProgress,daTierStep,booster,powerup, and
							// trailing fields may be left out. A line with no difficulty field
							// gets Tier0, not the -difficulty value. For example, "s1,tier2,50"
							// gives stage s1, the validated difficulty, daCheck 50, other values
							// 0, and no boosters or powerups.
							string[] contents = stage.Split(',');
							string stageKey = contents[0];
							string stageDifficulty = DEFAULT_TIER;

							if (1 < contents.Length)
							{
								stageDifficulty = ValidateDifficulty(contents[1]);
							}

							CheckStageFile(stageKey);

							stageKeyList.Add(stageKey);
							difficultyList.Add(stageDifficulty);
							daCheckList.Add(2 < contents.Length ? Math.Max(Math.Min(contents[2].ToInt(), 100), 0) : 0);
							daProgressList.Add(3 < contents.Length ? Math.Max(Math.Min(contents[3].ToInt(), 100), 0) : 0);
							daTierStepList.Add(4 < contents.Length ? Math.Max(Math.Min(contents[4].ToInt(), 4), 0) : 0);
							boosterList.Add(5 < contents.Length ? contents[5] : string.Empty);
							powerupList.Add(6 < contents.Length ? contents[6] : string.Empty);
						}
					}
				}
				else
				{
					Debug.LogFormat("Launch Scouter Failed stageName={0} / stageList={1} / count={2}", stageName, stageList, count);
					Application.Quit();
					return false;
				}

				Setup(loopCount, stageKeyList, difficultyList, daCheckList, daProgressList, daTierStepList, boosterList, powerupList);
			}
			return true;
		}

		/// <summary>
		/// A shuffle failure is tallied separately and ends the play with turn 0, so no row is
		/// written.
		/// </summary>
		public void ShuffleFailed()
		{
			failedByShuffle++;
			NextTest(0, false);
		}

		/// <summary>
		/// Records milestones for the current play. Iterator rows don't use tempDict, so the
		/// handler is skipped there.
		/// </summary>
		[Melvezo.Handler]
		private void Handler(AutoPlay.CurrentProgress msg)
		{
			if (isIteratorMode)
				return;

			foreach (int i in ACHIEVE_PERCENT)
			{
				// Progress is a 0–1 fraction, and the ContainsKey check keeps the first turn past
				// each threshold. For example, progress 0.65 on turn 7 records turn 7 for 60, 40
				// and 20 where these are not yet set, but not for 80.
				if (i / 100f < msg.Progress && !tempDict.ContainsKey(i.ToString()))
				{
					tempDict.Add(i.ToString(), msg.Turn);
				}
			}
			// Only the first matching branch records, so with MaxActionCount 15, turn 5 is stored
			// as 5T and never as X-10T.
			if (msg.Turn == 5)
			{
				tempDict.Add(P_5T, msg.Progress);
			}
			else if (msg.Turn == 10)
			{
				tempDict.Add(P_10T, msg.Progress);
			}
			else if (msg.MaxActionCount - msg.Turn == 10)
			{
				tempDict.Add(P_X_10T, msg.Progress);
			}
			else if (msg.MaxActionCount - msg.Turn == 5)
			{
				tempDict.Add(P_X_5T, msg.Progress);
			}
			else if (msg.MaxActionCount == msg.Turn)
			{
				tempDict.Add(P_XT, msg.Progress);
			}
		}

		[Melvezo.Handler]
		private void Handler(StageEnterDirect.VerifiedBoosterTargetsCount msg)
		{
			boosterSpace = msg.Count;
		}

		/// <summary>
		/// Disabling vSync is needed for targetFrameRate to take effect; the previous vSync count
		/// is kept for Deaccelate.
		/// </summary>
		private void Accelate()
		{
			Time.timeScale = MT.Model.ScouterOptions.TimeMultifly;
			vsyncCount = QualitySettings.vSyncCount;
			QualitySettings.vSyncCount = 0;
			Application.targetFrameRate = MT.Model.ScouterOptions.FrameLimit;
		}

		/// <summary>
		/// Restores vSync, but sets a fixed target frame rate of 60 and a time scale of 1 rather
		/// than earlier values.
		/// </summary>
		private void Deaccelate()
		{
			Time.timeScale = 1.0f;
			QualitySettings.vSyncCount = vsyncCount;
			Application.targetFrameRate = 60;
		}

		/// <summary>
		/// Returns the token after the first occurrence of name, or null when the name is absent or
		/// is the last token. Unlike IsArg, it has no mobile check.
		/// </summary>
		private string GetArg(string name)
		{
			var args = Environment.GetCommandLineArgs();
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == name && args.Length > i + 1)
				{
					return args[i + 1];
				}
			}
			return null;
		}

		private bool IsArg(string name)
		{
			// On Android and iOS every flag reads as absent, so CheckPlayScouter never starts a
			// run there.
			if (UnityPlatform.IsAndroid || UnityPlatform.IsIOS)
				return false;

			var args = Environment.GetCommandLineArgs();
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == name)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Batch-only 100-character bar for normal mode: each stage owns 100/stageCount cells,
		/// filled in proportion to loopCount/totalCount. For example, with 4 stages, stageIndex 1
		/// and loop 5 of 10: 25 * 0.5 + 25 = 37 '@', then 63 '_'.
		/// </summary>
		private string GetProgressString()
		{
			if (!isBatchmode)
				return string.Empty;

			string progress = "\n[[";
			int stageCount = PROGRESS_LENGTH;
			float unitStage = stageCount / (float)stageNameList.Count;
			float pulsStage = loopCount / (float)totalCount * unitStage;
			int leftBar = Math.Min((int)(pulsStage + unitStage * stageIndex), stageCount);
			for (int i = 0; i < leftBar; i++)
			{
				progress += "@";
			}
			for (int i = 0; i < stageCount - leftBar; i++)
			{
				progress += "_";
			}
			progress += "]]";
			return progress;
		}

		/// <summary>
		/// The same bar for one-by-one mode with the roles swapped: each pass owns 100/totalCount
		/// cells, filled by stage position. For example, totalCount 2, loopCount 0 and stageIndex 2
		/// of 4 give 50 * 0.5 = 25 '@'.
		/// </summary>
		private string GetOneByOneProgressString()
		{
			if (!isBatchmode)
				return string.Empty;

			string progress = "\n[[";
			int stageCount = PROGRESS_LENGTH;
			float unitStage = stageCount / (float)totalCount;
			float pulsStage = stageIndex / (float)stageNameList.Count * unitStage;
			int leftBar = Math.Min((int)(pulsStage + unitStage * loopCount), stageCount);
			for (int i = 0; i < leftBar; i++)
			{
				progress += "@";
			}
			for (int i = 0; i < stageCount - leftBar; i++)
			{
				progress += "_";
			}
			progress += "]]";
			return progress;
		}

		/// <summary>
		/// Starts stage stageIndex with its per-stage settings, resetting the watchdog timer first;
		/// it does nothing once the index is past the list.
		/// </summary>
		private void CallNextStage()
		{
			if (stageNameList.Count <= stageIndex)
				return;

			currentStageTime = 0.0f;

			if (!UseOriginalDifficulty())
			{
				CurrentDifficulty = difficultyList[stageIndex];
			}

			// Negative entries skip the assignment and keep the previous option value; lists built
			// by CheckPlayScouter are clamped to 0 or more.
			if (stageIndex < daCheckList.Count && 0 <= daCheckList[stageIndex])
			{
				MT.Model.DifficultyOptions.AssistCheck = daCheckList[stageIndex];
			}
			if (stageIndex < daProgressList.Count && 0 <= daProgressList[stageIndex])
			{
				MT.Model.DifficultyOptions.AssistProgress = daProgressList[stageIndex];
			}
			if (stageIndex < daTierStepList.Count && 0 <= daTierStepList[stageIndex])
			{
				MT.Model.DifficultyOptions.AssistTierStep = daTierStepList[stageIndex];
			}

			bool useBooster1;
			bool useBooster2;
			bool useBooster3;
			if (stageIndex < boosterList.Count)
			{
				BoosterStringToBool(boosterList[stageIndex], out useBooster1, out useBooster2, out useBooster3);
			}
			else
			{
				useBooster1 = false;
				useBooster2 = false;
				useBooster3 = false;
			}

			int rocket;
			int butterfly;
			int bomb;
			int cube;
			if (stageIndex < powerupList.Count)
			{
				PowerupStringToInt(powerupList[stageIndex], out rocket, out butterfly, out bomb, out cube);
			}
			else
			{
				rocket = 0;
				butterfly = 0;
				bomb = 0;
				cube = 0;
			}

			// Stage objects are requested only for file-name launches outside iterator mode,
			// matching the flag CheckStageFile passes to StageFile.Load.
			bool useStageObject = !useStageId && !isIteratorMode;

			StagePlayInfo playInfo = useStageId ? StagePlayInfo.CreateWithId(stageNameList[stageIndex]) : StagePlayInfo.CreateWithFileName(stageNameList[stageIndex], useStageObject);
			playInfo.UseBooster1 = useBooster1;
			playInfo.UseBooster2 = useBooster2;
			playInfo.UseBooster3 = useBooster3;
			playInfo.Rocket = rocket;
			playInfo.Butterfly = butterfly;
			playInfo.Bomb = bomb;
			playInfo.Cube = cube;

			// The prepare dialog is skipped so automated play starts without input.
			AppStateModule.StartStageCall call = new AppStateModule.StartStageCall() { PlayInfo = playInfo, SkipPrepareDialog = true };
			call.Dispatch();
		}

		/// <summary>
		/// Maps user input to a canonical difficulty id. Null or unknown input gives Tier0, and any
		/// casing of original gives ORIGINAL. Otherwise it returns the table row's own Id, so input
		/// that differs only in case comes back in the row's spelling.
		/// </summary>
		private string ValidateDifficulty(string difficulty)
		{
			if (difficulty == null)
			{
				return DEFAULT_TIER;
			}

			if (difficulty.ToUpper() == ORIGINAL_DIFFICULTY)
			{
				return ORIGINAL_DIFFICULTY;
			}

			foreach (MT.Model.DifficultyRow row in MT.Model.GameDB.DifficultyTable.Rows)
			{
				if (row.Id.ToLower() == difficulty.ToLower())
					return row.Id;
			}

			return DEFAULT_TIER;
		}

		/// <summary>
		/// Tokens are joined with '+': "1+3" enables boosters 1 and 3. Other tokens are ignored,
		/// and null enables none.
		/// </summary>
		private void BoosterStringToBool(string boosters, out bool b1, out bool b2, out bool b3)
		{
			b1 = false;
			b2 = false;
			b3 = false;

			if (boosters == null)
				return;

			var split = boosters.Split('+');
			foreach (var item in split)
			{
				if (item == "1")
					b1 = true;
				if (item == "2")
					b2 = true;
				if (item == "3")
					b3 = true;
			}
		}

		/// <summary>
		/// Values are joined with '#' in the order rocket, butterfly, bomb, cube, as CallNextStage
		/// passes them: "2#0#1" gives 2, 0, 1, and 0 for the missing fourth.
		/// </summary>
		private void PowerupStringToInt(string powerups, out int p1, out int p2, out int p3, out int p4)
		{
			var split = powerups.Split('#');
			p1 = split.Length > 0 ? split[0].ToInt() : 0;
			p2 = split.Length > 1 ? split[1].ToInt() : 0;
			p3 = split.Length > 2 ? split[2].ToInt() : 0;
			p4 = split.Length > 3 ? split[3].ToInt() : 0;
		}

		/// <summary>
		/// One row per successful normal-mode play. It holds the play number, the final turn, and
		/// the turn each threshold was first passed (or the final turn if never). Then come a blank
		/// spacer and the progress at each turn milestone, or "100%" when that turn was never
		/// reported. The 12 values line up with PrepareCSVWriter's 12 header labels.
		/// </summary>
		private void WriteLine(int turn)
		{
			setList.Add(loopCount.ToString());
			setList.Add(turn.ToString());
			foreach (int i in ACHIEVE_PERCENT)
			{
				setList.Add(tempDict.ContainsKey(i.ToString()) ? tempDict[i.ToString()].ToString() : turn.ToString());
			}
			setList.Add(string.Empty);
			// ToString("P") multiplies the fraction by 100 and adds a percent sign.
			setList.Add((tempDict.ContainsKey(P_5T) ? tempDict[P_5T].ToString("P") : "100%"));
			setList.Add((tempDict.ContainsKey(P_10T) ? tempDict[P_10T].ToString("P") : "100%"));
			setList.Add((tempDict.ContainsKey(P_X_10T) ? tempDict[P_X_10T].ToString("P") : "100%"));
			setList.Add((tempDict.ContainsKey(P_X_5T) ? tempDict[P_X_5T].ToString("P") : "100%"));
			setList.Add((tempDict.ContainsKey(P_XT) ? tempDict[P_XT].ToString("P") : "100%"));
			writer.AddSet(setList);
			setList.Clear();
		}

		/// <summary>
		/// Appends the failure counts after the play rows, only for nonzero counters, and zeroes
		/// them for the next stage.
		/// </summary>
		private void WriteFailed()
		{
			writer.AddLine(string.Empty, -1);
			if (0 < failedByError)
			{
				writer.AddLine("에러실패", -1);
				writer.AddValue("에러실패", failedByError.ToString());
				failedByError = 0;
			}
			if (0 < failedByShuffle)
			{
				writer.AddLine("셔플실패", -1);
				writer.AddValue("셔플실패", failedByShuffle.ToString());
				failedByShuffle = 0;
			}
		}

		/// <summary>
		/// One iterator row per stage, matching PrepareCSVWriterIterator's four labels; a
		/// booster-space count of 10 or more is left blank. The counters are zeroed for the next
		/// stage.
		/// </summary>
		private void WriteLineIterator()
		{
			setList.Add(stageNameList[stageIndex]);
			setList.Add(failedByError.ToString());
			setList.Add(failedByShuffle.ToString());
			setList.Add(boosterSpace < 10 ? boosterSpace.ToString() : string.Empty);
			failedByError = 0;
			failedByShuffle = 0;
			boosterSpace = 0;

			writer.AddSet(setList);
			setList.Clear();
		}

		/// <summary>
		/// Starts a new pass line labelled with the 1-based pass number, and resets the pass total.
		/// </summary>
		private void WriteOneByOneNewLine()
		{
			totalTryCount = 0;
			writer.AddLine((loopCount + 1).ToString(), -1);
		}

		/// <summary>
		/// Stores this stage's attempts under the current pass, adds them to the pass total, and
		/// resets the attempt counter for the next stage.
		/// </summary>
		private void WriteOneByOne()
		{
			writer.AddValue(loopCount + 1, tryCount.ToString());
			totalTryCount += tryCount;
			tryCount = 0;
		}

		/// <summary>
		/// The file name follows
		/// stage_difficulty_[DA]check#progress#tierstep_[B]boosters_[P]powerups_timestamp, e.g.
		/// s1_Tier0_[DA]50#30#2_[B]1+2_[P]1#0#0#0_&lt;timestamp&gt;.csv. Missing booster or powerup
		/// entries print as 0.
		/// </summary>
		private void WriteToFile()
		{
			string stageFile = string.Format("{0}_{1}_[DA]{3}#{4}#{5}_[B]{6}_[P]{7}_{2}", stageNameList[stageIndex], difficultyList[stageIndex].ToString(), DateTime.Now.ToString("yyyy-MM-ddTHH-mm-ss"), stageIndex < daCheckList.Count ? daCheckList[stageIndex] : 0, stageIndex < daProgressList.Count ? daProgressList[stageIndex] : 0, stageIndex < daTierStepList.Count ? daTierStepList[stageIndex] : 0, stageIndex < boosterList.Count ? boosterList[stageIndex] : "0", stageIndex < powerupList.Count ? powerupList[stageIndex] : "0");
			Directory.CreateDirectory(WRITE_DIR);
			writer.Write(string.Format("{0}{1}.csv", WRITE_DIR, stageFile));
		}

		private void WriteToFileIterator()
		{
			Directory.CreateDirectory(WRITE_DIR);
			writer.Write(iteratorResultFile + ".csv");
		}

		/// <summary>
		/// Reuses one writer and clears it before the header, so each stage's file starts empty.
		/// The header labels must stay in step with WriteLine.
		/// </summary>
		private void PrepareCSVWriter()
		{
			if (writer == null)
				writer = new CSVWriter();
			writer.CleanUp();

			writer.AddLine("순번", -1);
			writer.AddLine(string.Format(ACHIEVE_STRING, PROGRESS_LENGTH), -1);
			foreach (int i in ACHIEVE_PERCENT)
			{
				writer.AddLine(string.Format(ACHIEVE_STRING, i), -1);
			}
			writer.AddLine(string.Empty, -1);
			writer.AddLine("5턴", -1);
			writer.AddLine("10턴", -1);
			writer.AddLine("X-10턴", -1);
			writer.AddLine("X-5턴", -1);
			writer.AddLine("X턴", -1);
		}

		/// <summary>
		/// Without one-by-one, it writes four labels matching WriteLineIterator. With one-by-one,
		/// index 0 receives every stage name plus a total label, while WriteOneByOne and NextTest
		/// later add values at index loopCount + 1, one per pass.
		/// </summary>
		private void PrepareCSVWriterIterator()
		{
			if (writer == null)
				writer = new CSVWriter();
			writer.CleanUp();

			writer.AddLine("스테이지", -1);
			if (!oneByOne)
			{
				writer.AddLine("에러실패", -1);
				writer.AddLine("셔플실패", -1);
				writer.AddLine("부스터자리부족", -1);
			}
			else
			{
				foreach (string stage in stageNameList)
				{
					writer.AddValue(0, stage);
				}
				writer.AddValue(0, "총 시도");
				WriteOneByOneNewLine();
			}
		}

		/// <summary>
		/// Checks a stage before the run starts. With ids, the id is mapped to the row's file only
		/// locally; the caller keeps the id, which CallNextStage later passes to CreateWithId. A
		/// failure is reported only by logging and Application.Quit, and nothing is returned, so
		/// the caller still adds the stage.
		/// </summary>
		private void CheckStageFile(string stageName)
		{
			if (useStageId)
			{
				MT.Model.StageRow row = MT.Model.GameDB.StageTable.IdMap.GetOrDefault(stageName);
				if (row == null)
				{
					Debug.LogFormat("Launch Scouter Failed stageId is invalid={0}", stageName);
					Application.Quit();
					return;
				}
				else
				{
					stageName = row.File;
				}
			}

			StageFile file = StageFile.Load(stageName, false, (!useStageId && !isIteratorMode));
			if (file == null)
			{
				Debug.LogFormat("Launch Scouter Iterator Failed stageName={0}", stageName);
				Application.Quit();
			}
		}

		/// <summary>
		/// Returns the stored difficulty state to the default level and clears the try count and
		/// bonus. Under ORIGINAL difficulty, this makes each stage's set of plays (normal branch)
		/// or each pass (one-by-one) start fresh.
		/// </summary>
		private void ResetDifficulty()
		{
			MT.Model.BasicStorage.LastPlayTime = DateTime.Now.ToClockTime();
			MT.Model.BasicStorage.DifficultyLevel = MT.Model.DifficultyOptions.DefaultLevel;
			MT.Model.BasicStorage.DifficultyUpdateTime = DateTime.Now.ToClockTime();
			MT.Model.BasicStorage.LevelTryCount = 0;
			MT.Model.BasicStorage.StageBonusType = MT.BonusType.None;
		}

		/// <summary>
		/// Formats the current stage's assist values as "DA = check|progress|tierstep", using 0
		/// where a list is shorter than the index.
		/// </summary>
		private string GetDaString()
		{
			return string.Format("DA = {0}|{1}|{2}",
				(stageIndex < daCheckList.Count ? daCheckList[stageIndex] : 0),
				(stageIndex < daProgressList.Count ? daProgressList[stageIndex] : 0),
				(stageIndex < daTierStepList.Count ? daTierStepList[stageIndex] : 0));
		}

		/// <summary>
		/// Dispatched once from Setup or SetupIterator when the run is a command-line batch run.
		/// </summary>
		public class BatchModeStarted : Melvezo.MessageBase { }
	}
}
