using System.Collections.Generic;

namespace RalveZa.Cli.RalveZaReport
{
    /// <summary>
    /// Builds a report from the result items of one kind.
    /// </summary>
    public interface IRalveZaReportGenerator<T>
    {
        void AddResultItems(IReadOnlyList<T> items);

        BaseRalveZaReport GetReport();
    }
}
