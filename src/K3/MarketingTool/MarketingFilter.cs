using System.Collections.Generic;
using System.Linq;

namespace K3.MarketingTool
{
    /// <summary>
    /// The contents of a marketing filter.
    /// </summary>
    public class MarketingFilter
    {
        public CourseFilterContents CourseFilterContents { get; set; } = new CourseFilterContents();
    }

    /// <summary>
    /// What a filter admits: courses (by repGuid, course group, category or location), products
    /// (by ID, group or category) and tariffs (by repGuid), or all of a kind.
    /// </summary>
    public class CourseFilterContents
    {
        public bool UseAllCoursesGenerically { get; set; }
        public bool UseCourseAssignment { get; set; }
        public List<string> CourseAssignments { get; set; } = new List<string>();
        public List<string> CourseGroupAssignment { get; set; } = new List<string>();
        public List<string> CourseCategoryAssignment { get; set; } = new List<string>();
        public List<string> CourseLocationsAssignment { get; set; } = new List<string>();
        public bool UseAllProductsGenerically { get; set; }
        public List<string> ProductAssignment { get; set; } = new List<string>();
        public bool UseAllTarifGenerically { get; set; }
        public List<string> TarifAssignment { get; set; } = new List<string>();

        public bool HasCourseFilterCriteria => UseAllCoursesGenerically || (UseCourseAssignment && CourseAssignments.Any())
            || CourseGroupAssignment.Any() || CourseCategoryAssignment.Any() || CourseLocationsAssignment.Any();

        public bool HasAnyFilterCriteria => HasCourseFilterCriteria || UseAllProductsGenerically || ProductAssignment.Any()
            || UseAllTarifGenerically || TarifAssignment.Any();
    }
}
