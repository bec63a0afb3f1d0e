// Stand-in for the publisher SDK's NXPToyFriendsResult.
using System.Collections.Generic;

namespace NPA
{
    public class NXPToyFriendsResult : NXPToyResult
    {
        public class Payload
        {
            public int hasNext;
            public List<NXPToyUserInfo> friends = new List<NXPToyUserInfo>();
        }

        public Payload result = new Payload();
    }
}
