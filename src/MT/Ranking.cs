/*
 * Keeps a score leaderboard in which each entry's rank and position are derived from the scores.
 * Entries live in a dictionary keyed by Id for lookup and in a list for ordered access. Add,
 * Update and Remove change the dictionary and mark the ranking dirty. Recalculate rebuilds the
 * list from the dictionary, sorts it and assigns ranks. It dispatches a Changed message for each
 * entry whose rank or order moved, then RecalculateFinished. JSON round-trips keep only the raw
 * fields and rebuild ranks on load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Melvezo;
using Newtonsoft.Json;

namespace MT
{
    /// <summary>
    /// A value type, so a changed copy must be written back into both collections, as Recalculate
    /// does.
    /// </summary>
    public struct RankingInfo : IEquatable<RankingInfo>
    {
        public string Id;
        public string DisplayName;
        public int Rank;
        public int Order;
        public int Score;
        public bool IsFriend;

        /// <summary>
        /// Add and Update call this so ranks from the caller never survive; only Recalculate
        /// assigns them.
        /// </summary>
        public void ResetRankAndOrder()
        {
            Rank = 0;
            Order = 0;
        }
        
        #region IEquatable
        
        /// <summary>
        /// Rank and Order are compared too, so an entry differing only in those fields counts as
        /// changed in Update.
        /// </summary>
        public bool Equals(RankingInfo other)
        {
            return string.Equals(Id, other.Id) && string.Equals(DisplayName, other.DisplayName) && Rank == other.Rank && Order == other.Order && Score == other.Score && IsFriend == other.IsFriend;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is RankingInfo && Equals((RankingInfo) obj);
        }

        /// <summary>
        /// Combines the same six fields as Equals with multiply-by-397 and xor; unchecked lets the
        /// products wrap instead of throwing.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (Id != null ? Id.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (DisplayName != null ? DisplayName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ Rank;
                hashCode = (hashCode * 397) ^ Order;
                hashCode = (hashCode * 397) ^ Score;
                hashCode = (hashCode * 397) ^ IsFriend.GetHashCode();
                return hashCode;
            }
        }

        #endregion
    }
    
    public class Ranking : ResettableEntity
    {
        #region Message

        public class Changed : MessageBase
        {
            public Ranking Ranking;
            public RankingInfo Info;
        }

        public class RecalculateFinished : MessageBase
        {
            public Ranking Ranking;
        }

        #endregion Message

        #region Field

        private Dictionary<string, RankingInfo> infoDic = new Dictionary<string, RankingInfo>();
        private List<RankingInfo> infos = new List<RankingInfo>();

        /// <summary>
        /// One instance of each message is reused, so a listener's fields are overwritten by the
        /// next dispatch.
        /// </summary>
        private Changed changedMsg = new Changed();
        private RecalculateFinished recalculateFinishedMsg = new RecalculateFinished();

        #endregion Field

        #region Property

        /// <summary>
        /// Recalculate does nothing while this is false.
        /// </summary>
        public bool IsDirty { get; private set; } = false;

        #endregion Property

        #region IResettable
        
        protected override bool OnSetup()
        {
            return true;
        }

        protected override void OnCleanup()
        {
        }
        
        #endregion IResettable

        /// <summary>
        /// Dictionary.Add throws on a duplicate or null Id, so use AddOrUpdate when the entry may
        /// exist.
        /// </summary>
        public void Add(RankingInfo info, bool recalculate = false)
        {
            info.ResetRankAndOrder();
            infoDic.Add(info.Id, info);
            infos.AddIfNotExist(info);
            IsDirty = true;

            if (recalculate)
            {
                Recalculate();
            }
        }
        
        /// <summary>
        /// Returns false only for an unknown Id. Only the dictionary is replaced, so GetAt and
        /// ToJson show the new values after the next Recalculate.
        /// </summary>
        public bool Update(RankingInfo info, bool recalculate = true)
        {
            if (!infoDic.ContainsKey(info.Id))
            {
                return false;
            }

            var isChanged = infoDic[info.Id].Equals(info) == false;
            if (isChanged)
            {
                info.ResetRankAndOrder();

                infoDic[info.Id] = info;
                IsDirty = true;

                if (recalculate)
                {
                    Recalculate();
                }
            }

            return true;
        }
        
        /// <summary>
        /// Update's own default would recalculate, but this passes false unless the caller asks.
        /// </summary>
        public void AddOrUpdate(RankingInfo info, bool recalculate = false)
        {
            if (Update(info, recalculate) == false)
            {
                Add(info, recalculate);
            }
        }

        public bool Remove(string id, bool recalculate = false)
        {
            if (infoDic.Remove(id))
            {
                infos.Remove(info => info.Id == id);
                IsDirty = true;
                if (recalculate)
                {
                    Recalculate();
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Indexes the list order from the last Recalculate, and changes neither IsDirty nor the
        /// ranks.
        /// </summary>
        public void RemoveAt(int index)
        {
            var info = infos[index];
            
            infos.RemoveAt(index);
            infoDic.Remove(info.Id);
        }

        public bool IsExist(string id)
        {
            return infoDic.ContainsKey(id);
        }

        /// <summary>
        /// The indexer throws KeyNotFoundException for an unknown Id; check IsExist first.
        /// </summary>
        public RankingInfo Get(string id)
        {
            return infoDic[id];
        }

        public RankingInfo GetAt(int index)
        {
            return infos[index];
        }

        public int GetCount()
        {
            return infos.Count;
        }

        public void Recalculate()
        {
            if (IsDirty == false)
            {
                return;
            }

            // The dictionary holds the current data, so the list is rebuilt from it and then
            // sorted by descending score; List.Sort is not stable, so equal scores may swap Order
            // between runs.
            infos.CopyFrom(infoDic.Values);

            infos.Sort((lhs, rhs) => rhs.Score.CompareTo(lhs.Score));

            var rank = 0;
            var rankBack = 0;
            for (int order = 0; order < infos.Count; ++order)
            {
                var info = infos[order];
                // Ties share a rank and the next score skips ahead. For scores 100, 90, 90 and 80
                // the ranks are 1, 2, 2 and 4, with Order 0 to 3.
                if (order > 0 && info.Score == infos[order - 1].Score)
                {
                    ++rankBack;
                }
                else
                {
                    rank += rankBack + 1;
                    rankBack = 0;
                }
                var isChanged = (info.Rank != rank || info.Order != order);
                info.Rank = rank;
                info.Order = order;
                infos[order] = info;
                infoDic[info.Id] = info;

                if (isChanged)
                {
                    changedMsg.Ranking = this;
                    changedMsg.Info = info;
                    changedMsg.Dispatch();
                }
            }

            IsDirty = false;

            recalculateFinishedMsg.Ranking = this;
            recalculateFinishedMsg.Dispatch();
        }
        
        public virtual void Clear()
        {
            infoDic.Clear();
            infos.Clear();
            IsDirty = false;
        }
        
        /// <summary>
        /// Writes only Id, DisplayName, Score and IsFriend in the current list order; Rank and
        /// Order are rebuilt on load.
        /// </summary>
        public string ToJson()
        {
            using (StringWriter sw = new StringWriter())
            {
                using (JsonTextWriter jw = new JsonTextWriter(sw))
                {
                    jw.StartArray();
                    
                    foreach (var info in infos)
                    {
                        jw.StartObject();
                        jw.Property("Id", info.Id);
                        jw.Property("DisplayName", info.DisplayName);
                        jw.Property("Score", info.Score);
                        jw.Property("IsFriend", info.IsFriend);
                        jw.End();
                    }

                    jw.End();

                    return sw.ToString();
                }
            }
        }

        public void FromJson(string json)
        {
            // Null or empty input leaves the current entries untouched; anything else replaces
            // them.
            if (string.IsNullOrEmpty(json))
            {
                return;
            }

            Clear();
            
            using (StringReader sr = new StringReader(json))
            {
                using (JsonTextReader jr = new JsonTextReader(sr))
                {
                    jr.Read();
                    jr.StartArray();
                    
                    while (jr.TryEndArray() == false)
                    {
                        jr.StartObject();

                        RankingInfo info;
                        info = new RankingInfo();
                        jr.Property("Id", out info.Id);
                        jr.Property("DisplayName", out info.DisplayName);
                        jr.Property("Score", out info.Score);
                        jr.Property("IsFriend", out info.IsFriend);
                        
                        infos.Add(info);
                        // A repeated Id in the JSON makes this throw, after the list has already
                        // taken the entry.
                        infoDic.Add(info.Id, info);

                        jr.EndObject();
                    }
                }
            }

            // Clear reset the flag, so it is set again to force the ranking.
            IsDirty = true;
            Recalculate();
        }

        /// <summary>
        /// Copies entries one by one without recalculating, leaving this ranking dirty for the
        /// caller's Recalculate.
        /// </summary>
        public void MergeFrom(Ranking other)
        {
            foreach (var info in other.infos)
            {
                AddOrUpdate(info);
            }
        }
    }
}
