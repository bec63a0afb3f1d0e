/*
 * Wraps the static StashStorage so that every key read or written through this instance is
 * remembered by kind, letting RemoveAll delete those entries later. Int and string keys have their
 * own sets, while DateTime and TimeSpan keys share one set and are removed through RemoveTime.
 * Getters also record keys, so a key that was only read with its default is removed as well.
 * SaveNow asks the storage module to persist StashStorage.
 */
using System;
using System.Collections.Generic;
using Melvezo;
using MT.Model;

namespace MT
{
    /// <summary>
    /// 값에 대한 키들을 자동으로 관리해주는 저장 세트 클래스입니다.
    /// <para>Stash Storage 관련 API를 대체할 수 있습니다.</para>
    /// </summary>
    public class StashStorageSet
    {
        private HashSet<string> intKeys = new HashSet<string>();
        private HashSet<string> stringKeys = new HashSet<string>();
        /// <summary>
        /// Shared by DateTime and TimeSpan keys because both kinds are removed with RemoveTime.
        /// </summary>
        private HashSet<string> longKeys = new HashSet<string>();

        #region Int API

        public void SetInt(string key, int value)
        {
            intKeys.Add(key);
            StashStorage.SetInt(key, value);
        }

        public int GetInt(string key, int defValue = 0)
        {
            intKeys.Add(key);
            return StashStorage.GetInt(key, defValue);
        }

        public bool RemoveInt(string key)
        {
            // The key is dropped from the set whatever the storage call returns.
            intKeys.Remove(key);
            return StashStorage.RemoveInt(key);
        }

        #endregion

        #region String API

        public void SetString(string key, string value)
        {
            stringKeys.Add(key);
            StashStorage.SetString(key, value);
        }

        public string GetString(string key, string defValue = null)
        {
            stringKeys.Add(key);
            return StashStorage.GetString(key, defValue);
        }

        public bool RemoveString(string key)
        {
            stringKeys.Remove(key);
            return StashStorage.RemoveString(key);
        }

        #endregion

        #region DateTime API

        public void SetDateTime(string key, DateTime value)
        {
            longKeys.Add(key);
            StashStorage.SetDateTime(key, value);
        }

        public DateTime GetDateTime(string key, DateTime defValue)
        {
            longKeys.Add(key);
            return StashStorage.GetDateTime(key, defValue);
        }

        #endregion

        #region TimeSpan API

        public void SetTimeSpan(string key, TimeSpan value)
        {
            longKeys.Add(key);
            StashStorage.SetTimeSpan(key, value);
        }

        public TimeSpan GetTimeSpan(string key, TimeSpan defValue)
        {
            longKeys.Add(key);
            return StashStorage.GetTimeSpan(key, defValue);
        }

        #endregion TimeSpan API

        public bool RemoveTime(string key)
        {
            longKeys.Remove(key);
            return StashStorage.RemoveTime(key);
        }

        /// <summary>
        /// With clearKeys false the recorded keys are kept, so a later RemoveAll removes the same
        /// keys again, including any that were set again in between.
        /// </summary>
        public void RemoveAll(bool clearKeys = true)
        {
            foreach (string key in intKeys)
                StashStorage.RemoveInt(key);

            foreach (string key in stringKeys)
                StashStorage.RemoveString(key);

            foreach (string key in longKeys)
                StashStorage.RemoveTime(key);

            if (clearKeys == true)
            {
                intKeys.Clear();
                stringKeys.Clear();
                longKeys.Clear();
            }
        }

        public void SaveNow()
        {
            StorageModule.SaveNow<StashStorage>();
        }
    }
}
