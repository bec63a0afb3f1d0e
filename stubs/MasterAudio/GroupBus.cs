// Stand-in for Master Audio's GroupBus (a named bus that can be muted).
namespace DarkTonic.MasterAudio
{
    public class GroupBus
    {
        public string busName;
        public bool isMuted;
    }
}
