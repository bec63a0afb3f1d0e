/*
 * Three fixed-size structs hold exactly 2, 3 or 4 values of T in public fields named Item1 and up.
 * An indexer maps 0-based positions onto those fields through a switch. Add fills the positions in
 * order using a private counter, and the copy and conversion methods move the values to and from
 * arrays and lists. Because each type implements IEnumerable<T> and has an Add method, C#
 * collection-initializer syntax such as new Fixed3<int> { 1, 2, 3 } compiles, and it calls Add
 * once per element. All of them are structs, so assigning or passing one copies every field,
 * including the Add counter.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Melvezo
{
    /// <summary>
    /// Fixed-size collection with size 2
    /// </summary>
    public struct Fixed2<T>
    : IEnumerable<T>
    {
        /// <summary>
        /// These are public fields, so callers can read and write them directly. The indexer maps
        /// index 0 to Item1 and index 1 to Item2.
        /// </summary>
        public T Item1;
        public T Item2;

        /// <summary>
        /// Position of the next Add. Both the constructor and default(Fixed2&lt;T&gt;) set it to 0,
        /// so the first Add after new Fixed2&lt;T&gt;(a, b) overwrites Item1.
        /// </summary>
        private sbyte addIndex;

        /// <summary>
        /// SetValue
        /// </summary>
        public Fixed2(T item1, T item2)
        {
            addIndex = 0;
            Item1 = item1;
            Item2 = item2;
        }

        /// <summary>
        /// Count
        /// </summary>
        public int Count
        {
            get { return 2; }
        }

        /// <summary>
        /// Add
        /// Index: 0 to 1
        /// </summary>
        public void Add(T value)
        {
            // The post-increment runs before the indexer setter. A third Add therefore throws
            // IndexOutOfRangeException from the default case, while addIndex still advances to 3.
            // Calling Add on a copy of the struct fills only that copy.
            this[addIndex++] = value;
        }

        /// <summary>
        /// CopyFrom
        /// </summary>
        public void CopyFrom(T[] array)
        {
            // The length is checked before any field is written, so a mismatched array leaves both
            // items unchanged. A null array throws NullReferenceException at array.Length.
            if (array.Length != Count)
            {
                throw new Exception("Size mismatch");
            }

            Item1 = array[0];
            Item2 = array[1];
        }
        
        /// <summary>
        /// CopyTo
        /// </summary>
        public void CopyTo(T[] array)
        {
            // The target must have exactly Count elements, not at least Count, so a larger array
            // also throws.
            if (array.Length != Count)
            {
                throw new Exception("Size mismatch");
            }

            array[0] = Item1;
            array[1] = Item2;
        }

        /// <summary>
        /// Convert To T[]
        /// </summary>
        public T[] ToArray()
        {
            // A new array is built on each call, so changing it does not touch Item1 or Item2.
            return new T[] {
                Item1,
                Item2
            };
        }

        /// <summary>
        /// Convert To List
        /// </summary>
        public List<T> ToList()
        {
            return new List<T> {
                Item1,
                Item2
            };
        }

        /// <summary>
        /// indexer
        /// Index: 0 to 1
        /// </summary>
        public T this[int index]
        {
            get
            {
                // Any index other than 0 or 1, negatives included, reaches the default case.
                switch (index)
                {
                    case 0: return Item1;
                    case 1: return Item2;
                    default: throw new IndexOutOfRangeException();
                }
            }
            set
            {
                switch (index)
                {
                    case 0: Item1 = value; break;
                    case 1: Item2 = value; break;
                    default: throw new IndexOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// IEnumerable
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// IEnumerable
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Fixed-size collection with size 3
    /// </summary>
    public struct Fixed3<T>
    : IEnumerable<T>
    {
        public T Item1;
        public T Item2;
        public T Item3;

        /// <summary>
        /// Counts Adds from 0, as in Fixed2. The fourth Add throws from the indexer.
        /// </summary>
        private sbyte addIndex;

        /// <summary>
        /// SetValue
        /// </summary>
        public Fixed3(T item1, T item2, T item3)
        {
            addIndex = 0;
            Item1 = item1;
            Item2 = item2;
            Item3 = item3;
        }

        /// <summary>
        /// Count
        /// </summary>
        public int Count
        {
            get { return 3; }
        }

        /// <summary>
        /// Add
        /// Index: 0 to 2
        /// </summary>
        public void Add(T value)
        {
            // Example: new Fixed3<int>() followed by Add(7), Add(8), Add(9) leaves Item1, Item2
            // and Item3 as 7, 8 and 9, with addIndex at 3.
            this[addIndex++] = value;
        }

        /// <summary>
        /// CopyFrom
        /// </summary>
        public void CopyFrom(T[] array)
        {
            // Requires an array of exactly length 3. Nothing is copied when the length differs.
            if (array.Length != Count)
            {
                throw new Exception("Size mismatch");
            }

            Item1 = array[0];
            Item2 = array[1];
            Item3 = array[2];
        }

        /// <summary>
        /// CopyTo
        /// </summary>
        public void CopyTo(T[] array)
        {
            if (array.Length != Count)
            {
                throw new Exception("Size mismatch");
            }

            array[0] = Item1;
            array[1] = Item2;
            array[2] = Item3;
        }

        /// <summary>
        /// Convert To T[]
        /// </summary>
        public T[] ToArray()
        {
            return new T[] {
                Item1,
                Item2,
                Item3
            };
        }

        /// <summary>
        /// Convert To List
        /// </summary>
        public List<T> ToList()
        {
            // The returned list is independent of the struct, and adding to it does not change
            // Count, which stays fixed at 3.
            return new List<T> {
                Item1,
                Item2,
                Item3
            };
        }

        /// <summary>
        /// indexer
        /// Index: 0 to 2
        /// </summary>
        public T this[int index]
        {
            get
            {
                switch (index)
                {
                    // Index 2 maps to Item3. Every other value outside 0 to 2 throws.
                    case 0: return Item1;
                    case 1: return Item2;
                    case 2: return Item3;
                    default: throw new IndexOutOfRangeException();
                }
            }
            set
            {
                switch (index)
                {
                    case 0: Item1 = value; break;
                    case 1: Item2 = value; break;
                    case 2: Item3 = value; break;
                    default: throw new IndexOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// IEnumerable
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// IEnumerable
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Fixed-size collection with size 4
    /// </summary>
    public struct Fixed4<T>
    : IEnumerable<T>
    {
        public T Item1;
        public T Item2;
        public T Item3;
        public T Item4;

        /// <summary>
        /// Next Add position, from 0 to 3. The fifth Add throws.
        /// </summary>
        private sbyte addIndex;

        /// <summary>
        /// SetValue
        /// </summary>
        public Fixed4(T item1, T item2, T item3, T item4)
        {
            addIndex = 0;
            Item1 = item1;
            Item2 = item2;
            Item3 = item3;
            Item4 = item4;
        }

        /// <summary>
        /// Count
        /// </summary>
        public int Count
        {
            get { return 4; }
        }

        /// <summary>
        /// Add
        /// Index: 0 to 3
        /// </summary>
        public void Add(T value)
        {
            // For example, with { 1, 2, 3, 4 } as an initializer, Add runs four times and writes
            // indexes 0, 1, 2 and 3 in turn.
            this[addIndex++] = value;
        }

        /// <summary>
        /// CopyFrom
        /// </summary>
        public void CopyFrom(T[] array)
        {
            // Requires exactly four elements. A shorter or longer array throws before any field
            // changes.
            if (array.Length != Count)
            {
                throw new Exception("Size mismatch");
            }

            Item1 = array[0];
            Item2 = array[1];
            Item3 = array[2];
            Item4 = array[3];
        }

        /// <summary>
        /// CopyTo
        /// </summary>
        public void CopyTo(T[] array)
        {
            // Writes indexes 0 to 3 of the target in field order.
            if (array.Length != Count)
            {
                throw new Exception("Size mismatch");
            }

            array[0] = Item1;
            array[1] = Item2;
            array[2] = Item3;
            array[3] = Item4;
        }

        /// <summary>
        /// Convert To T[]
        /// </summary>
        public T[] ToArray()
        {
            return new T[] {
                Item1,
                Item2,
                Item3,
                Item4
            };
        }

        /// <summary>
        /// Convert To List
        /// </summary>
        public List<T> ToList()
        {
            return new List<T> {
                Item1,
                Item2,
                Item3,
                Item4
            };
        }

        /// <summary>
        /// indexer
        /// Index: 0 to 3
        /// </summary>
        public T this[int index]
        {
            get
            {
                // The switch covers 0 to 3. Any other index throws IndexOutOfRangeException.
                switch (index)
                {
                    case 0: return Item1;
                    case 1: return Item2;
                    case 2: return Item3;
                    case 3: return Item4;
                    default: throw new IndexOutOfRangeException();
                }
            }
            set
            {
                switch (index)
                {
                    case 0: Item1 = value; break;
                    case 1: Item2 = value; break;
                    case 2: Item3 = value; break;
                    case 3: Item4 = value; break;
                    default: throw new IndexOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// IEnumerable
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// IEnumerable
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            throw new NotSupportedException();
        }
    }
}
