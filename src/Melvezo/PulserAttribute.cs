using System;

namespace Melvezo
{
    /// <summary>
    /// Marks the [DomainSetup] entity whose Update the DomainModule calls every frame.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class PulserAttribute : Attribute
    {
    }
}
