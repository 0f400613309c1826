// Stand-in for the maker's helper library BJ, which no registry serves: only the members that
// Alnolin.DMS.Core calls, written from those calls.
using System;
using System.Data;

namespace BJ;

/// <summary>
/// Typed reads of result values.
/// </summary>
public static class DataRowExtensions
{
	/// <summary>
	/// The column's value as T: DBNull gives default(T), numbers are converted.
	/// </summary>
	public static T Get<T>(this DataRow row, string column) => ConvertTo<T>(row[column]);

	/// <summary>
	/// A result value as T: null and DBNull give default(T), other types are converted.
	/// </summary>
	public static T ConvertTo<T>(object value)
	{
		if (value == null || value is DBNull)
			return default;
		if (value is T t)
			return t;
		return (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
	}
}
