using BJ;
using BJ.DB;
using System;
using System.Collections.Generic;
using System.Data;

namespace Alnolin.DMS.Core;

/// <summary>
/// Dieser Lademechanismus greift auf alles zu, was sich in der DMSRelation-Tabelle befindet.
/// </summary>
public abstract class BaseLoader : IDetailsLoader
{
	/// <summary>
	/// Diese Verbindung wird vom Loader für diese Art von Relation verwendet.
	/// </summary>
	public Func<IDbConnection> GetConnection { get; set; } = Documents.GetConnectionS;

	/// <summary>
	/// Erstellt ein neues Detail.
	/// </summary>
	/// <returns></returns>
	public abstract BaseDetail CreateDetail();

	/// <summary>
	/// Identifizierungs-String für die Relation in der Datenbank.
	/// </summary>
	public virtual string RelationsArt { get; set; }

	/// <summary>
	/// Lädt die Details dieser Art.
	/// </summary>
	public virtual List<IDetail> Load(Document doc)
	{
		// An empty result is returned when the document has no relations of this type.
		var Result = new List<IDetail>();

		// IsNull turns missing titles into empty strings. Pointer is not selected, and
		// DetailsLoader fills it afterwards.
		string cmd = "SELECT IsNull(r.Bezeichnung, '') As Bezeichnung, IsNull(r.Beschreibung, '') As Beschreibung, r.Updatedatum, r.Erstellt, r.Autor, r.ID, r.GelesenAm, Dokumenttyp, Kennzeichen"+
" FROM DMS_Relation r WHERE r.Relation=@Rel AND r.Dokument=@DID";
		DataTable Table;

		using (var Conn = GetConnection())
			Table = Conn.Fill(cmd, "@Rel", RelationsArt, "@DID", doc.DocumentID);

		foreach (DataRow r in Table.Rows)
		{
			var det = CreateDetail();
			// The loader's RelationsArt is set here because LoadRow does not touch it.
			det.RelationsArt = RelationsArt;
			det.LoadRow(r);
			// Only DetailBase instances get the host document.
			if (det is DetailBase detailBase)
				detailBase.Host = doc;
			Result.Add(det);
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
	public virtual void Save(Document doc) 
    {
	}

    /// <summary>
    /// Gibt an, ob dieser Lader die übergebene Detailbeschreibung behandelt.
    /// </summary>
    /// <param name="Detail">Detailbeschreibung.</param>
    /// <returns>True, wenn anhand der Relation die Detailbeschreibung behandelt wird.</returns>
    public bool Handles(DetailBase Detail) => Detail.RelationsArt.Equals(RelationsArt, StringComparison.InvariantCultureIgnoreCase);

    /// <summary>
    /// Gibt an, ob anhand des übergebenen Typschlüssels Relationen gefunden werden.
    /// </summary>
    /// <param name="RelationsArt">Schlüssel der Relationstabelle.</param>
    /// <returns>True, wenn anhand des Schlüssels Relationsartdatensätze gefunden werden.</returns>
    public bool Handles(string RelationsArt) => this.RelationsArt.Equals(RelationsArt, StringComparison.InvariantCultureIgnoreCase);
	/// <summary>
	/// Handles delete before saving the document. Any questions asked can be canceled through this callback.
	/// </summary>
	/// <param name="doc"></param>
	public abstract void Delete(Document doc);
	/// <summary>
	/// After saving, loaded details could have been deleted by the user. Therefore they need to be removed in the database like in <see cref="Delete(Document)"/>, but without asking questions.
	/// </summary>
	/// <param name="doc"></param>
	public abstract void DeleteZombies(Document doc);
	/// <summary>
	/// For existing elements, silently change the details here
	/// </summary>
	/// <param name="doc"></param>
	public abstract void UpdateDb(Document doc);
}
