using System;
using System.Collections.Generic;
using System.Linq;

namespace K3Daten
{
    /// <summary>
    /// Values shared by the lists of the program: the per-location settings of the course
    /// templates and the rows of the attendance list.
    /// </summary>
    public class globaleWerteZentral
    {
        private static globaleWerteZentral _instance;

        public static globaleWerteZentral Instance()
        {
            if (_instance == null)
            {
                _instance = new globaleWerteZentral();
            }
            return _instance;
        }

        /// <summary>
        /// The participant limits per location stored in tblKursPool.AbweichendeMaxTeilnehmer.
        /// </summary>
        public abweichendeTeilnehmerAnzahlJeLocation AbweichendeMaxTNLocations(string abweichendeMaxTeilnehmer)
        {
            return XmlText<abweichendeTeilnehmerAnzahlJeLocation>.Read(abweichendeMaxTeilnehmer);
        }

        /// <summary>
        /// The fees per location stored in tblKursPool.AbweichendeHonorareJeLocation.
        /// </summary>
        public abweichendeAbrechnungJeLocation AbweichenderBetragJeLocation(string abweichendeHonorareJeLocation)
        {
            return XmlText<abweichendeAbrechnungJeLocation>.Read(abweichendeHonorareJeLocation);
        }

        /// <summary>
        /// Fills a row of the attendance list from a booking on a course date. Participant,
        /// course and tariff come from the given lists where they hold them; the participant limit
        /// is the one of the room's location when the course template sets one there.
        /// </summary>
        public static void copyAnwesenheitsTermineWrapper(anwesenheitsWrapper aw, tblNMKurseTeilnehmer eintrag, Dictionary<int, tblTeilnehmer> teilnehmer, Dictionary<Guid, tblKursTimelineMainEntry> kurse, Dictionary<int, tblTarifeTeilnehmer> tarife, int modus, tnListAbweichendeLocaitons abweichend)
        {
            tblKursTimeline termin = eintrag.RefIDtblKursTimeline;
            aw.Datensatz = eintrag;
            aw.Anwesend = eintrag.Anwesend;
            aw.AbwesenheitsGrund = eintrag.AbwesenheitsGrund;

            if (eintrag.RefIDtblTeilnehmer != null)
            {
                tblTeilnehmer teil;
                if (!teilnehmer.TryGetValue(eintrag.RefIDtblTeilnehmer.TNID, out teil))
                    teil = eintrag.RefIDtblTeilnehmer;
                aw.TNID = teil.TNID;
                aw.DisplayName = teil.DisplayName;
            }

            tblKursTimelineMainEntry kurs;
            if (kurse.TryGetValue(eintrag.GuidIDKurs, out kurs))
            {
                aw.Kursname = kurs.DisplayedKursName;
                aw.Kursnummer = kurs.Kursnummer;
            }

            tblTarifeTeilnehmer tarif;
            if (eintrag.VerrechnungsID != null && tarife.TryGetValue(eintrag.VerrechnungsID.AutoIDNMTeilnehmerTarife, out tarif))
                aw.Tarif = tarif.DisplayedKursName;

            if (termin == null) return;
            aw.StartTime = termin.StartTime;
            aw.MaxTeilnehmer = termin.maxParticipantsForThisCourse;
            if (termin.KursIDReftblKursPool == null || termin.KursRaumID == null) return;
            TeilnehmerAnzahlJeLocation limit = abweichend.poTNJeLocaitonList
                .Where(x => x.poID == termin.KursIDReftblKursPool.IDKursPool && x.classData != null)
                .SelectMany(x => x.classData.ClientConfiguration)
                .FirstOrDefault(x => x.locID == termin.KursRaumID.IDtblStandortDetails);
            if (limit != null)
                aw.MaxTeilnehmer = limit.anzahlTeilnehmer;
        }
    }
}
