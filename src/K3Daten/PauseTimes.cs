using System;
using System.ComponentModel;

namespace K3Daten
{
    /// <summary>
    /// A pause of a contract, from PauseStart to PauseEnd.
    /// </summary>
    public class PauseTimes
    {
        public DateTime PauseStart { get; set; }
        public DateTime PauseEnd { get; set; }
    }

    /// <summary>
    /// The pauses of a contract (tblTarifeTeilnehmer.PauseTimeStorage).
    /// </summary>
    public class PauseTimesList
    {
        public BindingList<PauseTimes> Data { get; set; } = new BindingList<PauseTimes>();
    }
}
