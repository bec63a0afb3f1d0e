// Stand-in for the publisher SDK's NXPToyLoginResult.
namespace NPA
{
    public class NXPToyLoginResult : NXPToyResult
    {
        public class Payload
        {
            public int loginResultType;
        }

        public Payload result = new Payload();
    }
}
