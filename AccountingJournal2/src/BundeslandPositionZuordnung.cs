/*
 * Base for the per-state mappings. Each subclass constructor fills the six groups, and Kontentyp
 * then names the group whose prefix starts an account number. All six must be set before Kontentyp
 * runs.
 */
namespace AccountingJournal2.Doppik.Zuordnungen
{
    public abstract class BundeslandPositionZuordnung
    {
        public PositionKontoZuordnung Aktiva;
        public PositionKontoZuordnung Passiva;
        public PositionKontoZuordnung Ertrag;
        public PositionKontoZuordnung Aufwand;
        public PositionKontoZuordnung Einzahlung;
        public PositionKontoZuordnung Auszahlung;

        /// <summary>
        /// Checks the groups in a fixed order and returns the first match's name. A null or
        /// non-string account, such as a boxed number, returns psDefault unchanged.
        /// </summary>
        public string Kontentyp(object psKonto, string psDefault)
        {
            if (psKonto is not string kontoString) return psDefault;

            if (Aktiva.Contains(kontoString)) return Aktiva.Bezeichnung;
            if (Passiva.Contains(kontoString)) return Passiva.Bezeichnung;
            if (Ertrag.Contains(kontoString)) return Ertrag.Bezeichnung;
            if (Aufwand.Contains(kontoString)) return Aufwand.Bezeichnung;
            if (Einzahlung.Contains(kontoString)) return Einzahlung.Bezeichnung;
            if (Auszahlung.Contains(kontoString)) return Auszahlung.Bezeichnung;

            return psDefault;
        }
    }
}
