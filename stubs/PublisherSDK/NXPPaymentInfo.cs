// Stand-in for the publisher SDK's NXPPaymentInfo.
using System.Collections.Generic;

namespace NPA
{
    public class NXPPaymentInfo
    {
        public string ProductId;
        public Dictionary<string, string> Meta;
        public Dictionary<string, string> ServicePayload;

        public NXPPaymentInfo(string productId)
        {
            ProductId = productId;
        }
    }
}
