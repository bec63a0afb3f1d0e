/*
 * Marks a field or property for Domain to collect as one of its entities; the optional Name holds
 * any object the caller passes in.
 */
using System;

namespace Melvezo
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class DomainSetupAttribute : Attribute
    {
        public object Name;

        public DomainSetupAttribute()
        {
        }

        public DomainSetupAttribute(object name)
        {
            this.Name = name;
        }
    }
}
