using System.Collections;
using System.Collections.Generic;
using Melvezo;
using MT.Common;
using MT.Protocol;

namespace MT
{
    /// <summary>
    /// The player's mails (from sync and fetches), the game server's friends (from sync) and the
    /// signed-in social user with friends.
    /// </summary>
    public class MailModule : Module
    {
        /// <summary>
        /// Fetches the mails Count times, Interval seconds apart (rewards may arrive late).
        /// </summary>
        public class CheckMail : MessageBase
        {
            public int Count;
            public float Interval;
        }

        public List<Mail> Mails = new List<Mail>();
        public List<Friend> Friends = new List<Friend>();
        public ToyModule.FacebookUserInfo ToyUser { get; private set; }

        List<ToyModule.FacebookUserInfo> toyFriends = new List<ToyModule.FacebookUserInfo>();

        public ToyModule.FacebookUserInfo FindToyFriendByNpsn(long npsn)
        {
            return toyFriends.Find(f => f.Npsn == npsn);
        }

        /// <summary>
        /// By the npsn as rankings keep it, in text.
        /// </summary>
        public ToyModule.FacebookUserInfo FindToyFriendByNpsn(string npsn)
        {
            long id;
            return long.TryParse(npsn, out id) ? FindToyFriendByNpsn(id) : null;
        }

        [Handler]
        void Handler(ToyModule.FacebookUserInfoReceived msg)
        {
            ToyUser = msg.UserInfo;
        }

        [Handler]
        void Handler(ToyModule.FacebookFriendsReceived msg)
        {
            toyFriends = msg.Friends;
        }

        [Handler]
        void Handler(ToyModule.LogoutFinished msg)
        {
            ToyUser = null;
            toyFriends = new List<ToyModule.FacebookUserInfo>();
        }

        [ReplyHandler]
        void Handler(SyncReqV3 req)
        {
            if (req.Success && req.Mails != null)
                Mails = req.Mails;
            if (req.Success && req.Friends != null)
                Friends = req.Friends;
        }

        [Handler]
        IEnumerator Handler(CheckMail msg)
        {
            for (int i = 0; i < msg.Count; i++)
            {
                if (0 < i)
                    yield return WaitFor.Seconds(msg.Interval);
                var fetch = new FetchMailsReq();
                yield return WaitFor.Reply(fetch);
                if (fetch.Success && fetch.Mails != null)
                    Mails = fetch.Mails;
            }
        }
    }
}
