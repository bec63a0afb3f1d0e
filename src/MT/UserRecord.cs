/*
 * User statistics records. Most types are integer counters kept in StashStorage under
 * "USER_RECORD_" plus the type name. Get derives episode progress, level progress and Facebook
 * connection from live game state instead. UserRecordData carries the result. Its StringArg stores
 * episodes as "chapter_episode", and its helpers parse, step back from and flatten such names
 * using StoryQuestDB chapter sizes.
 */
using System;
using Melvezo;
using MT.Model;
using NPA;

namespace MT
{
    [Serializable]
    public struct UserRecordData
    {
        public UserRecordType   Type;
        public int              IntArg;
        public string           StringArg;

        public void Clear()
        {
            IntArg = 0;
            // For ClearEpisode, "0_0" serves as the empty value; other types get null.
            StringArg = Type == UserRecordType.ClearEpisode ? "0_0" : null;
        }

        public string EpisodeName
        {
            get { return StringArg; }
            set
            {
                // The setter normalizes its input: "3_07" is stored as "3_7", and a malformed name
                // becomes "0_0".
                ParseEpisodeName(value, out int chapterNum, out int episodeNum);
                StringArg = GetEpisodeName(chapterNum, episodeNum);
            }
        }

        public static string GetEpisodeName(int chapterNum, int episodeNum)
        {
            return chapterNum + "_" + episodeNum;
        }

        public static string GetPrevEpisodeName(int chapterNum, int episodeNum)
        {
            // The first episode, 1_1, has no predecessor, so the result is the empty value "0_0".
            if( chapterNum == 1 && episodeNum == 1 )
                return GetEpisodeName(0, 0);

            if (1 < episodeNum)
            {
                episodeNum--;
            }
            else
            {
                // The previous chapter's last episode comes from the chapter's episode count.
                // StoryQuestDB.Data is indexed from zero, so (3, 1) becomes chapter 2 with episode
                // Data[1].Count.
                chapterNum--;
                episodeNum = StoryQuestDB.Data[chapterNum - 1].Count;
            }

            return GetEpisodeName(chapterNum, episodeNum);
        }

        public static void ParseEpisodeName(string episodeName, out int chapterNum, out int episodeNum)
        {
            chapterNum = 0;
            episodeNum = 0;

            string[] splits = episodeName.Split('_');
            // The name must split into exactly two parts, and both must read as non-zero.
            // Otherwise both outputs stay 0.
            if (splits.Length != 2)
                return;

            int tempChapterNum = splits[0].ToInt(0);
            int tempDayNum = splits[1].ToInt(0);

            if (tempChapterNum == 0 || tempDayNum == 0)
                return;

            chapterNum = tempChapterNum;
            episodeNum = tempDayNum;
        }

        /// <summary>
        /// Turns a name into a 1-based position across all chapters. "3_2" gives Data[0].Count +
        /// Data[1].Count + 2, and an invalid name gives 0.
        /// </summary>
        public static int ConvertEpisodeNameToInt(string episodeName)
        {
            ParseEpisodeName(episodeName, out int chapterNum, out int episodeNum);
            if (chapterNum == 0 || episodeNum == 0)
                return 0;

            int count = 0;
            for (int i = 0; i < (chapterNum - 1); ++i)
                count += StoryQuestDB.Data[i].Count;

            count += episodeNum;
            return count;
        }
    }

    public class UserRecord
    {
        public static void Increase(UserRecordType type, int amount = 1)
        {
            // Zero and negative amounts are ignored, so a counter never decreases through this
            // call.
            if (amount <= 0)
                return;

            if (CheckUseStorage(type) == false)
            {
                UnityEngine.Debug.LogWarning("UserRecord.Increase, Storage에 저장하지 않는 타입의 레코드입니다. type=" + type);
                return;
            }

            IncreaseStorageData(type, amount);
        }

        public static UserRecordData Get(UserRecordType type)
        {
            // Type is set before any branch, so the record always names the type asked for. A type
            // that no branch handles comes back with IntArg 0 and StringArg null.
            var data = new UserRecordData() { Type = type };

            if (CheckUseStorage(type))
            {
                //step.Storage
                data.IntArg = GetStorageData(type);
            }
            else if (type == UserRecordType.ClearEpisode)
            {
                int chapterNum = StoryStorage.CurrentAreaNumber;
                int dayNum = StoryStorage.CurrentDayNumber;
                // The current day is not yet cleared, so the last cleared episode is the one
                // before it.
                data.EpisodeName = UserRecordData.GetPrevEpisodeName(chapterNum, dayNum);
            }
            else if (type == UserRecordType.ClearLevel)
            {
                // The current stage is still in progress, so one less is the highest cleared
                // level.
                data.IntArg = SyncResources.StageNumber - 1;
            }
            else if (type == UserRecordType.ConnectFacebook)
            {
                //step.SNS
                var toyModule = GameSystem.FindModule<ToyModule>();
                // Stores 1 when the module exists and reports a Facebook connection, and 0
                // otherwise, including when the module is missing.
                int connect = (toyModule != null && toyModule.IsSnsConnected(NPSnsType.FACEBOOK) == true ? 1 : 0);
                data.IntArg = connect;
            }
            else
            {
                UnityEngine.Debug.LogWarning("UserRecord.Get, 유효하지 않은 타입의 레코드입니다. type=" + type);
            }

            return data;
        }

        public static void Dev_ClearStorageData()
        {
            var enumValues = Enum.GetValues(typeof(UserRecordType));

            foreach (UserRecordType type in enumValues)
            {
                if (CheckUseStorage(type) == false)
                    continue;

                StashStorage.RemoveInt("USER_RECORD_" + type);
            }

            // SaveNow is called so that the removals are written to storage at once.
            StorageModule.SaveNow<StashStorage>();
        }

        public static void Dev_Set(UserRecordType type, int value)
        {
            if (value < 0)
                return;

            if (CheckUseStorage(type) == false)
            {
                UnityEngine.Debug.LogWarning("UserRecord.Dev_Set, Storage에 저장하지 않는 타입의 레코드입니다. type=" + type);
                return;
            }

            StashStorage.SetInt("USER_RECORD_" + type, value);
        }

        private static int GetStorageData(UserRecordType type)
        {
            int value = StashStorage.GetInt("USER_RECORD_" + type, 0);
            return value;
        }

        private static void IncreaseStorageData(UserRecordType type, int amount)
        {
            // Read-add-write on the same key. A counter that was never written starts from the
            // default 0.
            int value = GetStorageData(type);
            StashStorage.SetInt("USER_RECORD_" + type, value + amount);
        }

        /// <summary>
        /// These seven types are the only ones kept as stored counters. Every other type is either
        /// derived in Get or rejected.
        /// </summary>
        private static bool CheckUseStorage(UserRecordType type)
        {
            switch (type)
            {
                case UserRecordType.GetAttendanceReward:
                case UserRecordType.UseCoin:
                case UserRecordType.UseButterfly:
                case UserRecordType.SendHeart:
                case UserRecordType.ShareSnapshot:
                case UserRecordType.WatchAdvertisement:
                case UserRecordType.UseBomb:
                    return true;
            }
            return false;
        }
    }
}
