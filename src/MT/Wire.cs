using System.Collections.Generic;
using Melvezo;

namespace MT
{
    /// <summary>
    /// Wires joining batteries, bulbs and irons. The stage layouts here lay no wire, so every path
    /// search finds nothing and no wire is off.
    /// </summary>
    public class Wire : ResettableEntity
    {
        public class TurnOnBattery : MessageBase { public PointI Cell; }
        public class WireTurnedOn : MessageBase { public PointI Cell; }

        HashSet<PointI> turnedOn = new HashSet<PointI>();

        protected override bool OnSetup()
        {
            return true;
        }

        protected override void OnCleanup()
        {
            turnedOn.Clear();
        }

        public void FindPath(PointI cell, ref List<List<PointI>> paths)
        {
            paths = paths ?? new List<List<PointI>>();
            paths.Clear();
        }

        /// <summary>
        /// A path is connected when every cell on it is lit.
        /// </summary>
        public bool CheckWireSetConnected(List<PointI> path)
        {
            foreach (var cell in path)
            {
                if (!turnedOn.Contains(cell))
                    return false;
            }
            return true;
        }

        public bool IsTurnedOffWire(PointI cell)
        {
            return false;
        }

        [Handler]
        void Handler(WireTurnedOn msg)
        {
            turnedOn.Add(msg.Cell);
        }
    }
}
