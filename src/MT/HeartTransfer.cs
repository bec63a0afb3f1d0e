using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Melvezo;
using MT.Common;
using MT.Protocol;

namespace MT
{
    /// <summary>
    /// Sends hearts to the player's friends, or asks them for hearts, as chosen in the heart
    /// dialog. The friends come with each sync reply (MailModule); the server keeps the mails.
    /// </summary>
    public class HeartTransfer : Module
    {
        public enum Order
        {
            None,
            Send,
            Request,
        }

        public class OrderCall : MessageBase
        {
            public Order Order;
        }

        [Injection]
        MailModule mailModule;

        [Handler]
        IEnumerator Handler(OrderCall call)
        {
            var receiverIds = mailModule.Friends.Select(friend => friend.UserId).ToList();
            if (receiverIds.Count == 0)
                yield break;

            if (call.Order == Order.Send)
                yield return WaitFor.Reply(new SendHeartMailsReq { ReceiverIds = receiverIds });
            else if (call.Order == Order.Request)
                yield return WaitFor.Reply(new SendHeartAskingMailsReq { ReceiverIds = receiverIds });
        }
    }
}
