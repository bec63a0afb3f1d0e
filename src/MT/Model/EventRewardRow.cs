/*
 * One event-reward record as EventRewardTable fills it: event id, integer kind, lists of server
 * and costume item strings, and a notice text.
 */
using System;
using System.Collections.Generic;
using Melvezo;

namespace MT.Model
{
    /// <summary>
    /// Event reward 테이블.
    /// </summary>
    [Serializable]
    public class EventRewardRow
    {
        public string Id;
        public string EventId;
        public int Kind;
        public List<string> ServerItem;
        public List<string> CostumeItem;
        public string NoticeText;
    }
}
