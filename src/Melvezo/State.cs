namespace Melvezo
{
    /// <summary>
    /// 시작조건 trigger state
    /// </summary>
    public class BeginState : Singleton<BeginState>
    {
    }

    /// <summary>
    /// Like the other states here, a data-less singleton used only as a marker.
    /// </summary>
    public class Updating : Singleton<Updating>
    {
    }

    /// <summary>
    /// 끝조건 trigger state
    /// </summary>
    public class EndState : Singleton<EndState>
    {
    }

    public class Initializing : Singleton<Initializing>
    {
    }
}
