/*
 * Hosts up to three consumption-tendency signs, for gas, water and power, as one quad plugin on a
 * Canvas. onDesignData stores the layout: the background, one header icon per medium and the
 * shared sign layout. onProjectData enables media through its module elements, and run stores the
 * target Canvas. show then places one CEnergyTendency per enabled medium side by side, each a
 * third of the display width. Values arrive through onBroadcast, which stores them in static
 * per-medium CEnergyTendencyInfo objects and refreshes the matching sign, while clicks on a sign
 * are sent back out as broadcasts.
 */
using dalnetix;
using dalnetix.de;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Xml;

namespace prileto_quad_energy
{
    /// <summary>
    /// Tariff and billing values: the current charges, the next charges and the dates they change.
    /// Currency and Unit default to € and kWh, both thresholds to 5, and every date to
    /// DateTime.MinValue.
    /// </summary>
    class CEnergyRateInformation
    {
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

        public bool HasNewBasicCharge = false;
        public bool HasNewPricePerUnit = false;
        public bool HasNewTax = false;

        public double NextBasicCharge;
        public double NextPricePerUnit;
        public double NextTax;

        public List<CEnergieCharge> ChargeList;


        public int LowerThreshold = 5;
        public int UpperThreshold = 5;

        public double PreviousPrice;
        public double PreviousConsumption;


        internal int CalculatedDays = 0;
        internal double CalculatedLastConsuption = 0;
        internal double CalculatedLastPrice = 0;

        public CEnergyRateInformation()
        {
            // ChargeList starts as an empty list rather than null.
            ChargeList = new List<CEnergieCharge>();
        }
    }

    /// <summary>
    /// One set of charges together with the date up to which it applies. ValidTo starts at
    /// DateTime.MinValue.
    /// </summary>
    class CEnergieCharge
    {
        public DateTime ValidTo = DateTime.MinValue;

        public double BaseCharge;
        public double PricePerUnit;
        public double Tax;
    }


    class CQuadEnergyTendency : IQuadContent
    {
        /// <summary>
        /// The design fields are static, so a later onDesignData on any instance replaces the
        /// background and medium icons for all instances.
        /// </summary>
        private static CIconVectorData myBackgroundData = null;
        private static String myIconGas = "";
        private static String myIconWater = "";
        private static String myIconPower = "";
        private static CQuadEnergyGraphics myGraphicsQuad = null;
        


        private string myTitel;
        private int myId;

        private CIconVector myBackground = null;

        private Canvas myDisplay = null;
        private bool myConfigState = false;



        /// <summary>
        /// The sign layout is per instance and is passed unchanged to every sign that show creates.
        /// </summary>
        private CEnergyTendencyData energyTendencyData = null;

        private bool gasEnabled = false;
        private bool waterEnabled = false;
        private bool powerEnabled = false;

        private CEnergyTendency energyGas = null;
        private CEnergyTendency energyWater = null;
        private CEnergyTendency energyPower = null;

        /// <summary>
        /// Static and created once, so stored values outlive clear and a later show. onBroadcast
        /// can update them while no sign exists, and show then displays them through
        /// RefreshDisplay.
        /// </summary>
        private static CEnergyTendencyInfo infoGas = new CEnergyTendencyInfo();
        private static CEnergyTendencyInfo infoWater = new CEnergyTendencyInfo();
        private static CEnergyTendencyInfo infoPower = new CEnergyTendencyInfo();








        private delegate void dlgOnRefreshSign();





        /// <summary>
        /// Stores the given quad in a static field shared by all instances.
        /// </summary>
        internal static void SetEnergyGraphics(CQuadEnergyGraphics quad)
        {
            myGraphicsQuad = quad;
        }

        public int _id
        {
            get { return myId; }
            set { myId = value; }
        }

        public string _title
        {
            get { return myTitel; }
            set { myTitel = value; }
        }

        public void init(int _id, string _titel)
        {
            myId = _id;
            myTitel = _titel;
        }


