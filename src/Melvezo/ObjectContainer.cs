/*
 * An insertion-ordered set of objects with deferred removal: a dictionary maps each live object to
 * its node in a pooled linked list. Remove and Clear only flag nodes as removed, and
 * RemoveAllMarked later unlinks them. Count, indexing, snapshots and the enumerators skip flagged
 * nodes, so a loop can remove items while it walks the list. The version counter rises on every
 * change; enumerators from GetEnumerator check it and throw, while those from LiveEnumeration do
 * not. ObjectContainer<T> adds typed views that cast each stored object with as T.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Melvezo
{
	public class ObjectContainer : IEnumerable
	{
		// used for detecting that the container was modified during enumeration
		protected int                   version;

		/// <summary>
		/// Holds only live objects: Remove takes an object out of this map at once, even though its
		/// node stays in ll until RemoveAllMarked. Because a Dictionary rejects null keys, a null
		/// object can never be stored.
		/// </summary>
		protected Dictionary<object, LinkedListNode<Item>>  objToNode   = new Dictionary<object, LinkedListNode<Item>>();
		protected PooledLinkedList<Item>                    ll          = new PooledLinkedList<Item>();

		/// <summary>
		/// Counts the nodes in ll that are flagged IsRemoved and not yet unlinked, so Count equals
		/// ll.Count minus this value.
		/// </summary>
		private int                             markedCount;

		/// <summary>
		/// Item is a struct, so a node is flagged by writing a whole new Item into node.Value
		/// rather than by changing a field in place.
		/// </summary>
		protected struct Item
		{
			public object   Obj;
			public bool     IsRemoved;

			public Item(object obj, bool isRemoved = false)
			{
				Obj = obj;
				IsRemoved = isRemoved;
			}
		}

		public ObjectContainer() { }
		public ObjectContainer(IEnumerable enumerable)
		{
			foreach (var obj in enumerable)
			{
				Add(obj);
			}
		}

		/// <summary>
		/// Example: 5 nodes with 2 of them flagged removed gives a Count of 3.
		/// </summary>
		public int              Count           { get { return ll.Count - markedCount; } }
		public int              MarkedCount     { get { return markedCount; } }

		public int              Capacity
		{
			get { return ll.Capacity; }
			set { ll.Capacity = value; }
		}

		/// <summary>
		/// Unlike Count and the enumerators, these read the first or last node even when it is
		/// flagged removed.
		/// </summary>
		public object           FirstValue      { get { return ll.First.Value.Obj; } }
		public object           LastValue       { get { return ll.Last.Value.Obj; } }

		public object           FirstValueOrDefault { get { return ll.First != null ? ll.First.Value.Obj : null; } }
		public object           LastValueOrDefault  { get { return ll.Last != null ? ll.Last.Value.Obj : null; } }

		public bool     IsLiveIterating { get; set; }

		///<summary>
		///	Add object to the end of the list.
		///</summary>
		public bool     Add(object obj)
		{
			// Duplicate objects are rejected. An object passed to Remove can be added again before
			// the purge; ll then holds its old flagged node and a new live one.
			if (objToNode.ContainsKey(obj))
			{
				return false;
			}
			LinkedListNode<Item> node = ll.AddLast(new Item(obj));
			objToNode.Add(obj, node);
			version++;
			return true;
		}

		///<summary>
		///	Remove object from the container. Actual removal from the list is postponed to RemoveAllMarked().
		///</summary>
		public bool     Remove(object obj)
		{
			// The node stays in ll, flagged, so live enumerations can pass over it; it is unlinked
			// only by RemoveAllMarked.
			LinkedListNode<Item> node = objToNode.GetOrDefault(obj);
			if (node == null)
			{
				return false;
			}
			objToNode.Remove(obj);
			Mark(node);
			version++;
			return true;
		}

		public bool RemoveNow(object value)
		{
			// Only objects still in objToNode are reached here, and such nodes are never flagged,
			// so markedCount does not need to change.
			LinkedListNode<Item> node = objToNode.GetOrDefault(value);
			if (node == null) return false;

			objToNode.Remove(value);

			ll.Remove(node);
			version++;

			return true;
		}

		public void RemoveAllMarked()
		{
			if (markedCount == 0)
			{
				return;
			}
			// next is read before ll.Remove unlinks the node, because the loop could not advance
			// from an unlinked node.
			for (LinkedListNode<Item> node = ll.First; node != null;)
			{
				LinkedListNode<Item> next = node.Next;
				if (node.Value.IsRemoved)
				{
					ll.Remove(node);
				}
				node = next;
			}
			markedCount = 0;
			version++;
		}

		///<summary>
		///	Check if the object is in the container
		///</summary>
		public bool     Contains(object obj)
		{
			return objToNode.ContainsKey(obj);
		}

		public void Clear()
		{
			// An early return happens when every node is already flagged. Otherwise every node is
			// flagged, and markedCount becomes ll.Count rather than being added to, so nodes that
			// were already flagged are not counted twice.
			if (Count == 0)
			{
				return;
			}
			objToNode.Clear();
			for (LinkedListNode<Item> node = ll.First; node != null; node = node.Next)
			{
				node.Value = new Item(node.Value.Obj, true);
			}
			markedCount = ll.Count;
			version++;
		}

		public void ClearNow()
		{
			// Unlinks all nodes at once, flagged or not, and resets markedCount to match the empty
			// list.
			if (ll.Count == 0)
			{
				return;
			}
			objToNode.Clear();
			ll.Clear();
			markedCount = 0;
			version++;
		}

		public object ElementAt(int index)
		{
			object obj = ElementAtOrDefault(index);
			// Since null objects cannot be stored, a null result can only mean the index is out of
			// range.
			if (obj == null)
			{
				throw new ArgumentOutOfRangeException();
			}
			return obj;
		}
		/// <summary>
		/// The index counts only live nodes, and a negative index returns the first live node.
		/// Example: with nodes [a, b(removed), c] and index 1, a lowers the index to 0, b is
		/// skipped, and c is returned.
		/// </summary>
		public object ElementAtOrDefault(int index)
		{
			for (LinkedListNode<Item> node = ll.First; node != null; node = node.Next)
			{
				if (node.Value.IsRemoved)
				{
					continue;
				}
				if (index <= 0)
				{
					return node.Value.Obj;
				}
				--index;
			}
			return null;
		}

		public List<object>			GetSnapshotList()
		{
			var list = new List<object>(this.Count);
			GetSnapshotList(list);
			return list;
		}
		public void					GetSnapshotList(List<object> list)
		{
			// The list is cleared first, then filled in order with live objects only. Callers can
			// then change the container while they walk the copy.
			list.Clear();
			for (LinkedListNode<Item> node = ll.First; node != null; node = node.Next)
			{
				if (node.Value.IsRemoved)
				{
					continue;
				}
				list.Add(node.Value.Obj);
			}
		}
		public void					GetSnapshotList(IList list)
		{
			list.Clear();
			for (LinkedListNode<Item> node = ll.First; node != null; node = node.Next)
			{
				if (node.Value.IsRemoved)
				{
					continue;
				}
				list.Add(node.Value.Obj);
			}
		}

		/// <summary>
		/// The enumerator checks versions, so an Add, Remove or Clear during a foreach makes the
		/// next MoveNext throw.
		/// </summary>
		public Enumerator<object>   GetEnumerator()
		{
			return new Enumerator<object>(this, true);
		}
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// The enumerator skips the version check, so the loop body may call Remove; flagged nodes
		/// are skipped on the next step.
		/// </summary>
		public LiveEnumerable<object> LiveEnumeration()
		{
			return new LiveEnumerable<object>(this);
		}

		private void    Mark(LinkedListNode<Item> node)
		{
			node.Value = new Item(node.Value.Obj, true);
			markedCount++;
		}

		/// <summary>
		/// Each object is cast with as T, so an object that is not a T shows up as null in Current.
		/// </summary>
		public struct Enumerator<T> : IEnumerator<T> where T : class
		{
			private ObjectContainer     container;
			private LinkedListNode<Item>   curNode;
			private bool                isIterating;
			private int                 version;
			private bool                doVersionCheck;

			public Enumerator(ObjectContainer container_, bool doVersionCheck_)
			{
				container       = container_;
				curNode         = null;
				isIterating     = false;
				// The version is taken when the enumerator is built, so a change made even before
				// the first MoveNext causes a throw. With a null container, MoveNext always
				// returns false, which is what EmptyEnumerator relies on.
				version         = (container != null) ? container.version : 0;
				doVersionCheck  = doVersionCheck_;
			}

			public static Enumerator<T> EmptyEnumerator()
			{
				return new Enumerator<T>(null, false);
			}

			public T Current    { get { return curNode.Value.Obj as T; } }
			object IEnumerator.Current  { get { return curNode.Value.Obj; } }

			public bool MoveNext()
			{
				if (container == null)
				{
					return false;
				}
				if (doVersionCheck && version != container.version)
				{
					throw new InvalidOperationException("container modified");
				}

				// The first call starts at the head and moves past any flagged leading nodes.
				// Later calls step from the current node, and once curNode is null they keep
				// returning false.
				if (!isIterating)
				{
					isIterating = true;
					curNode = container.ll.First;
					if (curNode != null && curNode.Value.IsRemoved)
					{
						curNode = NextValidNode(curNode);
					}
					return curNode != null;
				}
				else
				{
					if (curNode != null)
					{
						curNode = NextValidNode(curNode);
					}
					return curNode != null;
				}
			}

			public void Reset()
			{
				if (container == null)
				{
					return;
				}
				if (doVersionCheck && version != container.version)
				{
					throw new InvalidOperationException("container modified");
				}
				// The saved version is not refreshed, so a reset after the container has changed
				// still throws when checking is on.
				isIterating = false;
				curNode     = null;
			}

			public void Dispose()
			{
				Reset();
			}

			/// <summary>
			/// Walks forward past flagged nodes and returns the next live node, or null at the end
			/// of the list.
			/// </summary>
			private LinkedListNode<Item> NextValidNode(LinkedListNode<Item> node)
			{
				for (;;)
				{
					LinkedListNode<Item> next = node.Next;
					if (next == null)
					{
						return null;
					}
					if (!next.Value.IsRemoved)
					{
						return next;
					}

					node = next;
				}
			}
		}

		public struct LiveEnumerable<T> : IEnumerable<T> where T : class
		{
			private ObjectContainer container;

			public LiveEnumerable(ObjectContainer container_)
			{
				container = container_;
			}
			public Enumerator<T> GetEnumerator()
			{
				return new Enumerator<T>(container, false);
			}
			IEnumerator<T> IEnumerable<T>.GetEnumerator()
			{
				return GetEnumerator();
			}
			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}
		}

	}

	/// <summary>
	/// The typed members hide the base ones with new, so calling through an ObjectContainer
	/// reference gives the object-typed versions instead.
	/// </summary>
	public class ObjectContainer<T> : ObjectContainer, IEnumerable<T> where T : class
	{
		/// <summary>
		/// Each closed type T has one shared instance, and EmptyContainer returns that same
		/// instance to every caller.
		/// </summary>
		private static readonly ObjectContainer<T> EMPTY_CONTAINER = new ObjectContainer<T>();

		public ObjectContainer() { }

		public ObjectContainer(IEnumerable<T> collection)
		{
			foreach (var obj in collection)
			{
				Add(obj);
			}
		}

		public T    FirstValue  { get { return ll.First.Value.Obj as T; } }
		public T    LastValue   { get { return ll.Last.Value.Obj as T; } }
		public T    FirstValueOrDefault { get { return ll.First != null ? ll.First.Value.Obj as T : null; } }
		public T    LastValueOrDefault  { get { return ll.Last != null ? ll.Last.Value.Obj as T : null; } }

		public static ObjectContainer<T> EmptyContainer()
		{
			return EMPTY_CONTAINER;
		}


		public new T    ElementAt(int index)
		{
			return base.ElementAt(index) as T;
		}
		public new T    ElementAtOrDefault(int index)
		{
			return base.ElementAtOrDefault(index) as T;
		}

		public new List<T>  GetSnapshotList()
		{
			var list = new List<T>(this.Count);
			GetSnapshotList(list);
			return list;
		}
		public void         GetSnapshotList(List<T> list)
		{
			list.Clear();
			for (LinkedListNode<Item> node = ll.First; node != null; node = node.Next)
			{
				if (node.Value.IsRemoved)
				{
					continue;
				}
				list.Add(node.Value.Obj as T);
			}
		}

		public new Enumerator<T>    GetEnumerator()
		{
			return new Enumerator<T>(this, true);
		}
		IEnumerator<T> IEnumerable<T>.GetEnumerator()
		{
			return GetEnumerator();
		}

		public new LiveEnumerable<T> LiveEnumeration()
		{
			return new LiveEnumerable<T>(this);
		}
	}
}
