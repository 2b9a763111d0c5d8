using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace K3Daten
{
    /// <summary>
    /// Weekdays on which the dates of a course take place.
    /// </summary>
    public static class WeekDayHelpers
    {
        /// <summary>
        /// The distinct weekdays of the course's dates, Monday first.
        /// </summary>
        public static List<DayOfWeek> getWochentageKursserie(tblKursTimelineMainEntry kurs)
        {
            return kurs.KursTimeLine.Select(x => x.StartTime.DayOfWeek).Distinct().OrderBy(d => ((int)d + 6) % 7).ToList();
        }

        /// <summary>
        /// The weekday names in the current culture, e.g. "Montag, Mittwoch".
        /// </summary>
        public static string wochentageEinerTerminserie(List<DayOfWeek> wochentage)
        {
            return string.Join(", ", wochentage.Select(d => CultureInfo.CurrentCulture.DateTimeFormat.GetDayName(d)));
        }
    }
}
