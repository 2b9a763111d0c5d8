using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Xpo;

namespace K3Daten.Data
{
    /// <summary>
    /// The cash entries in memory: xpCashTermine on the program's session and a wrapper for each
    /// in cashWrapperList, from which the invoice totals are summed. The loaders add what the
    /// database holds beyond that.
    /// </summary>
    public class CashLoaders
    {
        private static CashLoaders _instance;

        public static CashLoaders Instance()
        {
            if (_instance == null)
            {
                _instance = new CashLoaders();
            }
            return _instance;
        }

        private CashLoaders()
        {
            xpCashTermine = new XPCollection<tblCashTermine>(XpoDefault.Session);
            xpCashTermine.LoadingEnabled = false;
        }

        public XPCollection<tblCashTermine> xpCashTermine { get; }

        public List<cashTermineWrapper> cashWrapperList { get; } = new List<cashTermineWrapper>();

        /// <summary>
        /// The highest AutoIDCashTermin loaded from the database.
        /// </summary>
        public int anzCashTermine { get; private set; }

        /// <summary>
        /// Set once the contact details of the participants are loaded.
        /// </summary>
        public bool ContactDetailsLoaded { get; set; }

        /// <summary>
        /// Toggled after new cash entries are loaded, for the views that show them.
        /// </summary>
        public CheckBox reloadCashData { get; } = new CheckBox();

        public static void copyCashTerminToWrapper(cashTermineWrapper wrapper, tblCashTermine cashTermin)
        {
            wrapper.Datensatz = cashTermin;
            updateCashTerminToWrapper(wrapper, cashTermin);
        }

        public static void updateCashTerminToWrapper(cashTermineWrapper wrapper, tblCashTermine cashTermin)
        {
            wrapper.AutoIDCashTermin = cashTermin.AutoIDCashTermin;
            wrapper.AutoIDKursDates = cashTermin.AutoIDCashTermin;
            wrapper.CashBetrag = cashTermin.CashBetrag;
            wrapper.entwertet = cashTermin.entwertet;
            wrapper.IsGutschrift = cashTermin.IsGutschrift;
            wrapper.isProcessedCashTermine = cashTermin.isProcessedCashTermine;
            wrapper.GroupForSummaryInt = cashTermin.GroupForSummaryInt;
            wrapper.GroupForGutschrift = cashTermin.GroupForGutschrift;
            tblTarifeTeilnehmer tarif = cashTermin.ReferenzTeilnehmerTarif;
            wrapper.TNID = tarif?.RefToTeilnehmer?.TNID ?? cashTermin.Besteller?.TNID ?? 0;
            wrapper.GuidIDKurs = tarif?.GuidIDFromCourse?.GuidKursID.ToString();
        }

        /// <summary>
        /// Loads the cash entries whose key is above the highest one loaded so far; the first
        /// call loads all.
        /// </summary>
        public void loadAdditionalCashTermine()
        {
            int bisher = anzCashTermine;
            List<tblCashTermine> neue = new XPQuery<tblCashTermine>(xpCashTermine.Session)
                .Where(c => c.AutoIDCashTermin > bisher)
                .ToList();
            HashSet<int> geladen = new HashSet<int>(cashWrapperList.Select(w => w.AutoIDCashTermin));
            foreach (tblCashTermine cashTermin in neue.OrderBy(c => c.AutoIDCashTermin))
            {
                hinzufuegen(cashTermin, geladen);
                if (cashTermin.AutoIDCashTermin > anzCashTermine)
                    anzCashTermine = cashTermin.AutoIDCashTermin;
            }
        }

        /// <summary>
        /// Loads the cash entries of a participant's tariff that are not yet in geladen (loaded
        /// entries by AutoIDCashTermin), and adds them there.
        /// </summary>
        public void loadTarifAssociatedCashTermine(tblTarifeTeilnehmer tarif, Dictionary<int, cashTermineWrapper> geladen)
        {
            foreach (tblCashTermine cashTermin in tarif.gebuchteTarifeDesTeilnehmerCashTermine.ToList())
            {
                if (geladen.ContainsKey(cashTermin.AutoIDCashTermin))
                    continue;
                geladen.Add(cashTermin.AutoIDCashTermin, hinzufuegen(cashTermin, null));
            }
        }

        private cashTermineWrapper hinzufuegen(tblCashTermine cashTermin, HashSet<int> geladen)
        {
            if (geladen != null && !geladen.Add(cashTermin.AutoIDCashTermin))
                return cashWrapperList.First(w => w.AutoIDCashTermin == cashTermin.AutoIDCashTermin);
            if (cashTermin.Session == xpCashTermine.Session)
                xpCashTermine.Add(cashTermin);
            cashTermineWrapper wrapper = new cashTermineWrapper();
            copyCashTerminToWrapper(wrapper, cashTermin);
            cashWrapperList.Add(wrapper);
            return wrapper;
        }
    }
}
