/*
 * Fills the six groups for MecklenburgVorpommern. The 2 range is split by its second digit instead
 * of going wholly to one group.
 */
namespace AccountingJournal2.Doppik.Zuordnungen
{
    public class MecklenburgVorpommern : BundeslandPositionZuordnung
    {
        public MecklenburgVorpommern()
        {
            // Aktiva takes 21 while Passiva lists 20 and 22 to 29 singly. So 2100 is Aktiva, 2000
            // and 2900 are Passiva, and 3100 is Passiva too.
            Aktiva = new PositionKontoZuordnung("Aktiva", new string[] { "0", "1", "21" });
            Passiva = new PositionKontoZuordnung("Passiva", new string[] { "20", "22", "23", "24", "25", "26", "27", "28", "29", "3" });
            Ertrag = new PositionKontoZuordnung("Ertrag", new string[] { "4" });
            Aufwand = new PositionKontoZuordnung("Aufwand", new string[] { "5" });
            Einzahlung = new PositionKontoZuordnung("Einzahlung", new string[] { "6" });
            Auszahlung = new PositionKontoZuordnung("Auszahlung", new string[] { "7" });
        }
    }
}
