/*
 * Supplies the configuration plugin for a chart with up to three lines and one or two y-axes. It
 * holds the axis scaling, reload spans and line list, and shows them in the host's property grid
 * through fields bound by property name. Init has to run first, since it creates the shared
 * compression, axis and axis-count objects, builds the axis groups and reads the available colors;
 * LoadFromArray then rebuilds state from stored XML, and SaveToArray writes the same layout back.
 * The tree side works on lineList through GetChilds, CreateChild and DeleteChild. OnSelectChild
 * records the chosen line in selectedLine, so that DropOverGrid can bind dropped items to that
 * line's links.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using de.welvavia.config_framework;
using System.IO;

namespace diagramm_config
    {
   

    public class CDiagramm : IPlugin  // Config-DLL, das Interface IPlugin muss implementiert werden
        {
        /// <summary>
        /// Points at the object whose Init ran most recently; nothing else in this class assigns
        /// it.
        /// </summary>
        public static CDiagramm instance;

        /// <summary>
        /// Lines in display and save order; GetChilds, SaveToArray and GetLinks all walk it.
        /// CreateChild and CanAddChilds cap it at three entries, while LoadFromArray appends
        /// without that cap.
        /// </summary>
        private List<CLine> lineList = new List<CLine>();
        /// <summary>
        /// compList, axisList and axisCountList stay null until Init fills them with the shared
        /// singletons; the choice fields in the grid and the id lookups in LoadFromArray depend on
        /// them.
        /// </summary>
        private List<CCompresion> compList;
        private List<CAxis> axisList;
        /// <summary>
        /// Min and max fields of each axis, kept apart from their group so the minmax_enabled
        /// setters can switch their visibility together.
        /// </summary>
        private List<CGridFieldStandard> minmaxList1 = new List<CGridFieldStandard>();
        private List<CGridFieldStandard> minmaxList2 = new List<CGridFieldStandard>();
        private List<CAxisCount> axisCountList;
        /// <summary>
        /// Colors offered for lines, read from the XML passed to Init; lines refer to them by id.
        /// </summary>
        private List<CColor> colorList = new List<CColor>();

        /// <summary>
        /// Created with the object rather than in Init, so OnSelectNode adds the same group
        /// instances each time, and setters can toggle their visibility whenever they run.
        /// </summary>
        private CGridFieldGroup groupAxis1 = new CGridFieldGroup(0, CQConfig.FW.Translate("#0-3_yAxis1"), true);
        private CGridFieldGroup groupAxis2 = new CGridFieldGroup(1, CQConfig.FW.Translate("#0-3_yAxis2"), true);


        #region "Eigenschaften/Properties"

        /// <summary>
        /// Line last opened in OnSelectChild; DropOverGrid writes dropped ids into its links and
        /// does nothing while this is null.
        /// </summary>
        private CLine selectedLine = null;

        /// <summary>
        /// LoadFromArray assigns these backing fields directly, which skips the visibility updates
        /// that the minmax_enabled setters perform.
        /// </summary>
        int _yAxis1_min;
        int _yAxis2_min;
        int _yAxis1_max;
        int _yAxis2_max;
        bool _yAxis1_minmax_enabled;
        bool _yAxis2_minmax_enabled;

        /// <summary>
        /// Decimal places per axis; the setters keep them within 0 to 3, but a prec attribute read
        /// by LoadFromArray is stored without that check.
        /// </summary>
        int _yAxis1_komma;
        int _yAxis2_komma;
        string _yAxis1_unit = "";
        string _yAxis2_unit = "";


        /// <summary>
        /// Reload spans as plain integers, read from and written to the span attributes of the
        /// archiv_* elements under reload.
        /// </summary>
        int _reload_hour;
        int _reload_day;
        int _reload_week;
        int _reload_month;
        int _reload_year;

        // Achse Min
        public int yAxis1_min { get
                                    {
                                    return _yAxis1_min;
                                    }
                                set
                                    {
                                    _yAxis1_min = value;
                                    } 
                                }
        // Achse2 Min
        public int yAxis2_min
            {
            get
                {
                return _yAxis2_min;
                }
            set
                {
                _yAxis2_min = value;
                }
            }

        // Achse Max
        public int yAxis1_max
            {
            get
                {
                return _yAxis1_max;
                }
            set
                {
                _yAxis1_max = value;
                }
            }
        // Achse2 Max
        public int yAxis2_max
            {
            get
                {
                return _yAxis2_max;
                }
            set
                {
                _yAxis2_max = value;
                }
            }

        // Achse Min/Max Ein/Aus
        public bool yAxis1_minmax_enabled
            {
            get { return _yAxis1_minmax_enabled; }
            set { 

                  // Each min/max field of axis 1 follows the flag, so disabling hides the inputs
                  // but keeps their values; SaveToArray then leaves min and max out.
                  _yAxis1_minmax_enabled = value;

                   // Sichbarkeit gegenüber GUI aktualisieren
                  foreach (var v in minmaxList1)   
                      {
                      v.Visible = value; 
                      }
                  }
            }

        // Achse2 Min/Max Ein/Aus
        public bool yAxis2_minmax_enabled
            {
            get { return _yAxis2_minmax_enabled; }
            set
                {

                // Same pattern as axis 1, applied to minmaxList2; Init assigns this property to
                // itself to bring the fields in line with the stored flag.
                _yAxis2_minmax_enabled = value;

                // Sichbarkeit gegenüber GUI aktualisieren
                foreach (var v in minmaxList2)
                    {
                    v.Visible = value;
                    }
                }
            }

        // Anzahl Kommastellen 
        public int yAxis1_komma
            {
            get
                {
                return _yAxis1_komma;
                }
            set
                {
                // Values outside 0 to 3 are dropped without an error, so the previous count stays;
                // for example, setting 5 while 2 is stored leaves 2.
                if ((value <= 3)&&(value >= 0))
                    {
                    _yAxis1_komma = value;
                    }
                }
            }


        // Anzahl Kommastellen 
        public int yAxis2_komma
            {
            get
                {
                return _yAxis2_komma;
                }
            set
                {
                // Same 0 to 3 range as axis 1, with the same silent rejection.
                if ((value <= 3) && (value >= 0))
                    {
                    _yAxis2_komma = value;
                    }
                }
            }
        // Einheiten Achse1
        public string yAxis1_unit
            {
            get
                {
                return _yAxis1_unit;
                }
            set
                {
                _yAxis1_unit = value;
                }
            }
        // Einheiten Achse2
        public string yAxis2_unit
            {
            get
                {
                return _yAxis2_unit;
                }
            set
                {
                _yAxis2_unit = value;
                }
            }
        // Nachladung
        public int reload_hour
            {
            get
                {
                return _reload_hour;
                }
            set
                {
                _reload_hour = value;
                }
            }
        public int reload_day
            {
            get
                {
                return _reload_day;
                }
            set
                {
                _reload_day = value;
                }
            }
        public int reload_week
            {
            get
                {
                return _reload_week;
                }
            set
                {
                _reload_week = value;
                }
            }
        public int reload_month
            {
            get
                {
                return _reload_month;
                }
            set
                {
                _reload_month = value;
                }
            }
        public int reload_year
            {
            get
                {
                return _reload_year;
                }
            set
                {
                _reload_year = value;
                }
            }


        /// <summary>
        /// Starts at the axis1 singleton; the setter is what shows or hides the second axis group
        /// and each line's axis chooser.
        /// </summary>
        private CAxisCount _axis_count = CAxisCount.axis1;
        public CAxisCount axis_count
            {
            get { return _axis_count; }
            set {
                _axis_count = value;
                // Only the two known singletons change visibility; any other value is stored but
                // leaves visibility as it was.
                if(value == CAxisCount.axis1)
                {
                    // Hiding each line's axis chooser in one-axis mode matches SaveToArray, which
                    // writes a per-line axis only when there are two axes.
                    groupAxis2.Visible = false;
                    foreach (CLine l in lineList)
                        {
                        l.axisGridField.Visible = false;
                        }
                    }
                if (value == CAxisCount.axis2)
                    {
                    groupAxis2.Visible = true;
                    foreach (CLine l in lineList)
                        {
                        l.axisGridField.Visible = true;
                        }
                    }
                }
            }
    
        #endregion "Eigenschaften/Properties"


        public void Init(string _defaultLang, XmlReader _configXml, CPluginImageManager _pim)    // Initialisieren
            {
            // Recorded first, so code that reaches this plugin through the static field sees this
            // object.
            instance = this;

            // The compression objects are rebuilt on every call, while the axis and axis-count
            // singletons below are built once, guarded by CAxis.axis1. The numbers are the calc
            // codes that LoadFromArray matches and SaveToArray writes.
            CCompresion.compression_avg = new CCompresion(2);
            CCompresion.compression_min = new CCompresion(1);
            CCompresion.compression_max = new CCompresion(3);

            if (CAxis.axis1 == null)
                {
                CAxis.axis1 = new CAxis(1, "#0-3_yAxis1");
                CAxis.axis2 = new CAxis(2, "#0-3_yAxis2");

                CAxisCount.axis1 = new CAxisCount(1, "#0-3_yAxisCount1");
                CAxisCount.axis2 = new CAxisCount(2, "#0-3_yAxisCount2");
                }

            // The order min, max, avg is the order in which the compression choices are handed to
            // the field in OnSelectChild.
            compList = new List<CCompresion>(new CCompresion[] { CCompresion.compression_min, CCompresion.compression_max ,CCompresion.compression_avg });
            axisList = new List<CAxis>(new CAxis[] { CAxis.axis1, CAxis.axis2 });
            axisCountList = new List<CAxisCount>(new CAxisCount[] { CAxisCount.axis1, CAxisCount.axis2 });
            
            // 1. Y-Achse Einstellungen
            groupAxis1.Add(new CGridFieldCheckbox(11, CQConfig.FW.Translate("#0-3_yAxis1_minmax_enabled"), CQConfig.FW.Translate("#0-3_yAxis1_minmax_enabled_comment"), this, "yAxis1_minmax_enabled"));
            // The last argument is a plain string naming the property of the given object that the
            // field is bound to, so it has to stay in step with the property names above.
            minmaxList1.Add(new CGridFieldStandard(2, CQConfig.FW.Translate("#0-3_yAxis1_min"), CQConfig.FW.Translate("#0-3_yAxis1_min_comment"), this, "yAxis1_min"));
            minmaxList1.Add(new CGridFieldStandard(3, CQConfig.FW.Translate("#0-3_yAxis1_max"), CQConfig.FW.Translate("#0-3_yAxis1_max_comment"), this, "yAxis1_max"));
            groupAxis1.Add(minmaxList1[0]);
            groupAxis1.Add(minmaxList1[1]);

            groupAxis1.Add(new CGridFieldStandard(4, CQConfig.FW.Translate("#0-3_yAxis1_komma"), CQConfig.FW.Translate("#0-3_yAxis1_komma_comment"), this, "yAxis1_komma"));
            groupAxis1.Add(new CGridFieldStandard(6, CQConfig.FW.Translate("#0-3_yAxis1_unit"), CQConfig.FW.Translate("#0-3_yAxis1_unit_comment"), this, "yAxis1_unit"));

            // 2. Y-Achse Einstellungen
            groupAxis2.Add(new CGridFieldCheckbox(11, CQConfig.FW.Translate("#0-3_yAxis1_minmax_enabled"), CQConfig.FW.Translate("#0-3_yAxis1_minmax_enabled_comment"), this, "yAxis2_minmax_enabled"));
            // The second axis reuses the axis-1 caption and comment keys, while the bound property
            // names point at the yAxis2 members.
            minmaxList2.Add(new CGridFieldStandard(2, CQConfig.FW.Translate("#0-3_yAxis1_min"), CQConfig.FW.Translate("#0-3_yAxis1_min_comment"), this, "yAxis2_min"));
            minmaxList2.Add(new CGridFieldStandard(3, CQConfig.FW.Translate("#0-3_yAxis1_max"), CQConfig.FW.Translate("#0-3_yAxis1_max_comment"), this, "yAxis2_max"));
            groupAxis2.Add(minmaxList2[0]);
            groupAxis2.Add(minmaxList2[1]);

            groupAxis2.Add(new CGridFieldStandard(4, CQConfig.FW.Translate("#0-3_yAxis1_komma"), CQConfig.FW.Translate("#0-3_yAxis1_komma_comment"), this, "yAxis2_komma"));
            groupAxis2.Add(new CGridFieldStandard(5, CQConfig.FW.Translate("#0-3_yAxis1_unit"), CQConfig.FW.Translate("#0-3_yAxis1_unit_comment"), this, "yAxis2_unit"));


            // Sets the initial visibility to match the current axis count, then assigns the minmax
            // flag to itself so minmaxList2 follows it.
            groupAxis2.Visible = (axis_count == CAxisCount.axis2);
            yAxis2_minmax_enabled = _yAxis2_minmax_enabled;


            // Farben:
            try {
                // Each color element adds a caption and an integer key; a missing or non-numeric
                // key gives id 0 because TryParse writes 0 on failure. For example, key="4" yields
                // id 4. Any XML error ends reading but keeps the colors already added.
                _configXml.MoveToContent();
                // prüfen auf ein leeres Element
                if (!_configXml.IsEmptyElement)
                    {
                    while (_configXml.Read())
                        {
                        if (_configXml.NodeType == XmlNodeType.Element)
                            {
                            switch (_configXml.Name)
                                {
                                case "color":
                                    CColor c = new CColor(0, _configXml.GetAttribute("caption"));
                                    int.TryParse(_configXml.GetAttribute("key"), out c.id);
                                    colorList.Add(c);
                                    break;
                                }
                            }
                        }
                    }
                }
            catch { }
            }

        public void LoadFromArray(byte[] _data)    // Daten von der Console aus dem Array holen
            {
            // A null array leaves the current state unchanged.
            if(_data != null)
                {
                try
                    {
                    // Elements are handled flat in document order by name, so the nesting that
                    // SaveToArray writes (chart holding scale_1, scale_2, reload and lines) does
                    // not matter here, but their order does.
                    XmlReader configXml = XmlReader.Create(new MemoryStream(_data));

                    configXml.MoveToContent();
                    // prüfen auf ein leeres Element
                    if (!configXml.IsEmptyElement)
                        {
                        // Current target for archiv_* elements. It starts null, is set by each
                        // line element and reset by reload, so archiv_* read while it is null
                        // carry reload spans. For example, reload/archiv_hour span="3" sets
                        // _reload_hour to 3, while line/archiv_hour id="17" sets that line's hour
                        // link to 17.
                        CLine line = null;
                        while (configXml.Read())
                            {
                            // Konfigurierbare Daten holen:
                            if (configXml.NodeType == XmlNodeType.Element)
                                {
                                switch (configXml.Name)
                                    {
                                    case "chart":
                                        int axis = 0;
                                        int.TryParse(configXml.GetAttribute("axis"), out axis);
                                        // Goes through the property so the second axis group and
                                        // the lines' axis choosers update; any value other than 2,
                                        // including a missing attribute, selects one axis.
                                        if(axis == 2) axis_count = CAxisCount.axis2;
                                        else axis_count = CAxisCount.axis1;
                                        break;
                                    case "scale_1":
                                        // Min and max count as enabled only when both parse; if
                                        // min fails, max is not read at all. A failed parse leaves
                                        // 0 in the target field, so min="x" stores 0 and disables
                                        // the range. The unit becomes null when the attribute is
                                        // absent.
                                        int.TryParse(configXml.GetAttribute("prec"), out _yAxis1_komma);
                                        _yAxis1_minmax_enabled = int.TryParse(configXml.GetAttribute("min"), out _yAxis1_min);
                                        _yAxis1_minmax_enabled = _yAxis1_minmax_enabled ? int.TryParse(configXml.GetAttribute("max"), out _yAxis1_max) : false;
                                        _yAxis1_unit = configXml.GetAttribute("unit");
                                        break;
                                    case "scale_2":
                                        // Same rules as scale_1; when scale_2 is absent, as
                                        // SaveToArray writes it for one axis, the axis-2 fields
                                        // keep their earlier values.
                                        int.TryParse(configXml.GetAttribute("prec"), out _yAxis2_komma);
                                        _yAxis2_minmax_enabled = int.TryParse(configXml.GetAttribute("min"), out _yAxis2_min);
                                        _yAxis2_minmax_enabled = _yAxis2_minmax_enabled ? int.TryParse(configXml.GetAttribute("max"), out _yAxis2_max) : false;
                                        _yAxis2_unit = configXml.GetAttribute("unit");
                                        break;
                                    case "reload":
                                        // Ends the current line so the following archiv_* elements
                                        // are read as reload spans.
                                        line = null;
                                        break;
                                    case "archiv_hour":
                                        if (line == null) // Ist die Reloadzeit
                                            {
                                            int.TryParse(configXml.GetAttribute("span"), out _reload_hour);
                                            }
                                        else 
                                            {
                                            // SetID receives 0 when the id attribute is missing or
                                            // not a number.
                                            int x;
                                            int.TryParse(configXml.GetAttribute("id"), out x);
                                            line.archiv_hour.SetID(x);
                                            }
                                        break;
                                    case "archiv_day":
                                        if (line == null) // Ist die Reloadzeit
                                            {
                                            int.TryParse(configXml.GetAttribute("span"), out _reload_day);
                                            }
                                        else
                                            {
                                            int x;
                                            int.TryParse(configXml.GetAttribute("id"), out x);
                                            line.archiv_day.SetID(x);
                                            }
                                        break;
                                    case "archiv_week":
                                        if (line == null) // Ist die Reloadzeit
                                            {
                                            int.TryParse(configXml.GetAttribute("span"), out _reload_week);
                                            }
                                        else
                                            {
                                            int x;
                                            int.TryParse(configXml.GetAttribute("id"), out x);
                                            line.archiv_week.SetID(x);
                                            }
                                        break;
                                    case "archiv_month":
                                        if (line == null) // Ist die Reloadzeit
                                            {
                                            int.TryParse(configXml.GetAttribute("span"), out _reload_month);
                                            }
                                        else
                                            {
                                            int x;
                                            int.TryParse(configXml.GetAttribute("id"), out x);
                                            line.archiv_month.SetID(x);
                                            }
                                        break;
                                    case "archiv_year":
                                        if (line == null) // Ist die Reloadzeit
                                            {
                                            int.TryParse(configXml.GetAttribute("span"), out _reload_year);
                                            }
                                        else
                                            {
                                            int x;
                                            int.TryParse(configXml.GetAttribute("id"), out x);
                                            line.archiv_year.SetID(x);
                                            }
                                        break;
                                    case "line":
                                        // Each line element appends a new CLine, even when lines
                                        // already exist, and becomes the target of the archiv_*
                                        // elements that follow.
                                        CLine l = new CLine();
                                        lineList.Add(l);
                                        line = l;

                    l.caption = configXml.GetAttribute("title");

                    int colorNumber = 0;
                    int.TryParse(configXml.GetAttribute("color"), out colorNumber);
                    // Color, axis and compression are looked up by number in the lists filled in
                    // Init. A missing attribute parses as 0; when no entry matches, the line keeps
                    // the value CLine gave it, and among colors sharing an id the last one wins.
                    foreach (CColor co in colorList)
                        {
                        if (co.id == colorNumber) l.color = co;
                        }
                    int axisNumber = 0;
                    int.TryParse(configXml.GetAttribute("axis"), out axisNumber);
                    foreach (CAxis ax in axisList)
                        {
                        if (ax.id == axisNumber) l.axis = ax;
                        }

                    int compNumber = 0;
                    int.TryParse(configXml.GetAttribute("calc"), out compNumber);
                    foreach (CCompresion cop in compList)
                        {
                        if (cop.type == compNumber) l.compression = cop;
                        }

                    // tag holds the id of the current-value link.
                    int numberInt2 = 0;
                    int.TryParse(configXml.GetAttribute("tag"), out numberInt2);
                    l.aktWert.SetID(numberInt2);

                    break;
            
                                    }
                                }
                            }
                        }

                    // Reached only when parsing succeeds; an exception ends the load silently, and
                    // elements already applied stay in effect.
                    configXml.Close();

                    }
                    catch {}
                }
            
            }

        public void SaveToArray(out byte[] _data)    // Daten für die Console im Array zusammenfassen
            {
            // _data is assigned on every path: the XML bytes on success, null on an exception.
            MemoryStream s = new MemoryStream();
            XmlWriter configXml = XmlWriter.Create(s);

            // Colors already written in this call; used only to warn when several lines share a
            // color.
            List<CColor> usedColor = new List<CColor>();

            try
                {
                configXml.WriteStartElement("project");
                // All following elements nest inside chart, which is closed together with project
                // at the end.
                configXml.WriteStartElement("chart");
                configXml.WriteAttributeString("axis", (axis_count == CAxisCount.axis2 ? "2" : "1"));

                configXml.WriteStartElement("scale_1");
                configXml.WriteAttributeString("prec", yAxis1_komma.ToString());
                // min and max are written only while enabled; the loader treats the range as
                // enabled exactly when both parse.
                if (_yAxis1_minmax_enabled) {
                    configXml.WriteAttributeString("min", yAxis1_min.ToString());
                    configXml.WriteAttributeString("max", yAxis1_max.ToString());
                    }
                configXml.WriteAttributeString("unit", yAxis1_unit);
                configXml.WriteEndElement();

                // scale_2 is written only with two axes, so in one-axis mode the second axis
                // settings are not stored.
                if (axis_count == CAxisCount.axis2)
                    { 
                    configXml.WriteStartElement("scale_2");
                    configXml.WriteAttributeString("prec", yAxis2_komma.ToString());
                    if (_yAxis2_minmax_enabled)
                        {
                        configXml.WriteAttributeString("min", yAxis2_min.ToString());
                        configXml.WriteAttributeString("max", yAxis2_max.ToString());
                        }
                    configXml.WriteAttributeString("unit", yAxis2_unit);
                    configXml.WriteEndElement();
                    }

                // Nachladezeit
                configXml.WriteStartElement("reload");
                // Inside reload each archiv_* element carries only span; the loader tells them
                // apart from the line-level ones because reload resets its current line.
                configXml.WriteStartElement("archiv_hour");
                configXml.WriteAttributeString("span", reload_hour.ToString());
                configXml.WriteEndElement();
                configXml.WriteStartElement("archiv_day");
                configXml.WriteAttributeString("span", reload_day.ToString());
                configXml.WriteEndElement();
                configXml.WriteStartElement("archiv_week");
                configXml.WriteAttributeString("span", reload_week.ToString());
                configXml.WriteEndElement();
                configXml.WriteStartElement("archiv_month");
                configXml.WriteAttributeString("span", reload_month.ToString());
                configXml.WriteEndElement();
                configXml.WriteStartElement("archiv_year");
                configXml.WriteAttributeString("span", reload_year.ToString());
                configXml.WriteEndElement();
                configXml.WriteEndElement();

                // Linien
                configXml.WriteStartElement("lines");
                foreach(CLine l in lineList)
                    {
                    configXml.WriteStartElement("line");
                    // color is optional. A line without one is saved without the attribute and
                    // keeps its default on load. A color used by a second line is logged as a
                    // warning but still saved.
                    if(l.color != null)
                        {
                        configXml.WriteAttributeString("color", l.color.id.ToString());
                        if(usedColor.Contains(l.color))
                        {
                            CQConfig.FW.LogError("Warnung: Farbe '"+l.color.ToString()+"' wird mehrmahls verwendet.");
                        }
                        else
                        {
                            usedColor.Add(l.color);
                        }
                    }
                    configXml.WriteAttributeString("title", l.caption);
                    if (l.compression != null)
                        {
                        configXml.WriteAttributeString("calc", l.compression.type.ToString());
                        }
                    configXml.WriteAttributeString("tag", l.aktWert.ID.ToString());
                    // The per-line axis is written only in two-axis mode; on load a missing axis
                    // parses as 0 and matches no axis.
                    if(axis_count == CAxisCount.axis2)
                        {
                        configXml.WriteAttributeString("axis", l.axis.id.ToString());
                        }

                    // Each line gets all five archive link ids as child elements, which the loader
                    // reads back into that line's archive links.
                    configXml.WriteStartElement("archiv_hour");
                    configXml.WriteAttributeString("id", l.archiv_hour.ID.ToString());
                    configXml.WriteEndElement();
                    configXml.WriteStartElement("archiv_day");
                    configXml.WriteAttributeString("id", l.archiv_day.ID.ToString());
                    configXml.WriteEndElement();
                    configXml.WriteStartElement("archiv_week");
                    configXml.WriteAttributeString("id", l.archiv_week.ID.ToString());
                    configXml.WriteEndElement();
                    configXml.WriteStartElement("archiv_month");
                    configXml.WriteAttributeString("id", l.archiv_month.ID.ToString());
                    configXml.WriteEndElement();
                    configXml.WriteStartElement("archiv_year");
                    configXml.WriteAttributeString("id", l.archiv_year.ID.ToString());
                    configXml.WriteEndElement();
                    configXml.WriteEndElement();
                    }
                configXml.WriteEndElement();

                // Closes chart, then project.
                configXml.WriteEndElement();
                configXml.WriteEndElement();
                 // Flushing and closing before ToArray makes sure buffered XML has reached the
                 // memory stream.
                 configXml.Flush();
                 configXml.Close();

                _data = s.ToArray();
                }
            catch(Exception ex) { 
                // The error is reported only on the console; the caller gets null.
                Console.WriteLine("SaveToArray() "+ex.Message);
                _data = null;
                }
            }

        // Werte an den Config Manager melden, welche Links welcher Archive verwendet werden
        public void GetLinks(ref List<CPluginLink> _lst)
            {
            // Six links per line, the five archive links and the current-value link, appended to
            // the caller's list without clearing it.
            foreach(CLine l in lineList)
                {
                _lst.Add(l.archiv_day);
                _lst.Add(l.archiv_hour);
                _lst.Add(l.archiv_month);
                _lst.Add(l.archiv_week);
                _lst.Add(l.archiv_year);
                _lst.Add(l.aktWert);
                }
            }

        public CPluginListItems GetChilds()
            {
            // Sort is switched off so the tree keeps lineList order; each item carries its line as
            // the tag, which OnSelectChild and DeleteChild cast back.
            CPluginListItems childs = new CPluginListItems();
            childs.Sort = false;
            foreach (CLine c in lineList)
                {
                childs.Items.Add(new CPluginListItem(c.id, c));
                }
            return childs;
            }

        public void OnSelectChild(CPluginListItem _child, CGridFields _cfg)
            {
            _cfg.HelpTopic = "/html/lines.html";
            _cfg.Title = CQConfig.FW.Translate("#0-3_line_grid_title");

            // An item whose tag is not a CLine gets only the title and help topic, and
            // selectedLine keeps its previous value.
            CLine line = _child.Tag as CLine;
           
            if(line != null)
                {
                selectedLine = line;
                // Other methods rely on these field IDs: 10 for the current value and 5 to 9 for
                // the hour, day, week, month and year archives are what CanDrop and DropOverGrid
                // compare against.
                _cfg.Fields.Add(new CGridFieldStandard(1, CQConfig.FW.Translate("#0-3_line_caption"), CQConfig.FW.Translate("#0-3_line_caption_comment"), line, "caption"));
                _cfg.Fields.Add(new CGridFieldList(2, CQConfig.FW.Translate("#0-3_line_color"), CQConfig.FW.Translate("#0-3_line_color_comment"), colorList.ToArray(), line, "color"));
                _cfg.Fields.Add(new CGridFieldList(3, CQConfig.FW.Translate("#0-3_line_compression"), CQConfig.FW.Translate("#0-3_line_compression_comment"), compList.ToArray(), line, "compression"));
                // The line's own axis field is reused, so the visibility set by the axis_count
                // setter carries over.
                _cfg.Fields.Add(line.axisGridField);
                _cfg.Fields.Add(new CGridFieldCobject(10, CQConfig.FW.Translate("#0-3_line_value"), CQConfig.FW.Translate("#0-3_line_value_comment"), line, "aktWert"));

                CGridFieldGroup archivGroup = new CGridFieldGroup(0, CQConfig.FW.Translate("#0-3_line_data"), true);

                archivGroup.Add(new CGridFieldArchive(5, CQConfig.FW.Translate("#0-3_line_archiv_hour"), CQConfig.FW.Translate("#0-3_line_archiv_hour_comment"), line, "archiv_hour"));
                archivGroup.Add(new CGridFieldArchive(6, CQConfig.FW.Translate("#0-3_line_archiv_day"), CQConfig.FW.Translate("#0-3_line_archiv_day_comment"), line, "archiv_day"));
                archivGroup.Add(new CGridFieldArchive(7, CQConfig.FW.Translate("#0-3_line_archiv_week"), CQConfig.FW.Translate("#0-3_line_archiv_week_comment"), line, "archiv_week"));
                archivGroup.Add(new CGridFieldArchive(8, CQConfig.FW.Translate("#0-3_line_archiv_month"), CQConfig.FW.Translate("#0-3_line_archiv_hour_comment"), line, "archiv_month"));
                archivGroup.Add(new CGridFieldArchive(9, CQConfig.FW.Translate("#0-3_line_archiv_year"), CQConfig.FW.Translate("#0-3_line_archiv_year_comment"), line, "archiv_year"));

                _cfg.Fields.Add(archivGroup);

                }
            }

        public CPluginListItem CreateChild()
            {
            
            // Same limit of three as CanAddChilds; null signals that no line was created.
            if (lineList.Count < 3) // Maximal 3 Child Elements
                {

                CLine newLine = new CLine();
                lineList.Add(newLine);
                return new CPluginListItem(newLine.id, newLine);
                }
            else
                {
                return null;
                }
        }

        public bool DeleteChild(CPluginListItem _child)
            {
            // Removal is by reference; a tag that is not a CLine, or a line not in the list, gives
            // false.
            CLine line = _child.Tag as CLine;
            if (lineList.Remove(line))
                {
                return true;
                }
            else { return false; }

            }

        public void OnSelectNode(CGridFields _fields)
            {
            _fields.HelpTopic = "/html/index.html";
            _fields.Title = CQConfig.FW.Translate("#0-3_diagramm_grid_title");

            // Adds the shared axis groups built in Init plus fresh fields for axis count and
            // reload spans; the axis count field is bound to axis_count, so a change there runs
            // its setter.
            _fields.Fields.Add(groupAxis1);
            _fields.Fields.Add(groupAxis2);
            _fields.Fields.Add(new CGridFieldList(9, CQConfig.FW.Translate("#0-3_axis_count"), CQConfig.FW.Translate("#0-3_axis_count_comment"), axisCountList.ToArray(), this, "axis_count"));

            _fields.Fields.Add(new CGridFieldStandard(3, CQConfig.FW.Translate("#0-3_reload_hour"), CQConfig.FW.Translate("#0-3_reload_hour_comment"), this, "reload_hour"));
            _fields.Fields.Add(new CGridFieldStandard(4, CQConfig.FW.Translate("#0-3_reload_day"), CQConfig.FW.Translate("#0-3_reload_day_comment"), this, "reload_day"));
            _fields.Fields.Add(new CGridFieldStandard(5, CQConfig.FW.Translate("#0-3_reload_week"), CQConfig.FW.Translate("#0-3_reload_week_comment"), this, "reload_week"));
            _fields.Fields.Add(new CGridFieldStandard(6, CQConfig.FW.Translate("#0-3_reload_month"), CQConfig.FW.Translate("#0-3_reload_month_comment"), this, "reload_month"));
            _fields.Fields.Add(new CGridFieldStandard(7, CQConfig.FW.Translate("#0-3_reload_year"), CQConfig.FW.Translate("#0-3_reload_year_comment"), this, "reload_year"));
            
            // Assigning the flag to itself runs the setter, so the axis-1 min/max fields show or
            // hide to match a value loaded straight into the backing field.
            yAxis1_minmax_enabled = _yAxis1_minmax_enabled;
            }

        public void OnItemChanged(CHsBase _item, ItemChangedTypes _type)    // Wird aufgerufen, wenn ein CHS-Element im Diagramm-DLL verändert wird
            {
            }

        public bool Validate(ref List<CPluginErrorItem> _lst)    // Wird vor dem Speichervorgang aufgerufen um die Gültigkeit der Eingaben zu überprüfen
            {
            bool ok = true; 
           
            // Example: enabled with min 100 and max 100 is an error, while min 0 and max 100
            // passes. Axis 2 is checked whenever its flag is set, whatever axis_count is.
            if(yAxis1_minmax_enabled && yAxis1_min >= yAxis1_max)
                {
                _lst.Add(new CPluginErrorItem(EPluginErrorMsgType.ERROR, CQConfig.FW.Translate("#0-3_error_minmax")));
                ok = false;
                }

            if (yAxis2_minmax_enabled && yAxis2_min >= yAxis2_max)
                {
                _lst.Add(new CPluginErrorItem(EPluginErrorMsgType.ERROR, CQConfig.FW.Translate("#0-3_error_minmax")));
                ok = false;
                }

            return ok;
            }

        public void Free()  // Wird beim Schließen aufgerufen, um den Speicher für Objekte wieder freizugeben 
            {
            }

        public void MoveChildUp(CPluginListItem _child)  // Mit dieser Funktion kann ein Child Element von der Liste im Linken Bereich in der GUI nach oben verschoben werden
            {
            }
        public void MoveChildDown(CPluginListItem _child)   // Mit dieser Funktion kann ein Child Element von der Liste im Linken Bereich in der GUI nach unten verschoben werden
            {
            }

        public void OnGridChanged()  // Wird aufgerufen, wenn sich ein Wert im Grid (im Rechten Bereich der GUI) ändert 
            {
            }

        // Achtung: im SimpleProgrammeditor wird nur Drag&Drop unraund am gelben Messstellenbutton unterstützt, nicht am weißen Text!
        public bool CanDrop(DragDropDestination _destination, CHsBase _item, int _fieldID)   // Gibt may DragDrop anzunehmen zurück
            {
            // Only the field ID is checked; 5 and above covers the archive fields 5 to 9 and the
            // value field 10 from OnSelectChild, and whether the item fits is decided in
            // DropOverGrid.
            return (_fieldID >= 5);
            }
        public void DropOverGrid(CHsBase _item, int _fieldID)   // Item über dem Grid(grauer Bereich) gedropt kommt beim SimpleProgrammeditor nicht an!
            {
            // Needs a line opened in OnSelectChild. Field 10 targets the current-value link after
            // that link's own CanDrop check. Fields 5 to 9 all use the day archive link's CanDrop
            // as the check, and then the switch picks the link by field ID. Other IDs of 5 or
            // above pass the condition but match no case, so nothing changes.
            if (selectedLine != null && _fieldID == 10 && _item != null && selectedLine.aktWert.CanDrop(_item))
                {
                selectedLine.aktWert.SetID(_item.ID);
                }
            else if (selectedLine != null && _fieldID >= 5 && _item != null && selectedLine.archiv_day.CanDrop(_item))
                {
                switch (_fieldID)
                    {
                    case 5:
                        selectedLine.archiv_hour.SetID(_item.ID);
                        break;
                    case 6:
                        selectedLine.archiv_day.SetID(_item.ID);
                        break;
                    case 7:
                        selectedLine.archiv_week.SetID(_item.ID);
                        break;
                    case 8:
                        selectedLine.archiv_month.SetID(_item.ID);
                        break;
                    case 9:
                        selectedLine.archiv_year.SetID(_item.ID);
                        break;


                    }
                }
            }

        // Achtung: im SimpleProgrammeditor wird nur Drag&Drop unraund am gelben Messstellenbutton nutstützt, nicht am weißen Text!
        public CPluginListItem DropOverList(CHsBase _item)   // Item über der Liste gedropt kommt beim SimpleProgrammeditor nicht an!
            {
            // Dropping on the list never creates a line.
            return null;
            }


        public bool CanAddChilds()
            {
            // Mirrors the limit of three in CreateChild.
            return (lineList.Count < 3);
            }
        public bool CanDeleteChilds()
            {
            // Deletion is offered as long as at least one line exists.
            return (lineList.Count > 0);
            } 
        public bool CanMoveChilds()
            {
            // Reordering is reported as unsupported, so lineList keeps the order set by creation
            // and loading.
            return false;
            }

        }

   
    }
