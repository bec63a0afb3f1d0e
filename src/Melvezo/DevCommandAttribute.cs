using System;

namespace Melvezo
{
    /// <summary>
    /// Marks a module method (void or IEnumerator, no parameters) as a dev command; a null name
    /// stands for the method name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class DevCommandAttribute : Attribute
    {
        public string Category { get; private set; }
        public string Name { get; private set; }

        public DevCommandAttribute(string category, string name)
        {
            Category = category;
            Name = name;
        }
    }
}
