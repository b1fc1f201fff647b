/*
 * Fills the six groups for Niedersachsen, mixing one- and two-digit prefixes in the 5 range.
 */
namespace AccountingJournal2.Doppik.Zuordnungen
{
    public class Niedersachsen : BundeslandPositionZuordnung
    {
        public Niedersachsen()
        {
            Aktiva = new PositionKontoZuordnung("Aktiva", new string[] { "0", "1" });
            Passiva = new PositionKontoZuordnung("Passiva", new string[] { "2" });
            // 5000 and 5300 give Ertrag. 5120 skips Ertrag and matches Aufwand through 51, while
            // 5200 matches nothing and gets the default.
            Ertrag = new PositionKontoZuordnung("Ertrag", new string[] { "3", "50", "53", "59" });
            Aufwand = new PositionKontoZuordnung("Aufwand", new string[] { "4", "51" });
            Einzahlung = new PositionKontoZuordnung("Einzahlung", new string[] { "6" });
            Auszahlung = new PositionKontoZuordnung("Auszahlung", new string[] { "7" });
        }
    }
}
