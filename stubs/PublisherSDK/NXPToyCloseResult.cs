// Stand-in for the publisher SDK's NXPToyCloseResult.
namespace NPA
{
    public class NXPToyCloseResult : NXPToyResult
    {
        public string screenName;
    }
}
