// Stand-in for the publisher SDK's NXPPushPolicies.
using System.Collections.Generic;

namespace NPA
{
    public class NXPPushPolicies
    {
        public NXPPushPolicy AdPolicy;
        public NXPPushPolicy NightPolicy;
        public List<NXPPushPolicy> GamePolicies = new List<NXPPushPolicy>();

        public NXPPushPolicy GetAdPolicy() { return AdPolicy; }
        public NXPPushPolicy GetNightPolicy() { return NightPolicy; }
        public List<NXPPushPolicy> GetGamePolicyList() { return GamePolicies; }
    }
}
