using System;
using System.Collections.Generic;

namespace dalnetix.UI.Module.Chart
{
    // One value of a chart series: the start of its time block and the value.
    public class DataValue
    {
        public DataValue(DateTime time, double value)
        {
            Time = time;
            Value = value;
        }

        public DateTime Time { get; private set; }

        public double Value { get; private set; }
    }

    // The values of one chart series, one per time block, built from an archive answer of the home server
    // (CQuadEnvironment.getArchiv: per block the count, sum, minimum and maximum of the archived values).
    public class DataSet
    {
        private readonly List<DataValue> values = new List<DataValue>();

        public IList<DataValue> Values
        {
            get { return values.AsReadOnly(); }
        }

        public double Max
        {
            get
            {
                // Starts at 0, so an empty set gives 0 and a set of only negative values also
                // gives 0.
                double max = 0;
                foreach (DataValue value in values) max = Math.Max(max, value.Value);
                return max;
            }
        }

        public double Min
        {
            get
            {
                if (values.Count == 0) return 0;
                double min = double.MaxValue;
                foreach (DataValue value in values) min = Math.Min(min, value.Value);
                return min;
            }
        }

        public double Average
        {
            get
            {
                if (values.Count == 0) return 0;
                double sum = 0;
                foreach (DataValue value in values) sum += value.Value;
                return sum / values.Count;
            }
        }

        // Block i starts at start + i * blockMinutes; an empty block (count 0) has the value 0.
        public static DataSet FromArchive(DateTime start, int blockMinutes, int[] count, double[] sum, double[] min,
                                          double[] max, ARCHIVE_AGGREGATION aggregation)
        {
            DataSet set = new DataSet();
            // A null count gives an empty set. Otherwise sum, min and max must be at least as long
            // as count.
            int blocks = count != null ? count.Length : 0;
            for (int i = 0; i < blocks; i++)
            {
                double value = 0;
                // An empty block keeps 0, which also avoids dividing by a zero count.
                if (count[i] > 0)
                {
                    switch (aggregation)
                    {
                        case ARCHIVE_AGGREGATION.MIN: value = min[i]; break;
                        case ARCHIVE_AGGREGATION.MAX: value = max[i]; break;
                        // Any aggregation other than MIN or MAX gives the block mean, e.g. count 4
                        // and sum 10 give 2.5.
                        default: value = sum[i] / count[i]; break;
                    }
                }
                set.values.Add(new DataValue(start.AddMinutes((double)i * blockMinutes), value));
            }
            return set;
        }

        // The start of the first of blockCount blocks such that the last block holds now: blocks of a day and longer
        // end at the next midnight, shorter blocks at the end of the current block of the day.
        public static DateTime PeriodStart(DateTime now, int blockMinutes, int blockCount)
        {
            DateTime end;
            if (blockMinutes >= 1440 || blockMinutes <= 0)
                end = now.Date.AddDays(1);
            else
                end = now.Date.AddMinutes(((int)now.TimeOfDay.TotalMinutes / blockMinutes + 1) * blockMinutes);
            // E.g. 96 blocks of 15 minutes ending at 10:45 start 24 hours earlier.
            return end.AddMinutes(-(double)Math.Max(blockMinutes, 0) * blockCount);
        }

        // The top of a value axis for values up to max: the next 1, 2 or 5 times a power of ten (1 for max <= 0).
        public static double AxisMaximum(double max)
        {
            if (max <= 0 || double.IsNaN(max) || double.IsInfinity(max)) return 1;
            double power = Math.Pow(10, Math.Floor(Math.Log10(max)));
            foreach (double step in new double[] { 1, 2, 5, 10 })
            {
                // The tolerance keeps rounding in Pow/Log10 from pushing an exact step up to the
                // next one. E.g. 230 has power 100 and gives 500, and 1000 gives 1000.
                if (max <= step * power * (1 + 1e-12)) return step * power;
            }
            return 10 * power;
        }
    }
}
