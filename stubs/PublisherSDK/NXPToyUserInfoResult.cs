// Stand-in for the publisher SDK's NXPToyUserInfoResult.
namespace NPA
{
    public class NXPToyUserInfoResult : NXPToyResult
    {
        public class Payload
        {
            public long npsn;
            public string npaCode;
            public string npToken;
            public NXPToyUserInfo npsnUserInfo;
        }

        public Payload result = new Payload();
    }
}
