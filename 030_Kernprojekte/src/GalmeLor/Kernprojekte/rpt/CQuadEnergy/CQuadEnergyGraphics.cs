/*
 * Shows one energy module at a time (gas, water or power) as a chart in a quad display, with
 * left/right navigation and a configuration overlay. Design XML fills static templates, project
 * XML builds the module list, and user XML restores each module's tariff settings. run() creates
 * the chart and primes every module, show() builds the visible controls, and clear() removes them.
 * A module reads its archive asynchronously while its UpdateFlag is set and draws through
 * onDrawGraph when the data arrives. Tariff edits go through a CConfigEnergyDialog, are uploaded
 * as user XML and force a new read; a six-hour timer reruns the update for all modules.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

using dalnetix;

namespace prileto_quad_energy
{
    class CQuadEnergyGraphics : IQuadContent
    {
        string myTitel;
        int myId;
        Canvas myDisplay;
        
        /// <summary>
        /// True while the quad is in configuration mode; setModule then passes draw = false, and
        /// showConfig adds the config button and caption.
        /// </summary>
        bool myConfigState = false;

        /// <summary>
        /// Set by show and reset by clear; onSetConfigState only adds or removes controls while
        /// this is true.
        /// </summary>
        bool myQuadVisible = false;
        /// <summary>
        /// Position from the last show call, reused when config mode is switched on while the quad
        /// is visible.
        /// </summary>
        int myLastPos = 0;
        /// <summary>
        /// Created anew on every show and set to null on clear, so it is null before the first
        /// show.
        /// </summary>
        CConfigEnergyDialog popupConfig;
        /// <summary>
        /// One-shot timer that onResyncTimer restarts after each run.
        /// </summary>
        System.Timers.Timer resyncTimer = null;

        CQuadSubControl myControl;
        
        /// <summary>
        /// Design templates are static, so design data parsed once is shared by every instance of
        /// this class.
        /// </summary>
        static CEnergyChartData myChartData;
        CEnergyChart myChart;

        static CIconVectorData myBackgroundData;
        CIconVector myBackground;

        static CButtonData myBtnConfigData;
        CButton myBtnConfig;

        static CTextData myTxtConfigData;
        CText myTxtConfig;

        List<CTextData> myXTickList;
        List<CTextData> myYTickList;

        /// <summary>
        /// Order follows the module elements of the project data; myAktModule indexes into it, and
        /// the navigation handlers keep it within 0..Count-1.
        /// </summary>
        List<CEnergyGraphItem> myModuleList;
        int myAktModule = 0;

        public CQuadEnergyGraphics()
        {
            myModuleList = new List<CEnergyGraphItem>();
            // Registers this instance in a static field of CQuadEnergyTendency; a later instance
            // replaces an earlier one.
            CQuadEnergyTendency.SetEnergyGraphics(this);
        }

        public void init(int _id, string _titel)
        {
            myId = _id;
            myTitel = _titel;
        }


        public void onBroadcast(string _msg, string _value)
        {
            // The first three characters address the receiver, and only "1-4" is handled. The
            // fourth character is skipped, so a message such as "1-4:G_Click" yields "G_Click" and
            // selects the gas module.
            string bcDest = _msg.Substring(0, 3);
            if (bcDest == "1-4")
            {
                string info = _msg.Substring(4);
                switch (info)
                {
                    case "G_Click":
                        {
                            setModule(EnergyType.Gas);
                        }
                        break;

                    case "W_Click":
                        {
                            setModule(EnergyType.Water);
                        }
                        break;

                    case "P_Click":
                        {
                            setModule(EnergyType.Power);
                        }
                        break;

                }
            }
        }

        public void onAbortAction()
        {
            // Closes the dialog and the on-screen keyboard without uploading anything.
            popupConfig.hide();
            CTastatur._item.hide();
        }

        public void onSetConfigState(bool _state)
        {
            myConfigState = _state;
            // Controls are only created or removed while the quad is visible; otherwise show and
            // clear act on the new state later.
            if (myQuadVisible)
            {
                if (myConfigState)
                {
                    showConfig(myLastPos);
                }
                else
                {
                    // Leaving config mode removes the overlay and redraws the current module with
                    // drawing switched on.
                    clearConfig();
                    UpdateGraph(myModuleList[myAktModule], true);
                }
            }
        }

        public void onHaltPlugin()
        {
            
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

        public void onDesignData(byte[] _data)
        {
            // Reads only the children of the root element, up to its end tag; unknown element
            // names are skipped.
            using (XmlReader reader = XmlReader.Create(new MemoryStream(_data)))
            {
                reader.MoveToContent();

                if (!reader.IsEmptyElement)
                {
                    string n = reader.Name;

                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == n)
                        {
                            break;
                        }
                        else if (reader.NodeType == XmlNodeType.Element)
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
                                    // The dialog keeps its layout in static fields, so this call
                                    // configures every dialog created later.
                                    CConfigEnergyDialog.loadXmlData(reader);
                                    break;

                            }
                        }
                    }
                }
            }
        }

        public void onProjectData(byte[] _data)
        {
            // Appends one CEnergyGraphItem per module element; calling this twice adds the modules
            // a second time.
            using (XmlReader reader = XmlReader.Create(new MemoryStream(_data)))
            {
                reader.MoveToContent();

                if (!reader.IsEmptyElement)
                {
                    string n = reader.Name;

                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == n)
                        {
                            break;
                        }
                        else if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.Name)
                            {
                                case "module":
                                    {
                                        CEnergyGraphItem item = new CEnergyGraphItem();
                                        string typeStr = reader.GetAttribute("type");
                                        item.Caption = CTranslate.translate(typeStr);
                                        item.RateInfo.Caption = CTranslate.translate(typeStr);
                                        // A type other than the three known keys leaves Type
                                        // unknown and Unit and ID unset, while the caption is
                                        // still the translated attribute.
                                        switch (typeStr)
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
                                        }
                                        // Without an archive attribute, ArchiveID stays 0; a
                                        // non-numeric value makes int.Parse throw out of this
                                        // method.
                                        typeStr = reader.GetAttribute("archive");
                                        if (typeStr != null)
                                        {
                                            item.ArchiveID = int.Parse(typeStr);
                                        }
                                        myModuleList.Add(item);
                                    }
                                    break;

                            }
                        }
                    }
                }
            }
        }


        public void onUserDefData(byte[] _data)
        {
            try
            {
                // Null or empty data leaves every module on its defaults. Parse errors are logged,
                // and modules processed before the error keep their loaded values.
                if (_data != null && _data.Length > 0)
                {
                    using (XmlReader reader = XmlReader.Create(new MemoryStream(_data)))
                    {
                        reader.MoveToContent();

                        if (!reader.IsEmptyElement)
                        {
                            string n = reader.Name;

                            while (reader.Read())
                            {
                                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == n)
                                {
                                    break;
                                }
                                else if (reader.NodeType == XmlNodeType.Element)
                                {
                                    switch (reader.Name)
                                    {
                                        case "module":
                                            {
                                                string id = reader.GetAttribute("id");
                                                foreach (CEnergyGraphItem item in myModuleList)
                                                {
                                                    // Matches the enum name that writeUserDefData writes
                                                    // (Gas, Water or Power); several modules of the same
                                                    // type would all load the same settings.
                                                    if (item.Type.ToString() == id)
                                                    {
                                                        item.loadXMLData(reader);
                                                        // Forces a new archive read on the next UpdateGraph,
                                                        // because the billing date sets the start of the
                                                        // range.
                                                        item.UpdateFlag = true;
                                                    }
                                                }
                                            }
                                            break;

                                    }
                                }
                            }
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
        /// Serialises every module's rate info and charge history and uploads it under this quad's
        /// id; onUserDefData reads the same layout back.
        /// </summary>
        private void writeUserDefData()
        {
            try
            {
                MemoryStream stream = new MemoryStream();

                using (XmlWriter writer = XmlWriter.Create(stream))
                {
                    writer.WriteStartDocument();

                    writer.WriteStartElement("userdef");
                    foreach (CEnergyGraphItem item in myModuleList)
                    {
                        // Module Element
                        writer.WriteStartElement("module");
                        writer.WriteAttributeString("id", item.Type.ToString());
                        // Dates are written as day.month.year; numbers use the default formatting
                        // of the current culture.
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
                }
                // The upload comes after the using block, so the writer has been disposed and its
                // output flushed into the stream.
                CQuadEnvironment._item.uploadUserDef(myId, stream.GetBuffer());
            }
            catch (Exception e)
            {
                CLog.logError(e.ToString());
            }
        }


        private void onWriteUserDef()
        {
            writeUserDefData();
        }

        public void run(Canvas _display)
        {
            myDisplay = _display;
            myXTickList = new List<CTextData>();
            myYTickList = new List<CTextData>();
            // Without chart data no chart is created and no module is primed.
            if (myChartData != null)
            {
                myChart = new CEnergyChart(_display,myChartData, new CEnergyChart.DelegateOnWriteUserDef(onWriteUserDef));
                foreach (CEnergyGraphItem item in myModuleList)
                {
                    // Primes each module with VisibleFlag false: an archive read if its UpdateFlag
                    // is set, otherwise a hidden redraw.
                    UpdateGraph(item, false);
                }
            }
            // 6 * 60 * 60 * 1000 = 21,600,000 ms, which is six hours. With AutoReset off, the next
            // interval starts only when the handler restarts the timer, so runs never overlap.
            resyncTimer = new System.Timers.Timer(6 * 60 * 60 * 1000);
            resyncTimer.AutoReset = false;
            resyncTimer.Elapsed += onResyncTimer;
            resyncTimer.Start();
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread when no synchronizing object
        /// is set.
        /// </summary>
        private void onResyncTimer(object source, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                foreach (CEnergyGraphItem item in myModuleList)
                {
                    UpdateGraph(item, false);
                }
            }
            catch (Exception ex)
            {
                CLog.logError(ex.ToString());
            }
            finally
            {
                // Restarting in finally keeps the refresh cycle alive even when an update throws.
                resyncTimer.Start();
            }
        }

        public void show(int _pos)
        {
            myLastPos = _pos;
            myQuadVisible = true;

            // Each show gets a new dialog, built in run() from the static layout loaded in
            // onDesignData.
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
            catch (Exception e)
            {
                CLog.logError(e.Message);
            }
        }

        public void clear()
        {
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

        public void showGraph(int pos)
        {
            try
            {
                // The navigation control is added first because setModule writes its arrows and
                // caption.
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
                // Draws the selected module once the chart has rebuilt its graph.
                UpdateGraph(myModuleList[myAktModule], true);
            }
            catch (Exception e)
            {
                CLog.logError(e.ToString());
                // Any failure tears down the whole quad, including the dialog.
                clear();
            }
        }

        private void clearGraph()
        {
            try
            {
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
                // First removes legend, axis and icons, then the graph itself.
                myChart.clear();
                myChart.clearGraph();
            }
            catch (Exception e)
            {
                CLog.logError(e.ToString());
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
                    myTxtConfig._text = CTranslate.translate("#configuration") + " " + CTranslate.translate(myModuleList[myAktModule].Type.ToString());
                }
            }
            catch (Exception e)
            {
                CLog.logError(e.ToString());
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
            catch (Exception e)
            {
                CLog.logError(e.ToString());
            }
        }

        /// <summary>
        /// UpdateGraph either starts an archive read or draws cached data, depending on the
        /// module's UpdateFlag.
        /// </summary>
        private void UpdateGraph(CEnergyGraphItem _module, bool _draw)
        {
            // Start of the archive range. DateTime.MinValue is year 1, so adding Year - 2 years
            // lands in the previous year, and then the billing month and day are added. Billing
            // day 15 of month 3 gives day 15 of month 3 last year; because days are added after
            // months, day 31 with month 2 rolls into the following month.
            DateTime since = DateTime.MinValue;
            since = since.AddYears((DateTime.Today.Year - 2));
            since = since.AddMonths(_module.RateInfo.BillingDate.Month - 1);
            since = since.AddDays(_module.RateInfo.BillingDate.Day - 1);
            // Stored on the module so the asynchronous callback still knows whether to show the
            // graph.
            _module.VisibleFlag = _draw;
            // With the flag set, the module reads its archive, clears the flag and calls
            // onDrawGraph when the response arrives; otherwise the cached data are drawn at once.
            if (_module.UpdateFlag)
            {
                _module.onDrawGraph = onDrawGraph;
                _module.ReadArchive(since);
            }
            else
            {
                onDrawGraph(_module);
            }
        }

        private void onDrawGraph(CEnergyGraphItem _module)
        {
            // Recomputes the same start date as UpdateGraph, so the chart's time base matches the
            // range that was read.
            DateTime since = DateTime.MinValue;
            since = since.AddYears((DateTime.Today.Year - 2));
            since = since.AddMonths(_module.RateInfo.BillingDate.Month - 1);
            since = since.AddDays(_module.RateInfo.BillingDate.Day - 1);
            myChart.drawGraph(since, _module.data, _module.RateInfo, _module.VisibleFlag);
        }


        private void onControlLeftClick()
        { 
            // Stops at the first module instead of wrapping around.
            myAktModule--;
            if (myAktModule < 0)
            {
                myAktModule = 0;
            }
            setModule();
        }

        private void onControlRightClick()
        {
            // Stops at the last module instead of wrapping around.
            myAktModule++;
            if (myAktModule > myModuleList.Count - 1)
            {
                myAktModule = myModuleList.Count - 1;
            }
            setModule();
        }

        private void setModule()
        {
            // The chart is updated before the arrows. Drawing is off in config mode; left is
            // active unless the first module is selected, right unless the last one is.
            UpdateGraph(myModuleList[myAktModule], !myConfigState);
            myControl._leftActive = myAktModule > 0;
            myControl._rightActive = myAktModule < myModuleList.Count - 1;
            myControl._text = myModuleList[myAktModule].Caption;
            if (myTxtConfig != null)
            {
                myTxtConfig._text = CTranslate.translate("#configuration") + " " + myModuleList[myAktModule].Caption;
            }
        }

        internal void setModule(EnergyType type)
        {
            // Linear search by type; if no module has that type, the current selection is kept and
            // refreshed.
            int pos = 0;
            foreach (CEnergyGraphItem item in myModuleList)
            {
                if (item.Type == type)
                {
                    myAktModule = pos;
                    break;
                }
                pos++;
            }
            setModule();
        }


        private void onConfig()
        {
            // storeData gives the dialog a copy of the rate info, so the dialog does not edit the
            // module's own object.
            popupConfig.storeData(myModuleList[myAktModule].RateInfo);

            CTastatur._item.show();
            popupConfig._onOk = new CConfigEnergyDialog.dlgOnAction(onSetupOk);
            popupConfig._onAbort = new CConfigEnergyDialog.dlgOnAction(onSetupAbort);
            popupConfig.show();
        }

        /// <summary>
        /// Closes the dialog and keyboard, uploads the settings of all modules, then forces an
        /// archive read for the current module without showing it.
        /// </summary>
        public void onSetupOk()
        {
            popupConfig.hide();
            CTastatur._item.hide();
            writeUserDefData();
            myModuleList[myAktModule].UpdateFlag = true;
            UpdateGraph(myModuleList[myAktModule], false);
        }

        public void onSetupAbort()
        {
            popupConfig.hide();
            CTastatur._item.hide();
        }
    }
}
