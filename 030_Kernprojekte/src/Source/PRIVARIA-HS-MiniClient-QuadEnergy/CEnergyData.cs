namespace prileto_quad_energy
{
    /// <summary>
    /// Fixed-length buffer of doubles, zero-filled on construction.
    /// </summary>
    public class CDataArray
    {
        public double[] dataArray;

        int mySize = 360;

        public CDataArray(int _size)
        {
            // Replaces the default of 360 so Init walks exactly the allocated length. A negative
            // size throws when the array is allocated.
            mySize = _size;
            dataArray = new double[_size];
            Init();
        }

        public void Init()
        {
            for (int i = 0; i < mySize; i++)
            {
                dataArray[i] = 0;
            }
        }
    }

    class CEnergyData
    {
        private const int DATASIZE = 360;

        public CDataArray consumption = null;
        public CDataArray prevYear = null;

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

        public void DummyData()
        {
            for (int i = 0; i < DATASIZE; i++)
            {
                consumption.dataArray[i] = i * i;
            }
        }

        public double getMaxConsumption()
        {
            // Starts at 1, so the result is never below 1; an all-zero array yields 1, not 0.
            double ret = 1;

            for (int i = 0; i < DATASIZE; i++)
            {
                if (ret < consumption.dataArray[i])
                {
                    ret = consumption.dataArray[i];
                }
            }

            return ret;
        }

        public double getMaxPrevYear()
        {
            double ret = 1;

            for (int i = 0; i < DATASIZE; i++)
            {
                if (ret < prevYear.dataArray[i])
                {
                    ret = prevYear.dataArray[i];
                }
            }

            return ret;
        }
        /// <summary>
        /// Returns this year's peak consumption and the previous-year value at the same index. On
        /// ties the first index is kept. If no value exceeds 0, pos stays 0 and _thisYear is 0.
        /// </summary>
        public void getMaxCompare(ref double _prevYear, ref double _thisYear)
        {
            double thisMax = 0.0;
            int pos = 0;

            for (int i = 0; i < DATASIZE; i++)
            {
                if (thisMax < consumption.dataArray[i])
                {
                    thisMax = consumption.dataArray[i];
                    pos = i;
                }
            }

            _prevYear = prevYear.dataArray[pos];
            _thisYear = thisMax;
        }

    }
}
