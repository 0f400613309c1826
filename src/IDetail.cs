namespace Alnolin.DMS.Core;

/// <summary>
/// Eine Relation eines Dokuments zu einem Ziel.
/// </summary>
public interface IDetail
{
	/// <summary>
	/// Schlüssel der Relation in DMS_Relation.
	/// </summary>
	decimal ID { get; set; }

	/// <summary>
	/// Anzahl der Relationen anderer Dokumente auf dasselbe Ziel.
	/// </summary>
	/// <param name="InterestedDocument">Dokument, dessen eigene Relationen nicht zählen.</param>
	int Aliens(decimal InterestedDocument);

	/// <summary>
	/// Legt das Ziel der Relation an.
	/// </summary>
	void Add();

	/// <summary>
	/// True, wenn andere Dokumente dasselbe Ziel verwenden.
	/// </summary>
	/// <param name="InterestedDocument">Dokument, dessen eigene Relationen nicht zählen.</param>
	bool Alienated(decimal InterestedDocument);

	/// <summary>
	/// Löscht das Ziel der Relation.
	/// </summary>
	void Delete();

	/// <summary>
	/// True, wenn das Ziel der Relation vorhanden ist.
	/// </summary>
	bool Exists();

	/// <summary>
	/// Verknüpft das Ziel mit dem Dokument und vergibt die ID.
	/// </summary>
	/// <param name="DocumentID">Schlüssel des Dokuments.</param>
	void Link(decimal DocumentID);

	/// <summary>
	/// True, wenn das Dokument bereits mit dem Ziel verknüpft ist.
	/// </summary>
	/// <param name="DocumentID">Schlüssel des Dokuments.</param>
	bool RelatedTo(decimal DocumentID);
}
