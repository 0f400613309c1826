using BJ;
using BJ.DB;
using System;
using System.Data;

namespace Alnolin.DMS.Core;

/// <summary>
/// Basisklasse für alle möglichen Relationen
/// </summary>
public abstract class BaseDetail : IDetail, ICloneable
{
	/// <summary>
	/// Diese Verbindung wird für diese Art von Relation verwendet.
	/// </summary>
	public Func<IDbConnection> GetConnection { get; set; } = Documents.GetConnectionS;

	/// <inheritdoc />
	public decimal ID { get; set; }

    /// <inheritdoc />
    public abstract int Aliens(decimal InterestedDocument);

    /// <inheritdoc />
    public virtual void Add()
    {

	}

	/// <inheritdoc />
	public virtual bool Alienated(decimal InterestedDocument) => Aliens(InterestedDocument) > 0;

    /// <summary>
    /// Kennung der Relationsart
    /// </summary>
    public string RelationsArt;

	/// <inheritdoc />
	public virtual void Delete()
    {

	}

	/// <inheritdoc />
	public abstract bool Exists();

    /// <summary>
    /// Vergibt eine Bezeichnung an die ausgewählte Relation.
    /// </summary>
    public string Bezeichnung;

    /// <summary>
    /// Vergibt eine (längere) Beschreibung an die Relation.
    /// </summary>
    public string Beschreibung;

    /// <inheritdoc />
    public abstract void Link(decimal DocumentID);

    /// <summary>
    /// Erstellungsdatum der Relation.
    /// </summary>
    public DateTime Erstellt => erstellt;
    /// <summary>
    /// Defaults to the construction time. LoadRow and the copy constructor overwrite it, and
    /// Erstellt exposes it read-only.
    /// </summary>
    internal DateTime erstellt = DateTime.Now;

    /// <summary>
    /// Zuletzt aufgetretene Änderung.
    /// </summary>
    public DateTime UpdateDatum;
    /// <summary>
    /// Urheber der Relation.
    /// </summary>
    public string Autor;

    /// <summary>
    /// Ausleihinformation
    /// </summary>
    public DateTime? GelesenAm = null;

    /// <summary>
    /// Typ des Dokuments von der aus der Detail referenz besteht.
    /// </summary>
    /// <remarks>
    /// Der Standardtyp ist <see cref="Dokumenttyp.Uninteressant"/>.
    /// </remarks>
    public Dokumenttyp Typ { get; set; } = Dokumenttyp.Uninteressant;
    /// <summary>
    /// Kennzeichen des verknüpften Dokuments
    /// </summary>
    public Guid Kennzeichen { get; set; } = Guid.NewGuid();

    /// <inheritdoc />
    public abstract bool RelatedTo(decimal DocumentID);

	/// <summary>
	/// Kopiert alle Felder, die nicht den Schlüssel betreffen aus dem Zeiger in die Instanz
	/// </summary>
	protected internal virtual void LoadRow(DataRow r)
	{
		// Every column read here must be in the row, so each SELECT that feeds LoadRow has to list
		// ID, Autor, GelesenAm, Beschreibung, Bezeichnung, Erstellt, Updatedatum, Dokumenttyp and
		// Kennzeichen.
		ID = r.Get<decimal>("ID");
		Autor = r.Get<string>("Autor");
		GelesenAm = r.Get<DateTime?>("GelesenAm");
		Beschreibung = r.Get<string>("Beschreibung");
		Bezeichnung = r.Get<string>("Bezeichnung");
		erstellt = r.Get<DateTime>("Erstellt");
		UpdateDatum = r.Get<DateTime>("Updatedatum");
		// The column is read as long and then cast to the enum.
		Typ = (Dokumenttyp)r.Get<long>("Dokumenttyp");
		Kennzeichen = r.Get<Guid>("Kennzeichen");
    }
	/// <summary>
	/// Konstruktor. Required because DetailBase exists.
	/// </summary>
	protected internal BaseDetail() { }
	/// <summary>
	/// Copy-Konstruktor. Required because DetailBase exists.
	/// </summary>
	/// <param name="original"></param>
	public BaseDetail(BaseDetail original)
	{
		// ID is not copied, so a copy keeps ID 0 until Link assigns one. Kennzeichen is copied, so
		// the copy shares the same Guid.
		Autor = original.Autor;
		Beschreibung = original.Beschreibung;
		Bezeichnung = original.Bezeichnung;
		erstellt = original.erstellt;
		GelesenAm = original.GelesenAm;
		GetConnection = original.GetConnection;
		RelationsArt = original.RelationsArt;
		UpdateDatum = original.UpdateDatum;
		Typ = original.Typ;
		Kennzeichen = original.Kennzeichen;
	}

	/// <summary>
	/// Generische Funktion zum Löschen einer Relation per Schlüsselwert
	/// </summary>
	public static void Delete(decimal ID) => DetailBase.Delete(ID);

	/// <inheritdoc />
	public abstract object Clone();
}
