using System.Collections.Generic;

namespace Alnolin.DMS.Core;

/// <summary>
/// Lädt, speichert und löscht die Details einer Relationsart eines Dokuments.
/// </summary>
public interface IDetailsLoader
{
	/// <summary>
	/// Lädt die Details dieser Art.
	/// </summary>
	List<IDetail> Load(Document doc);

	/// <summary>
	/// Speichert neue Details und Verknüpfungen.
	/// </summary>
	void Save(Document doc);

	/// <summary>
	/// Löscht die Relationen des Dokuments und nicht mehr verwendete Ziele.
	/// </summary>
	void Delete(Document doc);

	/// <summary>
	/// Löscht die Relationen, die aus dem Dokument entfernt wurden.
	/// </summary>
	void DeleteZombies(Document doc);

	/// <summary>
	/// Schreibt die Änderungen vorhandener Details.
	/// </summary>
	void UpdateDb(Document doc);
}
