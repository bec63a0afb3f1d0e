using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Melvezo
{
    /// <summary>
    /// Collects the [DevCommand] methods of registered modules for the debug menu, and runs those
    /// with a [KeyBind] when their key goes down. A command's parameters are given as text.
    /// </summary>
    public class DevCommandManager
    {
        public class Command
        {
            public string Category;
            public string Name;
            public KeyCode Key;
            public IModule Owner;
            public MethodInfo Method;
        }

        public bool IsEnabled { get; set; }
        public bool UseKeyBind { get; set; }
        public bool UseClickBind { get; set; }
        public List<Command> Commands = new List<Command>();

        public void Initialize()
        {
            GameSystem.Dispatcher.RegisterMethods(this);
        }

        public void Cleanup()
        {
            GameSystem.Dispatcher.UnregisterMethods(this);
            Commands.Clear();
        }

        public void RegisterMethods(IModule module)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var type = module.GetType(); type != null; type = type.BaseType)
            {
                foreach (var method in type.GetMethods(flags))
                {
                    var attr = method.GetCustomAttribute<DevCommandAttribute>(false);
                    if (attr == null) continue;
                    var bind = method.GetCustomAttribute<KeyBindAttribute>(false);
                    Commands.Add(new Command
                    {
                        Category = attr.Category,
                        Name = attr.Name ?? method.Name,
                        Key = bind != null ? bind.Key : KeyCode.None,
                        Owner = module,
                        Method = method,
                    });
                }
            }
        }

        public void UnregisterMethods(IModule module)
        {
            Commands.RemoveAll(c => c.Owner == module);
        }

        /// <summary>
        /// Refused while the manager is disabled, or when args do not fit the parameters (one text
        /// each, converted to its type). A command returning IEnumerator runs as a chore.
        /// </summary>
        public bool Execute(Command command, params string[] args)
        {
            if (!IsEnabled) return false;
            var parameters = command.Method.GetParameters();
            if (args.Length != parameters.Length) return false;
            var values = new object[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                if (!StringConv.TryParse(parameters[i].ParameterType, args[i], out values[i])) return false;
            }
            var routine = command.Method.Invoke(command.Owner, values) as IEnumerator;
            if (routine != null) Chore.Execute(routine);
            return true;
        }

        [Handler]
        void Handler(InputModule.KeyDowned msg)
        {
            if (!UseKeyBind || msg.Key == KeyCode.None) return;
            foreach (var command in Commands.ToArray())
            {
                if (command.Key == msg.Key) Execute(command);
            }
        }
    }
}
