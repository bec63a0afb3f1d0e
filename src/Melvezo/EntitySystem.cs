namespace Melvezo
{
    /// <summary>
    /// Registry of the live entities: they are listed in the TypeCatalog and their handlers are
    /// registered with the Dispatcher of the current Cord (GameSystem's on the main thread).
    /// </summary>
    public static class EntitySystem
    {
        private static TypeCatalog Catalog
        {
            get
            {
                var cord = Cord.Current;
                return cord == null ? GameSystem.TypeCatalog : cord.TypeCatalog;
            }
        }

        public static void Register(EntityBase entity)
        {
            Catalog.Register(entity);
            Cord.Current.GetDispatcher().RegisterMethods(entity);
        }

        public static void Unregister(EntityBase entity)
        {
            Cord.Current.GetDispatcher().UnregisterMethods(entity);
            Catalog.Unregister(entity);
        }

        public static T Get<T>() where T : class
        {
            return Catalog.Find<T>();
        }

        public static TypeCatalog.Enumerable<T> Enumerable<T>() where T : class
        {
            return Catalog.GetEnumerable<T>();
        }

        public static ObjectContainer<T> GetContainer<T>() where T : class
        {
            return Catalog.GetContainer<T>();
        }

        public static bool IsExist<T>() where T : class
        {
            return 0 < Count<T>();
        }

        public static int Count<T>() where T : class
        {
            return Catalog.GetInstanceCount<T>();
        }

        /// <summary>
        /// Runs over a snapshot; an entity cleaned up by an earlier one in the pass is skipped.
        /// </summary>
        public static void Update<T>() where T : class
        {
            foreach (var obj in Catalog.GetSnapshotList<T>())
            {
                var entity = obj as EntityBase;
                if (entity != null && entity.IsInitialized)
                {
                    entity.Update();
                }
            }
        }

        public static void Cleanup<T>() where T : class
        {
            foreach (var obj in Catalog.GetSnapshotList<T>())
            {
                (obj as EntityBase)?.Cleanup();
            }
        }
    }
}
