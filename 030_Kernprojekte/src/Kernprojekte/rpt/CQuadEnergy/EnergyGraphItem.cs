/*
 * Represents one energy module: its type, archive id, tariff settings and the latest archive data.
 * ReadArchive starts an asynchronous request. The response is decoded into data, UpdateFlag is
 * cleared, and the onDrawGraph callback set by the owner draws the result. loadXMLData fills
 * RateInfo from the user XML that the graphics quad writes.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Xml;

using dalnetix;

namespace prileto_quad_energy
{
    internal class CEnergyGraphItem
    {
        public EnergyType Type = EnergyType.unknown;
        public int ArchiveID;
        public CRateInfo RateInfo;
        public string Caption;
        public bool UpdateFlag;
        public bool VisibleFlag;
        public CEnergyData data = new CEnergyData();

        public delegate void DelegateOnDrawGraph(CEnergyGraphItem _module);
        public DelegateOnDrawGraph onDrawGraph = null;

        public CEnergyGraphItem()
        {
            RateInfo = new CRateInfo();
            // Starts true so that the first update reads the archive.
            UpdateFlag = true;

        }

        public void ReadArchive(DateTime since)
        {
            // The start time is converted to UTC before the request.
            CHttpClient.ReadData(since.ToUniversalTime(), ArchiveID, onArchivResponse);
        }

        private void onArchivResponse(CDataResponse response)
        {
            // Old values are dropped first. On error, values stays null, UpdateFlag stays set so
            // the next update retries, and no draw callback runs.
            data.clear();
            if (response.submessage == "error")
            {
                CLog.logInfo("No Archiv data found for: " + response.archive);
                return;
            }

            data.tmZero = response.tmZero;
            data.tmStep = response.tmStep;
            data.since = response.since;
            data.entries = response.entries;
            data.status = response.status;

            // Each entry takes four characters of the result.
            int length = data.entries * 4;
            data.values = new UInt32[data.entries];

            int idx = 0, index = 0;
            string result = response.result;
            while ((idx + 4) <= length)
            {
                // Only the low six bits of each character count; they fill bits 29 to 6 and leave
                // the top two and bottom six bits zero. Characters with low bits 1, 0, 0, 0 give 1
                // << 24 = 16,777,216.
                data.values[index] = ((uint)(result[idx + 0] & 0x3f) << 24) |
                                     ((uint)(result[idx + 1] & 0x3f) << 18) |
                                     ((uint)(result[idx + 2] & 0x3f) << 12) |
                                     ((uint)(result[idx + 3] & 0x3f) << 6);

                idx += 4;
                index++;
            }

            UpdateFlag = false;
            if (onDrawGraph != null)
            {
                onDrawGraph(this);
            }
        }

        /// <summary>
        /// Reads up to the module end tag. History children add archived charges parsed with the
        /// invariant culture. Any other child element supplies all rate fields, parsed with the
        /// current culture, and a missing attribute makes the parse throw.
        /// </summary>
        public void loadXMLData(XmlReader reader)
        {
            CRateInfo lastRate = null;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == CConst.MODULE)
                {
                    break;
                }
                else if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case "history":
                            {
                                CEnergieCharge charge = new CEnergieCharge();
                                charge.ValidTo = DateTime.ParseExact(reader.GetAttribute("validto_date"), "M/d/yyyy h:m:s tt", CultureInfo.InvariantCulture);
                                charge.BaseCharge = float.Parse(reader.GetAttribute("base_charge"), CultureInfo.InvariantCulture);
                                charge.PricePerUnit = float.Parse(reader.GetAttribute("price_per_unit"), CultureInfo.InvariantCulture);
                                charge.Tax = float.Parse(reader.GetAttribute("tax"), CultureInfo.InvariantCulture);
                                RateInfo.ChargeList.Add(charge);
                                
                            }
                            break;
                        default:
                            {
                                RateInfo.BillingDate = DateTime.Parse(reader.GetAttribute(CConst.BILLING_DATE));
                                RateInfo.BaseCharge = float.Parse(reader.GetAttribute(CConst.BASE_CHARGE));
                                RateInfo.PricePerUnit = float.Parse(reader.GetAttribute(CConst.PRICE_PER_UNIT));
                                RateInfo.Tax = float.Parse(reader.GetAttribute(CConst.TAX));
                                RateInfo.PriceMode = bool.Parse(reader.GetAttribute(CConst.PRICE_MODUS));
                                RateInfo.NextBasicCharge = float.Parse(reader.GetAttribute(CConst.NEXTBASECHARGE));
                                RateInfo.NextPricePerUnit = float.Parse(reader.GetAttribute(CConst.NEXTPPU));
                                RateInfo.NextTax = float.Parse(reader.GetAttribute(CConst.NEXTTAX));
                                RateInfo.ChangeBasicCharge = DateTime.Parse(reader.GetAttribute(CConst.CHANGEBASECHARGE));
                                RateInfo.ChangePricePerUnit = DateTime.Parse(reader.GetAttribute(CConst.CHANGEPPU));
                                RateInfo.ChangeTax = DateTime.Parse(reader.GetAttribute(CConst.CHANGETAX));
                                RateInfo.PreviousConsumption = float.Parse(reader.GetAttribute(CConst.PREVIOUSCONSUMPTION));
                                RateInfo.PreviousPrice = float.Parse(reader.GetAttribute(CConst.PREVIOUSPRICE));
                                RateInfo.LowerThreshold = float.Parse(reader.GetAttribute(CConst.LOWERTHRESHOLD));
                                RateInfo.UpperThreshold = float.Parse(reader.GetAttribute(CConst.UPPERTHRESHOLD));
                            }
                            break;
                    }

                }
            }

        }
    }

}
