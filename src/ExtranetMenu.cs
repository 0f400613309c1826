/*
 * Represents a document's link to one extranet menu entry. Its relation row in DMS_Relation points
 * at an ExtranetMenue row, and the detail also carries that row's Extranet and Menue values.
 * Existence, linking, sharing and deletion are decided by the Extranet/Menue pair rather than by
 * Pointer, so a detail built from the pair alone works before Add has stored a row.
 * DetailBase.CreateDetail switches to this type for the kind DOKMENUE.
 */
using BJ.DB;
using BJ;
using System;
using System.Data;

namespace Alnolin.DMS.Core;

/// <summary>
/// Relationsbeschreibung für Dokumente im Menü.
/// </summary>
public class ExtranetMenu : DetailBase
{
	/// <summary>
	/// Schlüssel des Extranets.
	/// </summary>
	public decimal Extranet;

	/// <summary>
	/// Menüschlüssel.
	/// </summary>
	public decimal Menu;

	/// <summary>
	/// Used by ExtranetMenusLoader.CreateDetail; the inherited constructor has already set Autor.
	/// </summary>
	internal ExtranetMenu()
	{
		RelationsArt = "DOKMENUE";
		Tabelle = "ExtranetMenue";
	}

    /// <summary>
    /// Die Relation zu einem bestimmten Menü im Extranet.
    /// </summary>
    /// <param name="Extranet">Schlüssel auf der Extranetmenütabelle.</param>
    /// <param name="Menu">Menüschlüssel.</param>
    public ExtranetMenu(decimal Extranet, decimal Menu) : this()
	{
		this.Extranet = Extranet;
		this.Menu = Menu;
		// If no row matches the pair, Pointer keeps its default of zero until Add sets it.
		var cmd = "SELECT ID FROM ExtranetMenue WHERE Extranet=@E AND Menue=@M";
		DataTable Table;
		using (var Conn = GetConnection())
			Table = Conn.Fill(cmd, "@E", Extranet, "@M", Menu);

		if (Table.Rows.Count > 0)
			Pointer = (decimal)Table.Rows[0]["ID"];
	}

	/// <summary>
	/// Fills Extranet and Menu from the ExtranetMenue row that Pointer names; with no such row both
	/// keep zero.
	/// </summary>
	private void Init(decimal Pointer)
	{
		var cmd = "SELECT Extranet, Menue FROM ExtranetMenue WHERE ID=@ID";
		DataTable Table;
		using (var Conn = GetConnection())
			Table = Conn.Fill(cmd, "@ID", Pointer);

		if (Table.Rows.Count > 0)
		{
			Extranet = (decimal)Table.Rows[0]["Extranet"];
			Menu = (decimal)Table.Rows[0]["Menue"];
		}
	}

    /// <summary>
    /// Die Relation zu einem bestimmten Menü im Extranet.
    /// </summary>
    /// <param name="Pointer">Schlüssel auf der Extranetmenütabelle.</param>
    public ExtranetMenu(decimal Pointer) : base(Pointer, "DOKMENUE", "ExtranetMenue") => Init(Pointer);

	#region BaseDetail Members

	/// <inheritdoc />
	public override void Delete()
	{
		// Removes every ExtranetMenue row with this pair, not just the one Pointer names;
		// DetailsLoader calls it only when Alienated finds no other document linked to the pair.
		var cmd = "DELETE FROM ExtranetMenue WHERE Extranet=@Extranet AND Menue=@Menue";
		using (var Conn = GetConnection())
			Conn.ExecuteNonQuery(cmd, "@Extranet", Extranet, "@Menue", Menu);
	}

	/// <inheritdoc />
	public override bool Exists()
	{
		// Checks by pair, so a detail created from Extranet and Menu is found even though its
		// Pointer was never set.
		var cmd = $"SELECT * FROM ExtranetMenue WHERE Extranet=@Extranet AND Menue=@Menue";
		using (var Conn = GetConnection())
		{
			var Result = Conn.Execute(cmd, "@Extranet", Extranet, "@Menue", Menu);
			return Result != null && !DBNull.Value.Equals(Result);
		}
	}

	/// <inheritdoc />
	public override bool RelatedTo(decimal DocumentID)
	{
		string cmd = $"SELECT * FROM DMS_Relation r, ExtranetMenue em WHERE Relation='DOKMENUE' AND r.Dokument=@DID AND em.ID=r.Pointer AND em.Menue=@Menue AND em.Extranet=@Extranet";
		using (var Conn = GetConnection())
		{
			var Result = Conn.Execute(cmd,
				"@Extranet", Extranet,
				 "@Menue", Menu,
				 "@DID", DocumentID);
			return Result != null && !DBNull.Value.Equals(Result);
		}
	}

