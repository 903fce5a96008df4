/*
 * Hosts up to three tendency tiles, for gas, water and power, inside a quad display. Design XML
 * supplies the background, the per-medium header icons and the tile layout. Project XML decides
 * which media are enabled. Broadcasts with the "1-5" prefix update the figures for one medium and
 * redraw its tile, and clicks on a tile are sent out as "1-4" broadcasts. show needs the canvas
 * from run and the layout from onDesignData, and clear removes what show built. The figures, the
 * background data and the icon ids are static, so all instances share them.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using dalnetix;
using dalnetix.UI;
using System.Globalization;

namespace prileto_quad_energy
{
    internal class CQuadEnergyTendency : IQuadContent
    {
        /// <summary>
        /// Static, so whichever instance loads design data last supplies the background and icons
        /// for all instances.
        /// </summary>
        private static CIconVectorData myBackgroundData = null;
        private static string myIconGas = "";
        private static string myIconWater = "";
        private static string myIconPower = "";

        private CIconVector myBackground = null;

        private string myTitel = null;
        private int myId = -1;

        private System.Windows.Controls.Canvas myDisplay = null;
        private bool myConfigState = false;

        private static CQuadEnergyGraphics myGraphicsQuad = null;

        private CEnergyTendencyData energyTendencyData = null;

        /// <summary>
        /// Static and created once. Values broadcast before show are kept and displayed when show
        /// builds the tiles, and all instances see the same figures.
        /// </summary>
        private static CEnergyTendencyInfo infoGas = new CEnergyTendencyInfo();
        private static CEnergyTendencyInfo infoWater = new CEnergyTendencyInfo();
        private static CEnergyTendencyInfo infoPower = new CEnergyTendencyInfo();

        private delegate void dlgOnRefreshSign();
        private bool gasEnabled = false;
        private bool waterEnabled = false;
        private bool powerEnabled = false;

        private CEnergyTendency energyGas = null;
        private CEnergyTendency energyWater = null;
        private CEnergyTendency energyPower = null;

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
        /// Expects messages of the form "1-5_X_Field". Characters 0–2 are the prefix, character 4
        /// selects G, W or P, and the text from index 6 names the field. For example,
        /// "1-5_P_Consumption" with value "1234.5" sets the power consumption. A message too short
        /// for these substrings makes Substring throw, and parse errors are not caught in this
        /// method.
        /// </summary>
        public void onBroadcast(string _msg, string _value)
        {
            CEnergyTendency myEnergy = null;
            CEnergyTendencyInfo myInfo = null;
            string msg = null;
            msg = _msg.Substring(0, 3);

            if (msg == "1-5")
            {
                msg = _msg.Substring(4, 1);
                switch (msg)
                {
                    case "G":
                        myEnergy = energyGas;
                        myInfo = infoGas;
                        break;
                    case "W":
                        myEnergy = energyWater;
                        myInfo = infoWater;
                        break;
                    case "P":
                        myEnergy = energyPower;
                        myInfo = infoPower;
                        break;
                }

                if (myInfo != null)
                {
                    msg = _msg.Substring(6);
                    switch (msg)
                    {
                        case "Unit":
                            myInfo.myUnit = _value;
                            break;
                        case "PrevYear":
                            // Doubles are parsed with the CultureInfo held by CQuadEnergyGraphics,
                            // while the thresholds below are parsed with the current culture.
                            myInfo.myPrevYear = double.Parse(_value, CQuadEnergyGraphics.CultureInfo);
                            break;
                        case "Consumption":
                            myInfo.myConsumption = double.Parse(_value, CQuadEnergyGraphics.CultureInfo);
                            break;
                        case "LowerThreshold":
                            myInfo.myLowerThreshold = Int32.Parse(_value);
                            break;
                        case "UpperThreshold":
                            myInfo.myUpperThreshold = Int32.Parse(_value);
                            break;
                    }
                }
                // Figures are stored even when the tile does not exist yet. The tile is redrawn
                // only once show has created it.
                if (myEnergy != null && myInfo!= null)
                {
                    myEnergy.RefreshDisplay(myInfo);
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
        /// Reads the children of the root element and skips unknown ones. A repeated element
        /// overwrites the earlier value.
        /// </summary>
        public void onDesignData(byte[] _data)
        {
            XmlReader xml;
            xml = XmlReader.Create(new MemoryStream(_data));
            xml.MoveToContent();
            if (!xml.IsEmptyElement)
            {
                String myParentName = xml.Name;
                while (xml.Read())
                {
                    if (xml.NodeType == System.Xml.XmlNodeType.EndElement && xml.Name == myParentName) break;
                    if (xml.NodeType == System.Xml.XmlNodeType.Element)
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
                                // Only the tile layout belongs to this instance. The background
                                // and icon ids above go into static fields.
                                energyTendencyData = new CEnergyTendencyData(xml);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Flags are only ever set to true here, so a medium enabled by earlier project data stays
        /// enabled.
        /// </summary>
        public void onProjectData(byte[] _data)
        {
            XmlReader xml;
            xml = XmlReader.Create(new MemoryStream(_data));
            xml.MoveToContent();
            if (!xml.IsEmptyElement)
            {
                String myParentName = xml.Name;
                while (xml.Read())
                {
                    if (xml.NodeType == System.Xml.XmlNodeType.EndElement && xml.Name == myParentName) break;
                    if (xml.NodeType == System.Xml.XmlNodeType.Element)
                    {
                        switch (xml.Name)
                        {
                            case "module":
                                string id = xml.GetAttribute("type");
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
        /// Null or empty data is ignored, and any parse error is logged rather than thrown.
        /// </summary>
        public void onUserDefData(byte[] _data)
        {
            try
            {
                if (_data != null && _data.Length != 0)
                {
                    XmlReader xml = XmlReader.Create(new MemoryStream(_data));
                    xml.MoveToContent();
                    if (!xml.IsEmptyElement)
                    {
                        String myParentName = xml.Name;
                        while (xml.Read())
                        {
                            if (xml.NodeType == System.Xml.XmlNodeType.EndElement && xml.Name == myParentName) break;
                            if (xml.NodeType == System.Xml.XmlNodeType.Element)
                            {
                                string myName = xml.Name;
                                switch (myName)
                                {
                                    case "x":
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception _ex)
            {
                CLog.logError(this.GetType().FullName, _ex);
            }
        }
        /// <summary>
        /// Only stores the canvas; nothing is drawn until show. show and clear both use this
        /// canvas, so run must come first.
        /// </summary>
        public void run(System.Windows.Controls.Canvas _display)
        {
            myDisplay = _display;
        }
        /// <summary>
        /// Builds the background, and then one tile for each enabled medium if the layout from
        /// onDesignData is present. If an exception occurs, it is logged and clear removes whatever
        /// was already built.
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
                    // Counts the tiles already placed, so enabled media are packed from the left.
                    // With gas and power enabled and water not, power's left edge is at Width * 1
                    // / 3.
                    int widthPart = 0;
                    if (gasEnabled)
                    {
                        energyGas = new CEnergyTendency(energyTendencyData);
                        energyGas.Caption = "#GAS";
                        energyGas.Icon = myIconGas;
                        // Each tile is a third of the display wide, however many are enabled.
                        // Width and Height are set before run because run sizes the tile's
                        // background from them.
                        energyGas.Width = (myDisplay.Width) / 3;
                        energyGas.Height = (myDisplay.Height);
                        energyGas.SetValue(Canvas.TopProperty, 0.0);
                        energyGas.SetValue(Canvas.LeftProperty, 0.0);
                        // run comes before RefreshDisplay because RefreshDisplay uses the controls
                        // that run creates.
                        energyGas.run(onEnergyGasClick);
                        energyGas.Visibility = Visibility.Visible;
                        myDisplay.Children.Add(energyGas);
                        energyGas.RefreshDisplay(infoGas);
                        widthPart++;
                    }
                    if (waterEnabled)
                    {
                        energyWater = new CEnergyTendency(energyTendencyData);
                        energyWater.Caption = "#WATER";
                        energyWater.Icon = myIconWater;
                        energyWater.Width = (myDisplay.Width) / 3;
                        energyWater.Height = (myDisplay.Height);
                        energyWater.SetValue(Canvas.TopProperty, 0.0);
                        energyWater.SetValue(Canvas.LeftProperty, myDisplay.Width * widthPart / 3);
                        energyWater.run(onEnergyWaterClick);
                        energyWater.Visibility = Visibility.Visible;
                        myDisplay.Children.Add(energyWater);
                        energyWater.RefreshDisplay(infoWater);
                        widthPart++;
                    }
                    if (powerEnabled)
                    {
                        energyPower = new CEnergyTendency(energyTendencyData);
                        energyPower.Caption = "#POWER";
                        energyPower.Icon = myIconPower;
                        energyPower.Width = (myDisplay.Width ) / 3;
                        energyPower.Height = (myDisplay.Height);
                        energyPower.SetValue(Canvas.TopProperty, 0.0);
                        energyPower.SetValue(Canvas.LeftProperty, myDisplay.Width * widthPart / 3);
                        energyPower.run(onEnergyPowerClick);
                        energyPower.Visibility = Visibility.Visible;
                        myDisplay.Children.Add(energyPower);
                        energyPower.RefreshDisplay(infoPower);
                    }
                }
            }
            catch (Exception _ex)
            {
                dalnetix.CLog.logError(this.GetType().FullName, _ex);
                clear();
            }
        }
        /// <summary>
        /// Clears each tile, removes it from the display and sets its field to null, so show can
        /// rebuild it. The background is released last.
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
            catch (Exception _ex)
            {
                CLog.logError(this.GetType().FullName, _ex);
            }
        }

        /// <summary>
        /// Click replies use the "1-4" prefix, which differs from the "1-5" prefix handled in
        /// onBroadcast. G, W or P names the medium, and the value is empty.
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
