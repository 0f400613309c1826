using System;

namespace Alnolin.DMS.Core
{
    /// <summary>
    /// Each member is a distinct power of two, so kinds combine with | and are tested with HasFlag
    /// or &amp;. There is no zero member, so a value of 0 means no kind. The largest, 134217728, is
    /// bit 27, leaving bits 28 to 30 of the int free for new kinds.
    /// </summary>
    [Flags]
    public enum Dokumenttyp
    {
        Personalausweis                   = 1,
        Datenschutzerklaerung             = 2,
        Maklervollmacht                   = 4,
        QuittierteErstinformation         = 8,
        Renteninfo                        = 16,
        Analyseunterlagen                 = 32,
        Eheurkunde                        = 64,
        Ehevertrag                        = 128,
        Fuehrerschein                     = 256,
        Maklervertrag                     = 512,
        Umschluesselungsvollmacht         = 1024,
        KuendigungsUndAenderungsvollmacht = 2048,
        Auskunftsvollmacht                = 4096,
        Abschlussvollmacht                = 8192,
        Abtretungserklaerung              = 16384,
        Betreuungsvereinbarung            = 32768,
        Willkommensschreiben              = 65536,
        Geburtsurkunde                    = 131072,
        RahmenverFinanzanlagenvermittlung = 262144,
        VORSORGEVOLLMACHT                 = 524288,
        PATIENTENVERFUEGUNG               = 1048576,
        SATZUNG                           = 2097152,
        HANDELSREGISTER                   = 4194304,
        ORGANIGRAMM                       = 8388608,
        REGULIERUNGSBOGEN                 = 16777216,
        VERSORGUNGSORDNUNG                = 33554432,
        /// <summary>
        /// New members must take the next unused power of two, 268435456; a value shared with an
        /// existing member would make the two kinds indistinguishable.
        /// </summary>
        SPEZIALANALYSE                    = 67108864,
        /// <summary>
        /// Der Standardtyp einer Relation, <see cref="BaseDetail.Typ"/>.
        /// </summary>
        Uninteressant                     = 134217728

    }

}
