/*
 * Holds one meter's rate settings and consumption data and fills that data from the archive.
 * loadXMLData reads tariff attributes into RateInfo, and ReadArchive requests archive values
 * starting at a given date. The onArchivItemComplete callback turns the readings of two
 * consecutive years into cumulative arrays in data. It folds 365 or 366 days into slots 0 to 359
 * via getArrayIndex, isCompressDay and appendValue. Once the arrays are filled, the onDrawGraph
 * callback lets the owner redraw.
 */
#region System
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using dalnetix;
#endregion

namespace prileto_quad_energy
{
    class CEnergyGraphItem : Canvas
    {
        internal string Caption;
        internal EnergyType Type;
        internal int ArchiveID;
        internal CEnergyData data;
        internal CEnergyRateInformation RateInfo;

        internal delegate void DelegateOnDrawGraph(CEnergyGraphItem _module);
        internal CEnergyGraphItem.DelegateOnDrawGraph onDrawGraph;
        public bool UpdateFlag;
        public bool VisibleFlag;
        /// <summary>
        /// Start of the previous-year window. ReadArchive sets it, and the archive callback needs
        /// it to size the two years.
        /// </summary>
        private DateTime myStartDate = DateTime.MinValue;

        public CEnergyGraphItem()
        {
            data = new CEnergyData();
            RateInfo = new CEnergyRateInformation();
        }

        /// <summary>
        /// Each rate attribute is optional, and an absent one leaves the field unchanged. Numbers
        /// and dates are parsed with the current culture, and a malformed value throws to the
        /// caller because this method has no catch. In history child elements every attribute is
        /// required: a missing one passes null to Parse, which throws.
        /// </summary>
        public void loadXMLData(XmlReader _xml)
        {
            string sTemp = _xml.GetAttribute("billing_date");
            if (sTemp != null) RateInfo.BillingDate = DateTime.Parse(sTemp);

            sTemp = _xml.GetAttribute("base_charge");
            if (sTemp != null) RateInfo.BaseCharge = Double.Parse(sTemp);

            sTemp = _xml.GetAttribute("price_per_unit");
            if (sTemp != null) RateInfo.PricePerUnit = Double.Parse(sTemp);

            sTemp = _xml.GetAttribute("tax");
            if (sTemp != null) RateInfo.Tax = Double.Parse(sTemp);

            sTemp = _xml.GetAttribute("price_mode");
            if (sTemp != null) RateInfo.PriceMode = Boolean.Parse(sTemp);

            sTemp = _xml.GetAttribute("next_basecharge");
            if (sTemp != null) RateInfo.NextBasicCharge = Double.Parse(sTemp);

            sTemp = _xml.GetAttribute("next_ppu");
            if (sTemp != null) RateInfo.NextPricePerUnit = Double.Parse(sTemp);

            sTemp = _xml.GetAttribute("next_tax");
            if (sTemp != null) RateInfo.NextTax = Double.Parse(sTemp);

            sTemp = _xml.GetAttribute("change_basecharge");
            if (sTemp != null) RateInfo.ChangeBasicCharge = DateTime.Parse(sTemp);
                
            sTemp = _xml.GetAttribute("change_ppu");
            if (sTemp != null) RateInfo.ChangePricePerUnit = DateTime.Parse(sTemp);
            
            sTemp = _xml.GetAttribute("change_tax");
            if (sTemp != null) RateInfo.ChangeTax = DateTime.Parse(sTemp);
                
            sTemp = _xml.GetAttribute("previous_consumption");
            if (sTemp != null) RateInfo.PreviousConsumption = Double.Parse(sTemp);
            
            sTemp = _xml.GetAttribute("previous_price");
            if (sTemp != null) RateInfo.PreviousPrice = Double.Parse(sTemp);

            sTemp = _xml.GetAttribute("lower_threshold");
            if (sTemp != null) RateInfo.LowerThreshold = Int32.Parse(sTemp);

            sTemp = _xml.GetAttribute("upper_threshold");
            if (sTemp != null) RateInfo.UpperThreshold = Int32.Parse(sTemp);

            if (!_xml.IsEmptyElement)
            {
                string name = _xml.Name;
                while (_xml.Read())
                {
                    if ((_xml.NodeType == XmlNodeType.EndElement) && (_xml.Name == name))
                    {
                        break;
                    }
                    if (_xml.NodeType == XmlNodeType.Element)
                    {
                        switch (_xml.Name)
                        {
                            case "history":
                                {
                                    CEnergieCharge charge = new CEnergieCharge();

                                    sTemp = _xml.GetAttribute("validto_date");
                                    charge.ValidTo = DateTime.Parse(sTemp);

                                    sTemp = _xml.GetAttribute("base_charge");
                                    charge.BaseCharge = Double.Parse(sTemp);

                                    sTemp = _xml.GetAttribute("price_per_unit");
                                    charge.PricePerUnit = Double.Parse(sTemp);

                                    sTemp = _xml.GetAttribute("tax");
                                    charge.Tax = Double.Parse(sTemp);
                                }
                            break;
                        }
                    }
                }
            }
        }

