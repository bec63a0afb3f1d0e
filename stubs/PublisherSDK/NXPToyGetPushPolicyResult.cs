// Stand-in for the publisher SDK's NXPToyGetPushPolicyResult.
namespace NPA
{
    public class NXPToyGetPushPolicyResult : NXPToyResult
    {
        public class Payload
        {
            public NXPPushPolicies policies;
        }

        public Payload result = new Payload();
    }
}
