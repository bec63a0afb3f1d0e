/*
 * Extension methods for HashSet: remove items that match a predicate, add every item from a
 * sequence, and find the first matching item. "First" means the first item the set's enumerator
 * returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melvezo
{
	public static class HashSetExtMethod
	{
		public static void RemoveFirst<T>(this HashSet<T> self, Predicate<T> match)
		{
			HashSet<T>.Enumerator enumerator = self.GetEnumerator();
			while (enumerator.MoveNext())
			{
				T current = enumerator.Current;
				if (match(current))
				{
					// Returns right after removing, so the enumerator is not advanced on the
					// changed set.
					self.Remove(current);
					return;
				}
			}
		}

		/// <summary>
		/// Matches are collected first and removed only when maxCount of them have been found; with
		/// fewer matches nothing is removed.
		/// </summary>
		public static void RemoveMany<T>(this HashSet<T> self, Predicate<T> match, int maxCount)
		{
			List<T> list = new List<T>(maxCount);
			HashSet<T>.Enumerator enumerator = self.GetEnumerator();
			while (enumerator.MoveNext())
			{
				T current = enumerator.Current;
				if (!match(current))
				{
					continue;
				}
				list.Add(current);
				if (maxCount <= list.Count)
				{
					int index = 0;
					while (index < maxCount)
					{
						self.Remove(list[index]);
						index++;
					}
					return;
				}
			}
		}

		public static void AddRange<T>(this HashSet<T> self, IEnumerable<T> items)
		{
			IEnumerator<T> enumerator = items.GetEnumerator();
			while (enumerator.MoveNext())
			{
				self.Add(enumerator.Current);
			}
		}

		public static bool TryGetFirst<TSource>(this HashSet<TSource> self, Func<TSource, bool> predicate, out TSource result)
		{
			foreach (TSource item in self)
			{
				if (predicate(item))
				{
					result = item;
					return true;
				}
			}
			result = default(TSource);
			return false;
		}
	}
}
