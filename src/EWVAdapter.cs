/*
 * Holds connection and device settings (address, port, printer type, product, time window, cash
 * desk and IDs) in one object that callers reach through the static Instance method. Every
 * property reads and writes its backing field directly with no checks. A value set by one caller
 * is therefore seen by every other caller of Instance, and fields never set keep their defaults.
 */
using System;
using K3Daten.Localization;

namespace K3Daten
{

    public class EWVAdapter : IDisposable
    {
        /// <summary>
        /// Device kind stored in PrinterSystem. The numbers 0 to 2 are assigned explicitly, so
        /// reordering the members does not change stored values, and each member carries a
        /// localized display text.
        /// </summary>
        public enum DeviceType
        {
            [LocalizedEnumDescription("Ticket Printer")]
            TicketPrinter = 0,
            [LocalizedEnumDescription("RFID Reader")]
            RFIDReader = 1,
            [LocalizedEnumDescription("No Printer")]
            NoPrinter = 2
        }

        private int _SleepTimeIntervall;
        private int _PrinterPort = 0;
        /// <summary>
        /// Both DateTime fields stay at DateTime.MinValue until they are set, because no
        /// constructor assigns them.
        /// </summary>
        private DateTime _SpaetesteEndZeit;
        private DateTime _FruehesteAnfangszeit;
        private string _Standort;
        private int _Nachlauf = 0;
        /// <summary>
        /// Vorlauf and Nachlauf start at 0 and accept any int, negative values included, because
        /// their setters store the value unchanged.
        /// </summary>
        private int _Vorlauf = 0;
        private string _Produktname;
        private bool _NutzeSchnittstelle = false;
        private bool _NutzeEineTicket = false;
        private bool _ClientAdapterIsSet = false;
        /// <summary>
        /// Starts as TicketPrinter, the member with value 0, so an adapter that is never configured
        /// reports a ticket printer.
        /// </summary>
        private DeviceType _PrinterSystem = DeviceType.TicketPrinter;
        private string _SystemID;
        private string _SourceID;
        private int _CashDeskNo;

        /// <summary>
        /// Shared object handed out by Instance; it is created on the first call and then reused
        /// for the rest of the process.
        /// </summary>
        private static EWVAdapter _instance;

        string _ipAdresse;
        int _port;
        private int _ProductNumber;

        



        public void Dispose()
        {
        }

        // Methode, die es gestattet, den Singleton anzuzeigen bzw. ihn erst zu kreieren, wenn er gebraucht wird
        public static EWVAdapter Instance()
        {
            // The class declares no constructor, so its implicit public one still lets code build
            // separate adapters with their own settings; only objects obtained through this method
            // share state.
            if (_instance == null)
            {
                _instance = new EWVAdapter();
            }
            return _instance;
        }

        public int SleepTimeIntervall
        {
            get { return _SleepTimeIntervall; }
            set { _SleepTimeIntervall = value; }
        }

        public bool clientAdapterIsSet
        {
            get { return _ClientAdapterIsSet; }
            set { _ClientAdapterIsSet = value; }
        }

        public void createAdapter()
        {
        }

        public void createAdapter(bool noPrinterAvailable)
        {

        }

        public int CashDeskNo
        {
            get { return _CashDeskNo; }
            set { _CashDeskNo = value; }
        }

        public string sourceID
        {
            get { return _SourceID; }
            set { _SourceID = value; }
        }

        public string SystemID
        {
            get { return _SystemID; }
            set { _SystemID = value; }
        }


        public DeviceType PrinterSystem
        {
            get { return _PrinterSystem; }
            set
            {
                _PrinterSystem = value;

            }
        }

        public int PrinterPort
        {
            get { return _PrinterPort; }
            set
            {
                _PrinterPort = value;
            }
        }



        public bool nutzeEineTicket
        {
            get { return _NutzeEineTicket; }
            set { _NutzeEineTicket = value; }
        }

        public string IPAdresse
        {
            get { return _ipAdresse; }
            set { _ipAdresse = value; }
        }

        public int Port
        {
            get { return _port; }
            set { _port = value; }
        }

        public int ProductNumber
        {
            get { return _ProductNumber; }
            set { _ProductNumber = value; }
        }


        public bool nutzeSchnittstelle
        {
            get { return _NutzeSchnittstelle; }
            set { _NutzeSchnittstelle = value; }
        }

        public string Produktname
        {
            get { return _Produktname; }
            set { _Produktname = value; }
        }

        public int Vorlauf
        {
            get { return _Vorlauf; }
            set { _Vorlauf = value; }
        }


        public int Nachlauf
        {
            get { return _Nachlauf; }
            set { _Nachlauf = value; }
        }

        public string Standort
        {
            get { return _Standort; }
            set { _Standort = value; }
        }
        public DateTime FruehesteAnfangszeit
        {
            get { return _FruehesteAnfangszeit; }
            set { _FruehesteAnfangszeit = value; }
        }

        public DateTime SpaetesteEndZeit
        {
            get { return _SpaetesteEndZeit; }
            set { _SpaetesteEndZeit = value; }
        }

    }
}
