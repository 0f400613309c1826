/*
 * Checks how details are stored and read back: keywords shared by documents, wildcard keyword
 * search, extranet menus, relations to the Kunde table under the KUNDE and INTERESSENT types,
 * lookups by relation ID or target, the indexer, copying and deleting relations, and what saving
 * or deleting a document does to targets other documents still use. All tests share the DMS
 * collection's database, so keyword texts carry suffixes and menus and customers use their own
 * numbers, keeping each test's row counts apart.
 */
using System.Linq;
using BJ.DB;
using Xunit;

namespace Alnolin.DMS.Core.Tests;

[Collection("DMS")]
public class RelationTests
{
	/// <summary>
	/// Sorted so that the comparisons do not depend on the order in which the loader returns
	/// details.
	/// </summary>
	static string[] Texts(Document doc) =>
		doc.GetDetailList(typeof(SchlagworteLoader)).Cast<Schlagwort>().Select(s => s.Text).OrderBy(t => t).ToArray();

	/// <summary>
	/// Counts target rows, not relations; Translate casts COUNT(*) to int, which FirstValue reads
	/// as int.
	/// </summary>
	static int KeywordRows(string text) => Database.FirstValue("SELECT COUNT(*) FROM DMS_Schlagwort WHERE Schlagwort=@S", "@S", text);

	[Fact]
	public void KeywordsAreStoredOnceAndLoadedWithTheirText()
	{
		var first = Database.NewDocument(new SchlagworteLoader());
		first.AddDetailRef(Database.Keyword("Steuer"), Database.Keyword("Rente"));
		first.Save();
		var second = Database.NewDocument(new SchlagworteLoader());
		second.AddDetailRef(Database.Keyword("Steuer"));
		second.Save();

		Assert.Equal(new[] { "Rente", "Steuer" }, Texts(new Document(first.DocumentID, new SchlagworteLoader())));
		Assert.Equal(new[] { "Steuer" }, Texts(new Document(second.DocumentID, new SchlagworteLoader())));
		// The second document's "Steuer" must reuse the existing target row, so exactly one row
		// holds that text.
		Assert.Equal(1, KeywordRows("Steuer"));
	}

	[Fact]
	public void FindTakesWildcardsUnlessExact()
	{
		var doc = Database.NewDocument(new SchlagworteLoader());
		doc.AddDetailRef(Database.Keyword("Suchwort-Alpha"));
		doc.Save();
		using var conn = Documents.GetConnectionS();

		// "*" stands for any run of characters and "?" for one, so the pattern matches
		// "Suchwort-Alpha"; with exact set to true the same pattern is taken literally and finds
		// nothing.
		var found = Assert.Single(SchlagworteLoader.Find("Such*-Alph?", conn));
		Assert.Equal("Suchwort-Alpha", found.Text);
		// Pointer holds the ID of the keyword's row in DMS_Schlagwort; it is cast to int to
		// compare with FirstValue.
		Assert.Equal(Database.FirstValue("SELECT ID FROM DMS_Schlagwort WHERE Schlagwort='Suchwort-Alpha'"), (int)found.Pointer);
		Assert.Single(SchlagworteLoader.Find("Suchwort-Alpha", conn, true));
		Assert.Empty(SchlagworteLoader.Find("Such*-Alph?", conn, true));
	}

	[Fact]
	public void ExtranetMenusAreSavedAndLoadedWithTheirHost()
	{
		var doc = Database.NewDocument(new ExtranetMenusLoader());
		doc.AddDetailRef(new ExtranetMenu(10, 20));
		doc.Save();

		var menu = (ExtranetMenu)Assert.Single(new Document(doc.DocumentID, new ExtranetMenusLoader()).GetDetailList(typeof(ExtranetMenusLoader)));
		Assert.Equal((10m, 20m), (menu.Extranet, menu.Menu));
		// Built from the relation's ID alone, the menu is expected to read back its Extranet and
		// Menu and to reach its host document.
		var byId = new ExtranetMenu(menu.ID, true);
		Assert.Equal((10m, 20m, doc.DocumentID), (byId.Extranet, byId.Menu, byId.Host.DocumentID));
		var created = Document.CreateDocument(byId);
		Assert.Equal(menu.ID, Assert.Single(created.GetDetailList(typeof(ExtranetMenusLoader))).ID);
	}

