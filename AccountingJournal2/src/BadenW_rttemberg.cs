/*
 * Fills the six groups for BadenWürttemberg with account-number prefixes that Kontentyp tests
 * against the start of an account string.
 */
namespace AccountingJournal2.Doppik.Zuordnungen
{
    public class BadenWürttemberg : BundeslandPositionZuordnung
    {
        public BadenWürttemberg()
        {
            Aktiva = new PositionKontoZuordnung("Aktiva", new string[] { "0", "1" });
            Passiva = new PositionKontoZuordnung("Passiva", new string[] { "2" });
            // The 53 range is split by its third digit. 5310 gives Ertrag and 5320 Aufwand, while
            // 5300 matches no prefix and falls back to the default.
            Ertrag = new PositionKontoZuordnung("Ertrag", new string[] { "3", "50", "531" });
            Aufwand = new PositionKontoZuordnung("Aufwand", new string[] { "4", "51", "532" });
            Einzahlung = new PositionKontoZuordnung("Einzahlung", new string[] { "6" });
            Auszahlung = new PositionKontoZuordnung("Auszahlung", new string[] { "7" });
        }
    }
}
