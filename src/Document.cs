using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Data;
using System.Security.Cryptography;
using BJ.DB;

namespace Alnolin.DMS.Core
{
    [KnownType(typeof(DetailsLoader)), KnownType(typeof(ExtranetMenusLoader)), KnownType(typeof(SchlagworteLoader)), KnownType(typeof(DetailBase)), KnownType(typeof(ExtranetMenu)), KnownType(typeof(Schlagwort))]
    public class Document
    {
        public string Komprimierungstyp = null;

        private string username = null;
        /// <summary>
        /// Optionale Userkennung für die Historie.
        /// </summary>
        public string Username 
        {
            get => username;
            set => username = value;
        }

        /// <summary>
        /// Zeitpunkt der letzten Änderung.
        /// </summary>
        public DateTime Updatedatum { get; set; }

        /// <summary>
        /// Baut alle Datenbankverbindungen der im Dokument gebundenen Details neu auf.
        /// </summary>
        /// <param name="GetConnection">Funktion die die gewünschte IDbConnection liefert.</param>
        public void ReConnect(Func<IDbConnection> GetConnection)
        {
            foreach (IDetailsLoader loader in Details.Keys)
            {
                if (loader is BaseLoader bl) bl.GetConnection = GetConnection;
                foreach (IDetail det in Details[loader])
                {
                    if (det is BaseDetail bd) bd.GetConnection = GetConnection;
                }
            }
        }

        /// <summary>
        /// AddDetailRef -> AddDetailBase
        /// </summary>
        /// <param name="doc">Temporäres Dokumnet</param>
        /// <param name="RelationsLoader">Relation</param>
        /// <param name="Pointer">PointerID (RelationID)</param>
        [Obsolete("Bitte verwenden Sie AddDetailRef")]
        public static void AddDetailBase(Document doc, DetailsLoader RelationsLoader, decimal Pointer)
        {
            if (!doc.Details.ContainsKey(RelationsLoader))
                doc.Details.Add(RelationsLoader, new List<IDetail>());
            doc.Details[RelationsLoader].Add(new DetailBase(Pointer, RelationsLoader.RelationsArt, RelationsLoader.Tabelle));
        }

        public static decimal Retrieve(byte[] Content)
        {
            return Documents.RetrieveDocument(Content);
        }

        public decimal DocumentID
        {
            get
            {
                // -1 marks a document that has not been saved or loaded yet; reading the ID in
                // that state throws instead of returning a placeholder.
                if (this._DocumentID == decimal.MinusOne)
                    throw new ApplicationException("Die DokumentenID ist nicht verfügbar!");
                else
                    return _DocumentID;
            }
        }

        /// <summary>
        /// Frei wählbare Bezeichnung des Dokuments.
        /// </summary>
        public string Documentname { get; set; }

        /// <summary>
        /// Frei wählbarer Kommentar.
        /// </summary>
        public string Comment { get; set; }

        public string MimeType { get; set; }

        /// <summary>
        /// Boolscher Wert, der ausdrückt, ob das Dokument ein Firmenlogo enthält.
        /// </summary>
        public bool HatLogo { get; set; }

        /// <summary>
        /// Boolscher Wert, der ausdrückt, ob auf dem Dokument eine Adresse enthalten ist.
        /// </summary>
        public bool HatAdresse { get; set; }

        public bool HatKopf { get; set; }

        public byte Signiert { get; set; }

        [IgnoreDataMember]
        private byte[] content = null;
        /// <summary>
        /// Die Datei.
        /// </summary>
        public byte[] Content
        {
            get
            {
                // Content is loaded lazily once and cached; a document still at ID -1 throws here
                // through DocumentID.
                if (content == null)
                {
                    string sql = "SELECT Content FROM DMS_Dokument WHERE ID=@ID";
                    using (IDbConnection db = Documents.GetConnectionS())
                    {
                        this.content = db.Retrieve<byte[]>(sql, "@ID", this.DocumentID);
                    }
                }
                return this.content;
            }
            // Setting null forces the next read to reload the content from the database.
            set => this.content = value;
        }

        /// <summary>
        /// Ein Dokument in vier Kennzeichen zu je 4 Byte für die Anbindung an Zweitsysteme.
        /// </summary>
        public Guid Kennzeichen { get; set; }

        /// <summary>
        /// Die Größe der Datei in Byte.
        /// </summary>
        public int Size => this.Content == null ? 0 : Content.Length;

        /// <summary>
        /// Lädt den Inhalt der Datei aus der Datenbank.
        /// </summary>
        public void LoadContent() => Documents.LoadContent(this);

        /// <summary>
        /// Erzeugt einen SHA512 Hashwert des Inhalts
        /// </summary>
        public byte[] Hash
        {
            get
            {
                // Every read computes a new hash over the full content, which may trigger the lazy
                // database load; a null content makes ComputeHash throw.
                using SHA512Managed sha512Managed = new SHA512Managed();

                return sha512Managed.ComputeHash(this.Content);
            }
        }

