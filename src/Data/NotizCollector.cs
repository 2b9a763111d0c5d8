/*
 * Carries one tblNotizen record together with data for showing it: a display name, a headline, the
 * note reason, a note ID and an Abhaengigkeit marker. Every property passes straight to its
 * backing field with no checks, so NotizID and Datensatz are not kept in step by this class and
 * callers must set both.
 */
using DevExpress.Xpo;
using Itenso.TimePeriod;
using K3Daten;
using MailBee.Mime;
using System.Runtime.CompilerServices;
using static K3Daten.LocalizedEnumDescription;

namespace K3Daten.Data
{
    public class NotizCollector
    {
        private string _DisplayName;

        public string DisplayName
        {
            get { return _DisplayName; }
            set { _DisplayName = value; }
        }

        private Abhaengigkeit _AbhaengigkeitMarker;

        public Abhaengigkeit AbhaengigkeitMarker
        {
            get { return _AbhaengigkeitMarker; }
            set { _AbhaengigkeitMarker = value; }
        }


        private string _Headline;

        public string Headline
        {
            get { return _Headline; }
            set { _Headline = value; }
        }

        private tblNotizen _Datensatz;

        public tblNotizen Datensatz
        {
            get { return _Datensatz; }
            set { _Datensatz = value; }
        }

        private tblNotizen.notizGrund _NotizGrund;

        public tblNotizen.notizGrund NotizGrund
        {
            get { return _NotizGrund; }
            set { _NotizGrund = value; }
        }


        private int _NotizID;

        public int NotizID
        {
            get { return _NotizID; }
            set { _NotizID = value; }
        }


        /// <summary>
        /// Each member's LocalizedEnumDescription key equals its own name. Because selbst is the
        /// first member, it is the value an unset AbhaengigkeitMarker holds.
        /// </summary>
        public enum Abhaengigkeit
        {
            [LocalizedEnumDescription("selbst")]
            selbst,
            [LocalizedEnumDescription("Child")]
            Child,
            [LocalizedEnumDescription("Parent")]
            Parent
        }
    }
}
