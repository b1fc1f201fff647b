/*
 * Holds one booking row as 23 loosely typed values plus a list of extra values, and describes the
 * matching DataTable layout. GetTableSchema lists its 23 columns in the same order as the fields.
 * ToArray emits the fields in that order, then the extra values, so a filled record's array lines
 * up position by position with the schema.
 */
using AccountingJournal2.Doppik.Zuordnungen;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace AccountingJournal2.Doppik.hfpBuchungsformat
{
    public class Record
    {
        /// <summary>
        /// Every value is typed as object and starts null. What is stored must convert to the
        /// column at the same position in GetTableSchema: decimal for Wert, DateTime for the two
        /// dates, and bool for the three flags.
        /// </summary>
        public object f01_Haushaltsjahr;
        public object f02_GKZ;
        public object f03_Konto;
        public object f04_Wert;
        public object f05_Buchungstext;
        public object f06_SH;
        public object f07_Gegenkonto;
        public object f08_Kontenklasse;
        public object f09_Kontengruppe;
        public object f10_Hauptkonto;
        public object f11_Kontentyp;
        public object f12_Quelle;
        public object f13_Buchungsdatum;
        public object f14_Faelligkeit;
        public object f15_Beleginformation;
        public object f16_Storno;
        public object f17_Vortrag;
        public object f18_Abschlussbuchung;
        public object f19_Produkt;
        public object f20_Produktbezeichnung;
        public object f21_Produktbereich;
        public object f22_Anwender;
        public object f23_FremdID;
        /// <summary>
        /// ToArray appends these after the 23 fixed values. The schema has no columns for them, so
        /// a table receiving such arrays needs one extra column per entry.
        /// </summary>
        public List<object> ExtraValues;
        public BundeslandPositionZuordnung AktuellesBundesland;

        /// <summary>
        /// Stores the mapping and an empty extra list, leaving all 23 fields null.
        /// </summary>
        public Record(BundeslandPositionZuordnung poBundesland)
        {
            AktuellesBundesland = poBundesland;
            ExtraValues = new List<object>();
        }

        /// <summary>
        /// Each call builds a new, empty table, so columns added for extra values stay local to
        /// that table.
        /// </summary>
        public static DataTable GetTableSchema()
        {
            return new DataTable("hfpBuchuchsforamat")
            {
                Columns =
                {
                    new DataColumn("Haushaltsjahr", typeof(string)),
                    new DataColumn("GKZ", typeof(string)),
                    new DataColumn("Konto", typeof(string)),
                    new DataColumn("Wert", typeof(decimal)),
                    new DataColumn("Buchungstext", typeof(string)),
                    new DataColumn("SH", typeof(string)),
                    new DataColumn("Gegenkonto", typeof(string)),
                    new DataColumn("Kontenklasse", typeof(string)),
                    new DataColumn("Kontengruppe", typeof(string)),
                    new DataColumn("Hauptkonto", typeof(string)),
                    new DataColumn("Kontentyp", typeof(string)),
                    new DataColumn("Quelle", typeof(string)),
                    new DataColumn("Buchungsdatum", typeof(System.DateTime)),
                    new DataColumn("Fälligkeit", typeof(System.DateTime)),
                    new DataColumn("Beleginformation", typeof(string)),
                    new DataColumn("Storno", typeof(bool)),
                    new DataColumn("Vortrag", typeof(bool)),
                    new DataColumn("Abschlussbuchung", typeof(bool)),
                    new DataColumn("Produkt", typeof(string)),
                    new DataColumn("Produktbezeichnung", typeof(string)),
                    new DataColumn("Produktbereich", typeof(string)),
                    new DataColumn("Anwender", typeof(string)),
                    new DataColumn("FremdID", typeof(string))
                }
            };
        }

        /// <summary>
        /// Two extra values give 25 entries: fields at indexes 0 to 22, extras at 23 and 24.
        /// </summary>
        public object[] ToArray()
        {
            return new object[]
            {
                f01_Haushaltsjahr, f02_GKZ, f03_Konto, f04_Wert, f05_Buchungstext, f06_SH, f07_Gegenkonto,
                f08_Kontenklasse, f09_Kontengruppe, f10_Hauptkonto, f11_Kontentyp, f12_Quelle, f13_Buchungsdatum,
                f14_Faelligkeit, f15_Beleginformation, f16_Storno, f17_Vortrag, f18_Abschlussbuchung, f19_Produkt,
                f20_Produktbezeichnung, f21_Produktbereich, f22_Anwender, f23_FremdID
            }.Concat(ExtraValues).ToArray();
        }
    }
}
