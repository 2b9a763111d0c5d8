/*
 * Disposes each loaded collection, empties the three lookup lists, and clears the singleton only
 * while this object is still the current one.
 */
using System;
using DevExpress.Xpo;

namespace K3Daten.Data
{
    public partial class centralTempDataStore : IDisposable
    {
        /// <summary>
        /// Releases the loaded collections and lists; the next Instance() builds a new store.
        /// </summary>
        public void Dispose()
        {
            foreach (IDisposable collection in new IDisposable[] { courses, coursesInHouse, coursesWithPlanned, allCourses, _xpKursTermineIntern, internXP, xpKursKoordinatoren, xpTeilnehmerIntern, xpTeilnehmerFilter, _internXPKalender, xpKursTermineLeiterIntern, xpAnwesenheiten, dataTarife })
            {
                collection?.Dispose();
            }
            AuslastungsList?.Clear();
            CourseleaderNamesByCourseGuid?.Clear();
            CoCourseleaderNamesByCourseGuid?.Clear();
            // A store disposed after a newer one replaced it leaves the newer instance in place.
            if (_instance == this)
            {
                _instance = null;
            }
        }
    }
}
