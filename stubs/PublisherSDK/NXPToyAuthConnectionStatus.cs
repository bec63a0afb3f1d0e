// Stand-in for the publisher SDK's NXPToyAuthConnectionStatus.
namespace NPA
{
    public class NXPToyAuthConnectionStatus
    {
        public string name;
        public int isConnect;
    }
}
