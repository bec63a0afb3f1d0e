/*
 * Hands out reusable objects by index: Spawn returns the next existing instance or creates one
 * when all are in use, and Reset frees them all without discarding them, so the same instances
 * come back in the same order.
 */
using System;
using System.Collections.Generic;

namespace Melvezo
{
    public class StackPool<T> where T : class, new()
    {
        /// <summary>
        /// Index of the next object Spawn hands out; entries below it count as in use.
        /// </summary>
        int usedCount;
        
        List<T> pool;

        public StackPool()
        {
            pool = new List<T>();
        }

        public StackPool(int capacity)
        {
            pool = new List<T>(capacity);
        }

        /// <summary>
        /// 사용한 개수
        /// </summary>
        public int UsedCount
        {
            get { return usedCount; }
        }

        /// <summary>
        /// 사용중이지 않은 개수
        /// </summary>
        public int FreeCount
        {
            get { return pool.Count - usedCount; }
        }

        /// <summary>
        /// 개체를 사용한다.
        /// </summary>
        public T Spawn()
        {
            if (usedCount < pool.Count)
            {
                // Example: with three pooled objects and usedCount 1, this returns pool[1] and
                // leaves usedCount at 2.
                return pool[usedCount++];
            }
            else
            {
                T obj = new T();
                pool.Add(obj);
                ++usedCount;
                return obj;
            }
        }

        /// <summary>
        /// 개체 사용이 끝났음을 알린다.
        /// </summary>
        public void Reset()
        {
            // Reused objects keep their previous state, because nothing reinitializes them.
            usedCount = 0;
        }

        /// <summary>
        /// pool을 초기화 한다
        /// </summary>
        public void Clear()
        {
            usedCount = 0;
            pool.Clear();
        }
    }
}
