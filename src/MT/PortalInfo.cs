using Melvezo;

namespace MT
{
    /// <summary>
    /// A portal pair: tiles falling into In come out at Out.
    /// </summary>
    public struct PortalInfo
    {
        public PointI In;
        public PointI Out;
    }
}
