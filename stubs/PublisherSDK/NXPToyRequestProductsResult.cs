// Stand-in for the publisher SDK's NXPToyRequestProductsResult.
using System.Collections.Generic;

namespace NPA
{
    public class NXPToyRequestProductsResult : NXPToyResult
    {
        public class Payload
        {
            public List<NXPToyBillingProduct> products = new List<NXPToyBillingProduct>();
        }

        public Payload result = new Payload();
    }
}
