/*
 * Holds one row of a course leader search: an appointment, one leader, and flags telling whether
 * the leader can be booked or is already assigned, with the assignment's confirmation state. The
 * search fills each row with either IsBookable or AlreadyAssigned, and unset flags stay false.
 */
namespace K3Daten.AvailabilityHandling
{
    public class FindResults
    {
        private tblKursTimeline timelineData;

        private tblTeilnehmer _Courseleaders;

        public FindResults()
        {
        }

        #region Properties

        public tblKursTimeline TimelineData
        {
            get { return this.timelineData; }
            set { this.timelineData = value; }
        }

        public tblTeilnehmer CourseLeaders
        {
            get
            {
                return _Courseleaders;
            }
            set
            {
                _Courseleaders = value;
            }
        }

        /// <summary>
        /// Can the Instructor be booked in the Timeline
        /// </summary>
        public bool IsBookable
        {
            get
            {
                return isBookable;
            }
            set
            {
                isBookable = value;
            }
        }
        private bool isBookable;

        private bool alreadyAssigned;
        public bool AlreadyAssigned
        {
            get { return alreadyAssigned; }
            set { alreadyAssigned = value; }
        }

        private bool alreadyAssignedButOpen;
        /// <summary>
        /// The search in this code sets it only on rows where AlreadyAssigned is true.
        /// </summary>
        public bool AlreadyAssignedButOpen
        {
            get { return alreadyAssignedButOpen; }
            set { alreadyAssignedButOpen = value; }
        }

        #endregion Properties
    }
}
