/*
 * Wraps a LinkedList<T> and recycles its nodes. Adds that take a value get a node from a private
 * pool list, or create one when the pool is empty. Removals through this class clear the node's
 * value and put it into the pool. Count, lookups, enumeration and copying go straight to the inner
 * list. Capacity counts both live and pooled nodes.
 */
using System.Collections;
using System.Collections.Generic;

namespace Melvezo
{
	public class PooledLinkedList<T> : ICollection<T>, ICollection, IEnumerable<T>, IEnumerable
	{
		LinkedList<T> ll = new LinkedList<T>();
		List<LinkedListNode<T>> pool = new List<LinkedListNode<T>>();

		public PooledLinkedList() { }
		public PooledLinkedList(IEnumerable<T> collection)
		{
			foreach (var item in collection) AddLast(item);
		}

		public int Count => ll.Count;
		public int Capacity
		{
			// For example, 3 items in the list plus 2 pooled nodes gives a capacity of 5.
			get => ll.Count + pool.Count;
			set
			{
				// The pool target is the requested capacity minus the live count: Count 4 with
				// value 10 gives 6. Any value below Count throws before the pool is touched.
				var AdditionalPoolCount = value - ll.Count;
				if (AdditionalPoolCount < 0) throw new System.Exception("Capacity should be greater or equal than Count.");
				pool.Crop( AdditionalPoolCount );
			}
		}
		public LinkedListNode<T> First => ll.First;
		public LinkedListNode<T> Last => ll.Last;
		public T FirstValue => ll.First.Value;
		public T LastValue => ll.Last.Value;
		

		public LinkedListNode<T> AddAfter(LinkedListNode<T> node, T value)
		{
			var result = Spawn(); result.Value = value;
			ll.AddAfter(node, result);
			return result;
		}
		/// <summary>
		/// The overloads that take a node skip Spawn, so the caller's node joins the list directly.
		/// Removing it later through this class still puts it into the pool.
		/// </summary>
		public void AddAfter(LinkedListNode<T> node, LinkedListNode<T> newNode) { ll.AddAfter(node, newNode); }
		public LinkedListNode<T> AddBefore(LinkedListNode<T> node, T value)
		{
			var result = Spawn(); result.Value = value;
			ll.AddBefore(node, result);
			return result;
		}
		public void AddBefore(LinkedListNode<T> node, LinkedListNode<T> newNode) { ll.AddBefore(node, newNode); }
		public LinkedListNode<T> AddFirst(T value)
		{
			var result = Spawn(); result.Value = value;
			ll.AddFirst(result);
			return result;
		}
		public void AddFirst(LinkedListNode<T> node) { ll.AddFirst(node); }
		public LinkedListNode<T> AddLast(T value)
		{
			var result = Spawn(); result.Value = value;
			ll.AddLast(result);
			return result;
		}
		public void AddLast(LinkedListNode<T> node) { ll.AddLast(node); }
		public LinkedListNode<T> Find(T value) => ll.Find(value);
		public LinkedListNode<T> FindLast(T value) => ll.FindLast(value);
		/// <summary>
		/// Despawn runs before the inner list unlinks the node, so the node keeps its object
		/// identity and is reused by the next Spawn.
		/// </summary>
		public void RemoveFirst() { Despawn(ll.First); ll.RemoveFirst(); }
		public void RemoveLast() { Despawn(ll.Last); ll.RemoveLast(); }
		public bool Remove(T value)
		{
			var node = Find(value);
			if (node == null) return false;
			Despawn(node);
			ll.Remove(node);
			return true;
		}
		public void Remove(LinkedListNode<T> node) { Despawn(node); ll.Remove(node); }
		public bool Contains(T value) { return ll.Contains(value); }
		/// <summary>
		/// Clear empties the inner list without calling Despawn, so these nodes do not enter the
		/// pool.
		/// </summary>
		public void Clear() { ll.Clear(); }

		bool ICollection<T>.IsReadOnly => (ll as ICollection<T>).IsReadOnly;
		void ICollection<T>.Add(T item) { AddLast(item); }
		void ICollection<T>.CopyTo(T[] array, int arrayIndex) { (ll as ICollection<T>).CopyTo(array, arrayIndex); }

		void ICollection.CopyTo(System.Array array, int index) { (ll as ICollection).CopyTo(array, index); }
		bool ICollection.IsSynchronized => (ll as ICollection).IsSynchronized;
		object ICollection.SyncRoot => (ll as ICollection).SyncRoot;


		public LinkedList<T>.Enumerator GetEnumerator() => ll.GetEnumerator();
		IEnumerator<T> IEnumerable<T>.GetEnumerator() => ll.GetEnumerator() as IEnumerator<T>;
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator() as IEnumerator;


		LinkedListNode<T> Spawn()
		{
			// Pooled nodes are taken first. A new node starts with default(T), and callers
			// overwrite Value right after.
			return (0 < pool.Count) ? pool.RemoveLast() : new LinkedListNode<T>(default(T));
		}
		void Despawn(LinkedListNode<T> node)
		{
			// Resetting Value stops a pooled node from holding a reference to the removed item.
			node.Value = default(T);
			pool.Add(node);
		}
	}
}
