// Stand-in for the publisher SDK's NXPToyBillingTransaction.
namespace NPA
{
    public class NXPToyBillingTransaction
    {
        public enum State
        {
            PENDING,
            COMPLETE,
        }

        public State state;
        public string productId;
        public string stampToken;
        public string servicePayload;
    }
}
