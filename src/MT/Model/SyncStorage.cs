/*
 * Persists a queue of pending report requests and a server name to a JSON file, and restores them
 * on load. Serialize writes a top-level object whose "Requests" array holds one object per
 * request: the common fields first (type name, id, timestamp), then type-specific fields written
 * by whichever attributed overload the dispatcher picks. Deserialize reads the same layout back,
 * builds each request from its stored type name by reflection, and fills it through the matching
 * attributed Deserialize overload. State lives in static fields, so every instance reads and
 * writes the same ServerName and Requests.
 */
using MT.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using MT.Protocol;
using UnityEngine;
using Melvezo;

namespace MT.Model
{
    public class SyncStorage : Melvezo.LocalJsonStorage
    {
        /// <summary>
        /// Static, so it is shared by all instances; MakeDefault sets it to an empty string and
        /// Deserialize overwrites it from the file.
        /// </summary>
        public static string ServerName;
        /// <summary>
        /// Static queue shared by all instances; Deserialize clears it before refilling, so a load
        /// replaces rather than appends.
        /// </summary>
        public static List<PostReportReq> Requests = new List<PostReportReq>();

        /// <summary>
        /// Cache from a stored type name to its reflected Type, filled lazily by
        /// CreateRequestByName.
        /// </summary>
        private Dictionary<string, System.Type> nameToReqType = new Dictionary<string, System.Type>();
        private Melvezo.DynDispatcher dynDispatcher = new Melvezo.DynDispatcher();

        /// <summary>
        /// The dispatcher is set up with this instance in the constructor, before any save or load
        /// calls Dispatch.
        /// </summary>
        public SyncStorage()
            : base()
        {
            // Makes the written JSON indented.
            UseIndentedFormat = true;

            dynDispatcher.Setup(this);
        }

        public override string SavePath
        {
            get { return "SyncStorage.json"; }
        }

        /// <summary>
        /// Deserialize compares the version loaded from the file against this value, so raising it
        /// makes any older file be dropped in favour of defaults.
        /// </summary>
        public override int SaveFormatVersion
        {
            get { return 1; }
        }

        public override bool IOSBackupFlag
        {
            get { return false; }
        }

        /// <summary>
        /// Resets the shared static state; Deserialize also calls this when the stored version
        /// differs.
        /// </summary>
        public override void MakeDefault()
        {
            ServerName = string.Empty;
            Requests.Clear();
        }

        /// <summary>
        /// Writes { "ServerName": ..., "Requests": [ ... ] }. The order of properties here must
        /// match the reads in Deserialize.
        /// </summary>
        protected override void Serialize(JsonWriter w)
        {
            w.StartObject();
            w.Property("ServerName", ServerName);
            w.StartArrayProperty("Requests");
            foreach (var req in Requests)
                Serialize(w, req);
            w.End();
            w.End();
        }

        /// <summary>
        /// A version mismatch discards the whole file, including any queued requests, rather than
        /// trying to read it.
        /// </summary>
        protected override void Deserialize(JsonReader r)
        {
            if (LoadedFormatVersion != SaveFormatVersion)
            {
                MakeDefault();
                return;
            }

            r.StartObject();
            r.Property("ServerName", out ServerName);
            r.PropertyName("Requests");
            // Cleared only after ServerName has been read, so a load replaces the previous queue.
            Requests.Clear();

            r.StartArray();
            // TryEndArray returns false while array elements remain, so each pass reads one
            // request object.
            while (r.TryEndArray() == false)
            {
                var req = DeserializeRequest(r);
                // Entries whose type could not be read come back as null and are left out of the
                // list.
                if (req != null)
                    Requests.Add(req);
            }
            r.EndObject();
        }

        /// <summary>
        /// Writes a named array of ServerItem objects; an empty list produces an empty array.
        /// </summary>
        private void Serialize(JsonWriter w, string propertyName, List<ServerItem> items)
        {
            w.PropertyName(propertyName);
            w.StartArray();
            foreach (var item in items)
                Serialize(w, item);
            w.End();
        }

        /// <summary>
        /// Field order Type, IntArg, StringArg must match the reads in the ServerItem Deserialize
        /// overload.
        /// </summary>
        private void Serialize(JsonWriter w, ServerItem item)
        {
            w.StartObject();
            w.PropertyEnum("Type", item.Type);
            w.Property("IntArg", item.IntArg);
            w.Property("StringArg", item.StringArg);
            w.End();
        }

