using System;
using System.IO;
using Alnolin.DMS.Core;
using BJ.DB;
using SqlServerStandIn;
using Xunit;

namespace Alnolin.DMS.Core.Tests;

/// <summary>
/// The test classes share one database, so they form one collection and run one after another.
/// </summary>
[CollectionDefinition("DMS")]
public class DmsCollection : ICollectionFixture<Database> { }

/// <summary>
/// Connects the library to the SQL Server stand-in and creates the schema fresh for the run.
/// </summary>
public class Database
{
	public Database()
	{
		Documents.GetConnectionS = () => new StandInConnection();
		using var conn = Documents.GetConnectionS();
		conn.ExecuteNonQuery("DROP TABLE IF EXISTS DMS_Dokument, DMS_Relation, DMS_Relationen, DMS_Schlagwort, ExtranetMenue, Kunde");
		conn.ExecuteNonQuery(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Schema.sql")));
		// Another table that documents relate to, under two relation types.
		conn.ExecuteNonQuery("CREATE TABLE Kunde (ID numeric(18,0) IDENTITY(1,1) PRIMARY KEY, Name nvarchar(50)); " +
			"INSERT INTO DMS_Relationen (Relation, Tabelle) VALUES ('KUNDE', 'Kunde'), ('INTERESSENT', 'Kunde')");
	}

	/// <summary>
	/// The ID of a new row in Kunde.
	/// </summary>
	public static decimal NewKunde()
	{
		using var conn = Documents.GetConnectionS();
		return (decimal)conn.Execute("INSERT INTO Kunde (Name) VALUES ('Kunde'); SELECT @@IDENTITY");
	}

	/// <summary>
	/// The first value of a query, as int.
	/// </summary>
	public static int FirstValue(string sql, params object[] args)
	{
		using var conn = Documents.GetConnectionS();
		return conn.Retrieve<int>(sql, args);
	}

	/// <summary>
	/// A new keyword with this text.
	/// </summary>
	public static Schlagwort Keyword(string text)
	{
		var keyword = (Schlagwort)new SchlagworteLoader().CreateDetail();
		keyword.Text = text;
		return keyword;
	}

	/// <summary>
	/// A new document with content that no other document has.
	/// </summary>
	public static Document NewDocument(params IDetailsLoader[] loaders) =>
		new Document(loaders) { Documentname = "Rechnung", Comment = "Test", Content = Guid.NewGuid().ToByteArray() };
}
