// Stand-in for SQL Server, which cannot run on these machines: an IDbCommand over PostgreSQL
// (through Npgsql) that takes the T-SQL of Alnolin.DMS.Core as written and answers with SQL
// Server's types.
using System;
using System.Data;
using System.Text.RegularExpressions;
using Npgsql;

namespace SqlServerStandIn;

/// <summary>
/// A command whose T-SQL is turned into PostgreSQL's when it is set.
/// </summary>
public class StandInCommand : IDbCommand
{
	readonly NpgsqlCommand inner;
	StandInConnection connection;

	public StandInCommand(StandInConnection connection)
	{
		this.connection = connection;
		inner = connection.Inner.CreateCommand();
	}

	/// <summary>
	/// T-SQL in, PostgreSQL out: @@IDENTITY as numeric, COUNT(*) as int, IsNull as COALESCE, and
	/// in CREATE TABLE SQL Server's types, an IDENTITY first column drawing on a sequence.
	/// </summary>
	public static string Translate(string sql)
	{
		sql = sql.Replace("@@IDENTITY", "CAST(lastval() AS numeric)", StringComparison.OrdinalIgnoreCase);
		sql = Regex.Replace(sql, @"\bCOUNT\(\*\)", "CAST(COUNT(*) AS int)", RegexOptions.IgnoreCase);
		sql = Regex.Replace(sql, @"\bIsNull\(", "COALESCE(", RegexOptions.IgnoreCase);
		if (!Regex.IsMatch(sql, @"\bCREATE\s+TABLE\b", RegexOptions.IgnoreCase))
			return sql;
		foreach (var (tsql, pgsql) in new[] { (@"\bnvarchar\(max\)", "text"), (@"\bnvarchar\(", "varchar("), (@"\bvarbinary\(max\)", "bytea"),
			(@"\bdatetime\b", "timestamp"), (@"\bbit\b", "boolean"), (@"\btinyint\b", "smallint"), (@"\buniqueidentifier\b", "uuid") })
			sql = Regex.Replace(sql, tsql, pgsql, RegexOptions.IgnoreCase);
		return Regex.Replace(sql, @"CREATE\s+TABLE\s+(\w+)\s*\((\s*\w+\s+[\w(), ]+?)\s+IDENTITY(\(\d+,\s*\d+\))?",
			"CREATE SEQUENCE IF NOT EXISTS $1_ID; CREATE TABLE $1 ($2 DEFAULT nextval('$1_ID')", RegexOptions.IgnoreCase);
	}

	public string CommandText { get => inner.CommandText; set => inner.CommandText = Translate(value); }
	public int CommandTimeout { get => inner.CommandTimeout; set => inner.CommandTimeout = value; }
	public CommandType CommandType { get => inner.CommandType; set => inner.CommandType = value; }
	public IDbConnection Connection
	{
		get => connection;
		set { connection = (StandInConnection)value; inner.Connection = connection?.Inner; }
	}
	public IDataParameterCollection Parameters => inner.Parameters;
	public IDbTransaction Transaction { get => inner.Transaction; set => inner.Transaction = (NpgsqlTransaction)value; }
	public UpdateRowSource UpdatedRowSource { get => inner.UpdatedRowSource; set => inner.UpdatedRowSource = value; }
	public void Cancel() => inner.Cancel();
	public IDbDataParameter CreateParameter() => inner.CreateParameter();
	public int ExecuteNonQuery() => Prepared().ExecuteNonQuery();
	public IDataReader ExecuteReader() => Prepared().ExecuteReader();
	public IDataReader ExecuteReader(CommandBehavior behavior) => Prepared().ExecuteReader(behavior);
	public object ExecuteScalar() => Prepared().ExecuteScalar();
	public void Prepare() => Prepared().Prepare();
	public void Dispose() => inner.Dispose();

	/// <summary>
	/// Enum values go out as their integers, as SQL Server's client sends them.
	/// </summary>
	NpgsqlCommand Prepared()
	{
		foreach (NpgsqlParameter p in inner.Parameters)
			if (p.Value is Enum e)
				p.Value = Convert.ToInt32(e);
		return inner;
	}
}
