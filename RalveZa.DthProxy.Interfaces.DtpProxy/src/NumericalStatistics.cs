/*
 * Summarizes a series of float values. Mode is a list because a series can have several equally
 * frequent values.
 */
using System.Collections.Generic;

namespace RalveZa.DthProxy.Interfaces.DtpProxy
{
    public class NumericalStatistics
    {
        public float? Average;
        public float? Maximum;
        public float? Minimum;
        public float? StandardDeviation;
        public float? Latest;
        public List<float?> Mode;
    }
}
