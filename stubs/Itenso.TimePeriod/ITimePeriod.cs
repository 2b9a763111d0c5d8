// Stand-in for Itenso.TimePeriod, which no registry serves here: a period of time from Start to End.
using System;

namespace Itenso.TimePeriod
{
    public interface ITimePeriod
    {
        DateTime Start { get; }

        DateTime End { get; }
    }
}
