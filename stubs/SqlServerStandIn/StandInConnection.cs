// Stand-in for SQL Server, which cannot run on these machines: an IDbConnection over PostgreSQL
// (through Npgsql) that takes the T-SQL of Alnolin.DMS.Core as written and answers with SQL
// Server's types.
using System;
using System.Data;
using Npgsql;

namespace SqlServerStandIn;

/// <summary>
/// A connection to the PostgreSQL database named by the environment variable DMS_CONNECTION.
/// </summary>
public class StandInConnection : IDbConnection
{
	/// <summary>
	/// DMS_CONNECTION, or by default the database that start-postgres.sh creates on this machine.
	/// </summary>
	public static string ConnectionStringSetting =>
		Environment.GetEnvironmentVariable("DMS_CONNECTION") ?? "Host=127.0.0.1;Username=dms;Password=dms;Database=dms";

	internal readonly NpgsqlConnection Inner;

	public StandInConnection() => Inner = new NpgsqlConnection(ConnectionStringSetting);

	public string ConnectionString { get => Inner.ConnectionString; set => Inner.ConnectionString = value; }
	public int ConnectionTimeout => Inner.ConnectionTimeout;
	public string Database => Inner.Database;
	public ConnectionState State => Inner.State;
	public IDbTransaction BeginTransaction() => Inner.BeginTransaction();
	public IDbTransaction BeginTransaction(IsolationLevel il) => Inner.BeginTransaction(il);
	public void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);
	public void Close() => Inner.Close();
	public IDbCommand CreateCommand() => new StandInCommand(this);
	public void Open() => Inner.Open();
	public void Dispose() => Inner.Dispose();
}