        /// <summary>
        /// Writes the fields common to every request, then hands off to the attributed overload for
        /// the rest, all inside one JSON object.
        /// </summary>
        private void Serialize(JsonWriter w, PostReportReq req)
        {
            w.StartObject();
            // The short class name is stored; CreateRequestByName later prefixes it with
            // "MT.Protocol." to find the type again.
            w.Property("Type", req.GetType().Name);
            w.Property("PostReportId", req.PostReportId);
            // ToBinary packs the DateTime into a long, and DeserializeRequest restores it with
            // DateTime.FromBinary.
            w.Property("TimestampUtc", req.TimestampUtc.ToBinary());

            try
            {
                // The attributed Serialize overloads below are the targets of this call. If it
                // throws, the error is logged and the object is still closed with only the common
                // fields.
                dynDispatcher.Dispatch("Serialize", w, req, true);
            }
            catch (Exception)
            {
                Debug.LogError("SyncStorage.Serialize(): Unknown Type: " + req.GetType().Name);
            }

            w.End();
        }

        [Melvezo.DynDispatch]
        void Serialize(JsonWriter w, StageStartedReqV2 req)
        {
            w.PropertyEnum("Kind", req.Kind);
            w.Property("StageNumber", req.StageNumber);
            w.PropertyEnum("Partner", req.Partner);
            Serialize(w, "UsedItems", req.UsedItems);
            Serialize(w, "AppliedItems", req.AppliedItems);
            w.Property("HeartCount", req.HeartCount);
            w.Property("IsInfiniteHeart", req.IsInfiniteHeart);
        }

        [Melvezo.DynDispatch]
        void Serialize(JsonWriter w, StageStartedReqV3 req)
        {
            w.PropertyEnum("Kind", req.Kind);
            w.Property("StageNumber", req.StageNumber);
            w.PropertyEnum("Partner", req.Partner);
            Serialize(w, "UsedItems", req.UsedItems);
            Serialize(w, "AppliedItems", req.AppliedItems);
            w.Property("HeartCount", req.HeartCount);
            w.Property("IsInfiniteHeart", req.IsInfiniteHeart);
        }

        [Melvezo.DynDispatch]
        void Serialize(JsonWriter w, ItemUsedReq req)
        {
            Serialize(w, "UsedItems", req.UsedItems);
        }

        [Melvezo.DynDispatch]
        void Serialize(JsonWriter w, StagePlayResultReqV2 req)
        {
            w.PropertyEnum("Kind", req.Kind);
            w.Property("StageNumber", req.StageNumber);
            w.Property("IsHardStage", req.IsHardStage);
            w.PropertyEnum("Partner", req.Partner);
            w.Property("IsCleared", req.IsCleared);
            w.Property("IsGiveUp", req.IsGiveUp);
            w.Property("TurnUsed", req.TurnUsed);
            w.Property("TurnLeft", req.TurnLeft);
            w.Property("RewardCoin", req.RewardCoin);
            w.Property("ObjectiveProgress", req.ObjectiveProgress);
            w.Property("ContinueCount", req.ContinueCount);
            w.Property("HeartCount", req.HeartCount);
            w.Property("IsInfiniteHeart", req.IsInfiniteHeart);
        }

        [Melvezo.DynDispatch]
        void Serialize(JsonWriter w, StoryRewardedReq req)
        {
            w.Property("RewardId", req.RewardId);
            Serialize(w, "RewardedItems", req.RewardedItems);
        }

        [Melvezo.DynDispatch]
        void Serialize(JsonWriter w, EventRewardedReq req)
        {
            w.Property("RewardId", req.RewardId);
            w.Property("RewardBundleId", req.RewardBundleId);
            Serialize(w, "RewardedItems", req.RewardedItems);
        }

        [Melvezo.DynDispatch]
        void Serialize(JsonWriter w, AdRewardedReq req)
        {
            w.Property("AdType", req.AdType);
            Serialize(w, "RewardedItems", req.RewardedItems);
        }

        [Melvezo.DynDispatch]
        void Serialize(JsonWriter w, StarUsedReq req)
        {
            w.Property("UsedStarCount", req.UsedStarCount);
        }

        [Melvezo.DynDispatch]
        void Serialize(JsonWriter w, CostumeBoughtReq req)
        {
            w.Property("CostumeKey", req.CostumeKey);
            w.Property("Price", req.CoinCost);
            w.Property("EventTicketCost", req.EventTicketCost);
        }

        [Melvezo.DynDispatch]
        void Serialize(JsonWriter w, CostumeBoughtReqV2 req)
        {
            w.Property("CostumeKey", req.CostumeKey);
            w.Property("Price", req.CoinCost);
            w.Property("EventTicketCost", req.EventTicketCost);
            w.Property("IsRewardedByAd", req.IsRewardedByAd);
        }

