// Stand-in for the Silvervine Server Engine client's SSEProtocol (the registry of a game's message types).
using System;
using System.Collections.Generic;

namespace SSE
{
    public abstract class SSEProtocol
    {
        public struct Entry
        {
            public Type Type;
            public MessageDirection Direction;
            public int TypeSignature;
            public int FieldSignature;
        }

        public abstract string GameName { get; }
        public abstract string Version { get; }

        /// <summary>
        /// Registered message types, by type.
        /// </summary>
        public readonly Dictionary<Type, Entry> Entries = new Dictionary<Type, Entry>();

        protected SSEProtocol()
        {
        }

        protected void Add(Type type, MessageDirection direction, int typeSignature, int fieldSignature)
        {
            Entries.Add(type, new Entry { Type = type, Direction = direction, TypeSignature = typeSignature, FieldSignature = fieldSignature });
        }
    }
}
