using System;
using System.Collections.Generic;
using System.Linq;

namespace K3Daten
{
    /// <summary>
    /// The course unit account of a participant: credits from tariffs and units from attended
    /// course dates.
    /// </summary>
    public class CourseUnitCounter
    {
        public List<CourseUnitCounterItems> data { get; set; } = new List<CourseUnitCounterItems>();

        /// <summary>
        /// The units of the given year that are still free: the credits granted by tariffs minus
        /// the units of the course dates counted against them.
        /// </summary>
        public decimal RestValueVerrechnungThisYearWithYear(int year)
        {
            return data.Where(x => x.firstCourseDate.Year == year)
                .Sum(x => x.Selector == CourseUnitCounterItems.AddOrSubtractChooser.gutschrift ? x.UsedCourseUnitsForDiscount : -x.courseUnits);
        }
    }

    public class CourseUnitCounterItems
    {
        public enum AddOrSubtractChooser
        {
            Add,
            gutschrift
        }

        public enum creationSource
        {
            Calculated,
            tarif
        }

        public AddOrSubtractChooser Selector { get; set; }
        public creationSource CreationSource { get; set; }
        public decimal courseUnits { get; set; }
        public decimal originalVAlue { get; set; }
        public decimal UsedCourseUnitsForDiscount { get; set; }
        public decimal percentageOfAttendance { get; set; }
        public bool IsForSummarizing { get; set; }
        public DateTime firstCourseDate { get; set; }
        public string GuidIDFromCourse { get; set; }
        public string RepGuidNMKurseTeilnehmer { get; set; }
        public string uniqueCourseItemtifier { get; set; }
        public string AdditionalDescription { get; set; }
        public string AdditionalNote { get; set; }
        public string createdBy { get; set; }
        public DateTime createdOn { get; set; }
        public string LastModifiedBy { get; set; }
        public DateTime LastModifiedOn { get; set; }
    }
}
