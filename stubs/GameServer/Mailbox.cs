// Stand-in for the game server's mailboxes and friend lists.
using System;
using System.Collections.Generic;
using System.Linq;
using MT.Common;
using MT.Protocol;

namespace GameServer
{
    /// <summary>
    /// Every other player on this server is a player's friend. A heart mail carries one heart; a
    /// heart-asking mail carries nothing. A mail leaves its box when it is taken.
    /// </summary>
    public static class Mailbox
    {
        public static List<Friend> Friends(PlayerBook book, Player player)
        {
            return book.Players.Values.Where(p => p.UserId != player.UserId)
                .Select(p => new Friend
                {
                    UserId = p.UserId,
                    Npsn = p.LoginKey,
                    StageNumber = p.MainStageNumber,
                    LastHeartAskingTime = Last(player.HeartsAsked, p.UserId),
                    LastHeartSendingTime = Last(player.HeartsSent, p.UserId),
                }).ToList();
        }

        public static List<Mail> Mails(Player player)
        {
            return player.Mails.Where(m => m.TimeToSendUtc <= DateTime.UtcNow).ToList();
        }

        /// <summary>
        /// Puts a heart or heart-asking mail from the sender in each receiver's box; ids that are
        /// no friend of the sender are passed over.
        /// </summary>
        public static void Send(PlayerBook book, Player sender, List<long> receiverIds, MailType type)
        {
            var now = DateTime.UtcNow;
            foreach (var receiver in book.Players.Values.Where(p => p.UserId != sender.UserId && (receiverIds ?? new List<long>()).Contains(p.UserId)))
            {
                receiver.Mails.Add(new Mail
                {
                    Id = ++book.LastMailId,
                    SenderId = sender.UserId,
                    SenderDisplayName = "Player" + sender.UserId,
                    Type = type,
                    Title = string.Empty,
                    Content = string.Empty,
                    TimeToSendUtc = now,
                    Attachments = type == MailType.Heart ? new List<ServerItem> { ServerItem.NewStackable(ServerItemType.Heart, 1) } : new List<ServerItem>(),
                });
                (type == MailType.Heart ? sender.HeartsSent : sender.HeartsAsked)[receiver.UserId] = now;
            }
        }

        /// <summary>
        /// Takes each asked mail once: Ok with its items gained, Expired past its time, NotExist
        /// when it is not in the box (never sent or taken already).
        /// </summary>
        public static Dictionary<long, MailTakenResult> Take(Player player, List<long> mailIds, List<ServerItem> gained)
        {
            var results = new Dictionary<long, MailTakenResult>();
            foreach (var id in (mailIds ?? new List<long>()).Distinct())
            {
                var mail = player.Mails.Find(m => m.Id == id && m.TimeToSendUtc <= DateTime.UtcNow);
                if (mail == null)
                {
                    results[id] = MailTakenResult.NotExist;
                    continue;
                }
                player.Mails.Remove(mail);
                if (mail.IsExpirable && mail.ExpiredAtUtc <= DateTime.UtcNow)
                {
                    results[id] = MailTakenResult.Expired;
                    continue;
                }
                gained.AddRange(mail.Attachments ?? new List<ServerItem>());
                results[id] = MailTakenResult.Ok;
            }
            return results;
        }

        static DateTime Last(Dictionary<long, DateTime> times, long userId)
        {
            DateTime time;
            return times.TryGetValue(userId, out time) ? time : DateTime.MinValue;
        }
    }
}
