/*
 * Fills the six groups for Hessen, where leading digits 0 to 2 mean Aktiva and 6 to 7 mean
 * Aufwand.
 */
namespace AccountingJournal2.Doppik.Zuordnungen
{
    public class Hessen : BundeslandPositionZuordnung
    {
        public Hessen()
        {
            Aktiva = new PositionKontoZuordnung("Aktiva", new string[] { "0", "1", "2" });
            Passiva = new PositionKontoZuordnung("Passiva", new string[] { "3", "4" });
            Ertrag = new PositionKontoZuordnung("Ertrag", new string[] { "5" });
            Aufwand = new PositionKontoZuordnung("Aufwand", new string[] { "6", "7" });
            // The 8 range is split by its second digit. 8150 is Einzahlung and 8350 Auszahlung,
            // while 8000 or 8550 match nothing and get the default.
            Einzahlung = new PositionKontoZuordnung("Einzahlung", new string[] { "81", "82" });
            Auszahlung = new PositionKontoZuordnung("Auszahlung", new string[] { "83", "84" });
        }
    }
}
