using System.ComponentModel;

namespace K3Daten
{
    /// <summary>
    /// The participants' course dates that a course-leader date was billed with (kept as XML in
    /// tblNMKurseTeilnehmer.termineTrainerAbrechnung).
    /// </summary>
    public class CAbrechnungsdatenJeTermin
    {
        public BindingList<sonderTermineAbrechnung> Data { get; set; } = new BindingList<sonderTermineAbrechnung>();
    }
}
