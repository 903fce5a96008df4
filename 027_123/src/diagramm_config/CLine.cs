/*
 * Holds the settings of one diagram line: its caption, compression, color, axis, five archive
 * links (hour to year) and a link to the current value. The constructor takes a sequential id from
 * a static counter and builds a grid field that offers axis 1 or 2. That field is visible only
 * when the diagram is set to two axes, so CDiagramm.instance must exist before any line is
 * created.
 */
using System;
using de.welvavia.config_framework;

namespace diagramm_config
{
    class CLine
    {
        /// <summary>
        /// This counter is shared by every line and starts at 1. The shown code never resets it, so
        /// the first line gets 1, the second 2, and so on.
        /// </summary>
        public static int idCount = 1;
        
        
        public CLine()
        {
            id = idCount++;
            // The grid field offers the two axis instances and receives this line together with
            // the property name "axis".
            axisGridField = new CGridFieldList(4, 
                CQConfig.FW.Translate("#0-3_line_axis"),
                CQConfig.FW.Translate("#0-3_line_axis_comment"),
                new Object[] { CAxis.axis1, CAxis.axis2 }, this, "axis");
            // Visibility is decided once, when the line is built. It compares by reference, so a
            // later change of the diagram's axis count does not update lines that already exist.
            axisGridField.Visible = CDiagramm.instance.axis_count == CAxisCount.axis2;
        }
        string _caption = "";
        public string caption
        {
            get { return _caption; }
            set { _caption = value; }
        }
        CCompresion _compression = CCompresion.compression_min;
        public CCompresion compression
        {
            get { return _compression; }
            set { _compression = value; }
        }
        /// <summary>
        /// Unlike the other settings, the color has no default and stays null until it is assigned.
        /// </summary>
        CColor _color;
        public CColor color
        {
            get { return _color; }
            set { _color = value; }
        }
        CAxis _axis = CAxis.axis1; // a new line is on axis 1 (SaveToArray writes its axis when there are two)
        public CAxis axis
        {
            get { return _axis; }
            set { _axis = value; }
        }
        /// <summary>
        /// Each line creates its own archive link objects, so lines never share a link unless one
        /// is assigned through a setter.
        /// </summary>
        CPluginLinkArchive _archiv_hour = new CPluginLinkArchive();
        public CPluginLinkArchive archiv_hour
        {
            get { return _archiv_hour; }
            set { _archiv_hour = value; }
        }
        CPluginLinkArchive _archiv_day = new CPluginLinkArchive();
        public CPluginLinkArchive archiv_day
        {
            get { return _archiv_day; }
            set { _archiv_day = value; }
        }
        CPluginLinkArchive _archiv_week = new CPluginLinkArchive();
        public CPluginLinkArchive archiv_week
        {
            get { return _archiv_week; }
            set { _archiv_week = value; }
        }
        CPluginLinkArchive _archiv_month = new CPluginLinkArchive();
        public CPluginLinkArchive archiv_month
        {
            get { return _archiv_month; }
            set { _archiv_month = value; }
        }
        CPluginLinkArchive _archiv_year = new CPluginLinkArchive();
        public CPluginLinkArchive archiv_year
        {
            get { return _archiv_year; }
            set { _archiv_year = value; }
        }
        CPluginLinkCObject _aktWert = new CPluginLinkCObject();
        public CPluginLinkCObject aktWert
        {
            get { return _aktWert; }
            set { _aktWert = value; }
        }
        /// <summary>
        /// Lists show the caption, which is an empty string until it is set.
        /// </summary>
        public override string ToString()
        {
            return _caption;
        }
        public de.welvavia.config_framework.CGridFieldList axisGridField;

        /// <summary>
        /// This is a public field, so code outside the class can overwrite the id that the
        /// constructor assigned.
        /// </summary>
        public int id ;
    }
    
}