        /// <summary>
        /// Erstellt ein neues Dokument vom Typ DMS_Dokument.
        /// </summary>
        /// <param name="DocumentID">Dokumenten-ID, die das Dokument in der Datenbank Tabelle DMS_Dokument identifiziert.</param>
        /// <param name="Loaders">DetailLoader die dem Document zugeordnet werden.</param>
        /// <returns>Das neue Document.</returns>
        public Document() : this(decimal.MinusOne)
        {
        }

        public Document(params IDetailsLoader[] Loaders) : this(decimal.MinusOne, Loaders)
        {
        }

        public Document(decimal DocumentID) : this(DocumentID, null)
        {
        }
        public Func<decimal, bool> CanSave = null;

        /// <summary>
        /// Ist -1, solange die DokumentenID noch nicht verfügbar ist.
        /// </summary>
        internal decimal _DocumentID = decimal.MinusOne;

        /// <summary>
        /// Liste aller Details, die dem Dokument zugeordnet sind.
        /// </summary>
        public Dictionary<IDetailsLoader, List<IDetail>> Details = new Dictionary<IDetailsLoader, List<IDetail>>();

        public Document(decimal DocumentID, params IDetailsLoader[] Loaders)
        {
            if (Loaders != null)
            {
                // Null loaders and duplicate loader instances are skipped so each loader owns
                // exactly one list.
                foreach (IDetailsLoader loader in Loaders)
                    if (loader != null && !Details.ContainsKey(loader))
                        Details.Add(loader, new List<IDetail>());
            }
            this._DocumentID = DocumentID;
            // Only positive IDs load from the database; 0 and -1 leave an empty, unsaved document.
            if (this._DocumentID > 0)
            {
                // This constructor always loads the content along with the metadata.
                new Documents().LoadDocument(this, true);
            }
        }

        /// <summary>
        /// Bitte kein Konstruktor ausführen wenn DocumentID flüchtig ist
        /// </summary>
        /// <param name="DocumentID"></param>
        /// <param name="Loaders"></param>
        /// <param name="IncludeContent"></param>
        public Document(decimal DocumentID, bool IncludeContent, params IDetailsLoader[] Loaders)
        {
            if (Loaders != null)
            {
                foreach (IDetailsLoader loader in Loaders)
                    if (loader != null && !Details.ContainsKey(loader))
                        Details.Add(loader, new List<IDetail>());
            }
            this._DocumentID = DocumentID;
            if (this._DocumentID > 0)
            {
                // With IncludeContent false the content stays null and is fetched later by the
                // Content getter.
                new Documents().LoadDocument(this, IncludeContent);
            }
        }

        /// <summary>
        /// Speichert dieses Dokument in der Datenbank.
        /// </summary>
        public void Save()
        {
            new Documents().SaveDocument(this);
        }
        #region Details
        /*  Die Methoden hier greifen auf die Methoden im DetailLoader zu.
         *  Das stellt sicher, daß Loading und andere Methoden vollständig aufgerufen werden
         */
        /// <summary>
        /// Liefert die DetailsListe der ersten Relation vom gegebenen Typ.
        /// Der Typ hierbei ist der Typ des DetailsLoader.
        /// Die Methode eignet sich also, wenn genau ein Loader eines Typs verwendet wird.
        /// Sollen mehrere Loader Verwendung finden, die von derselben Klasse abgeleitet sind,
        /// muss auf direkten Wegen (direkter Zugriff auf das Dictionary) auf die Liste zugegriffen werden.
        /// </summary>
        /// <param name="LoaderType">Typ des DetailsLoaders</param>
        /// <returns>DetailsListe für die angegebene Relation</returns>
        public List<IDetail> GetDetailList(Type LoaderType)
        {
            // Returns the list of the first matching loader in dictionary order; derived loader
            // types also match, and null is returned when none matches.
            foreach (IDetailsLoader loader in this.Details.Keys)
                if (LoaderType.IsAssignableFrom(loader.GetType()))
                    return this.Details[loader];
            return null;
        }

        /// <summary>
        /// Liefert bzw. Setzt ein Detail anhand von RelationsArt und Pointer
        /// </summary>
        /// <param name="RelationsArt">RelationsArt</param>
        /// <param name="Pointer">PointerID</param>
        /// <returns>Meist DetailBase</returns>
        public DetailBase this[string RelationsArt, decimal Pointer]
        {
            get
            {
                // Every key is cast to BaseLoader, so a loader of another IDetailsLoader type
                // throws InvalidCastException; SingleOrDefault throws when one loader holds two
                // details with the same pointer. The first loader that holds the pointer answers.
                return (from ldr in this.Details.Keys
                        where ((BaseLoader)ldr).Handles(RelationsArt)
                        select this.Details[ldr].SingleOrDefault(d => d is DetailBase db && db.Pointer == Pointer) as DetailBase).FirstOrDefault(d => d != null);
            }
            set
            {
                // The existing detail with this pointer is replaced in each loader; the new value
                // is then added once through AddDetailRef, which places it in every loader that handles it.
                foreach (BaseLoader ldr in this.Details.Keys.Where(loader => ((BaseLoader)loader).Handles(RelationsArt)))
                {
                    DetailBase detailBase = this.Details[ldr].SingleOrDefault(d => d is DetailBase db && db.Pointer == Pointer) as DetailBase;
                    if (detailBase != null)
                        this.Details[ldr].Remove(detailBase);
                }
                this.AddDetailRef(value);
            }
        }

