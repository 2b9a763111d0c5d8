using System.ComponentModel;

namespace K3Daten
{
    /// <summary>
    /// Course dates billed to a course leader afterwards or regularly (kept as XML in
    /// tblCashTermine.RestTermineKundenabrechnung).
    /// </summary>
    public class CNachberechnungsDaten
    {
        public BindingList<sonderTermineAbrechnung> Data { get; set; } = new BindingList<sonderTermineAbrechnung>();
    }
}
