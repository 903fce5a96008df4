/*
 * Plain data containers for an energy tariff. They hold the current base charge, unit price and
 * tax, the dates and next values of pending changes, a list of dated charges, the previous
 * period's price and consumption, and internal fields for calculated results. Nothing here has
 * behaviour of its own.
 */
using System;
using System.Collections.Generic;

namespace prileto_quad_energy
{
    /// <summary>
    /// One dated charge entry. ValidTo stays at DateTime.MinValue until it is set.
    /// </summary>
    internal class CEnergieCharge
    {
        public DateTime ValidTo = DateTime.MinValue;
        public double BaseCharge;   // Grundpreis
        public double PricePerUnit; // Arbeitpreis
        public double Tax;          // Mehrwertsteuer
    }
    internal class CEnergyRateInformation
    {
        //infos for the calculation
        public bool PriceMode;
        public string Caption = "";

        public string ID = "";

        public string Currency = "€";
        public string Unit = "kWh";

        public double BaseCharge;
        public double PricePerUnit;
        public double Tax;

        public DateTime BillingDate = DateTime.MinValue;

        public DateTime ChangeBasicCharge = DateTime.MinValue;
        public DateTime ChangePricePerUnit = DateTime.MinValue;
        public DateTime ChangeTax = DateTime.MinValue;

        /// <summary>
        /// Both thresholds default to 5, the same defaults used by CEnergyTendencyInfo.
        /// </summary>
        public int LowerThreshold = 5;
        public int UpperThreshold = 5;

        public bool HasNewBasicCharge;
        public bool HasNewPricePerUnit;
        public bool HasNewTax;

        public double NextBasicCharge;
        public double NextPricePerUnit;
        public double NextTax;

        /// <summary>
        /// Starts as an empty list rather than null.
        /// </summary>
        public List<CEnergieCharge> ChargeList = new List<CEnergieCharge>();

        public double PreviousPrice;
        public double PreviousConsumption;

        //calculated
        internal int CalculatedDays = 0;
        internal double CalculatedLastConsuption = 0;
        internal double CalculatedLastPrice = 0;
    }
}
