using System;

namespace MT.Common
{
    /// <summary>
    /// A special offer sent by the server: up to three products on sale between Begin and End
    /// (UTC), with client arguments (priority, type, package name).
    /// </summary>
    public class SpecialOfferRow
    {
        public string Id;
        public string ProductId1;
        public string ProductId2;
        public string ProductId3;
        public DateTime Begin;
        public DateTime End;
        public string ArgsForClient;
    }
}
