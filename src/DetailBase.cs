using BJ;
using BJ.Collections;
using BJ.DB;
using System.Collections.Generic;
using System;
using System.Threading;
using System.Data;
using System.Linq;

namespace Alnolin.DMS.Core;

/// <summary>
/// Basisklasse für alle möglichen Relationen
/// </summary>
public class DetailBase : BaseDetail
{
    /// <summary>
    /// Gastgeberdokument, in dem sich die Relation befindet.
    /// </summary>
    [NonSerialized]
    public Document Host;

    /// <summary>
    /// Tabellenname des referenzierenden Elements.
    /// </summary>
    public string Tabelle;

    /// <summary>
    /// Zeiger auf das Detail im referenzierenden Element.
    /// </summary>
    public decimal Pointer;

    /// <summary>
    /// Konstruiert ein neues Detail
    /// </summary>
    /// <param name="Pointer">Zeiger auf die zu verknüpfende Relation</param>
    /// <param name="RelationsArt">Name der Relation in der Relationstabelle</param>
    /// <param name="Tabelle">Name der referenzierten Tabelle</param>
    public DetailBase(decimal Pointer, string RelationsArt, string Tabelle) : this()
    {
        // The chained this() call runs first and sets Autor from the current principal.
        this.Tabelle = Tabelle;
        this.RelationsArt = RelationsArt;
        this.Pointer = Pointer;
    }

    /// <summary>
    /// Konstruiert ein neues Detail
    /// </summary>
    /// <param name="Pointer">Zeiger auf die zu verknüpfende Relation</param>
    /// <param name="RelationsArt">Name der Relation in der Relationstabelle</param>
    /// <param name="Tabelle">Name der referenzierten Tabelle</param>
    /// <param name="r">Relation mit allen Gemeinsamkeiten bereits geladen.</param>
    public DetailBase(decimal Pointer, string RelationsArt, string Tabelle, DataRow r) : this(Pointer, RelationsArt, Tabelle) => LoadRow(r);

