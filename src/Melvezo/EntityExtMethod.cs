/*
 * Extension helpers that clean up entities one at a time or by list. Other helpers link an entity
 * to a GameObject through a TagComponent, which is added on first use and read back as an object.
 */
using UnityEngine;

using System.Collections.Generic;

namespace Melvezo
{
    public static class EntityExtMethod
    {
        public static void SafeCleanup(this EntityBase entity)
        {
            if (entity != null)
                entity.Cleanup();
        }

        public static void EntityCleanupAll<T>(this List<T> list)
            where T : EntityBase
        {
            // Every element is cleaned, then the list is emptied; a null element throws before
            // Clear is reached.
            for (int i=0; i<list.Count; ++i)
                list[i].Cleanup();
            list.Clear();
        }


        public static bool EntityCleanup<T>(this List<T> list, T entity)
            where T : EntityBase
        {
            // The entity is cleaned even when it is not in the list; the return value only reports
            // whether it was removed.
            entity.Cleanup();
            return list.Remove(entity);
        }

        // 태그
        public static void SetEntityTag(this GameObject obj, EntityBase entity)
        {
            var tag = obj.GetComponent<TagComponent>();
            if (tag == null)
                tag = obj.AddComponent<TagComponent>();

            tag.Tag = entity;
        }

        public static void SetEntityTag(this Component comp, EntityBase entity)
        {
            var tag = comp.GetComponent<TagComponent>();
            if (tag == null)
                tag = comp.gameObject.AddComponent<TagComponent>();

            tag.Tag = entity;
        }

        public static object GetEntityTag(this GameObject obj)
        {
            var tag = obj.GetComponent<TagComponent>();
            // Without a TagComponent there is no tag, so null is returned and no component is
            // added.
            if (tag == null)
                return null;

            return tag.Tag;
        }

        public static object GetEntityTag(this Component comp)
        {
            var tag = comp.GetComponent<TagComponent>();
            if (tag == null)
                return null;

            return tag.Tag;
        }
    }
}
