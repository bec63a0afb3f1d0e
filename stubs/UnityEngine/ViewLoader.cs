// Stands in for the Unity engine: builds prefabs, scenes and ScriptableObjects from the plain JSON view files.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// A view node: {"name", "active"?, "tag"?, "layer"?, "components": [{"type": full or short name, member: value...}], "children": [...]}.
    /// A member of an engine object type takes a path: a GameObject/Component inside the view ("" is the root, "A/B" below it;
    /// in a scene the first name is a root), else a Resources path (a prefab template or an art placeholder).
    /// </summary>
    internal static class ViewLoader
    {
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        static readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new FieldResolver(),
            Converters = { new AssetConverter() },
        });

        public static GameObject LoadPrefab(string file)
        {
            var refs = new List<Action<Func<string, GameObject>>>();
            var root = Build((JObject)Parse(file), null, refs);
            foreach (var r in refs)
                r(path => path == "" || path == "." ? root : root.transform.Find(path)?.gameObject);
            return root;
        }

        /// <summary>Builds the scene's root objects into the scene, then wakes them.</summary>
        public static List<GameObject> LoadScene(string file)
        {
            var refs = new List<Action<Func<string, GameObject>>>();
            var roots = ((JArray)Parse(file)).Select(n => Build((JObject)n, null, refs)).ToList();
            foreach (var r in refs)
                r(path => FindInScene(roots, path));
            foreach (var go in roots)
            {
                go.asset = false;
                World.roots.Add(go);
            }
            foreach (var go in roots)
                if (go.activeInHierarchy)
                    World.Activate(go);
            return roots;
        }

        static GameObject FindInScene(List<GameObject> roots, string path)
        {
            var slash = path.IndexOf('/');
            var first = slash < 0 ? path : path.Substring(0, slash);
            // Unity stores no references from one scene to another; here a first name that no root
            // of this scene has falls back to a root already in the world.
            var root = roots.FirstOrDefault(g => g.name == first) ?? World.roots.FirstOrDefault(g => g.name == first);
            return root == null || slash < 0 ? root : root.transform.Find(path.Substring(slash + 1))?.gameObject;
        }

        public static ScriptableObject LoadScriptableObject(Type type, string json, string name)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = name;
            var refs = new List<Action<Func<string, GameObject>>>();
            Fill(so, JObject.Parse(json), refs);
            foreach (var r in refs)
                r(path => null);
            World.Send(so, "Awake");
            World.Send(so, "OnEnable");
            return so;
        }

        /// <summary>Fills an engine asset (an animator controller, an animation clip) from its data; references are Resources paths.</summary>
        public static void FillAsset(Object asset, string json)
        {
            var refs = new List<Action<Func<string, GameObject>>>();
            Fill(asset, JObject.Parse(json), refs);
            foreach (var r in refs)
                r(path => null);
        }

        static JToken Parse(string file)
        {
            using (var reader = new JsonTextReader(new StreamReader(file)))
                return JToken.ReadFrom(reader);
        }

        static GameObject Build(JObject node, Transform parent, List<Action<Func<string, GameObject>>> refs)
        {
            var go = new GameObject((string)node["name"] ?? "GameObject", parent == null)
            {
                m_ActiveSelf = (bool?)node["active"] ?? true,
                tag = (string)node["tag"] ?? "Untagged",
                layer = (int?)node["layer"] ?? 0,
            };
            if (parent != null)
            {
                go.transform.m_Parent = parent;
                parent.children.Add(go.transform);
            }
            foreach (JObject comp in node["components"] ?? new JArray())
            {
                var typeName = (string)comp["type"];
                var type = FindType(typeName);
                if (type == null)
                {
                    // The entry is dropped, where Unity keeps a missing-script slot on the object.
                    Debug.LogWarning($"View object '{go.name}': no component type '{typeName}'");
                    continue;
                }
                var c = World.AddComponent(go, type, false);
                if (c != null)
                    Fill(c, comp, refs);
            }
            foreach (JObject child in node["children"] ?? new JArray())
                Build(child, go.transform, refs);
            return go;
        }

        static Type FindType(string name)
        {
            if (name == null)
                return null;
            if (types.TryGetValue(name, out var t))
                return t;
            // Unity has every script assembly of the player loaded; here the program's references load on demand.
            var entry = Assembly.GetEntryAssembly();
            if (entry != null)
                foreach (var r in entry.GetReferencedAssemblies())
                    try { Assembly.Load(r); } catch (Exception) { }
            var all = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a =>
            {
                try { return a.GetTypes(); }
                catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); }
            }).Where(x => typeof(Component).IsAssignableFrom(x)).ToList();
            // Unity binds a script by its asset, not by name; here the full name wins, then a
            // UnityEngine type, then the first type with that short name, so a short name shared
            // by two assemblies binds to whichever is found first.
            t = all.FirstOrDefault(x => x.FullName == name)
                ?? all.FirstOrDefault(x => x.Name == name && x.Namespace == "UnityEngine")
                ?? all.FirstOrDefault(x => x.Name == name);
            if (t != null)
                types[name] = t;
            return t;
        }

        static void Fill(object target, JObject values, List<Action<Func<string, GameObject>>> refs)
        {
            foreach (var prop in values.Properties())
            {
                if (prop.Name == "type")
                    continue;
                if (!FindMember(target.GetType(), prop.Name, out var memberType, out var set))
                {
                    Debug.LogWarning($"View: {target.GetType().Name} has no member '{prop.Name}'");
                    continue;
                }
                var value = prop.Value;
                try
                {
                    if (IsReference(memberType))
                        refs.Add(find => set(target, Resolve(value, memberType, find)));
                    else
                        set(target, value.ToObject(memberType, serializer));
                }
                catch (Exception e)
                {
                    Debug.LogWarning($"View: {target.GetType().Name}.{prop.Name}: {e.Message}");
                }
            }
        }

        static bool FindMember(Type type, string name, out Type memberType, out Action<object, object> set)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (var n in new[] { name, "m_" + char.ToUpperInvariant(name[0]) + name.Substring(1) })
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    // A settable property is preferred over a field, so its setter runs here (a
                    // Toggle's isOn fires onValueChanged), whereas Unity's deserializer writes
                    // fields directly and runs no setters.
                    var p = t.GetProperty(n, flags);
                    if (p != null && p.GetSetMethod(true) != null && p.GetIndexParameters().Length == 0)
                    {
                        memberType = p.PropertyType;
                        set = p.SetValue;
                        return true;
                    }
                    var f = t.GetField(n, flags);
                    if (f != null && !f.IsLiteral)
                    {
                        memberType = f.FieldType;
                        set = f.SetValue;
                        return true;
                    }
                }
            memberType = null;
            set = null;
            return false;
        }

        static Type ElementType(Type t) =>
            t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        static bool IsReference(Type t) => typeof(Object).IsAssignableFrom(ElementType(t) ?? t);

        static object Resolve(JToken value, Type type, Func<string, GameObject> find)
        {
            var element = ElementType(type);
            if (element != null)
            {
                var items = ((JArray)value).Select(v => Resolve(v, element, find)).ToList();
                if (type.IsArray)
                {
                    var array = Array.CreateInstance(element, items.Count);
                    for (var i = 0; i < items.Count; i++)
                        array.SetValue(items[i], i);
                    return array;
                }
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in items)
                    list.Add(item);
                return list;
            }
            var path = (string)value;
            if (path == null)
                return null;
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                var go = find(path);
                if (go != null)
                    return type == typeof(GameObject) ? go : (object)go.GetComponent(type);
            }
            return Resources.Load(path, type);
        }

        /// <summary>Reads public and [SerializeField] fields, as Unity serializes them.</summary>
        sealed class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                // Json.NET's default list also holds public properties, which Unity does not
                // serialize.
                var members = base.GetSerializableMembers(objectType);
                for (var t = objectType; t != null && t != typeof(object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (f.IsDefined(typeof(SerializeField), false) && !members.Contains(f))
                            members.Add(f);
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                // Every field is made writable, readonly ones too, where Unity skips readonly
                // fields.
                if (member is FieldInfo)
                    p.Writable = true;
                return p;
            }
        }

        /// <summary>An engine object inside plain data is named by its Resources path.</summary>
        sealed class AssetConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);
            public override bool CanWrite => false;

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer s) =>
                reader.Value is string path ? Resources.Load(path, objectType) : null;

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer s) => throw new NotSupportedException();
        }
    }
}