    /// <summary>
    /// Lädt die Informationen für diese Relation anhand übergebener Identifikationsnummer.
    /// </summary>
    /// <param name="DetailID">Schlüssel, anhand welcher die Relation in der Datenbank identifiziert wird.</param>
    /// <param name="LoadHost">Angabe für's Laden des Gastgeberdokuments. Setzen Sie diese auf True, damit jeder statistisch vertretene Relationstyp, auch das gesamte
    /// zugehörige Dokument laden kann. Experimentell, nicht bekannt!</param>
    public DetailBase(decimal DetailID, bool LoadHost=false)
    {
		// The join supplies Tabelle for the relation code, and the remaining columns are the ones
		// LoadRow reads. If no row is found, a DMSException is thrown.
		string cmd = "SELECT r.Pointer, r.Relation, def.Tabelle, ID, Autor, GelesenAm, Beschreibung, r.Bezeichnung, Erstellt, Updatedatum, Dokumenttyp, Kennzeichen FROM DMS_Relation r INNER JOIN DMS_Relationen def ON def.Relation=r.Relation WHERE r.ID=@DID";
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
			}
			else
				throw new DMSException("Detail mit der angegebenen ID nicht gefunden!");
		}
        // The detail ID is passed on, and LoadDocument resolves the owning document through
        // DMS_Relation.
        if (LoadHost)
            Host = LoadDocument(DetailID);
	}

	/// <summary>
	/// Konstruktor. Required because DetailBase exists.
    /// </summary>
	protected internal DetailBase() 
    {
        // Autor takes the principal's name only when that name is not blank. Otherwise it stays
        // "(unbekannt)".
        Autor = "(unbekannt)";
        if (!string.IsNullOrWhiteSpace(Thread.CurrentPrincipal?.Identity?.Name))
            Autor = Thread.CurrentPrincipal.Identity.Name;
    }



    #region BaseDetail Members

    /// <inheritdoc />
    public override bool Exists()
    {
		// Tabelle goes into the SQL text rather than a parameter, so it must hold a plain table
		// name. A null or DBNull result means no row exists.
		var cmd = $"SELECT * FROM {Tabelle} WHERE ID=@ID";
		using (var Conn = GetConnection())
		{
			var Result = Conn.Execute(cmd, "@ID", Pointer);
			return Result != null && !DBNull.Value.Equals(Result);
		}
	}

    /// <inheritdoc />
    public override bool RelatedTo(decimal DocumentID)
    {
		// Related means a row exists for this document, relation type and pointer.
		string cmd = $"SELECT * FROM DMS_Relation r WHERE Relation=@Rel AND r.Dokument=@DID AND Pointer=@ID";
		using (var Conn = GetConnection())
		{
			var Result = Conn.Execute(cmd,
				 "@DID", DocumentID,
				 "@ID", Pointer,
				 "@Rel", RelationsArt);
			return Result != null && !DBNull.Value.Equals(Result);
		}
	}

    /// <inheritdoc />
    public override void Link(decimal DocumentID)
    {
		// SELECT @@IDENTITY returns the new key as a numeric value, which the cast to decimal
		// relies on.
		string cmd = $"INSERT INTO DMS_Relation (Dokument, Relation, Pointer, Bezeichnung, Beschreibung, Autor, Erstellt, GelesenAm, Dokumenttyp, Kennzeichen) VALUES(@DID, @Rel, @ID, @Bezeichnung, @B, @A, @E, @G, @T, @Kz); SELECT @@IDENTITY";
		using (var Conn = GetConnection())
			ID = (decimal)Conn.ExecuteEx(cmd,
				"@DID", DocumentID,
				"@ID", Pointer,
				"@Rel", RelationsArt,
				"@Bezeichnung", Bezeichnung,
				"@B", Beschreibung,
				"@A", Autor,
				 "@E", Erstellt,
				 "@G", GelesenAm,
				 "@T", Typ,
				 "@Kz", Kennzeichen);
	}

    /// <inheritdoc />
    public override int Aliens(decimal InterestedDocument)
    {
		// This counts links from other documents to the same pointer. A value above 0 means the
		// target is shared, so Delete in the loader keeps it. COUNT(*) always yields a value, so
		// the exception branch only covers a missing scalar.
		string cmd = $"SELECT COUNT(*) FROM DMS_Relation r WHERE Relation=@Rel AND r.Dokument<>@DID AND Pointer=@ID";
		using (var Conn = GetConnection())
		{
			var Result = Conn.Execute(cmd,
				 "@DID", InterestedDocument,
				 "@ID", Pointer,
				 "@Rel", RelationsArt);
			if (Result != null && !DBNull.Value.Equals(Result))
				return (int)Result;
			else
				throw new DMSException("Anzahl fremder Referenzen auf das Detail konnte nicht ermittelt werden!");
		}
	}

	#endregion

    /// <summary>
    /// Copy-Konstruktor. Wird von <see cref="Clone"/> aufgerufen.
    /// </summary>
    /// <param name="original">Original aus welchem der Klon generiert wird.</param>
    public DetailBase(DetailBase original) : base(original)
    {
		// Host is shared by reference, so a clone belongs to the same document object.
		Host = original.Host;
		Pointer = original.Pointer;
		Tabelle = original.Tabelle;
	}
	/// <inheritdoc />
	public override object Clone()
    {
		return new DetailBase(this);
	}
	/// <summary>
	/// Lädt das Dokument, in welchem sich das Detail befindet.
	/// </summary>
	/// <param name="DetailID">Schlüssel des zu ladenden Dokuments.</param>
	/// <param name="additionalLoaders">Zusätzliche Lader um weitere Details zu laden.</param>
	/// <returns>Das Dokument, in welchem sich das Detail befindet.</returns>
	public static Document LoadDocument(decimal DetailID, params IDetailsLoader[] additionalLoaders) => 
        LoadDocument(DetailID, true, additionalLoaders);

	/// <summary>
	/// Lädt das Dokument, in welchem sich das Detail befindet.
	/// </summary>
	/// <param name="DetailID">Schlüssel des zu ladenden Dokuments.</param>
	/// <param name="IncludeContent">Lädt auch den Dokumenteninhalt. Andernfalls können die Wrapper nur auf ausgewählte Otypen verwendet werden und rufen dann absichtlich eine Ausnahme hervor.</param>
	/// <param name="additionalLoaders">Zusätzliche Lader um weitere Details zu laden.</param>
	public static Document LoadDocument(decimal DetailID, bool IncludeContent = true, params IDetailsLoader[] additionalLoaders)
	{
		// The tuple is read by position: 0 is the document, 1 the relation and 2 the table.
		// DetailsLoader takes the table first, so the order swaps.
		string cmd = "SELECT r.Dokument, r.Relation, def.Tabelle FROM DMS_Relation r INNER JOIN DMS_Relationen def ON def.Relation=r.Relation WHERE r.ID=@DID";
		using (var Conn = Documents.GetConnectionS())
		{
			var d = Conn.RetrieveTuple<object>(cmd, "@DID", DetailID);
			var l = new DetailsLoader(d[2].ToString(), d[1].ToString());
			// The caller's loaders come first and the loader for this detail's own relation is
			// appended last.
			var loaders = additionalLoaders.ToList();
			loaders.Add(l);
			return new Document((decimal)d[0], IncludeContent, loaders.ToArray());
		}
	}

	/// <inheritdoc />
	public static new void Delete(decimal DetailID)
	{
		// Deletion goes through the owning document, and Save then writes the change.
		var doc = LoadDocument(DetailID);
		var detail = doc[DetailID];
		doc.DeleteDetail(detail.Pointer, detail.RelationsArt);
		doc.Save();
	}

	/// <summary>
	/// Kopiert die Detailbeschreibung für ein Zieldokument wiewohl es bereits eine Relation zu einem anderen Ziel beinhaltet.
	/// </summary>
	/// <param name="l"></param>
	/// <returns></returns>
	public DetailBase CopyTo(DetailsLoader l, decimal TargetPointer)
	{
		// The clone keeps its descriptive fields but is retargeted to the loader's relation and
		// the new pointer. It is added to the host only when the host already holds a list for
		// that loader.
		var Clone = this.Clone() as DetailBase;
		Clone.RelationsArt = l.RelationsArt;
		Clone.Tabelle = l.Tabelle;
		Clone.Pointer = TargetPointer;
		if (Host != null && Host.Details.ContainsKey(l))
			Host.Details[l].Add(Clone);

		return Clone;
	}

    /// <summary>
    /// Lädt alle vorhandenen Details zur angegebenen Relationsart.
    /// </summary>
    /// <param name="Relation">Identifikationscode der Relation.</param>
    /// <param name="Pointer">Zeiger, welcher die Relation identifiziert.</param>
    public static List<DetailBase> Load(string Relation, decimal Pointer, bool LoadHost=false)
	{
		// Only IDs are selected here, and each detail is then loaded by its own query. With
		// LoadHost set, each one also loads its document.
		var cmd = "SELECT ID FROM DMS_Relation r WHERE r.Relation=@R AND r.Pointer=@Pointer";
		using(var Conn = Documents.GetConnectionS())
		{
			var d = Conn.Fill(cmd, "@R", Relation, "@Pointer", Pointer);
			var Ids = d.AsList<decimal>(false);

			// Select is lazy, so the per-ID queries run at ToList.
			return Ids.Select(id => new DetailBase(id, LoadHost)).ToList();
		}
	}

    /// <summary>
    /// Erstellt ein neues Detail für die gegebene relations-ID.
    /// </summary>
    /// <param name="DetailID">Schlüssel anhand welchen das Detail erstellt wird.</param>
    /// <param name="LoadHost">Angabe für's Laden des Gastgeberdokuments. Setzen Sie diese auf True, damit jeder statistisch vertretene Relationstyp, auch das gesamte
    /// zugehörige Dokument laden kann. Experimentell, nicht bekannt!</param>
    /// <returns>Objekt, welches die Relation beschreibt</returns>
    public static DetailBase CreateDetail(decimal DetailID, bool LoadHost=false)
	{
		var r = new DetailBase(DetailID, LoadHost);
		// The generic load is needed first to learn the relation type. For "DOKMENUE" the detail
		// is loaded a second time as ExtranetMenu so that Extranet and Menu get filled. The
		// comparison is case-sensitive.
		if (r.RelationsArt == "DOKMENUE")
			return new ExtranetMenu(DetailID, LoadHost);
        r.ID = DetailID;
        return r;
    }
}
