/*
 * Static helpers that dispose of an object according to its kind and null out the caller's
 * reference. Pooled prefab instances, found through a PrefabTag with UsePool set, go back to
 * PrefabPool; other game objects are destroyed. Chores are cancelled, entities cleaned up,
 * materials despawned and textures destroyed. The list overloads apply the same rule to each item
 * and then clear the list.
 */
using System;
using System.Collections.Generic;

namespace Melvezo
{
	public static class Smart
    {
        /// <summary>
        /// Calls compile away, argument evaluation included, unless SUF_NONEXISTENT is defined.
        /// </summary>
        [System.Diagnostics.Conditional("SUF_NONEXISTENT")]
        public static void Used<T>(T obj) {}

        public static void Cleanup(ref UnityEngine.GameObject obj)
        {
            // Unity's overloaded == also treats an already destroyed object as null, so such an
            // object is skipped.
            if (obj == null)
                return;

            PrefabTag tag = obj.GetComponent<PrefabTag>();
            if (tag != null && tag.UsePool)
                PrefabPool.Despawn(tag);
            else
                GameObjectEx.Destroy(obj);

            obj = null;
        }

        public static void Cleanup( ref List<UnityEngine.GameObject> objs)
        {
            // Needs a non-null list with no null entries, because GetComponent on a null entry
            // throws before Clear runs.
            for ( int i = 0; i < objs.Count; ++i )
            {
                PrefabTag tag = objs[i].GetComponent<PrefabTag>();
                if (tag != null && tag.UsePool)
                    PrefabPool.Despawn(tag);
                else
                    GameObjectEx.Destroy(objs[i]);
            }

            // Only the contents are removed; the caller keeps the same list instance.
            objs.Clear();
        }

        public static void Cleanup(ref UnityEngine.Transform tr)
        {
            if (tr == null)
                return;

            var tag = tr.GetComponent<PrefabTag>();
            if (tag != null && tag.UsePool)
                PrefabPool.Despawn(tag);
            else
                GameObjectEx.Destroy(tr.gameObject);
            
            tr = null;
        }

        public static void Cleanup(ref List<UnityEngine.Transform> trs)
        {
            for (int i = 0; i < trs.Count; ++i)
            {
                var tag = trs[i].GetComponent<PrefabTag>();
                if (tag != null && tag.UsePool)
                    PrefabPool.Despawn(tag);
                else
                    GameObjectEx.Destroy(trs[i].gameObject);
            }

            trs.Clear();
        }
        
        public static void Cleanup(ref Chore chore)
        {
            if( chore != null )
                chore.Cancel();

            // The reference is set to null whether or not there was a chore to cancel.
            chore = null;
        }

        public static void Cleanup(ref UnityEngine.Material mat)
        {
            if( mat == null )
                return;

            mat.SafeDespawn();
            mat = null;
        }

        public static void Cleanup(ref UnityEngine.Texture2D tex)
        {
            if (tex == null )
                return;

            // A delay of 0 destroys the texture at the end of the current frame, not immediately.
            UnityEngine.Object.Destroy(tex, 0f);
            tex = null;
        }
        
        public static void Cleanup(ref UnityEngine.RenderTexture tex)
        {
            if (tex == null )
                return;

            UnityEngine.Object.Destroy(tex, 0f);
            tex = null;
        }

        /// <summary>
        /// Only Components and EntityBase instances are handled; anything else is logged and the
        /// reference is left as it is. Because T is a generic class type, this null check compares
        /// references only, so Unity's destroyed-object equality does not apply here.
        /// </summary>
        public static void Cleanup<T>(ref T obj) where T : class
        {
            if( obj == null )
                return;

            // A Component is disposed through its whole game object, not just the component
            // itself.
            var com = obj as UnityEngine.Component;
            if( com != null )
            {
                var tag = com.GetComponent<PrefabTag>();
                if (tag != null && tag.UsePool)
                    PrefabPool.Despawn(tag);
                else
                    GameObjectEx.Destroy(com.gameObject);

                obj = null;
                return;
            }

            var entity = obj as EntityBase;
            if ( entity != null )
            {
                entity.Cleanup();
                obj = null;
                return;
            }

            UnityEngine.Debug.LogError("Smart.Cleanup(): Unknown type: " + obj.GetType().FullName);
        }

        /// <summary>
        /// Branches on the declared element type T, not on each item's runtime type, so a
        /// List&lt;object&gt; holding components gets no per-item work. IsSubclassOf excludes
        /// Component itself, so a List&lt;Component&gt; is only cleared, while the Chore branch
        /// also accepts Chore itself.
        /// </summary>
        public static void Cleanup<T>(ref List<T> list)
        {
            var tType = typeof(T);
            if( tType.IsSubclassOf(typeof(UnityEngine.Component)))
            {
                for ( int i = 0; i < list.Count; ++i )
                {
                    var com = list[i] as UnityEngine.Component;
                    if (com != null)
                    {
                        var tag = com.GetComponent<PrefabTag>();
                        if (tag != null && tag.UsePool)
                            PrefabPool.Despawn(tag);
                        else
                            GameObjectEx.Destroy(com.gameObject);
                    }
                }
            }
            else if( tType.IsSubclassOfInclusive(typeof(EntityBase)))
            {
                for (int i = 0; i < list.Count; ++i)
                {
                    var entity = list[i] as EntityBase;
                    if (entity != null)
                    {
                        entity.Cleanup();
                    }
                }
            }
            else if ( tType == typeof(Chore) || tType.IsSubclassOf(typeof(Chore)))
            {
                for (int i = 0; i < list.Count; ++i)
                {
                    var chore = list[i] as Chore;
                    if (chore != null)
                    {
                        chore.Cancel();
                    }
                }
            }

            // Every branch, and any type that matches none of them, ends with the list cleared;
            // null items are skipped by the as casts.
            list.Clear();
        }
	}
}
