using System;
using System.Collections.Generic;

namespace K3Daten
{
    /// <summary>
    /// One step in the history of a contract: created, prolonged, quit or resumed.
    /// </summary>
    public class Contracthistory
    {
        public DateTime TimeStamp { get; set; }
        public DateTime vertragStart { get; set; }
        public DateTime vertragEnde { get; set; }
        public bool isKuendigung { get; set; }
        public string angelegtDurch { get; set; }
        public string verlaengertDurch { get; set; }
        public string letzteKuendigungDurch { get; set; }
        public string letzteWiederaufnahmeDurch { get; set; }
    }

    /// <summary>
    /// The history of a contract (tblTarifeTeilnehmer.ContractHistory).
    /// </summary>
    public class ContracthistoryList
    {
        public List<Contracthistory> Data { get; set; } = new List<Contracthistory>();
    }
}