	[Fact]
	public void RelationsToAnyTableAreSavedAndLoadedWithPointerAndTable()
	{
		decimal a = Database.NewKunde(), b = Database.NewKunde();
		// The DetailsLoader arguments are the table and the relation type; the fixture's
		// DMS_Relationen rows map KUNDE to the Kunde table.
		var loader = new DetailsLoader("Kunde", "KUNDE");
		var doc = Database.NewDocument(loader);
		doc.AddDetailRef(new DetailBase(a, "KUNDE", "Kunde"));
#pragma warning disable CS0618 // the obsolete way is still offered
		// The obsolete way adds a relation to b through the loader; it is expected to load exactly
		// like the one added with AddDetailRef.
		Document.AddDetailBase(doc, loader, b);
#pragma warning restore CS0618
		doc.Save();

		var loaded = new Document(doc.DocumentID, new DetailsLoader("Kunde", "KUNDE")).GetDetailList(typeof(DetailsLoader)).Cast<DetailBase>();
		// Sorted by Pointer because a was created before b, and identities drawn from the sequence
		// only grow.
		Assert.Equal(new[] { (a, "Kunde"), (b, "Kunde") }, loaded.Select(d => (d.Pointer, d.Tabelle)).OrderBy(p => p.Pointer));
	}

	[Fact]
	public void RelationsAreLookedUpByTheirIdOrTarget()
	{
		var kunde = Database.NewKunde();
		var menu = new ExtranetMenu(30, 40);
		// Both documents relate to the same customer and to the same ExtranetMenu object.
		var docs = Enumerable.Range(0, 2).Select(_ => Database.NewDocument(new DetailsLoader("Kunde", "KUNDE"), new ExtranetMenusLoader())).ToArray();
		foreach (var doc in docs)
		{
			doc.AddDetailRef(new DetailBase(kunde, "KUNDE", "Kunde"), menu);
			doc.Save();
		}

		// Load by relation type and target is expected to give one relation per document, each
		// leading back to its own document.
		var details = DetailBase.Load("KUNDE", kunde);
		Assert.Equal(docs.Select(d => d.DocumentID), details.Select(d => DetailBase.LoadDocument(d.ID).DocumentID).OrderBy(id => id));
		var detail = new DetailBase(details[0].ID, true);
		Assert.Equal((kunde, "KUNDE", "Kunde"), (detail.Pointer, detail.RelationsArt, detail.Tabelle));
		Assert.Equal(DetailBase.LoadDocument(detail.ID).DocumentID, detail.Host.DocumentID);
		Assert.IsType<ExtranetMenu>(DetailBase.CreateDetail(menu.ID));
		// An unknown relation ID throws DMSException instead of giving an empty detail.
		Assert.Throws<DMSException>(() => new DetailBase(999999m));
	}

	[Fact]
	public void TheIndexerFindsAndReplacesADetailInAnyLoaderOfItsType()
	{
		var second = new DetailsLoader("Kunde", "KUNDE");
		var doc = Database.NewDocument(new DetailsLoader("Kunde", "KUNDE"), second);
		// The detail goes straight into the second loader's list, bypassing AddDetailRef.
		doc.Details[second].Add(new DetailBase(7, "KUNDE", "Kunde"));
		Assert.NotNull(doc["KUNDE", 7]);

		var replacement = new DetailBase(7, "KUNDE", "Kunde");
		// Afterwards each loader's list, including the first one that was empty, is expected to
		// hold just the replacement.
		doc["KUNDE", 7] = replacement;
		Assert.Same(replacement, doc["KUNDE", 7]);
		Assert.All(doc.Details.Values, list => Assert.Same(replacement, Assert.Single(list)));
	}

	[Fact]
	public void DeletingOneRelationKeepsTheOthers()
	{
		decimal a = Database.NewKunde(), b = Database.NewKunde(), c = Database.NewKunde();
		var doc = Database.NewDocument(new DetailsLoader("Kunde", "KUNDE"));
		doc.AddDetailRef(new DetailBase(a, "KUNDE", "Kunde"), new DetailBase(b, "KUNDE", "Kunde"), new DetailBase(c, "KUNDE", "Kunde"));
		doc.Save();

		// Each delete removes one relation by its ID; c's relation must remain.
		DetailBase.Delete(doc["KUNDE", a].ID);
		BaseDetail.Delete(doc["KUNDE", b].ID);

		var left = new Document(doc.DocumentID, new DetailsLoader("Kunde", "KUNDE"));
		Assert.Equal(c, ((DetailBase)Assert.Single(left.GetDetailList(typeof(DetailsLoader)))).Pointer);
	}

