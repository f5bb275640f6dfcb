/*
 * Makes a list hold the same items, in the same order, as a List or array while keeping the list
 * object itself. A null or empty target clears it, and a null list is left alone.
 */
using System.Collections.Generic;

namespace ElviLor.Enc.Presentation
{
	public static class IListMethods
	{
		/// <summary>
		/// 컬렉션에 다른 컬렉션에 있는 값을 반영합니다.
		/// </summary>
		public static void Update<T>(this IList<T> source, List<T>? target)
		{
			if (source is null)
				return;

			if (target is null || target.Count == 0)
			{
				source.Clear();
			}
			else
			{
				if (source.Count > target.Count)
				{
					// Removing from the last index down keeps lower indices valid; for example,
					// source [a,b,c,d] with target [x,y] removes index 3, then index 2.
					for (int i = source.Count - 1; i >= target.Count; i--)
					{
						source.RemoveAt(i);
					}
				}

				if (source.Count < target.Count)
				{
					for (int i = source.Count; i < target.Count; i++)
					{
						source.Add(target[i]);
					}
				}

				// Once resized, both counts match, so every slot, including any just appended, is
				// set from the target at the same index.
				for (int i = 0; i < source.Count; i++)
				{
					source[i] = target[i];
				}
			}
		}

		/// <summary>
		/// 컬렉션에 다른 컬렉션에 있는 값을 반영합니다.
		/// </summary>
		public static void Update<T>(this IList<T> source, T[]? target)
		{
			if (source is null)
				return;

			if (target is null || target.Length == 0)
			{
				source.Clear();
			}
			else
			{
				if (source.Count > target.Length)
				{
					for (int i = source.Count - 1; i >= target.Length; i--)
					{
						source.RemoveAt(i);
					}
				}

				if (source.Count < target.Length)
				{
					for (int i = source.Count; i < target.Length; i++)
					{
						source.Add(target[i]);
					}
				}

				for (int i = 0; i < source.Count; i++)
				{
					source[i] = target[i];
				}
			}
		}

	}
}
