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
                return PeriodRelation.ExactMatch;
            if (test.End == Start)
                return PeriodRelation.StartTouching;
            if (test.Start == End)
                return PeriodRelation.EndTouching;
            if (test.Start >= Start && test.End <= End)
                return test.Start == Start ? PeriodRelation.EnclosingStartTouching
                    : test.End == End ? PeriodRelation.EnclosingEndTouching : PeriodRelation.Enclosing;
            bool startInside = test.Start <= Start;
            bool endInside = test.End >= End;
            if (startInside && endInside)
                return test.Start == Start ? PeriodRelation.InsideStartTouching
                    : test.End == End ? PeriodRelation.InsideEndTouching : PeriodRelation.Inside;
            return startInside ? PeriodRelation.StartInside : PeriodRelation.EndInside;
        }

        public bool OverlapsWith(ITimePeriod test)
        {
            PeriodRelation relation = GetRelation(test);
            return relation != PeriodRelation.After && relation != PeriodRelation.Before
                && relation != PeriodRelation.StartTouching && relation != PeriodRelation.EndTouching;
        }
    }
}
