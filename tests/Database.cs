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
	}

	/// <summary>
	/// A new document with content that no other document has.
	/// </summary>
	public static Document NewDocument(params IDetailsLoader[] loaders) =>
		new Document(loaders) { Documentname = "Rechnung", Comment = "Test", Content = Guid.NewGuid().ToByteArray() };
}