        /// <summary>
        /// Liefert das Detail anhand seiner ID
        /// </summary>
        /// <param name="DetailID">Detail-ID</param>
        /// <returns>Meist DetailBase</returns>
        public DetailBase this[decimal DetailID]
        {
            get {
                // Keys and entries are cast during iteration, so every loader must be a BaseLoader
                // and every entry a DetailBase, or the loop throws.
                foreach (BaseLoader baseLoader in this.Details.Keys)
                {
                    foreach (DetailBase Detail in this.Details[baseLoader])
                        if (Detail.ID == DetailID)
                            return Detail;
                }
                return null;
            }
        }

        /// <summary>
        /// Verknüpft dieses Dokumnet mit einem Objekt.
        /// </summary>
        /// <param name="dets">Details, die dem Dokument zugeordnet wurden.</param>
        public void AddDetailRef(params DetailBase[] dets)
        {
            foreach (DetailBase det in dets)
            {
                foreach (DetailsLoader detailsLoader in this.Details.Keys)
                {
                    // A detail is added to every handling loader, not just the first, so several
                    // matching loaders each receive it.
                    if (detailsLoader.Handles(det))
                    {
                        if (this.Details[detailsLoader] == null)
                            this.Details[detailsLoader] = new List<IDetail>();
                        this.Details[detailsLoader].Add(det);

                        // Empty description and name are filled from the document so the relation
                        // carries the document's comment and name.
                        if (string.IsNullOrEmpty(det.Beschreibung))
                            det.Beschreibung = this.Comment;
                        if (string.IsNullOrEmpty(det.Bezeichnung))
                            det.Bezeichnung = this.Documentname;
                    }
                }
            }
        }

        /// <summary>
        /// Setzt die Detailliste zurück.
        /// </summary>
        public void ClearDetails()
        {
            // The loaders stay registered; only their lists are emptied.
            foreach (List<IDetail> list in this.Details.Values)
                list.Clear();
        }

        /// <summary>
        /// Löscht dieses Dokument
        /// </summary>
        public void Delete() => Documents.DeleteDocument(this);

        /// <summary>
        /// Löscht ein Detail aus der Liste
        /// </summary>
        /// <param name="Pointer">Pointer des Details</param>
        /// <param name="Relation">Relation des Details</param>
        public void DeleteDetail(decimal Pointer, string Relation)
        {
            DetailBase foundDetail = null;
            DetailsLoader foundDetailLoader = null;

            foreach (DetailsLoader detailsLoader in this.Details.Keys)
            {
                if (detailsLoader.Handles(Relation))
                {
                    foreach (DetailBase Detail in this.Details[detailsLoader])
                    {
                        if (Detail.Pointer.Equals(Pointer))
                        {
                            foundDetail = Detail;
                            foundDetailLoader = detailsLoader;
                            break;
                        }
                    }
                }
                // Stops after the first match, so only one detail with this pointer is removed
                // even if several loaders hold one.
                if (foundDetail != null)
                    break;
            }
            if (foundDetailLoader != null && foundDetail != null)
                this.Details[foundDetailLoader].Remove(foundDetail);
        }

        /// <summary>
        /// Kopiert ein Detail in einen anderen Loader.
        /// </summary>
        /// <param name="detail">Detail, das kopiert werden soll.</param>
        /// <param name="ziel">Ziel-Loader.</param>
        /// <param name="newPointer">Neuer Pointer für das Detail.</param>
        public DetailBase CopyDetail(DetailBase detail, DetailsLoader ziel, decimal newPointer)
        {
            // The clone is retargeted to the destination loader's relation type, table and pointer
            // before it is added, so Handles sees the new relation type.
            DetailBase newDetail = (DetailBase)detail.Clone();
            newDetail.RelationsArt = ziel.RelationsArt;
            newDetail.Tabelle = ziel.Tabelle;
            newDetail.Pointer = newPointer;
            AddDetailRef(newDetail);

            return newDetail;
        }
        #endregion

        /// <summary>
        /// Erstellt ein Dokument für ein Detail.
        /// </summary>
        /// <param name="det">Detail</param>
        /// <returns>Das Temporäre</returns>
        public static Document CreateDocument(DetailBase det)
        {
            // The document is loaded first only to get its ID; for menu entries it is rebuilt with
            // an ExtranetMenusLoader so those details are loaded too.
            Document doc = DetailBase.LoadDocument(det.ID);
            switch (det)
            {
                case ExtranetMenu:
                    doc = new Document(doc.DocumentID, new ExtranetMenusLoader());
                    break;
            }
            return doc;
        }
    }
}
