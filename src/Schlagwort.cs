/*
 * Tags a document with a keyword stored in DMS_Schlagwort. Lookups, deletion and linking go by the
 * keyword text cut to 50 characters, not by Pointer, so documents using the same text find the
 * same keyword rows. Add stores the same 50 characters that the lookups use.
 */
using BJ.DB;
using System;

namespace Alnolin.DMS.Core;

/// <summary>
/// Beschreibt ein Dokument mit einem Schlagwort
/// </summary>
public class Schlagwort : DetailBase
{
	internal Schlagwort()
	{
		// Yields "Schlagwort", the literal kind the queries below filter on.
		RelationsArt = typeof(Schlagwort).Name;
		Tabelle = "DMS_Schlagwort";
	}

	#region BaseDetail Members

	/// <inheritdoc />
	public override void Delete()
	{
		// Deletes every keyword row with this text; DetailsLoader calls it only when no other
		// document relates to it.
		var cmd = "DELETE FROM DMS_Schlagwort WHERE Schlagwort=@SWort";
		using (var Conn = GetConnection())
			using (var Delete = Conn.CreateCommand(cmd, "@SWort", StoredText))
				Delete.ExecuteNonQuery();
	}

	/// <inheritdoc />
	public override bool Exists()
	{
		// Checks by text, so a new instance with only Text set is found if the keyword is already
		// stored.
		var cmd = $"SELECT ID FROM DMS_Schlagwort WHERE Schlagwort=@Schlagwort";
		using (var Conn = GetConnection())
		{
			using (var Sel = Conn.CreateCommand(cmd, "@Schlagwort", StoredText))
			{
				var Result = Sel.ExecuteScalar();
				return Result != null && !DBNull.Value.Equals(Result);
			}
		}
	}

	/// <inheritdoc />
	public override bool RelatedTo(decimal DocumentID)
	{
		string cmd = $"SELECT * FROM DMS_Relation r, DMS_Schlagwort s WHERE Relation='Schlagwort' AND r.Dokument=@DID AND s.ID=r.Pointer AND s.Schlagwort=@Schlagwort";
		using (var Conn = GetConnection())
		{
			using (var Sel = Conn.CreateCommand(cmd, "@DID", DocumentID, "@Schlagwort", StoredText))
			{
				var Result = Sel.ExecuteScalar();
				return Result != null && !DBNull.Value.Equals(Result);
			}
		}
	}

	/// <inheritdoc />
	public override int Aliens(decimal InterestedDocument)
	{
		// Counts other documents' Schlagwort relations to rows with this text; Alienated treats
		// any count above zero as shared.
		string cmd = $"SELECT COUNT(*) FROM DMS_Relation r, DMS_Schlagwort s WHERE Relation='Schlagwort' AND r.Dokument<>@DID AND s.ID=r.Pointer AND s.Schlagwort=@SWort";
		using (var Conn = GetConnection())
		{
			using (var Sel = Conn.CreateCommand(cmd, "@SWort", StoredText, "@DID", InterestedDocument))
			{
				var Result = Sel.ExecuteScalar();
				if (Result != null && !DBNull.Value.Equals(Result))
					return (int)Result;
				else
					throw new DMSException("Anzahl Aliens konnte nicht ermittelt werden!");
			}
		}
	}

	/// <inheritdoc />
	public override void Add()
	{
		// LEFT(@Schlagwort, 50) keeps the same characters as StoredText, so a 60-character text is
		// stored as its first 50, and Exists and Link then find it.
		var cmd = $"INSERT INTO DMS_Schlagwort (Schlagwort) VALUES(LEFT(@Schlagwort, 50)); SELECT @@IDENTITY";
		using (var Conn = GetConnection())
			using (var Insert = Conn.CreateCommand(cmd, "@Schlagwort", Text))
				Pointer = (decimal)Insert.ExecuteScalar();
	}

	/// <inheritdoc />
	public override void Link(decimal DocumentID)
	{
		// Inserts one relation row per keyword row with the stored text, taking Pointer from
		// DMS_Schlagwort.
		string cmd = $"INSERT INTO DMS_Relation (Dokument, Relation, Pointer, Bezeichnung, Beschreibung, Autor, GelesenAm, Dokumenttyp) " +
"SELECT @DID, 'Schlagwort', ID, @Bezeichnung, @B, @A, @G, @T FROM DMS_Schlagwort WHERE Schlagwort=@Schlagwort";
		using (var Conn = GetConnection())
			ID = (decimal)Conn.ExecuteEx(cmd,
				"@Schlagwort", StoredText,
				"@DID", DocumentID,
				"@Bezeichnung", Bezeichnung,
				"@B", Beschreibung,
				"@A", Autor,
				"@G", GelesenAm,
				"@T", Typ);
	}

	#endregion

	/// <summary>
	/// Das im Dokument vergebene Schlagwort
	/// </summary>
	public string Text;

	/// <summary>
	/// Der Text, wie ihn <see cref="Add"/> speichert: höchstens 50 Zeichen.
	/// </summary>
	string StoredText => Text != null && Text.Length > 50 ? Text.Substring(0, 50) : Text;
}