	/// <inheritdoc />
	public override int Aliens(decimal InterestedDocument)
	{
		// Counts DOKMENUE relations of other documents whose menu row has the same pair; for
		// example, two other linked documents give 2, Alienated returns true and Delete is
		// skipped.
		string cmd = $"SELECT COUNT(*) FROM DMS_Relation r, ExtranetMenue em WHERE Relation='DOKMENUE' AND r.Dokument<>@DID AND em.ID=r.Pointer AND em.Menue=@Menue AND em.Extranet=@Extranet";
		using (var Conn = GetConnection())
		{
			var Result = Conn.Execute(cmd,
				"@Extranet", Extranet,
				 "@Menue", Menu,
				 "@DID", InterestedDocument);
			if (Result != null && !DBNull.Value.Equals(Result))
				return (int)Result;
			else
				throw new DMSException("Anzahl Aliens konnte nicht ermittelt werden!");
		}
	}

	/// <inheritdoc />
	public override void Add()
	{
		// Creates the menu row and stores its identity in Pointer; Link then finds the row again
		// by the pair.
		var cmd = $"INSERT INTO ExtranetMenue (Extranet, Menue) VALUES(@Extranet, @Menue); SELECT @@IDENTITY";
		using (var Conn = GetConnection())
			Pointer = (decimal)Conn.Execute(cmd,
				"@Extranet", Extranet,
				"@Menue", Menu);
	}

	/// <inheritdoc />
	public override void Link(decimal DocumentID)
	{
		// Inserts one relation row per ExtranetMenue row with this pair, taking Pointer from the
		// menu table, and writes only document, kind, pointer, Bezeichnung and Beschreibung.
		string cmd = $"INSERT INTO DMS_Relation (Dokument, Relation, Pointer, Bezeichnung, Beschreibung) " +
"SELECT @DID, 'DOKMENUE', ID, @Bezeichnung, @B FROM ExtranetMenue WHERE Extranet=@Extranet AND Menue=@Menue";
		using (var Conn = GetConnection())
			ID = (decimal)Conn.ExecuteEx(cmd,
				"@Extranet", Extranet,
				"@Menue", Menu,
				"@DID", DocumentID,
				"@Bezeichnung", Bezeichnung,
				"@B", Beschreibung);
	}

	#endregion

	/// <summary>
	/// Lädt die Informationen einer vorhandenen Relation anhand einer übergebenen ID.
	/// </summary>
	/// <param name="DetailID">ID der zu ladenden Relation.</param>
	/// <param name="LoadHost">Falls TRUE lädt diese Funktion auch das zugehörige Dokument neu und alle Details die bei den Menüs gelistet sind</param>
	public ExtranetMenu(decimal DetailID, bool LoadHost=false)
	{
		// Because of the inner joins, a relation whose kind is missing from DMS_Relationen or
		// whose menu row is gone also ends in the DMSException. A call with one decimal argument
		// binds to the Pointer constructor, since C# prefers the overload that needs no default
		// value.
		string cmd = "SELECT r.Pointer, r.Relation, def.Tabelle, r.ID, Autor, GelesenAm, Beschreibung, r.Bezeichnung, Erstellt, Updatedatum, em.Extranet, em.Menue, r.Dokument, r.Dokumenttyp, r.Kennzeichen FROM DMS_Relation r INNER JOIN DMS_Relationen def ON def.Relation=r.Relation INNER JOIN ExtranetMenue em ON em.ID=r.Pointer" +
			" WHERE r.ID=@DID";
		using (var Conn = Documents.GetConnectionS())
		{
			var d = Conn.Fill(cmd, "@DID", DetailID);
			if (d.Rows.Count > 0)
			{
				var r = d.Rows[0];
				Tabelle = r["Tabelle"].ToString();
				RelationsArt = r["Relation"].ToString();
				Pointer = (decimal)r["Pointer"];
				LoadRow(r);
				Extranet = (decimal)r["Extranet"];
				Menu = (decimal)r["Menue"];
				// The host document gets ExtranetMenusLoader as its only given loader.
				if (LoadHost)
					Host = new Document((decimal)r["Dokument"], new ExtranetMenusLoader());
			}
			else
				throw new DMSException("Detail mit der angegebenen ID nicht gefunden!");
		}
	}
}
