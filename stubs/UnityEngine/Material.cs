// Stands in for the Unity engine: UnityEngine.Material (keeps its property values).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            values = new Dictionary<string, object>(source.values);
        }

        internal Material()
        {
        }

        public Shader shader { get; set; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        /// <summary>
        /// Only names that were set through this stub count, unlike Unity, which reports every
        /// property the shader declares, set or not.
        /// </summary>
        public bool HasProperty(string name) => values.ContainsKey(name);
        /// <summary>
        /// Does nothing and always returns true, unlike Unity, which activates the shader pass for
        /// rendering.
        /// </summary>
        public bool SetPass(int pass) => true;
        public Color GetColor(string name) => values.TryGetValue(name, out var v) ? (Color)v : Color.white;
        public void SetColor(string name, Color value) => values[name] = value;
        public float GetFloat(string name) => values.TryGetValue(name, out var v) ? (float)v : 0f;
        public void SetFloat(string name, float value) => values[name] = value;
        public Texture GetTexture(string name) => values.TryGetValue(name, out var v) ? (Texture)v : null;
        public void SetTexture(string name, Texture value) => values[name] = value;
    }
}