        public void ReadArchive(DateTime _startDate)
        {
            int[] ids = new int[1];
            int[] flags = new int[1];

            // Stored before the request is made, because the completion callback reads it.
            myStartDate = _startDate;

            ids[0] = ArchiveID;
            flags[0] = 0;

            try
            {
                CQuadEnvironment._item.getArchiv(_startDate, 1440, 732, ids, flags,
                          new CQuadEnvironment.DelegateArchivItemComplete(this.onArchivItemComplete),
                          new CQuadEnvironment.DelegateArchivComplete(this.onArchivComplete));

                // Only reached when getArchiv did not throw.
                UpdateFlag = false;
            }
            catch (Exception e)
            {
                CLog.logError(e.ToString());
            }
        }

        protected void onArchivItemComplete(int _key, int[] _count, double[] _sum, double[] _min, double[] _max)
        {
            int size = 0;

            try
            {
                // The first block of readings covers the year starting at myStartDate; its size +
                // 1 readings give size daily differences.
                if (has29Feb(myStartDate))
                {
                    size = 366;
                }
                else
                {
                    size = 365;
                }

                // fill gaps with the last known meter value
                double lastVal = 0;
                bool found = false;
                // A reading of 0 after the first nonzero reading is treated as a gap and takes the
                // last known reading. The daily difference there is then 0 instead of a large
                // negative step.
                for (int i = 0; i <= size; ++i)
                {
                    if (_max[i] != 0)
                    {
                        found = true;
                        lastVal = _max[i];
                    }
                    if (_max[i] == 0)
                    {
                        if (found) _max[i] = lastVal;
                    }
                }

                // The previous year only counts as valid when its very first reading is positive.
                data.PrevYearValid = _max[0] > 0;

                if (_count.Length >= (size + 1))
                {
                    for (int i = 1; i <= size; ++i)
                    {
                        double val = _max[i] - _max[i - 1];

                        // Negative differences count as 0, so the running totals never decrease.
                        if (val < 0) val = 0;

                        int idx = getArrayIndex(myStartDate, i - 1);
                        appendValue(data.prevYear, val, idx, isCompressDay(myStartDate, i - 1));
                    }
                }

                // The second year starts at the reading after the first block. Its first
                // difference is taken against the last reading of the previous year.
                int offset = size + 1;
                DateTime aktDate = myStartDate.AddYears(1);
                if (has29Feb(aktDate))
                {
                    size = 366;
                }
                else
                {
                    size = 365;
                }

                if (_count.Length >= (offset + size))
                {
                    lastVal = 0;
                    found = false;
                    // This pass fills backwards: a zero takes the next later nonzero reading.
                    // Zeros after the last reading therefore stay 0 and mark days without data.
                    for (int i = _count.Length - 1; i >= 0; --i)
                    {
                        if (_max[i] != 0)
                        {
                            found = true;
                            lastVal = _max[i];
                        }
                        if (_max[i] == 0)
                        {
                            if (found) _max[i] = lastVal;
                        }
                    }

                    for (int i = 0; i < size; ++i)
                    {
                        double val = _max[offset + i] - _max[offset + i - 1];

                        if (val < 0) val = 0;

                        int idx = getArrayIndex(aktDate, i);
                        // Days whose reading is still 0 are set to 0 instead of accumulated.
                        // drawGraph checks for this 0 to skip those days.
                        if (_max[offset + i] != 0)
                        {
                            appendValue(data.consumption, val, idx, isCompressDay(aktDate, i));
                        }
                        else
                        {
                            data.consumption.dataArray[idx] = 0;
                        }
                    }
                }

                if (onDrawGraph != null) onDrawGraph(this);
            }
            catch (Exception e)
            {
                CLog.logError(e.ToString());
            }
        }
        protected virtual void onArchivComplete()
        {
        }
        // check if year has 366days
        private bool has29Feb(DateTime _date)
        {
            // True when the year starting at _date has 366 days, that is, when it contains a 29
            // February.
            return (_date.AddYears(1) - _date).TotalDays == 366;
        }
        // compress middle Month 
        private int getArrayIndex(DateTime _startDate, int idx)
        {
            // Each threshold is compared with the already lowered index. So days 60 and 61 both
            // map to slot 60, days 121 and 122 both map to 120, and day 120 maps to 119. With 366
            // days, one extra fold makes days 364 and 365 share slot 359; with 365 days, day 364
            // also lands on slot 359.
            if (idx > 60) idx--;
            if (idx > 120) idx--;
            if (idx > 180) idx--;
            if (idx > 240) idx--;
            if (idx > 300) idx--;

            // decrease index if 29 februay is part of year
            if ((has29Feb(_startDate)) && (idx >= (360))) idx--;

            return idx;
        }