        /// <summary>
        /// Expects messages shaped like 1-5_G_Key. The first three characters select this plugin,
        /// the fifth selects the medium, and everything from the seventh on names the field. A
        /// message needs at least three characters, and one starting with 1-5 needs at least five,
        /// or Substring throws. Example: "1-5_W_PrevYear" with value "1200" sets
        /// infoWater.myPrevYear to 1200 and refreshes the water sign.
        /// </summary>
        public void onBroadcast(string _msg, string _value)
        {
            CEnergyTendency sign = null;
            CEnergyTendencyInfo info = null;

            string id;

            id = _msg.Substring(0, 3);
            if (id == "1-5")
            {
                id = _msg.Substring(4, 1);

                // Any letter other than G, W or P leaves info null, so the message is ignored.
                switch (id)
                {
                    case "G":
                        sign = energyGas;
                        info = infoGas;
                        break;
                    case "W":
                        sign = energyWater;
                        info = infoWater;
                        break;
                    case "P":
                        sign = energyPower;
                        info = infoPower;
                        break;
                }


                if (info != null)
                {
                    // Unrecognised keys leave info unchanged but still trigger a refresh below.
                    id = _msg.Substring(6);

                    switch (id)
                    {
                        case "Unit":
                            info.myUnit = _value;
                            break;
                        case "PrevYear":
                            // Double.Parse and Int32.Parse use the current culture. They throw on
                            // non-numeric text, and the exception propagates to the caller.
                            info.myPrevYear = Double.Parse(_value);
                            break;
                        case "Consumption":
                            info.myConsumption = Double.Parse(_value);
                            break;
                        case "LowerThreshold":
                            info.myLowerThreshold = Int32.Parse(_value);
                            break;
                        case "UpperThreshold":
                            info.myUpperThreshold = Int32.Parse(_value);
                            break;
                    }

                }

                // sign is null when the medium is disabled or show has not run. The value is still
                // kept in info for a later show.
                if ((sign != null) && (info != null))
                {
                    sign.RefreshDisplay(info);
                }

            }

        }

        public void onAbortAction()
        {
        }




        public void onSetConfigState(bool _state)
        {
            myConfigState = _state;
        }

        public void onHaltPlugin()
        {
        }

