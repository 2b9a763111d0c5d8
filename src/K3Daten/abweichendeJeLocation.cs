using System.Collections.Generic;

namespace K3Daten
{
    /// <summary>
    /// Fees of a course template that differ per location (tblKursPool.AbweichendeHonorareJeLocation).
    /// </summary>
    public class abweichendeAbrechnungJeLocation
    {
        public List<AbrechnungsbetragJeLocation> ClientConfiguration { get; set; } = new List<AbrechnungsbetragJeLocation>();
    }

    /// <summary>
    /// Participant limits of a course template that differ per location (tblKursPool.AbweichendeMaxTeilnehmer).
    /// </summary>
    public class abweichendeTeilnehmerAnzahlJeLocation
    {
        public List<TeilnehmerAnzahlJeLocation> ClientConfiguration { get; set; } = new List<TeilnehmerAnzahlJeLocation>();
    }
}
