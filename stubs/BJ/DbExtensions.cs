// Stand-in for the maker's helper library BJ, which no registry serves: only the members that
// Alnolin.DMS.Core calls, written from those calls.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace BJ.DB;

/// <summary>
/// Commands on any IDbConnection. Each opens the connection when it is closed and takes its
/// parameters as name, value pairs; null is sent as DBNull.
/// </summary>
public static class DbExtensions
{
	/// <summary>
	/// The command with its parameters, on the opened connection.
	/// </summary>
	public static IDbCommand CreateCommand(this IDbConnection conn, string sql, params object[] args)
	{
		if (conn.State == ConnectionState.Closed)
			conn.Open();
		var cmd = conn.CreateCommand();
		cmd.CommandText = sql;
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			var p = cmd.CreateParameter();
			p.ParameterName = (string)args[i];
			p.Value = args[i + 1] ?? DBNull.Value;
			cmd.Parameters.Add(p);
		}
		return cmd;
	}

	/// <summary>
	/// The first result set as a table.
	/// </summary>
	public static DataTable Fill(this IDbConnection conn, string sql, params object[] args)
	{
		var table = new DataTable();
		using (var cmd = conn.CreateCommand(sql, args))
		using (var reader = cmd.ExecuteReader())
			table.Load(reader);
		return table;
	}

	/// <summary>
	/// Like <see cref="Fill"/>.
	/// </summary>
	public static DataTable FillEx(this IDbConnection conn, string sql, params object[] args) => conn.Fill(sql, args);

	/// <summary>
	/// The first value of the result, or null.
	/// </summary>
	public static object Execute(this IDbConnection conn, string sql, params object[] args)
	{
		using (var cmd = conn.CreateCommand(sql, args))
			return cmd.ExecuteScalar();
	}

	/// <summary>
	/// The first value of the result; where the statement returns none, the identity that it
	/// created on this connection.
	/// </summary>
	public static object ExecuteEx(this IDbConnection conn, string sql, params object[] args)
	{
		var result = conn.Execute(sql, args);
		return result == null || result is DBNull ? conn.Execute("SELECT @@IDENTITY") : result;
	}

	/// <summary>
	/// The number of rows affected.
	/// </summary>
	public static int ExecuteNonQuery(this IDbConnection conn, string sql, params object[] args)
	{
		using (var cmd = conn.CreateCommand(sql, args))
			return cmd.ExecuteNonQuery();
	}

	/// <summary>
	/// The first value of the result as T.
	/// </summary>
	public static T Retrieve<T>(this IDbConnection conn, string sql, params object[] args) =>
		DataRowExtensions.ConvertTo<T>(conn.Execute(sql, args));

	/// <summary>
	/// The first row of the result as T[], or null when there is none.
	/// </summary>
	public static T[] RetrieveTuple<T>(this IDbConnection conn, string sql, params object[] args)
	{
		var table = conn.Fill(sql, args);
		return table.Rows.Count == 0 ? null : table.Rows[0].ItemArray.Select(DataRowExtensions.ConvertTo<T>).ToArray();
	}

	/// <summary>
	/// The first column as a list.
	/// </summary>
	/// <param name="option">What true asks for is not known from the calls: every caller passes false, and the values come as they are.</param>
	public static List<T> AsList<T>(this DataTable table, bool option) =>
		table.Rows.Cast<DataRow>().Select(r => DataRowExtensions.ConvertTo<T>(r[0])).ToList();

	/// <summary>
	/// Column 0 as keys, column 1 as values.
	/// </summary>
	public static Dictionary<K, V> AsDictionary<K, V>(this DataTable table) =>
		table.Rows.Cast<DataRow>().ToDictionary(r => DataRowExtensions.ConvertTo<K>(r[0]), r => DataRowExtensions.ConvertTo<V>(r[1]));
}