        /// <summary>
        /// Reads the design XML from the byte array. Children of the root set the background, the
        /// three header icon ids and the sign layout; other elements are skipped.
        /// </summary>
        public void onDesignData(byte[] _data)
        {
            XmlReader xml = XmlReader.Create(new System.IO.MemoryStream(_data));

            xml.MoveToContent();


            if (!xml.IsEmptyElement)
            {
                string end = xml.Name;

                while (xml.Read())
                {
                    if (xml.NodeType == XmlNodeType.EndElement &&
                        xml.Name == end)
                        break;

                    if (xml.NodeType == XmlNodeType.Element)
                    {
                        switch (xml.Name)
                        {
                            case "ico_bg":
                                myBackgroundData = new CIconVectorData(xml);
                                break;

                            case "ico_gas":
                                myIconGas = xml.GetAttribute("id");
                                break;

                            case "ico_water":
                                myIconWater = xml.GetAttribute("id");
                                break;

                            case "ico_power":
                                myIconPower = xml.GetAttribute("id");
                                break;

                            case "energy_sign":
                                // CEnergyTendencyData reads up to its own end tag, so its children
                                // never reach this switch.
                                energyTendencyData = new CEnergyTendencyData(xml);
                                break;

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Enables a medium for each module element whose type attribute is #GAS, #WATER or #POWER.
        /// The flags are only ever set to true here, so a later project load does not disable a
        /// medium.
        /// </summary>
        public void onProjectData(byte[] _data)
        {
            string id;

            XmlReader xml = XmlReader.Create(new System.IO.MemoryStream(_data));

            xml.MoveToContent();


            if (!xml.IsEmptyElement)
            {
                string end = xml.Name;

                while (xml.Read())
                {
                    if (xml.NodeType == XmlNodeType.EndElement &&
                        xml.Name == end)
                        break;

                    if (xml.NodeType == XmlNodeType.Element)
                    {
                        switch (xml.Name)
                        {
                            case "module":
                                id = xml.GetAttribute("type");
                                switch (id)
                                {
                                    case "#GAS":
                                        gasEnabled = true;
                                        break;
                                    case "#WATER":
                                        waterEnabled = true;
                                        break;
                                    case "#POWER":
                                        powerEnabled = true;
                                        break;
                                }
                                break;

                        }
                    }

                }
            }
        }

        /// <summary>
        /// Null or empty data is accepted without any action. Otherwise the reader walks to the end
        /// of the root element, and any exception is logged.
        /// </summary>
        public void onUserDefData(byte[] _data)
        {
            try
            {
                if (_data != null)
                    if (_data.Length > 0)
                    {
                        XmlReader xml = XmlReader.Create(new System.IO.MemoryStream(_data));

                        xml.MoveToContent();


                        if (!xml.IsEmptyElement)
                        {
                            string end = xml.Name;

                            while (xml.Read())
                            {
                                if (xml.NodeType == XmlNodeType.EndElement &&
                                    xml.Name == end)
                                    break;
                            }
                        }


                    }
            }
            catch (Exception e)
            {
                CLog.logError(e.ToString());
            }
        }


        /// <summary>
        /// show and clear both use this Canvas, so run must be called first.
        /// </summary>
        public void run(Canvas _display)
        {
            myDisplay = _display;
        }


        /// <summary>
        /// Builds the background and one sign per enabled medium. If no sign layout was loaded,
        /// only the background appears.
        /// </summary>
        public void show(int _pos)
        {
            try
            {
                if (myBackgroundData != null)
                {
                    myBackground = new CIconVector(myBackgroundData);
                    myBackground.run(myDisplay);
                }


                if (energyTendencyData != null)
                {
                    // Counts the signs already placed so the next one takes the next third.
                    // Example: with gas disabled and water and power enabled, water sits at left 0
                    // and power at Width / 3.
                    int energyTendencyCount = 0;


                    if (gasEnabled)
                    {
                        energyGas = new CEnergyTendency(energyTendencyData);
                        energyGas.Caption = CTranslate.translate("#GAS");
                        energyGas.Icon = myIconGas;
                        // Width and Height are set before run, because run sizes the sign's
                        // background from them.
                        energyGas.Width = myDisplay.Width / 3;
                        energyGas.Height = myDisplay.Height;

                        energyGas.SetValue(Canvas.TopProperty, 0.0);
                        energyGas.SetValue(Canvas.LeftProperty, 0.0);

                        // run comes before RefreshDisplay, which writes into the children that run
                        // creates.
                        energyGas.run(onEnergyGasClick);

                        energyGas.Visibility = System.Windows.Visibility.Visible;
                        
                        myDisplay.Children.Add(energyGas);

                        // Shows whatever infoGas already holds. With the defaults, myPrevYear is
                        // 0, which gives the gray look.
                        energyGas.RefreshDisplay(infoGas);

                        energyTendencyCount++;
                    }

                    if (waterEnabled)
                    {
                        energyWater = new CEnergyTendency(energyTendencyData);
                        energyWater.Caption = CTranslate.translate("#WATER");
                        energyWater.Icon = myIconWater;
                        energyWater.Width = myDisplay.Width / 3;
                        energyWater.Height = myDisplay.Height;

                        energyWater.SetValue(Canvas.TopProperty, 0.0);
                        energyWater.SetValue(Canvas.LeftProperty, (double)(myDisplay.Width * energyTendencyCount) / 3.0);

                        energyWater.run(onEnergyWaterClick);

                        energyWater.Visibility = System.Windows.Visibility.Visible;
                        
                        myDisplay.Children.Add(energyWater);

                        energyWater.RefreshDisplay(infoWater);

                        energyTendencyCount++;
                    }


                    if (powerEnabled)
                    {
                        energyPower = new CEnergyTendency(energyTendencyData);
                        energyPower.Caption = CTranslate.translate("#POWER");
                        energyPower.Icon = myIconPower;
                        energyPower.Width = myDisplay.Width / 3;
                        energyPower.Height = myDisplay.Height;

                        energyPower.SetValue(Canvas.TopProperty, 0.0);
                        energyPower.SetValue(Canvas.LeftProperty, (double)(myDisplay.Width * energyTendencyCount) / 3.0 );

                        energyPower.run(onEnergyPowerClick);

                        energyPower.Visibility = System.Windows.Visibility.Visible;

                        myDisplay.Children.Add(energyPower);

                        energyPower.RefreshDisplay(infoPower);

                    }
                    
                }


            }
            catch (Exception e)
            {
                CLog.logError(e.ToString());
                // Removes the signs and background built before the failure.
                clear();
            }
        }

        /// <summary>
        /// Clears each sign's children before detaching it from the display. The static info values
        /// are kept.
        /// </summary>
        public void clear()
        {
            try
            {
                if (energyGas != null)
                {
                    energyGas.clear();
                    myDisplay.Children.Remove(energyGas);
                    energyGas = null;
                }

                if (energyWater != null)
                {
                    energyWater.clear();
                    myDisplay.Children.Remove(energyWater);
                    energyWater = null;
                }

                if (energyPower != null)
                {
                    energyPower.clear();
                    myDisplay.Children.Remove(energyPower);
                    energyPower = null;
                }


                if (myBackground != null)
                {
                    myBackground.clear();
                    myBackground = null;
                }


            }
            catch (Exception e)
            {
                CLog.logError(e.ToString());
            }
        }



        /// <summary>
        /// Each click handler broadcasts a message carrying its medium letter, with an empty value.
        /// </summary>
        public void onEnergyGasClick()
        {
            CQuadEnvironment._item.sendBroadcast("1-4_G_Click", "");
        }

        public void onEnergyWaterClick()
        {
            CQuadEnvironment._item.sendBroadcast("1-4_W_Click", "");
        }

        public void onEnergyPowerClick()
        {
            CQuadEnvironment._item.sendBroadcast("1-4_P_Click", "");
        }






    }
}
