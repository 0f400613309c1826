/*
 * Loads a document's DOKMENUE relations as ExtranetMenu details; table and kind are fixed, so
 * their setters change nothing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using BJ;
using BJ.DB;

namespace Alnolin.DMS.Core;

/// <summary>
/// Ladet alle ExtranetMenue-Relationen
/// </summary>
public class ExtranetMenusLoader : DetailsLoader
{
	/// <inheritdoc/>
	public override BaseDetail CreateDetail()
	{
		return new ExtranetMenu();
	}

	/// <inheritdoc/>
	public override string Tabelle { get => "ExtranetMenue"; set { } }

	/// <inheritdoc/>
	public override string RelationsArt { get => "DOKMENUE"; set { } }
	/// <summary>
	/// Lädt die Details für <see cref="ExtranetMenu"/>.
	/// </summary>
	public override List<IDetail> Load(Document doc)
	{
		var Result = base.Load(doc);

		// base.Load has already filled the common fields, Pointer and Tabelle. This single query
		// adds Extranet and Menu for each relation of the document, matched by relation ID. A
		// detail with no matching row keeps zeros.
		var cmd = $"SELECT em.Extranet, em.Menue, r.ID FROM DMS_Relation r INNER JOIN ExtranetMenue em ON em.ID=r.Pointer WHERE r.Relation='DOKMENUE'" +
			$" AND r.Pointer=em.ID AND r.Dokument=@DID";
		DataTable Table;
		using (var Conn = GetConnection())
			Table = Conn.Fill(cmd, "@DID", doc.DocumentID);

		foreach (DataRow r in Table.Rows)
			Result.FindAll(d => d.ID.Equals(r["ID"])).ForEach(d => {
				(d as ExtranetMenu).Extranet = Convert.ToDecimal(r["Extranet"]);
				(d as ExtranetMenu).Menu = Convert.ToDecimal(r["Menue"]);
				});

		return Result;
	}
}
