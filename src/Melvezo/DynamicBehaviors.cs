/*
 * Declares two class-only attributes: one carries no data, and the other stores the Type array
 * given to its constructor.
 */
using System;
using UnityEngine;

namespace Melvezo
{
    [AttributeUsage(AttributeTargets.Class)]
    public class DoNotListingAttribute : Attribute
    {

    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ListingOnlyAttribute : Attribute
    {
        public Type[] Types;
        public ListingOnlyAttribute(params Type[] types)
        {
            this.Types = types;
        }
    }
}
