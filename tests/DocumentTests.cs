using System;
using System.Security.Cryptography;
using SqlServerStandIn;
using Xunit;

namespace Alnolin.DMS.Core.Tests;

[Collection("DMS")]
public class DocumentTests
{
	[Fact]
	public void ReConnectMovesLoadersAndDetailsToTheNewConnection()
	{
		var doc = Database.NewDocument(new SchlagworteLoader());
		doc.AddDetailRef(Database.Keyword("Verbindung"));
		int opened = 0;
		// Counting the factory's calls shows that Save connected through the function given to
		// ReConnect, not only through the one set by the fixture.
		doc.ReConnect(() => { opened++; return new StandInConnection(); });

		doc.Save();

		Assert.True(opened > 0);
	}

	[Fact]
	public void SaveStoresEveryFieldAndTheContent()
	{
		var doc = new Document(new SchlagworteLoader())
		{
			Documentname = "Vertrag", Comment = "Kommentar", MimeType = "application/pdf", HatLogo = true, HatAdresse = true,
			HatKopf = true, Signiert = 2, Kennzeichen = Guid.NewGuid(), Komprimierungstyp = "zip", Username = "tester",
			Content = Guid.NewGuid().ToByteArray(),
		};

		doc.Save();

		var loaded = new Document(doc.DocumentID, new SchlagworteLoader());
		Assert.Equal((doc.Documentname, doc.Comment, doc.MimeType, doc.HatLogo, doc.HatAdresse, doc.HatKopf, doc.Signiert, doc.Kennzeichen, doc.Komprimierungstyp, doc.Username),
			(loaded.Documentname, loaded.Comment, loaded.MimeType, loaded.HatLogo, loaded.HatAdresse, loaded.HatKopf, loaded.Signiert, loaded.Kennzeichen, loaded.Komprimierungstyp, loaded.Username));
		Assert.Equal(doc.Content, loaded.Content);
	}

	[Fact]
	public void CanSaveAnsweringFalseStoresNothing()
	{
		var doc = Database.NewDocument();
		// SaveDocument returns before writing when CanSave answers false, so the document keeps no
		// ID (reading it is expected to throw) and its content is never stored.
		doc.CanSave = id => false;

		doc.Save();

		Assert.Throws<ApplicationException>(() => doc.DocumentID);
		Assert.Equal(-1, Document.Retrieve(doc.Content));
	}

	[Fact]
	public void LoadWithoutContentFetchesItLater()
	{
		var doc = Database.NewDocument();
		doc.Save();

		var loaded = new Document(doc.DocumentID, false);

		Assert.Equal(doc.Documentname, loaded.Documentname);
		// NewDocument's content is the 16 bytes of a Guid, so Size and Hash are expected to be
		// right even though the content was not loaded.
		Assert.Equal(16, loaded.Size);
		Assert.Equal(SHA512.HashData(doc.Content), loaded.Hash);
		// The content is overwritten with one byte so that the comparison below can only pass if
		// LoadContent really read it again.
		loaded.Content = new byte[1];
		loaded.LoadContent();
		Assert.Equal(doc.Content, loaded.Content);
	}

	[Fact]
	public void LoadingAnUnknownDocumentThrows()
	{
		Assert.Throws<DMSException>(() => new Document(999999));
	}

	[Fact]
	public void SaveAgainUpdatesTheRow()
	{
		var doc = Database.NewDocument();
		doc.Save();
		var loaded = new Document(doc.DocumentID);

		loaded.Comment = "geändert";
		loaded.Content = Guid.NewGuid().ToByteArray();
		loaded.Save();

		var again = new Document(doc.DocumentID);
		Assert.Equal("geändert", again.Comment);
		Assert.Equal(loaded.Content, again.Content);
		// The UPDATE overwrote Content, so the old bytes no longer match any row and Retrieve
		// gives -1.
		Assert.Equal(-1, Document.Retrieve(doc.Content));
	}

	[Fact]
	public void DeleteRemovesTheDocument()
	{
		var doc = Database.NewDocument();
		doc.Save();

		doc.Delete();

		Assert.Throws<DMSException>(() => new Document(doc.DocumentID));
	}

	[Fact]
	public void RetrieveFindsTheDocumentByItsContent()
	{
		var doc = Database.NewDocument();
		doc.Save();

		// Clone passes a different array with equal bytes, so the match comes from the WHERE
		// Content=@Content comparison of values.
		Assert.Equal(doc.DocumentID, Document.Retrieve((byte[])doc.Content.Clone()));
		Assert.Equal(-1, Document.Retrieve(Guid.NewGuid().ToByteArray()));
	}
}
