/*
 * Holds one archive response for a module: time base, step, entry count, status and decoded
 * values; clear() drops only the values.
 */
using System;
using System.Windows.Controls;

namespace prileto_quad_energy
{
    public class CEnergyData
    {
        public int tmZero;
        public int tmStep;
        public int since;
        public int entries;
        public int status;
        public UInt32 quality;
        public UInt32[] values;

        public void clear()
        {
            values = null;
        }
    }
}
