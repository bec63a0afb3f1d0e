namespace Melvezo
{
	using UnityEngine;


	///<summary>
	/// Lazy init struct for class ref.
	///
	/// DynRef<T> behaves like T but, it is a struct. thus allocation free. 
	/// When referenced, it calls T Ref property, which try linked fill to find T if it is not assigend yet. 
	/// If you want to have a inspector visible field,
	/// 		Use DynRef<T>.Raw. But you should check Raw is null or not when you want to use it by your self.
	/// </summary>
	public struct DynRef<T> where T : class
	{
		public T Raw;

		public T Ref
		{
			get
			{
				// A failed lookup leaves Raw null, so every later access searches again until Find
				// returns an instance.
				return Raw ?? (Raw = GameSystem.TypeCatalog.Find<T>());
			}
		}
		/// <summary>
		/// Converting to T goes through Ref, so the first use may run the catalog lookup.
		/// </summary>
		public static implicit operator T(DynRef<T> value) { return value.Ref; }
		public static implicit operator DynRef<T>(T value) { return new DynRef<T> { Raw = value }; }

		/// <summary>
		/// The true/false pair lets a DynRef be tested directly in an if, resolving Ref first.
		/// </summary>
		public static bool operator true(DynRef<T> value) { return (value.Ref != null); }
		public static bool operator false(DynRef<T> value) { return (value.Ref == null); }
		public static bool operator !(DynRef<T> value) { return (value.Ref == null); }
	}
}