        [Melvezo.DynDispatch]
        void Serialize(JsonWriter w, PhotoStudioPlayedReq req)
        {
            w.Property("Group", req.Group);
            w.Property("PrevPhase", req.PrevPhase);
            w.Property("PrevLevel", req.PrevLevel);
            w.Property("Phase", req.Phase);
            w.Property("Level", req.Level);
            w.Property("IsCleared", req.IsCleared);
        }

        [Melvezo.DynDispatch]
        void Serialize(JsonWriter w, AdWatchedReq req)
        {
            w.PropertyEnum("Kind", req.Kind);
        }

        [Melvezo.DynDispatch]
        void Serialize(JsonWriter w, AdWatchedReqV2 req)
        {
            w.Property("UserAdTier", req.UserAdTier);
            w.PropertyEnum("Kind", req.Kind);
        }

        [Melvezo.DynDispatch]
        void Serialize(JsonWriter w, EventHappened req)
        {
            w.Property("EventName", req.EventName);
            w.Property("Args", req.Args);
        }

        /// <summary>
        /// Always assigns a fresh list, replacing any existing one on the request. An empty JSON
        /// array gives an empty list, not null.
        /// </summary>
        private void Deserialize(JsonReader r, string propertyName, out List<ServerItem> items)
        {
            r.PropertyName(propertyName);
            items = new List<ServerItem>();

            r.StartArray();
            while (r.TryEndArray() == false)
            {
                var item = new ServerItem();
                Deserialize(r, item);
                items.Add(item);
            }
        }

        private void Deserialize(JsonReader r, ServerItem item)
        {
            r.StartObject();
            r.PropertyEnum("Type", out item.Type);
            r.Property("IntArg", out item.IntArg);
            r.Property("StringArg", out item.StringArg);
            r.EndObject();
        }

        /// <summary>
        /// Reads one request object. On any exception during the type-specific read it logs the
        /// stored type name and returns null, which the caller skips.
        /// </summary>
        private PostReportReq DeserializeRequest(JsonReader r)
        {
            r.StartObject();

            PostReportReq req;
            string type;

            // The three common properties are read in the same order Serialize wrote them, before
            // the type-specific fields.
            r.Property("Type", out type);
            long postReportId;
            r.Property("PostReportId", out postReportId);
            long timestampUtc;
            r.Property("TimestampUtc", out timestampUtc);

            // May return null for an unknown name; that null is passed on into the dispatch, and
            // the catch below handles any resulting exception.
            req = CreateRequestByName(type);

            try
            {
                // Dispatch returns the filled request, and the result replaces req. The common id
                // and timestamp are applied only after that succeeds.
                req = dynDispatcher.Dispatch<PostReportReq>("Deserialize", r, req, false);
                req.PostReportId = postReportId;
                req.TimestampUtc = DateTime.FromBinary(timestampUtc);
            }
            catch (Exception)
            {
                Debug.LogError("SyncStorage.DeserializeRequest(): Unknown Type: " + type);
                req = null;
            }

            // Closes the request object whether or not the type-specific read succeeded.
            r.EndObject();

            return req;
        }

        [Melvezo.DynDispatch]
        PostReportReq Deserialize(JsonReader r, StageStartedReqV2 req)
        {
            r.PropertyEnum("Kind", out req.Kind);
            r.Property("StageNumber", out req.StageNumber);
            r.PropertyEnum("Partner", out req.Partner);
            Deserialize(r, "UsedItems", out req.UsedItems);
            Deserialize(r, "AppliedItems", out req.AppliedItems);
            r.Property("HeartCount", out req.HeartCount);
            r.Property("IsInfiniteHeart", out req.IsInfiniteHeart);
            return req;
        }

        [Melvezo.DynDispatch]
        PostReportReq Deserialize(JsonReader r, StageStartedReqV3 req)
        {
            r.PropertyEnum("Kind", out req.Kind);
            r.Property("StageNumber", out req.StageNumber);
            r.PropertyEnum("Partner", out req.Partner);
            Deserialize(r, "UsedItems", out req.UsedItems);
            Deserialize(r, "AppliedItems", out req.AppliedItems);
            r.Property("HeartCount", out req.HeartCount);
            r.Property("IsInfiniteHeart", out req.IsInfiniteHeart);
            return req;
        }

        [Melvezo.DynDispatch]
        PostReportReq Deserialize(JsonReader r, ItemUsedReq req)
        {
            Deserialize(r, "UsedItems", out req.UsedItems);
            return req;
        }

