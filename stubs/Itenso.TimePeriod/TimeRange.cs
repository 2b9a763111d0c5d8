// Stand-in for Itenso.TimePeriod, which no registry serves here: a closed range of time and its relation to another; ranges that only touch do not overlap.
using System;

namespace Itenso.TimePeriod
{
    public class TimeRange : ITimePeriod
    {
        private DateTime start = DateTime.MinValue;
        private DateTime end = DateTime.MaxValue;

        /// <summary>A range without limits (anytime).</summary>
        public TimeRange()
        {
        }

        /// <summary>The range between the two moments, in whichever order they come.</summary>
        public TimeRange(DateTime start, DateTime end)
        {
            this.start = start <= end ? start : end;
            this.end = start <= end ? end : start;
        }

        public DateTime Start
        {
            get => start;
            set => start = value <= end ? value : throw new ArgumentOutOfRangeException(nameof(value), "Start lies after End");
        }

        public DateTime End
        {
            get => end;
            set => end = value >= start ? value : throw new ArgumentOutOfRangeException(nameof(value), "End lies before Start");
        }

        public PeriodRelation GetRelation(ITimePeriod test)
        {
            if (test.End < Start)
                return PeriodRelation.After;
            if (test.Start > End)
                return PeriodRelation.Before;
            if (test.Start == Start && test.End == End)
                return PeriodRelation.Overlapping;
            if (test.End == Start)
                return PeriodRelation.StartTouching;
            if (test.Start == End)
                return PeriodRelation.EndTouching;
            return PeriodRelation.Overlapping;
        }

        public bool OverlapsWith(ITimePeriod test) => GetRelation(test) == PeriodRelation.Overlapping;
    }
}
