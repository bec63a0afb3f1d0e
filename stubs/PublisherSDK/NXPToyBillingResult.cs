// Stand-in for the publisher SDK's NXPToyBillingResult.
using System.Collections.Generic;

namespace NPA
{
    public class NXPToyBillingResult : NXPToyResult
    {
        public class Payload
        {
            public List<NXPToyBillingTransaction> billingTransactions = new List<NXPToyBillingTransaction>();
        }

        public Payload result = new Payload();
    }
}