	[Fact]
	public void RelationsAreCopiedToAnotherTypeAndTarget()
	{
		decimal a = Database.NewKunde(), b = Database.NewKunde(), c = Database.NewKunde();
		var doc = Database.NewDocument(new DetailsLoader("Kunde", "KUNDE"));
		doc.AddDetailRef(new DetailBase(a, "KUNDE", "Kunde") { Bezeichnung = "Vertrag" });
		doc.Save();
		DetailsLoader kunden = new("Kunde", "KUNDE"), interessenten = new("Kunde", "INTERESSENT");
		var loaded = new Document(doc.DocumentID, kunden, interessenten);

		((DetailBase)loaded.Details[kunden][0]).CopyTo(interessenten, b);
		// CopyDetail is the second way of copying, here to target c; Bezeichnung is expected to
		// travel with both copies.
		loaded.CopyDetail(loaded["KUNDE", a], interessenten, c);
		loaded.Save();

		var copies = new Document(doc.DocumentID, new DetailsLoader("Kunde", "INTERESSENT")).GetDetailList(typeof(DetailsLoader)).Cast<DetailBase>();
		Assert.Equal(new[] { (b, "Vertrag"), (c, "Vertrag") }, copies.Select(d => (d.Pointer, d.Bezeichnung)).OrderBy(p => p.Pointer));
		// Copying must leave the original KUNDE relation in place.
		Assert.NotNull(new Document(doc.DocumentID, new DetailsLoader("Kunde", "KUNDE"))["KUNDE", a]);
	}

	[Fact]
	public void SavingAChangedDocumentWritesItsDetailChanges()
	{
		var other = Database.NewDocument(new SchlagworteLoader());
		other.AddDetailRef(Database.Keyword("Geteilt-4"));
		other.Save();
		var doc = Database.NewDocument(new SchlagworteLoader());
		doc.AddDetailRef(Database.Keyword("Bleibt-4"), Database.Keyword("Entfernt-4"), Database.Keyword("Geteilt-4"));
		doc.Save();
		var loaded = new Document(doc.DocumentID, new SchlagworteLoader());
		var details = loaded.GetDetailList(typeof(SchlagworteLoader)).Cast<Schlagwort>().ToDictionary(s => s.Text);

		// Removing details by Pointer and type only changes the loaded document; Save then deletes
		// the removed relations, drops the target rows no other document uses, and writes the
		// changed Bezeichnung.
		loaded.DeleteDetail(details["Entfernt-4"].Pointer, "Schlagwort");
		loaded.DeleteDetail(details["Geteilt-4"].Pointer, "Schlagwort");
		details["Bleibt-4"].Bezeichnung = "Neu";
		loaded.AddDetailRef(Database.Keyword("Dazu-4"));
		loaded.Save();

		var again = new Document(doc.DocumentID, new SchlagworteLoader());
		Assert.Equal(new[] { "Bleibt-4", "Dazu-4" }, Texts(again));
		Assert.Equal("Neu", again.GetDetailList(typeof(SchlagworteLoader)).Cast<Schlagwort>().Single(s => s.Text == "Bleibt-4").Bezeichnung);
		// "Entfernt-4" lost its only user, so its row is gone; "Geteilt-4" stays because the other
		// document still uses it.
		Assert.Equal((0, 1), (KeywordRows("Entfernt-4"), KeywordRows("Geteilt-4")));
	}

	[Fact]
	public void DeletingADocumentKeepsOnlyTheTargetsOthersUse()
	{
		var other = Database.NewDocument(new SchlagworteLoader(), new ExtranetMenusLoader());
		other.AddDetailRef(Database.Keyword("Geteilt-5"), new ExtranetMenu(50, 1));
		other.Save();
		var doc = Database.NewDocument(new SchlagworteLoader(), new ExtranetMenusLoader());
		doc.AddDetailRef(Database.Keyword("Geteilt-5"), Database.Keyword("Allein-5"), new ExtranetMenu(50, 1), new ExtranetMenu(50, 2));
		doc.Save();

		// Deleting through a freshly loaded document means its loaders hold the stored relations,
		// which DeleteDocument removes before the document row.
		new Document(doc.DocumentID, new SchlagworteLoader(), new ExtranetMenusLoader()).Delete();

		Assert.Equal(0, Database.FirstValue("SELECT COUNT(*) FROM DMS_Relation WHERE Dokument=@D", "@D", doc.DocumentID));
		Assert.Equal((1, 0), (KeywordRows("Geteilt-5"), KeywordRows("Allein-5")));
		// Menu (50, 1) survives because the other document uses it; (50, 2) had no other user.
		Assert.Equal((1, 0), (Database.FirstValue("SELECT COUNT(*) FROM ExtranetMenue WHERE Extranet=50 AND Menue=1"),
			Database.FirstValue("SELECT COUNT(*) FROM ExtranetMenue WHERE Extranet=50 AND Menue=2")));
	}
}
