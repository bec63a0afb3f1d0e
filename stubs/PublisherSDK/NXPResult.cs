// Stand-in for the publisher SDK's NXPResult (errorCode 0 is success).
namespace NPA
{
    public class NXPResult
    {
        public int errorCode;
    }
}
