// Stand-in for the publisher SDK's NXPToyAuthConnectionStatusListResult.
using System.Collections.Generic;

namespace NPA
{
    public class NXPToyAuthConnectionStatusListResult : NXPToyResult
    {
        public class Payload
        {
            public List<NXPToyAuthConnectionStatus> list = new List<NXPToyAuthConnectionStatus>();
        }

        public Payload result = new Payload();
    }
}
