/*
 * Gives NordrheinWestfalen single-digit prefixes, two for Aktiva and Passiva, so only the first
 * digit counts. For example, 2500 is Passiva, 6000 Einzahlung, and an account starting with 8
 * receives the caller's default.
 */
namespace AccountingJournal2.Doppik.Zuordnungen
{
    public class NordrheinWestfalen : BundeslandPositionZuordnung
    {
        public NordrheinWestfalen()
        {
            Aktiva = new PositionKontoZuordnung("Aktiva", new string[] { "0", "1" });
            Passiva = new PositionKontoZuordnung("Passiva", new string[] { "2", "3" });
            Ertrag = new PositionKontoZuordnung("Ertrag", new string[] { "4" });
            Aufwand = new PositionKontoZuordnung("Aufwand", new string[] { "5" });
            Einzahlung = new PositionKontoZuordnung("Einzahlung", new string[] { "6" });
            Auszahlung = new PositionKontoZuordnung("Auszahlung", new string[] { "7" });
        }
    }
}