        [Melvezo.DynDispatch]
        PostReportReq Deserialize(JsonReader r, StagePlayResultReqV2 req)
        {
            r.PropertyEnum("Kind", out req.Kind);
            r.Property("StageNumber", out req.StageNumber);
            r.Property("IsHardStage", out req.IsHardStage);
            r.PropertyEnum("Partner", out req.Partner);
            r.Property("IsCleared", out req.IsCleared);
            r.Property("IsGiveUp", out req.IsGiveUp);
            r.Property("TurnUsed", out req.TurnUsed);
            r.Property("TurnLeft", out req.TurnLeft);
            r.Property("RewardCoin", out req.RewardCoin);
            r.Property("ObjectiveProgress", out req.ObjectiveProgress);
            r.Property("ContinueCount", out req.ContinueCount);
            r.Property("HeartCount", out req.HeartCount);
            r.Property("IsInfiniteHeart", out req.IsInfiniteHeart);
            return req;
        }

        [Melvezo.DynDispatch]
        PostReportReq Deserialize(JsonReader r, StoryRewardedReq req)
        {
            r.Property("RewardId", out req.RewardId);
            Deserialize(r, "RewardedItems", out req.RewardedItems);
            return req;
        }

        [Melvezo.DynDispatch]
        PostReportReq Deserialize(JsonReader r, EventRewardedReq req)
        {
            r.Property("RewardId", out req.RewardId);
            r.Property("RewardBundleId", out req.RewardBundleId);
            Deserialize(r, "RewardedItems", out req.RewardedItems);
            return req;
        }

        [Melvezo.DynDispatch]
        PostReportReq Deserialize(JsonReader r, AdRewardedReq req)
        {
            r.Property("AdType", out req.AdType);
            Deserialize(r, "RewardedItems", out req.RewardedItems);
            return req;
        }

        [Melvezo.DynDispatch]
        PostReportReq Deserialize(JsonReader r, StarUsedReq req)
        {
            r.Property("UsedStarCount", out req.UsedStarCount);
            return req;
        }

        [Melvezo.DynDispatch]
        PostReportReq Deserialize(JsonReader r, CostumeBoughtReq req)
        {
            r.Property("CostumeKey", out req.CostumeKey);
            r.Property("Price", out req.CoinCost);
            r.Property("EventTicketCost", out req.EventTicketCost);
            return req;
        }

        [Melvezo.DynDispatch]
        PostReportReq Deserialize(JsonReader r, CostumeBoughtReqV2 req)
        {
            r.Property("CostumeKey", out req.CostumeKey);
            r.Property("Price", out req.CoinCost);
            r.Property("EventTicketCost", out req.EventTicketCost);
            r.Property("IsRewardedByAd", out req.IsRewardedByAd);
            return req;
        }

        [Melvezo.DynDispatch]
        PostReportReq Deserialize(JsonReader r, PhotoStudioPlayedReq req)
        {
            r.Property("Group", out req.Group);
            r.Property("PrevPhase", out req.PrevPhase);
            r.Property("PrevLevel", out req.PrevLevel);
            r.Property("Phase", out req.Phase);
            r.Property("Level", out req.Level);
            r.Property("IsCleared", out req.IsCleared);
            return req;
        }

        [Melvezo.DynDispatch]
        PostReportReq Deserialize(JsonReader r, AdWatchedReq req)
        {
            r.PropertyEnum("Kind", out req.Kind);
            return req;
        }

        [Melvezo.DynDispatch]
        PostReportReq Deserialize(JsonReader r, AdWatchedReqV2 req)
        {
            r.Property("UserAdTier", out req.UserAdTier);
            r.PropertyEnum("Kind", out req.Kind);
            return req;
        }

        [Melvezo.DynDispatch]
        PostReportReq Deserialize(JsonReader r, EventHappened req)
        {
            r.Property("EventName", out req.EventName);
            r.Property("Args", out req.Args);
            return req;
        }

        /// <summary>
        /// Turns a stored class name into a new instance. For example, "StarUsedReq" is looked up
        /// as "MT.Protocol.StarUsedReq" in the assembly that holds SyncStorage.
        /// </summary>
        private PostReportReq CreateRequestByName(string reqName)
        {
            // GetOrDefault gives null both for a name never seen and for one cached as null.
            Type t = nameToReqType.GetOrDefault(reqName);
            if (t == null)
            {
                t = GetType().Assembly.GetType("MT.Protocol." + reqName);
                // An unknown name is stored as null. Because that looks the same as a miss on the
                // next call, the assembly lookup and the error log are repeated for that name.
                nameToReqType[reqName] = t;

                if (t == null)
                {
                    UnityEngine.Debug.LogError("SyncStorage.CreateRequestByName(): No such type: " + reqName);
                    return null;
                }
            }

            // Activator.CreateInstance needs a parameterless constructor, and the "as" cast yields
            // null if the type found is not a PostReportReq.
            return Activator.CreateInstance(t) as PostReportReq;
        }
    }
}
