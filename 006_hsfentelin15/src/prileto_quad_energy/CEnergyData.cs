/*
 * Holds two series of 360 doubles, one for current consumption and one for the previous year, each
 * wrapped in an array object that starts at zero. It derives peak values from them, and it also
 * compares the peak day of the current series against the same index in the previous year.
 */
using dalnetix;
using dalnetix.UI;
using System.Windows;
using System.Windows.Controls;

namespace prileto_quad_energy
{
    public class CDataArray
    {
        public double[] dataArray;
        /// <summary>
        /// The constructor replaces this 360 default with its argument, which also sizes the array,
        /// so Init walks exactly the allocated length.
        /// </summary>
        private int mySize = 360;

        public CDataArray(int _size)
        {
            mySize = _size;
            dataArray = new double[_size];
            Init();
        }

        public void Init()
        {
            for (int i = 0; i < mySize; i ++)
            {
                dataArray[i] = 0;
            }
        }

    }

    internal class CEnergyData
    {
        private const int DATASIZE = 360;

        public CDataArray consumption;
        public CDataArray prevYear;

        public bool PrevYearValid = false;

        public int Size
        {
            get { return DATASIZE; }
        }
        
        public double MaxConsumption
        {
            get { return getMaxConsumption(); }
        }
        public double MaxPrevYear
        {
            get { return getMaxPrevYear(); }
        }
       

        public CEnergyData()
        {
            consumption = new CDataArray(DATASIZE);
            prevYear = new CDataArray(DATASIZE);
            Init();
        }

        public void Init()
        {
            consumption.Init();
            prevYear.Init();
        }


        /// <summary>
        /// Fills only the consumption series, with the square of each index, from 0 up to 359*359 =
        /// 128881. The previous-year series is left unchanged.
        /// </summary>
        public void DummyData()
        {
            for (int i = 0; i < DATASIZE; i++)
            {
                consumption.dataArray[i] = i * i;
            }
        }

        /// <summary>
        /// The running maximum starts at 1, so the result is never below 1. An all-zero series
        /// returns 1, and a series peaking at 250 returns 250. getMaxPrevYear works the same way on
        /// the other series.
        /// </summary>
        public double getMaxConsumption()
        {
            double val = 1;
            for (int i = 0; i < DATASIZE; i++)
            {
                if (val < consumption.dataArray[i])
                {
                    val = consumption.dataArray[i];
                }
            }
            return val;
        }

        public double getMaxPrevYear()
        {
            double val = 1;
            for (int i = 0; i < DATASIZE; i++)
            {
                if (val < prevYear.dataArray[i])
                {
                    val = prevYear.dataArray[i];
                }
            }
            return val;
        }

        /// <summary>
        /// Finds the first index that holds the largest consumption value and returns that value
        /// along with the previous-year value at the same index. For example, a peak of 40 at index
        /// 12 gives _thisYear = 40 and _prevYear = prevYear[12]. If no value is above 0, index 0 is
        /// used and _thisYear is 0.
        /// </summary>
        public void getMaxCompare(ref double _prevYear, ref double _thisYear)
        {
            double max = 0;
            int maxDay = 0;
            for (int i = 0; i < DATASIZE; i++)
            {
                if (max < consumption.dataArray[i])
                {
                    max = consumption.dataArray[i];
                    maxDay = i;
                }
            }
            _prevYear = prevYear.dataArray[maxDay];
            _thisYear = max;
        }
    }
}
