using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using K3.classes;
using K3.classes.agenda;
using K3.classes.agenda.externeTerminVerwaltung;
using K3.classes.gruppen;
using K3.classes.kursInProgress;
using K3.classes.Mitgliedschaft;
using K3.classes.Participants;
using K3.classes.reports;
using K3.I18N.lib;
using KursOrganizer;
using KursOrganizer.ExternalTerminPlannerModel;
using KursOrganizer.reports.K3xsd;
using Login;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnidecodeSharp;

namespace K3Daten
{
    public partial class HelperClassStreamHelper
    {
        /// <summary>
        /// Outcomes of a password strength check. PassedTest is the only value that means success;
        /// every other member names one rule that failed.
        /// </summary>
        public enum PwdReturnReason
        {
            NotEnoughLetters,
            NoUpperCase,
            NoLowerCase,
            NoSpecials,
            PassedTest,
            NoNumbers
        }


        /// <summary>
        /// Selects whether data is loaded for a course booking or a tariff booking.
        /// </summary>
        public enum ladenFuerBuchungsart
        {
            KursBuchung,
            TarifBuchung
        }

    }
}
