// Stands in for the Unity engine: UnityEngine.TextAsset.
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;

        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            data = Encoding.UTF8.GetBytes(text);
        }

        internal TextAsset(byte[] bytes)
        {
            data = bytes;
        }

        public string text => new System.IO.StreamReader(new System.IO.MemoryStream(data), Encoding.UTF8, true).ReadToEnd();
        public byte[] bytes => data;
        public override string ToString() => text;
    }
}
