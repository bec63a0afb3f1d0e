/*
 * Data describing what a generator produces: an id, a list of SpawnElement entries, a sequence
 * length and loop flag, and a sprite name. The copy constructor and CopyFrom deep-copy the
 * elements. Serialize and Deserialize write and read the fields as one JSON object in the same
 * fixed order.
 */
using System.Collections.Generic;
using Melvezo;
using Newtonsoft.Json;
using UnityEngine;

namespace MT
{
    public class SpawnInfo
    {
        public string Id;
        public bool UseProbability;
        public List<SpawnElement> Elements = new List<SpawnElement>();

        /// <summary>
        /// When Loop is set and Length is positive, the sequential generator wraps its step index
        /// by Length.
        /// </summary>
        public int Length;
        public bool Loop;
        public string SpriteName;

        public SpawnInfo()
        {
        }

        public SpawnInfo(SpawnInfo other)
        {
            CopyFrom(other);
        }

        public void CopyFrom(SpawnInfo other)
        {
            Id = other.Id;
            UseProbability = other.UseProbability;
            // Clearing first makes CopyFrom replace rather than append, and each element is copied
            // through SpawnElement's copy constructor.
            Elements.Clear();
            foreach (var element in other.Elements)
            {
                Elements.Add(new SpawnElement(element)); 
            }

            Length = other.Length;
            Loop = other.Loop;
            SpriteName = other.SpriteName;
        }

        #region Json
        public void Serialize(JsonWriter w)
        {
            w.StartObject();
            OnSerialize(w);
            w.End();
        }

        /// <summary>
        /// Subclasses can extend the properties written inside the object that Serialize opens and
        /// closes.
        /// </summary>
        protected virtual void OnSerialize(JsonWriter w)
        {
            w.Property("Id", Id);
            w.Property("UseProbability", UseProbability);
            w.StartArrayProperty("Elements");
            foreach (var element in Elements)
            {
                element.Serialize(w);
            }
            w.End();
            w.Property("Length", Length);
            w.Property("Loop", Loop);
            w.Property("SpriteName", SpriteName);
        }

        public void Deserialize(JsonReader r)
        {
            r.StartObject();
            OnDeserialize(r);
            r.EndObject();
        }

        protected virtual void OnDeserialize(JsonReader r)
        {
            r.Property("Id", out Id);
            r.Property("UseProbability", out UseProbability);
            // Existing elements are dropped, then entries are read until TryEndArray reports the
            // end of the array; an empty array leaves Elements empty.
            Elements.Clear();
            r.PropertyName("Elements");
            r.StartArray();
            while (!r.TryEndArray())
            {
                var element = new SpawnElement();
                element.Deserialize(r);
                Elements.Add(element);
            }

            r.Property("Length", out Length);
            r.Property("Loop", out Loop);
            r.Property("SpriteName", out SpriteName);
        } 
        #endregion
    }
}
