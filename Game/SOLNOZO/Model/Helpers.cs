/*
 * Small extension and helper types used across the model. They convert a DateTime to whole
 * milliseconds, seconds or minutes, search a List<T> with a predicate delegate, compute a set
 * difference that keeps order and duplicates, and cache the number of values in an enum type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SOLNOZO.Model;

namespace SOLNOZO.Model
{
	///Extensions

	public static class DateTimeExtension
	{
		public static long GetTotalMiliseconds(this DateTime date)
        {
			// Ticks are 100 ns counted from DateTime.MinValue, so this gives milliseconds since
			// that origin rather than since the Unix epoch. Any fraction is truncated.
			return date.Ticks / 10000L;
		}

		public static long GetTotalSeconds(this DateTime date)
        {
			return date.Ticks / 10000000L;
		}

		public static int GetTotalMinutes(this DateTime date)
        {
			// The cast to int wraps without error once the minute count exceeds int.MaxValue.
			return (int)(date.Ticks / 10000000L / 60L);
		}
	}

	///
	/// Class: ListExtension
	/// 
	/// Added for easier list handling
	///
	public static class ListExtension
	{
		/// <summary>
		/// Stops at the first element for which comparer returns true; an empty list gives false.
		/// </summary>
		public static Boolean ContainsVW<T>(this List<T> list, ComparerHandler<T> comparer)
		{
			for (int i = 0; i < list.Count; i++)
			{
				if (comparer(list[i]))
					return true;
			}

			return false;
		}
	}

	///
	/// Class: Enumerable
	/// 
	/// Added simillar to Except method for tests. Reason: Except in unity3d behaves a bit different from msdn
	///
	public static class Enumerable
	{
		/// <summary>
		/// Runs lazily: second is read into the lookup on the first MoveNext, not at the call.
		/// Elements of first are yielded in order and repeats are kept, so {1, 1, 2} minus {2}
		/// gives 1, 1. A null element in second makes the Dictionary throw.
		/// </summary>
		public static IEnumerator<TSource> ExceptSafe<TSource>(this IEnumerable<TSource> first, IEnumerable<TSource> second)
		{
			Dictionary<TSource, bool> set = new Dictionary<TSource, bool>();
			
			foreach (TSource element in second) 
			{
				if (!set.ContainsKey(element)) {
					set.Add(element, true);
				}
			}

			foreach (TSource element in first) 
			{
				if (!set.ContainsKey(element)) {
					yield return element;
				}
			}
		}	
	}

	///
	/// EnumHelper
	/// 
	/// Added enum helper for recruit units menu
	/// 
	public class EnumHelper<T>
	{
		/// <summary>
		/// Static fields exist once per closed generic type, so each T caches its own count; -1
		/// marks a count that has not been computed yet.
		/// </summary>
		private static int valueCount = -1;
		public static int ValuesCount
		{
			get
			{
				if (valueCount < 0)
					valueCount = Enum.GetValues(typeof(T)).Length;
				return valueCount;
			}
		}
	}
}
