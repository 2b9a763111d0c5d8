using System;
using Itenso.TimePeriod;

namespace K3Daten;
public class streamHelperTimeCalculations : TimeRange, System.IComparable
{
    /// <summary>
    /// Joins the date of datePart with the time of timePart, at the short-time precision; on a
    /// parse failure datePart is returned unchanged.
    /// </summary>
    public static DateTime setDateAndTime(DateTime datePart, DateTime timePart)
    {
        try
        {
            DateTime rueck = DateTime.Parse(datePart.ToShortDateString() + " " + timePart.ToShortTimeString());
            return rueck;
        }
        catch
        {
            return datePart;
        }
    }
    public static bool checkInterceptionOfTwoPeriodsOfTime(DateTime start1, DateTime end1, DateTime start2, DateTime end2, bool withEqual = false)
    {
        try
        {
            // The unshifted second range is kept so the relation below is judged on the real
            // times, not the one-minute adjusted ones.
            DateTime original_start = start2;
            DateTime original_end = end2;
            //if for example the end of the first course is the same moment as the beginning of the second one
            // then overlap with will be true. To avoid this 1 minute is subtracted in this cases
            if (end1 == start2)
                start2 = start2.AddMinutes(-1);
            if (start1 == end2)
                end2 = end2.AddMinutes(-1);


            TimeRange tr1 = new TimeRange(start1, end1); //the new course the user entered 
            TimeRange tr2 = new TimeRange(start2, end2); //the course that already exists  in the database

            // Touching ranges, where one end equals the other start, count as no overlap whatever
            // withEqual is.
            var testRelation = tr1.GetRelation(new TimeRange()
            {
                Start = original_start,
                End = original_end
            });

            switch (testRelation)
            {
                case PeriodRelation.EndTouching:
                    {
                        return false;
                    }
                case PeriodRelation.StartTouching:


                    {
                        return false; //StartTouching means that end==begin and not start time==start time
                    }
                default:
                    {
                        // Other relations fall back to OverlapsWith on the adjusted ranges, so
                        // back-to-back courses do not clash.
                        return tr1.OverlapsWith(tr2);
                    }
            }
        }
        catch
        {
            // Any exception, such as an end before its start, is reported as no overlap.
            return false;
        }
    }

    /// <summary>
    /// Sorts by Start; anything that is not a time period sorts before this one.
    /// </summary>
    public int CompareTo(object obj)
    {
        if (!(obj is ITimePeriod other))
            return 1;
        return Start.CompareTo(other.Start);
    }
}
