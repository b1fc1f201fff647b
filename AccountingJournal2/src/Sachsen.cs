/*
 * Fills the six groups for Sachsen, splitting the 5 range by its second digit.
 */
namespace AccountingJournal2.Doppik.Zuordnungen
{
    public class Sachsen : BundeslandPositionZuordnung
    {
        public Sachsen()
        {
            Aktiva = new PositionKontoZuordnung("Aktiva", new string[] { "0", "1" });
            Passiva = new PositionKontoZuordnung("Passiva", new string[] { "2" });
            // 5000 gives Ertrag and 5100 Aufwand, while 5200 and any account starting with 8 or 9
            // match nothing and get the default.
            Ertrag = new PositionKontoZuordnung("Ertrag", new string[] { "3", "50" });
            Aufwand = new PositionKontoZuordnung("Aufwand", new string[] { "4", "51" });
            Einzahlung = new PositionKontoZuordnung("Einzahlung", new string[] { "6" });
            Auszahlung = new PositionKontoZuordnung("Auszahlung", new string[] { "7" });
        }
    }
}
