// Stand-in for Itenso.TimePeriod, which no registry serves here: how a period lies against another (read from the first), only as far as the code tells it apart; Overlapping stands for Itenso's nine overlapping relations.
namespace Itenso.TimePeriod
{
    public enum PeriodRelation
    {
        After,
        StartTouching,
        Overlapping,
        EndTouching,
        Before
    }
}
