/*
 * Empty abstract base that lets the stage finisher hold and update success and fail scenarios
 * alike.
 */
using UnityEngine;
using Dest.Math;
using Melvezo;
using MT.Protocol;

namespace MT
{
    public abstract class StageFinishScenario : EntityBase
    { }
}
