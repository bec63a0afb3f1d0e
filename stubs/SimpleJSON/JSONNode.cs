// Stand-in for SimpleJSON's JSONNode (the payload type of a push notification; none arrives here).
namespace SimpleJSON
{
    public abstract class JSONNode
    {
    }
}
