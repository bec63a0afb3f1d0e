// Stand-in for the publisher SDK's NXPPushPolicy.
namespace NPA
{
    public class NXPPushPolicy
    {
        public string Key;
        public string Name;
        public bool Enable;
    }
}
