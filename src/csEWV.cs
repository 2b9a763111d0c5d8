/*
 * Static entry points for booking a contract, processing lists of course participants and changing
 * bookings; all input comes in through parameters. The four-parameter addBuchung forwards to the
 * five-parameter overload with askForPrint set to true.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.Xpo;
using DevExpress.XtraSplashScreen;


namespace K3Daten
{
    public class csEWV
    {
        public static void addBuchung(tblTarifeTeilnehmer zuBuchenderVertrag, bool printTickets, List<tblNMKurseTeilnehmer> optionaleTerminliste, IWin32Window window)
        {
             addBuchung(zuBuchenderVertrag, true, optionaleTerminliste, true, window);
        }


        public static void addBuchung(tblTarifeTeilnehmer zuBuchenderVertrag, bool printTickets,List<tblNMKurseTeilnehmer> optionaleTerminliste, bool askForPrint, IWin32Window window)
        {
            string strResult = string.Empty;
        }

        /// <summary>
        /// A call with only two arguments binds to the overload below, because C# prefers an
        /// overload that needs no default arguments; this one is reached only when uow is passed.
        /// </summary>
        public static void processUsage(IEnumerable<tblNMKurseTeilnehmer> processList, SplashScreenManager mang, UnitOfWork uow = null)
        {
        }

        public static void processUsage(IEnumerable<tblNMKurseTeilnehmer> processList, SplashScreenManager mang)
        {
        }

        public static void changeBuchung(List<tblNMKurseTeilnehmer> changeListEWV, bool v)
        {
        }

    }
}
