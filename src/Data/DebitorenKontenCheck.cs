using System.Linq;
using DevExpress.Xpo;
using KursOrganizer;

namespace K3Daten.Data
{
    /// <summary>
    /// Keeps a debtor account for every paying participant.
    /// </summary>
    public static class DebitorenKontenCheck
    {
        /// <summary>
        /// Creates the participant's debtor account (tblDebitorenKreditorenManagement) when it is
        /// missing and gives it a debtor number when it has none: the master data number
        /// (ZusatzID) or the TNID, by the customer-number rule of the settings.
        /// </summary>
        public static void checkDebitorenKontoAndCreateBasedOnRules(tblTeilnehmer teilnehmer)
        {
            if (teilnehmer == null) return;
            Session session = teilnehmer.Session;
            tblDebitorenKreditorenManagement konto = new XPQuery<tblDebitorenKreditorenManagement>(session)
                .Where(c => c.RefTotblTeilnehmerDeKr == teilnehmer)
                .FirstOrDefault();
            if (konto != null && !string.IsNullOrEmpty(konto.Debitorennummer1)) return;

            if (konto == null)
            {
                konto = new tblDebitorenKreditorenManagement(session);
                konto.RefTotblTeilnehmerDeKr = teilnehmer;
            }
            bool nachZusatzID = CProperties.Instance.SetzenDerKundennummer == CProperties.Kundennummersetzen._ZusatzID;
            konto.Debitorennummer1 = nachZusatzID && !string.IsNullOrEmpty(teilnehmer.ZusatzID) ? teilnehmer.ZusatzID : teilnehmer.TNID.ToString();
            konto.Save();
        }
    }
}
