/*
 * Pairs a group name with account-number prefixes and answers whether an account falls into that
 * group.
 */
using System;
using System.Linq;

namespace AccountingJournal2.Doppik.Zuordnungen
{
    public class PositionKontoZuordnung
    {
        public string Bezeichnung;
        public string[] Konten;

        public PositionKontoZuordnung(string psKontenGruppenBezeichnung, params string[] psKontengruppe)
        {
            Bezeichnung = psKontenGruppenBezeichnung;
            Konten = psKontengruppe;
        }

        /// <summary>
        /// Returns true when any prefix starts the account, so 5320 matches 532. A null account or
        /// an empty prefix list gives false.
        /// </summary>
        public bool Contains(string psKonto)
        {
            return psKonto != null && Konten.Any(k => psKonto.StartsWith(k));
        }
    }
}
