/*
 * A linked list of T that can be changed while it is being enumerated. Each node holds an Item
 * that carries the value and a removed flag. While any enumerator is active, which iterationCount
 * tracks, Remove only flags nodes, so the list's structure stays intact for enumerators walking
 * it. When the last enumeration ends, EndIteration unlinks every flagged node. Count excludes
 * flagged nodes while RawCount includes them, and the find and enumerate paths skip flagged nodes.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Melvezo
{
    /// <summary>
    /// <typeparam name="T">value type</typeparam>
    /// </summary>
    public class FlexList<T>
        : IEnumerable<T>
    {
        /// <summary>
        /// Each node's Item is a struct, so changing its flag means replacing the whole node value.
        /// </summary>
        private LinkedList<Item> list;
        /// <summary>
        /// Number of flagged nodes still linked. The difference list.Count minus markedCount gives
        /// Count.
        /// </summary>
        private int markedCount;
        /// <summary>
        /// Number of enumerations in progress. Remove defers unlinking whenever this is above 0.
        /// </summary>
        private int iterationCount;

        /// <summary>
        /// empty
        /// </summary>
        public FlexList()
        {
            list = new LinkedList<Item>();
        }

        /// <summary>
        /// with collection
        /// </summary>
        public FlexList(IEnumerable<T> collection)
        {
            list = new LinkedList<Item>();
            foreach (var e in collection)
            {
                AddLast(e);
            }
        }

        /// <summary>
        /// count
        /// </summary>
        public int Count
        {
            // Example: with A, B and C linked, removing B during a foreach flags it, which makes
            // Count 2 and RawCount 3. After the loop ends, both are 2.
            get { return list.Count - markedCount; }
        }

        /// <summary>
        /// count(raw)
        /// </summary>
        public int RawCount
        {
            get { return list.Count; }
        }

        /// <summary>
        /// first
        /// </summary>
        public LinkedListNode<Item> First
        {
            // Returns the raw head, which may be a flagged node during enumeration.
            get { return list.First; }
        }

        /// <summary>
        /// last
        /// </summary>
        public LinkedListNode<Item> Last
        {
            get { return list.Last; }
        }

        /// <summary>
        /// first value
        /// </summary>
        public T FirstValue
        {
            // Reads the raw head even if it is flagged. On an empty list, list.First is null and
            // this throws NullReferenceException.
            get { return list.First.Value.Value; }
        }

        /// <summary>
        /// last value
        /// </summary>
        public T LastValue
        {
            get { return list.Last.Value.Value; }
        }

        /// <summary>
        /// add after
        /// </summary>
        public LinkedListNode<Item> AddAfter(LinkedListNode<Item> node, T value)
        {
            // A node added after the current node during a foreach will be visited, because the
            // enumerator reads Next at each step. A node added before it will not.
            return list.AddAfter(node, new Item(value));
        }

        /// <summary>
        /// add before
        /// </summary>
        public LinkedListNode<Item> AddBefore(LinkedListNode<Item> node, T value)
        {
            return list.AddBefore(node, new Item(value));
        }

        /// <summary>
        /// add first
        /// </summary>
        public LinkedListNode<Item> AddFirst(T value)
        {
            return list.AddFirst(new Item(value));
        }

        /// <summary>
        /// add last
        /// </summary>
        public LinkedListNode<Item> AddLast(T value)
        {
            return list.AddLast(new Item(value));
        }

        /// <summary>
        /// find first of value
        /// </summary>
        public LinkedListNode<Item> FindFirst(T value)
        {
            var head = list.First;
            // An empty list yields null without entering the loop.
            if (head == null) return null;
            var it = head;
            do
            {
                // Flagged nodes are skipped, so a value removed during enumeration is no longer
                // found.
                if (!it.Value.IsRemoved)
                {
                    if (EqualityComparer<T>.Default.Equals(it.Value.Value, value)) return it;
                }
                it = it.Next;
            } while (it != null && it != head);
            return null;
        }

        /// <summary>
        /// find last of value
        /// </summary>
        public LinkedListNode<Item> FindLast(T value)
        {
            // Mirrors FindFirst but walks backward through Previous from the tail.
            var head = list.Last;
            if (head == null) return null;
            var it = head;
            do
            {
                if (!it.Value.IsRemoved)
                {
                    if (EqualityComparer<T>.Default.Equals(it.Value.Value, value)) return it;
                }
                it = it.Previous;
            } while (it != null && it != head);
            return null;
        }

        /// <summary>
        /// remove first
        /// </summary>
        public void RemoveFirst()
        {
            // Goes through Remove, so during enumeration the first live node is only marked, and
            // stays linked until the enumeration ends.
            var node = list.First;
            while (node != null && node.Value.IsRemoved) node = node.Next;
            Remove(node);
        }

        /// <summary>
        /// remove last
        /// </summary>
        public void RemoveLast()
        {
            // Skips flagged nodes from the tail. If no live node remains, null is passed to Remove
            // and the call throws.
            var node = list.Last;
            while (node != null && node.Value.IsRemoved) node = node.Previous;
            Remove(node);
        }

        /// <summary>
        /// remove
        /// </summary>
        public void Remove(LinkedListNode<Item> node)
        {
            // Outside enumeration the node is unlinked at once. Inside enumeration it is only
            // flagged, so an enumerator sitting on it can still follow its Next.
            if (iterationCount == 0)
                list.Remove(node);
            else
                MarkToRemoved(node);
        }

        /// <summary>
        /// contains
        /// </summary>
        public bool Contains(T value)
        {
            // Scans the list linearly through FindFirst, which costs O(n).
            return FindFirst(value) != null;
        }

        /// <summary>
        /// clear
        /// </summary>
        public void Clear()
        {
            // Unlinks all nodes at once, even during enumeration, resets markedCount and leaves
            // iterationCount as it was.
            list.Clear();
            markedCount = 0;
        }

        /// <summary>
        /// iterating
        /// </summary>
        public bool IsIterating()
        {
            // True while at least one enumerator has started and not yet finished or been reset.
            return 0 < iterationCount;
        }

        /// <summary>
        /// get enumerator
        /// </summary>
        public Enumerator GetEnumerator()
        {
            return new Enumerator(this);
        }

        /// <summary>
        /// <see cref="IEnumerable"/>
        /// </summary>
        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return new Enumerator(this);
        }

        /// <summary>
        /// <see cref="IEnumerable"/>
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// mark to remove
        /// </summary>
        private void MarkToRemoved(LinkedListNode<Item> node)
        {
            // A node that is already flagged is left alone, so removing it twice does not count it
            // twice in markedCount.
            if (node.Value.IsRemoved) return;
            // LinkedListNode.Value returns a copy of the struct, so the whole Item is replaced to
            // set the flag.
            node.Value = new Item(node.Value.Value, true);
            markedCount += 1;
        }

        /// <summary>
        /// begin iteration
        /// </summary>
        private void BeginIteration()
        {
            // Nested or parallel enumerators each add 1, so removals stay deferred until all of
            // them end.
            iterationCount += 1;
        }

        /// <summary>
        /// end iteration
        /// </summary>
        private void EndIteration()
        {
            // Only the last enumeration to end, the one that brings the count to 0, sweeps the
            // list.
            if (0 < (iterationCount -= 1)) return;
            var head = list.First;
            if (head == null) return;
            // The sweep below unlinks every flagged node, so the counter can be reset first.
            markedCount = 0;
            var it = head;
            do
            {
                // Next is read before Remove, because a node that has been unlinked no longer
                // points into the list.
                var next = it.Next;
                if (it.Value.IsRemoved)
                {
                    list.Remove(it);
                    // The sweep stops once the list is empty.
                    if (list.Count == 0) return;
                }
                it = next;
            } while (it != null);
        }

        /// <summary>
        /// node
        /// </summary>
        public struct Item
        {
            public T Value;
            /// <summary>
            /// Set only through MarkToRemoved. A flagged Item is invisible to Count, the Find
            /// methods and enumeration.
            /// </summary>
            public bool IsRemoved;
            public Item(T value, bool isRemoved = false)
            {
                Value = value;
                IsRemoved = isRemoved;
            }
        }

        /// <summary>
        /// iterator of the FlexList
        /// </summary>
        public struct Enumerator
            : IEnumerator<T>
            , IDisposable
        {
            private FlexList<T> list;
            private LinkedListNode<Item> node;
            /// <summary>
            /// Holds a copy of the value taken in MoveNext, so Current stays unchanged if the node
            /// is flagged later.
            /// </summary>
            private T currentValue;
            private State state;

            /// <summary>
            /// setup from FlexList
            /// </summary>
            public Enumerator(FlexList<T> list_)
            {
                list = list_;
                node = null;
                currentValue = default(T);
                state = State.Initialized;
            }

            /// <summary>
            /// <see cref="IEnumerator"/>
            /// </summary>
            public T Current { get { return currentValue; } }

            /// <summary>
            /// <see cref="IEnumerator"/>
            /// </summary>
            object IEnumerator.Current { get { return Current; } }

            /// <summary>
            /// <see cref="IEnumerator"/>
            /// </summary>
            public bool MoveNext()
            {
                switch (state)
                {
                    case State.Initialized:
                        // Iteration is registered on the first MoveNext rather than in the
                        // constructor, so an enumerator that never moves does not block removals.
                        list.BeginIteration();
                        node = list.First;
                        // The head may already be flagged by an earlier enumeration that is still
                        // running.
                        if (node != null && node.Value.IsRemoved)
                        {
                            node = NextValidNode(node);
                        }
                        if (node != null)
                        {
                            currentValue = node.Value.Value;
                            state = State.Iterating;
                            return true;
                        }
                        else
                        {
                            state = State.Done;
                            // An empty list ends the iteration immediately, which runs the sweep
                            // when no other enumerator is active.
                            list.EndIteration();
                            return false;
                        }
                    case State.Iterating:
                        // The walk continues from the current node, even if that node was flagged
                        // during this step of the loop.
                        node = NextValidNode(node);
                        if (node != null)
                        {
                            currentValue = node.Value.Value;
                            return true;
                        }
                        else
                        {
                            state = State.Done;
                            list.EndIteration();
                            return false;
                        }
                    default:
                        // Once Done, MoveNext keeps returning false without touching the iteration
                        // count again.
                        return false;
                }
            }

            /// <summary>
            /// <see cref="IEnumerator"/>
            /// </summary>
            public void Reset()
            {
                // EndIteration runs only from the Iterating state. Done has already ended the
                // iteration and Initialized never began one, so each BeginIteration is matched
                // once.
                if (state == State.Iterating)
                {
                    list.EndIteration();
                }
                node = null;
                currentValue = default(T);
                state = State.Initialized;
            }

            /// <summary>
            /// <see cref="IEnumerator"/>
            /// </summary>
            public void Dispose()
            {
                // Because Dispose calls Reset, a foreach that exits early through break still ends
                // its iteration. Calling Dispose again is then harmless.
                Reset();
            }

            /// <summary>
            /// get next valid node of node
            /// </summary>
            private LinkedListNode<Item> NextValidNode(LinkedListNode<Item> node)
            {
                while (true)
                {
                    var next = node.Next;
                    if (next == null || next == list.First)
                    {
                        return null;
                    }
                    // Flagged nodes are skipped, but their Next links are still followed to reach
                    // later live nodes.
                    if (!next.Value.IsRemoved)
                    {
                        return next;
                    }
                    node = next;
                }
            }

            private enum State
            {
                Initialized,
                Iterating,
                Done,
            }
        }
    }
}
