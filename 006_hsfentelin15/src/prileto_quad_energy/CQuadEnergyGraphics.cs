/*
 * Shows a tile that charts gas, water or power consumption for one module at a time, and lets the
 * user edit each module's tariff. Design XML fills shared static templates for the chart,
 * background and config controls. Project XML builds the module list, and user XML restores saved
 * tariff settings, which writeUserDefData serializes and uploads again. run must follow these
 * loads: it creates the chart, updates every module and starts a six-hour resync timer. show and
 * clear then build and tear down the visible controls. All drawing goes through UpdateGraph, which
 * derives the billing date, reloads the archive when a module is flagged, and draws only the
 * selected module visibly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Xml;
using System.Windows.Controls;
using System.Globalization;
using System.Threading;
using Selsatia.HomeServer.Quad.Lib.UserData;
using Selsatia.Common.L10N;
using dalnetix;
using dalnetix.UI;
using Selsatia.Common.Lang;

namespace prileto_quad_energy
{
    class CQuadEnergyGraphics : ILocalizableQuadContent
    {
        /// <summary>
        /// Culture shared by all instances. It starts as the creating thread's culture and is
        /// replaced on each culture change.
        /// </summary>
        public static CultureInfo
            CultureInfo = Thread.CurrentThread.CurrentCulture;

        /// <summary>
        /// Templates parsed from design XML. They are static, so every instance shares whatever the
        /// last onDesignData call loaded. A null myChartData makes run skip creating the chart.
        /// </summary>
        private static CEnergyChartData myChartData = null;
        private static CIconVectorData myBackgroundData = null;
        private static CButtonData myBtnConfigData = null;
        private static CTextData myTxtConfigData = null;

        string myTitel;
        int myId;
        Canvas myDisplay;
        /// <summary>
        /// True while config mode is on. It decides whether setModule draws the selected module
        /// visibly and whether show adds the config controls.
        /// </summary>
        bool myConfigState;
        /// <summary>
        /// Set by show and cleared by clear. Timer and culture redraws check it before drawing
        /// anything visibly.
        /// </summary>
        bool myQuadVisible;
        /// <summary>
        /// Position from the last show call, reused when config mode is switched on while the tile
        /// is already shown.
        /// </summary>
        int myLastPos;

        /// <summary>
        /// Created fresh in each show and released in clear, so it is null while the tile is
        /// hidden.
        /// </summary>
        CConfigEnergyDialog popupConfig;

        /// <summary>
        /// One-shot timer that is restarted after each tick and drives the periodic redraw.
        /// </summary>
        System.Timers.Timer resyncTimer;
        private CQuadSubControl myControl;
        private CEnergyChart myChart;
        private CIconVector myBackground;
        private CButton myBtnConfig;
        private CText myTxtConfig;
        private List<CTextData> myXTickList;
        private List<CTextData> myYTickList;

        /// <summary>
        /// Modules in project-XML order. This order is the left/right navigation order, and
        /// myAktModule indexes into it directly, so drawing expects at least one module.
        /// </summary>
        private List<CEnergyGraphItem> myModuleList;
        private int myAktModule;


        public CQuadEnergyGraphics()
        {
            // Created here because onProjectData appends to it and onUserDefData searches it.
            myModuleList = new List<CEnergyGraphItem>();

            // Hands this instance to CQuadEnergyTendency as soon as it is built.
            CQuadEnergyTendency.SetEnergyGraphics(this);
        }

        #region I_CQuadContent

        public void init(int _id, string _titel) 
        {
            myId = _id;
            myTitel = _titel;
        }

        public void onBroadcast(string _msg, string _value) 
        {
            // The first three characters are a sender tag. For "1-4" the character at index 3 is
            // skipped and the rest names the click, so "1-4.G_Click" becomes "G_Click" and selects
            // the gas module. Other senders and unknown clicks are ignored.
            String hsg = _msg.Substring(0, 3);
            if (hsg == "1-4")
            {
                _msg = _msg.Substring(4);
                switch (_msg)
                {
                    case "G_Click":
                        setModule(EnergyType.Gas);
                        break;

                    case "W_Click":
                        setModule(EnergyType.Water);
                        break;

                    case "P_Click":
                        setModule(EnergyType.Power);
                        break;
                }
            }
        }

        public void onAbortAction() 
        {
            // Only an open dialog is hidden, but the on-screen keyboard is hidden in every case.
            if (popupConfig != null && popupConfig.IsVisible)
            {
                popupConfig.hide();
            }

            CTastatur._item.hide();
        }

        public void onSetConfigState(bool _state) 
        {
            myConfigState = _state;

            // While the tile is hidden only the flag changes, and show applies it later.
            if (myQuadVisible)
            {
                if (myConfigState)
                {
                    showConfig(myLastPos);
                }
                else
                {
                    // Leaving config mode removes the button and text, then redraws the current
                    // module visibly, replacing the hidden draw that setModule makes in config
                    // mode.
                    clearConfig();

                    UpdateGraph(myModuleList[myAktModule], true);
                }
            }
        }

        public void onHaltPlugin() 
        {
        }

        #endregion // I_CQuadContent

        #region I_CFwPlugin

        public int _id
        {
            get { return myId; }
            set { myId = value; }
        }

        public string _title
        {
            get { return myTitel; }
            set { myTitel = value;}
        }

        public void onDesignData(byte[] _data)
        {
            // Each child element of the root fills one static template. Unknown elements are
            // skipped, a repeated element overwrites the earlier one, and the loop stops at the
            // root's end tag.
            XmlReader reader = XmlReader.Create(new MemoryStream(_data));
           
            reader.MoveToContent();

            // An empty root element leaves every template unchanged.
            if (!reader.IsEmptyElement)
            {
                string nodeName = reader.Name;
                while (reader.Read())
                {
                    if ((reader.NodeType == XmlNodeType.EndElement) && (reader.Name == nodeName))
                    {
                        break;
                    }

                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.Name)
                        {
                            case "ico_bg":
                                myBackgroundData = new CIconVectorData(reader);
                                break;

                            case "btn_config":
                                myBtnConfigData = new CButtonData(reader);
                                break;

                            case "txt_config":
                                myTxtConfigData = new CTextData(reader);
                                break;

                            case "chart":
                                CLog.logInfo("chart");
                                myChartData = new CEnergyChartData(reader);
                                break;

                            case "popup_config":
                                // The dialog layout goes to CConfigEnergyDialog's static loader
                                // instead of being stored here.
                                CConfigEnergyDialog.loadXmlData(reader);
                                break;

                            default: break;
                        }
                    }
                }
            }
        }

        public void onProjectData(byte[] _data)
        {
            XmlReader reader = XmlReader.Create(new MemoryStream(_data));

            reader.MoveToContent();

            if (!reader.IsEmptyElement)
            {
                string nodeName = reader.Name;
                while (reader.Read())
                {
                    if ((reader.NodeType == XmlNodeType.EndElement) && (reader.Name == nodeName))
                    {
                        break;
                    }

                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.Name)
                        {
                            case "module":
                                // Each module element appends one item, so repeated elements or
                                // repeated calls add further items.
                                CEnergyGraphItem item = new CEnergyGraphItem();

                                string attr = reader.GetAttribute("type");

                                // With UseL10N on, the raw key such as "#GAS" is stored as the
                                // caption; otherwise its translation is stored.
                                item.Caption = (CQuadEnvironment._item.UseL10N) ? attr : CTranslate.translate(attr); 
                                item.RateInfo.Caption = (CQuadEnvironment._item.UseL10N) ? attr : CTranslate.translate(attr);

                                // The key sets the type, unit and one-letter rate id. An
                                // unrecognised key leaves the item's defaults.
                                switch (attr)
                                {
                                    case "#GAS":
                                        item.Type = EnergyType.Gas;
                                        item.RateInfo.Unit = "kWh";
                                        item.RateInfo.ID = "G";
                                        break;

                                    case "#WATER":
                                        item.Type = EnergyType.Water;
                                        item.RateInfo.Unit = "m³";
                                        item.RateInfo.ID = "W";
                                        break;

                                    case "#POWER":
                                        item.Type = EnergyType.Power;
                                        item.RateInfo.Unit = "kWh";
                                        item.RateInfo.ID = "P";
                                        break;

                                    default: break;
                                }

                                // Without an archive attribute the item keeps its default
                                // ArchiveID.
                                attr = reader.GetAttribute("archive");
                                if (attr != null)
                                {
                                    item.ArchiveID = int.Parse(attr);
                                }

                                myModuleList.Add(item);
                                break;

                            default: break;
                        }
                    }
                }
            }
        }

        public void onUserDefData(byte[] _data)
        {
            try
            {
                // Null or empty data is ignored. A parse failure is logged, and modules already
                // loaded before it keep their new values.
                if ((_data != null) && (_data.Length > 0))
                {
                    XmlReader reader = XmlReader.Create(new MemoryStream(_data));

                    reader.MoveToContent();

                    if (!reader.IsEmptyElement)
                    {
                        string nodeName = reader.Name;
                        while (reader.Read())
                        {
                            if ((reader.NodeType == XmlNodeType.EndElement) && (reader.Name == nodeName))
                            {
                                break;
                            }

                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                switch (reader.Name)
                                {
                                    case "module":
                                        // The id attribute is compared with EnergyType names such
                                        // as "Gas", the same text writeUserDefData writes. Every
                                        // module of that type loads the element.
                                        string typeString = reader.GetAttribute("id");

                                        foreach (CEnergyGraphItem item in myModuleList)
                                        {
                                            if (item.Type.ToString() == typeString)
                                            {
                                                item.loadXMLData(reader);
                                                // Flags the module so the next UpdateGraph re-reads
                                                // its archive with the restored settings.
                                                item.UpdateFlag = true;
                                            }
                                        }

                                        break;

                                    default: break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                CLog.logError(GetType().FullName, e);
            }
        }

        /// <summary>
        /// Writes one module element per item with its tariff, pending changes, previous figures,
        /// thresholds and one history child per past charge, then uploads the bytes under this
        /// tile's id. Dates in the module element use dd.MM.yyyy, and numbers use their default
        /// ToString. If an error occurs before the upload, it is logged and nothing is sent.
        /// </summary>
        private void writeUserDefData()
        {
            try
            {
                MemoryStream ms = new MemoryStream();
                XmlWriter writer = XmlWriter.Create(ms);

                writer.WriteStartDocument();
                writer.WriteStartElement("userdef");

                foreach (CEnergyGraphItem item in myModuleList)
                {
                    writer.WriteStartElement("module");

                    writer.WriteAttributeString("id", item.Type.ToString());
                    writer.WriteAttributeString("billing_date", item.RateInfo.BillingDate.ToString("dd.MM.yyyy"));
                    writer.WriteAttributeString("base_charge", item.RateInfo.BaseCharge.ToString());
                    writer.WriteAttributeString("price_per_unit", item.RateInfo.PricePerUnit.ToString());
                    writer.WriteAttributeString("tax", item.RateInfo.Tax.ToString());

                    writer.WriteAttributeString("price_mode", item.RateInfo.PriceMode.ToString());
                    writer.WriteAttributeString("next_basecharge", item.RateInfo.NextBasicCharge.ToString());
                    writer.WriteAttributeString("next_ppu", item.RateInfo.NextPricePerUnit.ToString());
                    writer.WriteAttributeString("next_tax", item.RateInfo.NextTax.ToString());
                    writer.WriteAttributeString("change_basecharge", item.RateInfo.ChangeBasicCharge.ToString("dd.MM.yyyy"));
                    writer.WriteAttributeString("change_ppu", item.RateInfo.ChangePricePerUnit.ToString("dd.MM.yyyy"));
                    writer.WriteAttributeString("change_tax", item.RateInfo.ChangeTax.ToString("dd.MM.yyyy"));

                    writer.WriteAttributeString("previous_consumption", item.RateInfo.PreviousConsumption.ToString());
                    writer.WriteAttributeString("previous_price", item.RateInfo.PreviousPrice.ToString());

                    writer.WriteAttributeString("lower_threshold", item.RateInfo.LowerThreshold.ToString());
                    writer.WriteAttributeString("upper_threshold", item.RateInfo.UpperThreshold.ToString());

                    foreach (CEnergieCharge charge in item.RateInfo.ChargeList)
                    {
                        writer.WriteStartElement("history");

                        writer.WriteAttributeString("validto_date", charge.ValidTo.ToString());
                        writer.WriteAttributeString("base_charge", charge.BaseCharge.ToString());
                        writer.WriteAttributeString("price_per_unit", charge.PricePerUnit.ToString());
                        writer.WriteAttributeString("tax", charge.Tax.ToString());

                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
                writer.WriteEndDocument();
                // Closing flushes the writer into ms, so the buffer is read only after this line.
                writer.Close();

                CQuadEnvironment._item.uploadUserDef(myId, ms.GetBuffer());

            }
            catch (Exception e)
            {
                CLog.logError(GetType().FullName, e);
            }
        }

        /// <summary>
        /// Passed to the chart in run as a callback that saves user data.
        /// </summary>
        private void onWriteUserDef()
        {
            writeUserDefData();
        }

        public void run(Canvas _display)
        {
            myDisplay = _display;

            myXTickList = new List<CTextData>();
            myYTickList = new List<CTextData>();

            // Without chart design data no chart is created. Otherwise every module is updated
            // hidden (draw false), so archives are read before the tile is first shown.
            if (myChartData != null)
            {
                myChart = new CEnergyChart(_display, myChartData, onWriteUserDef);

                foreach (CEnergyGraphItem item in myModuleList)
                {
                    UpdateGraph(item, false);
                }
            }

            // 6 × 60 = 360 minutes, and 360 × 1000 × 60 = 21,600,000 ms, which is six hours.
            const int minutesInSixHours = 6*60;

            resyncTimer = new System.Timers.Timer(minutesInSixHours * 1000 * 60);
            // AutoReset false, together with the restart in onResyncTimer's finally, starts the
            // next interval only after a tick has finished, so ticks cannot overlap.
            resyncTimer.AutoReset = false;
            resyncTimer.Elapsed += new System.Timers.ElapsedEventHandler(onResyncTimer);
            resyncTimer.Start();
        }

        private void onResyncTimer(object source, System.Timers.ElapsedEventArgs args)
        {
            try
            {
                // Elapsed runs on a thread-pool thread, so the redraw is marshalled to the
                // display's dispatcher. Only the selected module of a shown tile that was already
                // visible is drawn visibly; the others are refreshed hidden.
                myDisplay.Dispatcher.Invoke(new Action(() =>
                {
                    foreach (CEnergyGraphItem item in myModuleList)
                    {
                        UpdateGraph(item, myQuadVisible && item == myModuleList[myAktModule] && item.VisibleFlag);
                    }
                }));
            }
            catch (Exception ex)
            {
                CLog.logError(GetType().FullName, ex);
            }
            finally
            {
                // Restarting in finally keeps the cycle going even when a redraw throws.
                resyncTimer.Start();
            }
        }

        public void show(int _pos) 
        {
            myLastPos = _pos;

            myQuadVisible = true;

            // The dialog is created before the graph because onConfig, reached through the config
            // button, uses it.
            popupConfig = new CConfigEnergyDialog();

            try
            {
                popupConfig.run();

                showGraph(_pos);

                if (myConfigState)
                {
                    showConfig(_pos);
                }
            }
            catch (Exception ex)
            {
                CLog.logError(GetType().FullName, ex);
            }
        }

        public void clear() 
        {
            // Cleared first so later timer and culture redraws stop drawing this tile visibly.
            myQuadVisible = false;

            if (popupConfig != null)
            {
                popupConfig.clear();
                popupConfig = null;
            }

            clearGraph();

            if (myConfigState)
            {
                clearConfig();
            }
        }

        /// <summary>
        /// Adds the navigation control, then selects the current module, which sets the arrows and
        /// caption. It then adds the background, runs the chart and redraws the module. Any failure
        /// tears everything down through clear.
        /// </summary>
        public void showGraph(int pos) 
        {
            try
            {
                myControl = new CQuadSubControl();

                myDisplay.Children.Add(myControl);

                myControl.run(onControlLeftClick, onControlRightClick);

                setModule();

                if (myBackgroundData != null)
                {
                    myBackground = new CIconVector(myBackgroundData);
                    myBackground.run(myDisplay);
                }

                myChart.run();

                // Draws visibly even in config mode, after setModule's draw for that mode.
                UpdateGraph(myModuleList[myAktModule], true);
            }
            catch (Exception ex)
            {
                CLog.logError(GetType().FullName, ex);

                clear();
            }
        }

        private void clearGraph()
        {
            try
            {
                // Each control is cleared and nulled, so a second clearGraph call skips it.
                if (myBackground != null)
                {
                    myBackground.clear();
                    myBackground = null;
                }

                if (myControl != null)
                {
                    myControl.clear();
                    myDisplay.Children.Remove(myControl);
                    myControl = null;
                }

                myChart.clear();

                myChart.clearGraph();
            }
            catch (Exception ex)
            {
                CLog.logError(GetType().FullName, ex);
            }
        }

        public void showConfig(int pos) 
        {
            try
            {
                if (myBtnConfigData != null)
                {
                    myBtnConfig = new CButton(myBtnConfigData);
                    myBtnConfig.run(myDisplay, onConfig);
                }

                if (myTxtConfigData != null)
                {
                    myTxtConfig = new CText(myTxtConfigData);
                    myTxtConfig.run(myDisplay);
                    // The text is the translated "#configuration" followed by the translated
                    // caption of the current module. setModule and OnCultureChanged rewrite it
                    // when these change.
                    myTxtConfig._text = CTranslate.translate("#configuration") + " " + CTranslate.translate(myModuleList[myAktModule].Caption);
                }
            }
            catch (Exception ex)
            {
                CLog.logError(GetType().FullName, ex);

                clear();
            }
        }

        private void clearConfig()
        {
            try
            {
                if (myBtnConfig != null)
                {
                    myBtnConfig.clear();
                    myBtnConfig = null;
                }

                if (myTxtConfig != null)
                {
                    myTxtConfig.clear();
                    myTxtConfig = null;
                }
            }
            catch (Exception ex)
            {
                CLog.logError(GetType().FullName, ex);
            }
        }

        private void UpdateGraph(CEnergyGraphItem _module, bool _draw)
        {
            // to starts at DateTime.MinValue, January 1 of year 1. With years 2, adding Y − 2
            // years gives year Y − 1 for the current year Y; with years 1 it gives year Y. Adding
            // month − 1 months and day − 1 days then reaches the billing day, so billing day 15 of
            // month 3 gives March 15. to is therefore this year's billing date once today is past
            // it by day of year, and last year's date otherwise, including on the billing day
            // itself.
            DateTime to = DateTime.MinValue;
            int years = 2;
            if (DateTime.Today.DayOfYear > _module.RateInfo.BillingDate.DayOfYear)
            {
                years = 1;
            }
            to = to.AddYears(DateTime.Today.Year - years);
            to = to.AddMonths(_module.RateInfo.BillingDate.Month - 1);
            to = to.AddDays(_module.RateInfo.BillingDate.Day - 1);

            // Stored on the item because onDrawGraph reads the visibility from there.
            _module.VisibleFlag = _draw;

            // Only flagged modules reload. onDrawGraph is attached to the item before ReadArchive
            // runs, and the chart is also drawn at once with the current data.
            if (_module.UpdateFlag)
            {
                _module.onDrawGraph = onDrawGraph;

                _module.ReadArchive(to);
            }

            onDrawGraph(_module);
        }

        private void onDrawGraph(CEnergyGraphItem _module)
        {
            // Recomputes to with the same rule as UpdateGraph, because only the module is passed
            // in.
            DateTime to = DateTime.MinValue;
            int years = 2;
            if (DateTime.Today.DayOfYear > _module.RateInfo.BillingDate.DayOfYear)
            {
                years = 1;
            }
            to = to.AddYears(DateTime.Today.Year - years);
            to = to.AddMonths(_module.RateInfo.BillingDate.Month - 1);
            to = to.AddDays(_module.RateInfo.BillingDate.Day - 1);

            myChart.drawGraph(to, _module.data, _module.RateInfo, _module.VisibleFlag);
        }

        private void onControlLeftClick()
        {
            // Clamped at 0, so pressing left on the first module only redraws it.
            myAktModule--;

            if (myAktModule < 0)
            {
                myAktModule = 0;
            }

            setModule();
        }

        private void onControlRightClick()
        {
            // Clamped at the last index, so pressing right on the last module only redraws it.
            myAktModule++;

            if (myAktModule > myModuleList.Count - 1)
            {
                myAktModule = myModuleList.Count - 1;
            }

            setModule();
        }

        private void setModule()
        {        
            // Draws hidden in config mode and visibly otherwise. The arrows follow the index: with
            // three modules, index 0 enables only right and index 2 enables only left.
            UpdateGraph(myModuleList[myAktModule], ! myConfigState);

            myControl._leftActive = (myAktModule > 0);
            myControl._rightActive = (myAktModule < myModuleList.Count - 1);
            myControl._text = myModuleList[myAktModule].Caption;

            if (myTxtConfig != null)
            {
                myTxtConfig._text = CTranslate.translate("#configuration") + " " + CTranslate.translate(myModuleList[myAktModule].Caption);
            }
        }

        internal void setModule(EnergyType type)
        {
            // If no module has the type, myAktModule is unchanged and the current module is
            // redrawn.
            int count = 0;

            foreach (CEnergyGraphItem item in myModuleList)
            {
                if (item.Type == type)
                {
                    myAktModule = count;
                    break;
                }

                count++;
            }

            setModule();
        }

        private void onConfig()
        {
            // The dialog receives the current module's RateInfo. The keyboard is shown, and the ok
            // and abort callbacks are wired again on each open.
            popupConfig.storeData(myModuleList[myAktModule].RateInfo);

            CTastatur._item.show();

            popupConfig._onOk = this.onSetupOk;
            popupConfig._onAbort = this.onSetupAbort;

            popupConfig.show();
        }

        #endregion // I_CFwPlugin

        public void onSetupOk()
        {
            popupConfig.hide();
            CTastatur._item.hide();

            // Saves every module, then flags the edited one so that its archive is read again by
            // the hidden update that follows.
            writeUserDefData();

            myModuleList[myAktModule].UpdateFlag = true;

            UpdateGraph(myModuleList[myAktModule], false);
        }

        public void onSetupAbort()
        {
            popupConfig.hide();
            CTastatur._item.hide();
        }

        public void OnCultureChanged(CultureEventArgs args)
        {
            // Each module is updated again with the same visibility rule as the resync timer. Then
            // the config text and the dialog are localized again if they are visible.
            CultureInfo = args.Culture;

            foreach (var module in myModuleList)
            {
                UpdateGraph(module, myQuadVisible && module == myModuleList[myAktModule] && module.VisibleFlag);
            }

            if (myTxtConfig != null && myTxtConfig.IsVisible)
            {
                myTxtConfig._text = CTranslate.translate("#configuration") + " " + CTranslate.translate(myModuleList[myAktModule].Caption);                
            }

            if (popupConfig != null && popupConfig.IsVisible)
            {
                popupConfig.Localize();
            }
        }
    }
}
