using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Melvezo
{
    /// <summary>
    /// <typeparam name="T">value type</typeparam>
    /// </summary>
    public class IndexedLinkedList<T>
        : IEnumerable<T>
    {
        /// <summary>
        /// The linked list and valueToNodes must change together; every add and remove below
        /// updates both.
        /// </summary>
        private PooledLinkedList<T> ll = new PooledLinkedList<T>();
        /// <summary>
        /// Maps a value to all nodes holding it, in the order they were added to the index.
        /// </summary>
        private Dictionary<T, List<LinkedListNode<T>>> valueToNodes
            = new Dictionary<T, List<LinkedListNode<T>>>();

        /// <summary>
        /// empty
        /// </summary>
        public IndexedLinkedList() { }

        /// <summary>
        /// with collection
        /// </summary>
        public IndexedLinkedList(IEnumerable<T> collection)
        {
            foreach (var e in collection)
            {
                AddLast(e);
            }
        }

        /// <summary>
        /// count
        /// </summary>
        public int Count { get { return ll.Count; } }

        /// <summary>
        /// capacity
        /// </summary>
        public int Capacity { get { return ll.Capacity; } set { ll.Capacity = value; } }

        /// <summary>
        /// first
        /// </summary>
        public LinkedListNode<T> First { get { return ll.First; } }

        /// <summary>
        /// last
        /// </summary>
        public LinkedListNode<T> Last { get { return ll.Last; } }

        /// <summary>
        /// first value
        /// </summary>
        public T FirstValue { get { return ll.First.Value; } }

        /// <summary>
        /// last value
        /// </summary>
        public T LastValue { get { return ll.Last.Value; } }

        /// <summary>
        /// add after
        /// </summary>
        public LinkedListNode<T> AddAfter(LinkedListNode<T> node, T value)
        {
            // The node is created first so the index can store the node, not just the value.
            var newNode = ll.AddAfter(node, value);
            AddIndex(newNode);
            return newNode;
        }

        /// <summary>
        /// add after
        /// </summary>
        public void AddAfter(LinkedListNode<T> node, LinkedListNode<T> newNode)
        {
            // The node passed in must not already belong to a list; its current Value is what gets
            // indexed.
            ll.AddAfter(node, newNode);
            AddIndex(newNode);
        }

        /// <summary>
        /// add before
        /// </summary>
        public LinkedListNode<T> AddBefore(LinkedListNode<T> node, T value)
        {
            var newNode = ll.AddBefore(node, value);
            AddIndex(newNode);
            return newNode;
        }

        /// <summary>
        /// add before
        /// </summary>
        public void AddBefore(LinkedListNode<T> node, LinkedListNode<T> newNode)
        {
            ll.AddBefore(node, newNode);
            AddIndex(newNode);
        }

        /// <summary>
        /// add first
        /// </summary>
        public LinkedListNode<T> AddFirst(T value)
        {
            var node = ll.AddFirst(value);
            AddIndex(node);
            return node;
        }

        /// <summary>
        /// add first
        /// </summary>
        public void AddFirst(LinkedListNode<T> node)
        {
            ll.AddFirst(node);
            AddIndex(node);
        }

        /// <summary>
        /// add last
        /// </summary>
        public LinkedListNode<T> AddLast(T value)
        {
            var node = ll.AddLast(value);
            AddIndex(node);
            return node;
        }

        /// <summary>
        /// add last
        /// </summary>
        public void AddLast(LinkedListNode<T> node)
        {
            ll.AddLast(node);
            AddIndex(node);
        }

        /// <summary>
        /// find first by value
        /// </summary>
        public LinkedListNode<T> FindFirst(T value)
        {
            // A linear scan of the list from the front, unlike Find, which uses the index.
            return ll.Find(value);
        }

        /// <summary>
        /// find last by value
        /// </summary>
        public LinkedListNode<T> FindLast(T value)
        {
            return ll.FindLast(value);
        }

        /// <summary>
        /// find by value
        /// </summary>
        public LinkedListNode<T> Find(T value)
        {
            // Uses the index, so the node returned is the earliest added one with this value,
            // which need not be the first in list order.
            var nodes = valueToNodes.GetOrDefault(value);
            if (nodes == null) return null;
            // Lists with no nodes are removed from the map, so a list found here always has at
            // least one entry.
            return nodes[0];
        }

        /// <summary>
        /// remove first
        /// </summary>
        public void RemoveFirst()
        {
            // The index entry is dropped before the node is removed; on an empty list First is
            // null and RemoveIndex throws on node.Value.
            RemoveIndex(First);
            ll.RemoveFirst();
        }

        /// <summary>
        /// remove last
        /// </summary>
        public void RemoveLast()
        {
            RemoveIndex(Last);
            ll.RemoveLast();
        }

        /// <summary>
        /// remove
        /// </summary>
        public bool Remove(T value)
        {
            var node = Find(value);
            if (node == null) return false;
            Remove(node);
            return true;
        }

        /// <summary>
        /// remove
        /// </summary>
        public void Remove(LinkedListNode<T> node)
        {
            // The node's Value must be the same as when it was indexed; changing a node's Value in
            // place leaves the index pointing at the old value.
            RemoveIndex(node);
            ll.Remove(node);
        }

        /// <summary>
        /// contains value
        /// </summary>
        public bool Contains(T value)
        {
            return Find(value) != null;
        }

        /// <summary>
        /// clear
        /// </summary>
        public void Clear()
        {
            // Both structures are cleared so no index entry refers to a node that has left the
            // list.
            ll.Clear();
            valueToNodes.Clear();
        }

        /// <summary>
        /// get enumerator
        /// </summary>
        public LinkedList<T>.Enumerator GetEnumerator()
        {
            // Returns the enumerator of the underlying list; changing this list during that
            // enumeration is not guarded here.
            return ll.GetEnumerator();
        }

        /// <summary>
        /// <see cref="IEnumerable"/>
        /// </summary>
        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return ll.GetEnumerator();
        }

        /// <summary>
        /// <see cref="IEnumerable"/>
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// add index from value to nodes
        /// </summary>
        private void AddIndex(LinkedListNode<T> node)
        {
            var nodes = valueToNodes.GetOrDefault(node.Value);
            if (nodes == null)
            {
                nodes = new List<LinkedListNode<T>>();
                // Dictionary keys cannot be null, so a null value of a reference type throws here.
                valueToNodes.Add(node.Value, nodes);
            }
            nodes.Add(node);
        }

        /// <summary>
        /// remove index from value to nodes
        /// </summary>
        private void RemoveIndex(LinkedListNode<T> node)
        {
            var nodes = valueToNodes.GetOrDefault(node.Value);
            if (nodes != null)
            {
                nodes.Remove(node);
                // Dropping the empty list keeps Find from ever seeing a list with no nodes.
                if (nodes.Count == 0)
                {
                    valueToNodes.Remove(node.Value);
                }
            }
        }
    }
}
