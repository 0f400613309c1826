/*
 * Loads keyword details for a document and searches keywords by text. Load takes the relation
 * details from the base loader and fills each one's text through a join of DMS_Schlagwort and
 * DMS_Relation, keyed by relation ID. Find builds Schlagwort objects directly from matching rows.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BJ.DB;
using BJ;

namespace Alnolin.DMS.Core
{
    public class SchlagworteLoader : DetailsLoader
    {
        public override BaseDetail CreateDetail() => new Schlagwort();

        /// <summary>
        /// Table and relation kind are fixed; both setters discard the assigned value, so
        /// CopyDetail into this loader keeps these constants.
        /// </summary>
        public override string Tabelle
        {
            get => "DMS_Schlagwort";
            set {
            }
        }

        public override string RelationsArt
        {
            get => "Schlagwort";
            set
            {
                //Konstante
            }
        }

        public override List<IDetail> Load(Document doc)
        {
            // Cast throws InvalidCastException if any loaded detail is not a Schlagwort.
            List<Schlagwort> list = base.Load(doc).Cast<Schlagwort>().ToList();
            // Without details the keyword query is skipped entirely.
            if (list.Count > 0)
            {
                string sql = "SELECT r.ID, s.Schlagwort FROM DMS_Schlagwort s INNER JOIN DMS_Relation r ON r.Pointer=s.ID AND r.Relation='Schlagwort'WHERE r.Dokument=@DID";

                Dictionary<decimal, string> dictionary;
                using (IDbConnection db = GetConnection())
                {
                    dictionary = db.Fill(sql, "@DID", doc.DocumentID).AsDictionary<decimal, string>();
                }

                foreach (Schlagwort schlagwort in list)
                {
                    // The dictionary is keyed by relation ID; a detail without a matching keyword
                    // row makes this indexer throw KeyNotFoundException.
                    schlagwort.Text = dictionary[schlagwort.ID];
                    schlagwort.Tabelle = Tabelle;
                }
            }

            return list.Cast<IDetail>().ToList();
        }

        /// <summary>
        /// Sucht Schlagworte gemäß Suchtext
        /// </summary>
        /// <param name="Suchtext">Suchtext</param>
        /// <param name="Connection">Connection</param>
        /// <param name="Exakt">Liste wird exakt anhand des Suchtext gefiltert</param>
        /// <returns>Liste der gefundenen Schlagworte</returns>
        public static List<Schlagwort> Find(string Suchtext, IDbConnection Connection, bool Exakt = false)
        {
            List<Schlagwort> schlagwortList = new List<Schlagwort>();
            string SQL = "SELECT r.ID, r.Autor, r.GelesenAm, r.Beschreibung, r.Bezeichnung, r.Erstellt, r.Updatedatum, s.Schlagwort, r.Pointer, r.Dokumenttyp, r.Kennzeichen FROM DMS_Schlagwort s INNER JOIN DMS_Relation r ON r.Pointer=s.ID AND r.Relation='Schlagwort' WHERE ";
            if (Exakt)
                SQL += "s.Schlagwort=@a";
            else
            {
                // Translates user wildcards to SQL LIKE syntax, e.g. "Rech*" becomes "Rech%" and
                // "Ma?er" becomes "Ma_er"; exact search passes the text unchanged.
                Suchtext = Suchtext.Replace('*', '%').Replace('?', '_');
                SQL += "s.Schlagwort LIKE @a";
            }
            DataTable dt = Connection.Fill(SQL, "@a", Suchtext);
            foreach (DataRow dr in dt.Rows)
            {
                Schlagwort schlagwort = new Schlagwort();
                schlagwort.LoadRow(dr);
                // Text and Pointer are read from the row separately after LoadRow.
                schlagwort.Text = dr.Get<string>("Schlagwort");
                schlagwort.Pointer = dr.Get<decimal>("Pointer");

                schlagwortList.Add(schlagwort);
            }
            return schlagwortList;
        }
    }
}
