// Stand-in for Itenso.TimePeriod, which no registry serves here: how a period lies against another (read from the first).
namespace Itenso.TimePeriod
{
    public enum PeriodRelation
    {
        After,
        StartTouching,
        StartInside,
        InsideStartTouching,
        EnclosingStartTouching,
        Enclosing,
        EnclosingEndTouching,
        ExactMatch,
        Inside,
        InsideEndTouching,
        EndInside,
        EndTouching,
        Before
    }
}
