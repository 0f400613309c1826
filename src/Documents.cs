using BJ;
using BJ.DB;
using System;
using System.Data;
using System.Linq;

namespace Alnolin.DMS.Core;

/// <summary>
/// Speichert, lädt und löscht Dokumente in DMS_Dokument samt den Details ihrer Lader.
/// </summary>
public class Documents
{
	/// <summary>
	/// Liefert die Datenbankverbindung der Bibliothek; vom Aufrufer zu setzen, bevor Lader und
	/// Details erstellt werden.
	/// </summary>
	public static Func<IDbConnection> GetConnectionS;

	/// <summary>
	/// Schreibt das Dokument, dann für jeden Lader Save, DeleteZombies und UpdateDb. Nichts wird
	/// geschrieben, wenn <see cref="Document.CanSave"/> false liefert.
	/// </summary>
	public void SaveDocument(Document doc)
	{
		if (doc.CanSave != null && !doc.CanSave(doc._DocumentID))
			return;
		doc.Updatedatum = DateTime.Now;
		var args = new object[] { "@Documentname", doc.Documentname, "@Comment", doc.Comment, "@MimeType", doc.MimeType,
			"@HatLogo", doc.HatLogo, "@HatAdresse", doc.HatAdresse, "@HatKopf", doc.HatKopf, "@Signiert", doc.Signiert,
			"@Kennzeichen", doc.Kennzeichen, "@Komprimierungstyp", doc.Komprimierungstyp, "@Username", doc.Username,
			"@Updatedatum", doc.Updatedatum, "@Content", doc.Content, "@ID", doc._DocumentID };
		using (var Conn = GetConnectionS())
		{
			if (doc._DocumentID == decimal.MinusOne)
				doc._DocumentID = (decimal)Conn.Execute("INSERT INTO DMS_Dokument (Documentname, Comment, MimeType, HatLogo, HatAdresse, HatKopf, Signiert, Kennzeichen, Komprimierungstyp, Username, Updatedatum, Content) " +
					"VALUES (@Documentname, @Comment, @MimeType, @HatLogo, @HatAdresse, @HatKopf, @Signiert, @Kennzeichen, @Komprimierungstyp, @Username, @Updatedatum, @Content); SELECT @@IDENTITY", args);
			else
				Conn.ExecuteNonQuery("UPDATE DMS_Dokument SET Documentname=@Documentname, Comment=@Comment, MimeType=@MimeType, HatLogo=@HatLogo, HatAdresse=@HatAdresse, HatKopf=@HatKopf, " +
					"Signiert=@Signiert, Kennzeichen=@Kennzeichen, Komprimierungstyp=@Komprimierungstyp, Username=@Username, Updatedatum=@Updatedatum, Content=@Content WHERE ID=@ID", args);
		}
		foreach (var loader in doc.Details.Keys)
		{
			loader.Save(doc);
			loader.DeleteZombies(doc);
			loader.UpdateDb(doc);
		}
	}

	/// <summary>
	/// Lädt die Felder des Dokuments, auf Wunsch mit Inhalt, und die Details jedes Laders.
	/// </summary>
	public void LoadDocument(Document doc, bool IncludeContent)
	{
		DataTable Table;
		using (var Conn = GetConnectionS())
			Table = Conn.Fill("SELECT Documentname, Comment, MimeType, HatLogo, HatAdresse, HatKopf, Signiert, Kennzeichen, Komprimierungstyp, Username, Updatedatum" +
				(IncludeContent ? ", Content" : "") + " FROM DMS_Dokument WHERE ID=@ID", "@ID", doc.DocumentID);
		if (Table.Rows.Count == 0)
			throw new DMSException("Dokument mit der angegebenen ID nicht gefunden!");
		var r = Table.Rows[0];
		doc.Documentname = r.Get<string>("Documentname");
		doc.Comment = r.Get<string>("Comment");
		doc.MimeType = r.Get<string>("MimeType");
		doc.HatLogo = r.Get<bool>("HatLogo");
		doc.HatAdresse = r.Get<bool>("HatAdresse");
		doc.HatKopf = r.Get<bool>("HatKopf");
		doc.Signiert = r.Get<byte>("Signiert");
		doc.Kennzeichen = r.Get<Guid>("Kennzeichen");
		doc.Komprimierungstyp = r.Get<string>("Komprimierungstyp");
		doc.Username = r.Get<string>("Username");
		doc.Updatedatum = r.Get<DateTime>("Updatedatum");
		if (IncludeContent)
			doc.Content = r.Get<byte[]>("Content");
		foreach (var loader in doc.Details.Keys.ToList())
			doc.Details[loader] = loader.Load(doc);
	}

	/// <summary>
	/// Lädt den Inhalt des Dokuments neu aus der Datenbank.
	/// </summary>
	public static void LoadContent(Document doc)
	{
		using (var Conn = GetConnectionS())
			doc.Content = Conn.Retrieve<byte[]>("SELECT Content FROM DMS_Dokument WHERE ID=@ID", "@ID", doc.DocumentID);
	}

	/// <summary>
	/// Löscht die Details jedes Laders, dann das Dokument.
	/// </summary>
	public static void DeleteDocument(Document doc)
	{
		foreach (var loader in doc.Details.Keys)
			loader.Delete(doc);
		using (var Conn = GetConnectionS())
			Conn.ExecuteNonQuery("DELETE FROM DMS_Dokument WHERE ID=@ID", "@ID", doc.DocumentID);
	}

	/// <summary>
	/// Liefert die ID des Dokuments mit genau diesem Inhalt, -1 wenn keines.
	/// </summary>
	public static decimal RetrieveDocument(byte[] Content)
	{
		using (var Conn = GetConnectionS())
		{
			var Result = Conn.Execute("SELECT ID FROM DMS_Dokument WHERE Content=@Content", "@Content", Content);
			return Result == null || DBNull.Value.Equals(Result) ? decimal.MinusOne : (decimal)Result;
		}
	}
}