        private int getArrayIndex(DateTime _startDate, DateTime _today)
        {
            int idx = (int)(_today - _startDate).TotalDays;

            return getArrayIndex(_startDate, idx);
        }

        private bool isCompressDay(DateTime _startDate, int idx)
        {
            // Marks the second day of each pair that getArrayIndex puts into the same slot, so
            // appendValue adds to that slot instead of overwriting it.
            if (idx == 61) return true;
            if (idx == 122) return true;
            if (idx == 183) return true;
            if (idx == 244) return true;
            if (idx == 305) return true;

            // 29 februay is part of year
            if ((has29Feb(_startDate)) && (idx == (365))) return true;

            return false;
        }

        private bool isCompressDay(DateTime _startDate, DateTime _today)
        {
            int idx = (int)(_today - _startDate).TotalDays;

            return isCompressDay(_startDate, idx);
        }

        /// <summary>
        /// The arrays hold running totals, and a normal day stores its value plus the previous
        /// slot's total. On a compress day the slot already holds the first day's total. The value
        /// is then spread as a ramp over slots 0 to _idx: slot k gains (k + 1)·val/(idx + 1), and
        /// the last slot gains the full value. Totals stay non-decreasing. Example: val 6 and idx 2
        /// add 2, 4 and 6. An out-of-range index returns false, keeping any additions already made.
        /// </summary>
        private bool appendValue(CDataArray _array, double _val, int _idx, bool _compress)
        {
            try
            {
                if (_compress)
                {
                    // spread the value over all previous entries
                    double newVal = 0;
                    for (int i = 0; i <= _idx; i++)
                    {
                        newVal = newVal + (_val / (_idx + 1));
                        _array.dataArray[i] = _array.dataArray[i] + newVal;
                    }
                }
                else
                {
                    double prevVal = 0;
                    if (_idx > 0) prevVal = _array.dataArray[_idx - 1];
                    _array.dataArray[_idx] = _val + prevVal;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
