using BJ;
using BJ.Collections;
using BJ.DB;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Alnolin.DMS.Core;

/// <summary>
/// Lader für alle normalen Detailelemente in unbekannten Relationstypen.
/// </summary>
public class DetailsLoader : BaseLoader
{
	/// <summary>
	/// Datenbanktabelle, welche die Details referenziert.
	/// </summary>
	public virtual string Tabelle { get; set; }
	/// <summary>
	/// Erstellt einen Generischen Details-Lader.
	/// </summary>
	/// <param name="Tabelle">Datenbanktabelle, welche die Details referenziert.</param>
	/// <param name="RelationsArt">Art der Relation. Unter Umständen Zeiger auf die Tabelle, welche die Referenzierungsart beschreibt.</param>
	public DetailsLoader(string Tabelle, string RelationsArt)
	{
		this.Tabelle = Tabelle;
		this.RelationsArt = RelationsArt;
	}

	/// <summary>
	/// Konstruktor für abgeleitete Lader mit fester Tabelle und Relationsart.
	/// </summary>
	protected DetailsLoader()
	{
	}

	/// <inheritdoc/>
	public override BaseDetail CreateDetail()
	{
		// A generic detail is created here. Load fills in Pointer and Tabelle afterwards.
		return new DetailBase();
	}

	/// <summary>
	/// Lädt die entsprechenden Details.
	/// </summary>
	public override List<IDetail> Load(Document doc)
	{
		var Result = base.Load(doc);

		// Pointer ergänzen
		if (Result.Count > 0)
		{
			// Pointer is fetched in a second query because the base query omits it. The decimal
			// IDs are joined into the IN list, so IDs 3 and 7 give "IN (3,7)".
			string cmd = $"SELECT ID, Pointer FROM DMS_Relation WHERE ID IN ({Result.Concatenate((d, ende) => ((DetailBase)d).ID + (ende ? "" : ","))})";
			Dictionary<decimal, decimal> Pointers;
			using (var Conn = GetConnection())
				Pointers = Conn.Fill(cmd).AsDictionary<decimal, decimal>();

			foreach (DetailBase d in Result)
			{
				// The indexer throws if a relation row disappeared between the two queries.
				d.Pointer = Pointers[d.ID];
				d.Tabelle = Tabelle;
			}
		}

		return Result;
	}

	/// <summary>
	/// Diese Funktion sollte die Syncronisation mit der Datenbank vornehmen, wird solange nur aufgerufen wenn sich beim Dokument etwas geändert hat, oder Tabellenbegrenzungen gelten!
	/// </summary>
	/// <remarks>
	/// Sie hat keinen standardisierten Ablauf, ruft aber bevorzugt <see cref="BaseDetail.Add"/> und<see cref="BaseDetail.Link(decimal)"/> auf, meist geadert um die nötigen Funktionen zur
	/// Mitteilung der erfolgreichen Operation, bzw. IDs bekanntzugeben. Für die komplette Löschung könnte <see cref="BaseDetail.Delete()"/> fungieren.
	/// </remarks>
	public override void Save(Document doc)
	{
		// Add must run before Link because Link needs the target's key. Existing targets get
		// linked only when no relation exists yet, which avoids duplicate relation rows.
		foreach (IDetail d in doc.Details[this])
			if (!d.Exists())     // Neu erstellen
			{
				d.Add();
				d.Link(doc.DocumentID);
			}
			else    // Evtl. Verknüpfung hinzufügen
			{
				if (!d.RelatedTo(doc.DocumentID))
					d.Link(doc.DocumentID);
			}
	}

	/// <summary>
	/// Löscht bei allen Details dieser Art, welche sich im Dokument befinden, den Verweis auf selbiges.
	/// </summary>
	/// <param name="doc"></param>
	protected virtual void DeleteReference(Document doc)
	{
		// Dokumentverlinkung für die definierten Details löschen
		var cmd = "DELETE FROM DMS_Relation WHERE Dokument=@DID AND Relation=@Rel";

		using (var Conn = GetConnection())
			Conn.ExecuteNonQuery(cmd, "@DID", doc._DocumentID, "@Rel", RelationsArt);
	}

	/// <inheritdoc />
	public override void Delete(Document doc)
	{
		// References are removed first, so Alienated then counts only other documents' links. A
		// target is deleted only when none remain.
		DeleteReference(doc);

		// Details löschen
		foreach (IDetail d in doc.Details[this])
			if (!d.Alienated(doc.DocumentID))
				d.Delete();
	}

	/// <inheritdoc />
	public override void DeleteZombies(Document doc)
	{
		// Zombie cleanup runs only when every detail is a DetailBase. With an empty ID list there
		// is no NOT IN clause, so all of the document's relations of this type count as zombies.
		var details = doc.Details[this].OfType<DetailBase>().ToArray();
		var ids = details.Select(e => e.ID).ToArray();

		if (ids.Length == doc.Details[this].Count)
		{
			var cmd = $"SELECT r.ID, d.ID FROM DMS_Relation r INNER JOIN {Tabelle} d ON r.Pointer=d.ID " +
                $"WHERE r.Dokument=@DID AND r.Relation=@R" + (ids.Length > 0 ? $" AND NOT r.ID IN ({ids.Concatenate(",")})" : "");
			DataTable d;

			using (var Conn = Documents.GetConnectionS())
				d = Conn.FillEx(cmd, "@DID", doc.DocumentID, "@R", RelationsArt);
            // Column 0 holds relation IDs and column 1 holds the target IDs.
            var zombieIds = d.AsList<decimal>(false).ToArray();
			// The removed details are loaded as this loader's own kind while their rows still exist.
			var zombies = Load(doc).Where(z => zombieIds.Contains(z.ID)).ToList();

            // The relation rows are deleted before their targets, and as in Delete(Document) a
            // target goes only when no other document uses it.
            if (zombieIds.Length > 0)
                using (var Conn = Documents.GetConnectionS())
                    Conn.Execute($"DELETE FROM DMS_Relation WHERE ID IN ({zombieIds.Concatenate(",")})");
			foreach (var z in zombies)
				if (!z.Alienated(doc.DocumentID))
					z.Delete();
		}
	}

	/// <inheritdoc />
	public override void UpdateDb(Document doc)
	{
		var details = doc.Details[this].OfType<DetailBase>().ToArray();

		foreach (var det in details)
		{
			var cmd = "UPDATE DMS_Relation SET Bezeichnung=@Bezeichnung, Beschreibung=@B, GelesenAm=@G, Dokumenttyp=@T, Updatedatum=@U WHERE ID=@ID";
			using (var Conn = GetConnection())
				Conn.ExecuteNonQuery(cmd,
					"@Bezeichnung", det.Bezeichnung,
					"@B", det.Beschreibung,
					"@G", det.GelesenAm,
					"@T", det.Typ,
					"@U", det.UpdateDatum = DateTime.Now,
					"@ID", det.ID);
		}
	}
}
