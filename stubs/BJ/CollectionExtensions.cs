// Stand-in for the maker's helper library BJ, which no registry serves: only the members that
// Alnolin.DMS.Core calls, written from those calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BJ.Collections;

/// <summary>
/// Joins the items of a sequence into one string.
/// </summary>
public static class CollectionExtensions
{
	/// <summary>
	/// Joins what <paramref name="format"/> makes of each item and whether it is the last.
	/// </summary>
	public static string Concatenate<T>(this IEnumerable<T> items, Func<T, bool, string> format)
	{
		var list = items.ToList();
		var result = new StringBuilder();
		for (int i = 0; i < list.Count; i++)
			result.Append(format(list[i], i == list.Count - 1));
		return result.ToString();
	}

	/// <summary>
	/// Joins the items with the separator.
	/// </summary>
	public static string Concatenate<T>(this IEnumerable<T> items, string separator) => string.Join(separator, items);
}
