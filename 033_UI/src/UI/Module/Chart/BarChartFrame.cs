using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Controls;
using System.Xml;
using dalnetix.UI.Extension;
using dalnetix.UI.Frame;

namespace dalnetix.UI.Module.Chart
{
    // The bar chart a chart tile (CChartFrame) opens in place of its tiler: one or two series of archive values of the
    // home server in time blocks, drawn with the chart parts (ChartDetail bars and x axis, CChartYAxis, CChartLegend,
    // statistic texts). btn_period switches between the <detail> views (e.g. day, week, month), btn_prev/btn_next move
    // the selected bar whose time and value txt_value shows, btn_close hands back to the tile (OnClose).
    public abstract class BarChartFrame : CChildFrame
    {
        /// <summary>
        /// Hides the base design data; it is static, so all bar charts share one design and its
        /// AxisData.
        /// </summary>
        protected static new Data data;

        private ChartDetail detail;
        private CChartLegend[] legends = new CChartLegend[2];
        private CText[] statistic = new CText[3];
        private CIconVector background;
        private CText title;
        private CText valueText;
        private CButton close, previous, next, period;
        private int detailIndex;
        private int request;
        private DataSet[] sets = new DataSet[2];

        protected BarChartFrame()
        {
            BarColor = BAR_COLOR.YELLOW;
            Keys = new int[2];
            Units = new string[2];
        }

        public static new void LoadDesignData(XmlReader xml)
        {
            // Only the first call loads the design; later calls are ignored.
            if (data == null)
                data = new Data(xml);
        }

        public Action<int> OnClose { get; set; }
        public BAR_COLOR BarColor { get; set; }
        public string IconNameSerial1 { get; set; }
        public string IconNameSerial2 { get; set; }

        protected LAYOUT_TYPE Layout { get; set; }
        protected bool Simulation { get; set; }
        // archive keys and units of series 1 and 2, the aggregation of a time block and the precision asked for
        protected int[] Keys { get; private set; }
        protected string[] Units { get; private set; }
        protected ARCHIVE_AGGREGATION Aggregation { get; set; }
        protected int Precision { get; set; }

        private bool TwoSeries
        {
            get { return Layout == LAYOUT_TYPE.LAYER_2 || Layout == LAYOUT_TYPE.LAYER_BOTH; }
        }

        private bool TwoAxes
        {
            get { return Layout == LAYOUT_TYPE.LAYER_BOTH; }
        }

        private int ChartLayer
        {
            get { return TwoSeries ? CGlobal.LAYER_2 : Layout == LAYOUT_TYPE.LAYER_1 ? CGlobal.LAYER_1 : CGlobal.LAYER_0; }
        }

        public override void Start()
        {
            // Without design data the frame keeps its current position and size.
            if (data == null) return;
            this.Left(data.Left);
            this.Top(data.Top);
            Width = data.Width;
            Height = data.Height;
        }

        public override void Stop()
        {
            clear();
        }

        public void show()
        {
            try
            {
                clear();
                if (data == null || data.Details.Count == 0)
                {
                    CLog.logError(GetType().FullName, "no <frame_barchart> with a <detail> in the client design", null);
                    return;
                }
                background = CIconVector.create(data.BackgroundIconName, data.Width, data.Height, this);
                title = CText.create(data.TitleData, this);
                if (title != null && Controller != null && Controller.LabelCaption != null)
                    title._text = Controller.LabelCaption._text;
                valueText = CText.create(data.ValueData, this);
                close = CButton.create(data.CloseData, this, delegate { if (OnClose != null) OnClose(0); });
                previous = CButton.create(data.PreviousData, this, delegate { Select(-1); });
                next = CButton.create(data.NextData, this, delegate { Select(+1); });
                // Cycles through the <detail> views in design order, e.g. with three views
                // 0→1→2→0. show() returns when there are none, so the modulo never divides by
                // zero.
                period = CButton.create(data.PeriodData, this, delegate { detailIndex = (detailIndex + 1) % data.Details.Count; ShowDetail(); });

                // Stops at the first missing legend design, so a <legend2> without a <legend> is
                // never shown.
                for (int i = 0; i < (TwoSeries ? 2 : 1) && data.LegendData[i] != null; i++)
                {
                    legends[i] = new CChartLegend(data.LegendData[i]);
                    legends[i].IconName = i == 0 ? IconNameSerial1 : IconNameSerial2;
                    legends[i].run(this, BarColor, i == 0 ? LAYOUT_TYPE.LAYER_1 : LAYOUT_TYPE.LAYER_2);
                }
                if (data.StatisticData != null)
                {
                    CTextData[] texts = { data.StatisticData.lbl_InfoMin_Data, data.StatisticData.lbl_InfoMax_Data, data.StatisticData.lbl_InfoAverage_Data };
                    // Stops at the first missing text. Each text is shifted by i widths, e.g. left
                    // 10 and width 80 put minimum, maximum and average at 10, 90 and 170 plus
                    // their own left.
                    for (int i = 0; i < statistic.Length && texts[i] != null; i++)
                    {
                        statistic[i] = CText.create(texts[i], this);
                        statistic[i]._left += data.StatisticData.left + (int)(i * data.StatisticData.width);
                        statistic[i]._top += data.StatisticData.top;
                    }
                }
                ShowDetail();
            }
            catch (Exception e)
            {
                CLog.logError(GetType().FullName, e);
            }
        }

        public void clear()
        {
            // Bumping the counter makes every archive callback still pending for the old detail
            // drop out in OnArchiveItem/OnArchiveComplete.
            request++;
            ClearDetail();
            foreach (CChartLegend legend in legends)
                if (legend != null) legend.clear();
            legends = new CChartLegend[2];
            statistic = new CText[3];
            Children.Clear();
            background = null;
            title = valueText = null;
            close = previous = next = period = null;
        }

        private void ClearDetail()
        {
            if (detail != null)
            {
                detail.clear();
                Children.Remove(detail);
                detail = null;
            }
            // Drops the series of the previous detail so they cannot scale or select bars of the
            // new one.
            sets = new DataSet[2];
        }

        // Draws the current <detail> and asks the archive (or the simulation data) for its values.
        private void ShowDetail()
        {
            ClearDetail();
            ChartDetailData detailData = data.Details[detailIndex];
            if (data.AxisData != null)
            {
                // Written into the shared design before detail.show receives AxisData, so the axis
                // shows this chart's units.
                data.AxisData.Unit1 = Units[0];
                data.AxisData.Unit2 = Units[1];
            }
            detail = new ChartDetail();
            detail.run(this, 0, 0, TwoAxes);
            detail.show(ChartLayer, detailData, BarColor, data.AxisData, TwoAxes);

            int count = detailData.myBarLayer1_Data.Count;
            // E.g. timespan 1440 with 24 bars gives 60-minute blocks. With no bars the whole
            // timespan is one block, which avoids dividing by zero.
            int blockMinutes = count > 0 ? detailData.TimeSpan / count : detailData.TimeSpan;
            DateTime start = DataSet.PeriodStart(DateTime.Now, blockMinutes, count);
            for (int i = 0; i < count; i++)
            {
                DateTime time = start.AddMinutes((double)i * blockMinutes);
                // Blocks under a day show the hour, a block of exactly one day shows the day, and
                // longer blocks show day and month.
                string label = time.ToString(blockMinutes < 1440 ? "HH" : blockMinutes == 1440 ? "dd." : "dd.MM.", CultureInfo.CurrentCulture);
                detail.SetAxis(i, label, time.ToString("g", CultureInfo.CurrentCulture));
            }

            if (Simulation)
            {
                for (int layer = 0; layer < (TwoSeries ? 2 : 1); layer++)
                {
                    int[] counts = new int[count];
                    double[] sums = new double[count];
                    for (int i = 0; i < count; i++)
                    {
                        counts[i] = 1;
                        // Each bar counts as one sample. The same sums serve as sum, minimum and
                        // maximum.
                        sums[i] = blockMinutes < 1440 ? SimulationData.GetDayData(layer + 1, count, i % 52) : SimulationData.GetWeekData(layer + 1, count, i % 52);
                    }
                    // This runs synchronously with the current request value, so the request check
                    // in the handlers passes without a new request.
                    OnArchiveItem(request, layer, start, blockMinutes, counts, sums, sums, sums);
                }
                OnArchiveComplete(request);
                return;
            }

            // Captured so that results of an earlier detail, which arrive later through the
            // dispatcher, are recognised as stale.
            int current = ++request;
            int[] keys = TwoSeries ? new int[] { Keys[0], Keys[1] } : new int[] { Keys[0] };
            int[] precision = TwoSeries ? new int[] { Precision, Precision } : new int[] { Precision };
            CQuadEnvironment._item.getArchiv(start, blockMinutes, count, keys, precision,
                delegate(int key, int[] counts, double[] sum, double[] min, double[] max)
                {
                    // An unknown key gives -1 and is dropped in OnArchiveItem. With equal keys for
                    // both series, IndexOf always yields 0, so both results land in series 1.
                    int layer = Array.IndexOf(keys, key);
                    // The archive callback is marshalled onto the UI thread before touching the
                    // chart.
                    Dispatcher.BeginInvoke((Action)delegate { OnArchiveItem(current, layer, start, blockMinutes, counts, sum, min, max); });
                },
                delegate { Dispatcher.BeginInvoke((Action)delegate { OnArchiveComplete(current); }); });
        }

        private void OnArchiveItem(int current, int layer, DateTime start, int blockMinutes, int[] count, double[] sum, double[] min, double[] max)
        {
            if (current != request || detail == null || layer < 0 || layer > 1) return;
            try
            {
                sets[layer] = DataSet.FromArchive(start, blockMinutes, count, sum, min, max, Aggregation);
                // Series 2 always draws on LAYER_2. Series 1 uses LAYER_1 when there are two
                // series, otherwise the single-series layer.
                int chartLayer = layer == 1 ? CGlobal.LAYER_2 : ChartLayer == CGlobal.LAYER_2 ? CGlobal.LAYER_1 : ChartLayer;
                for (int i = 0; i < sets[layer].Values.Count; i++)
                    detail.SetBarValue(chartLayer, i, sets[layer].Values[i].Value);
            }
            catch (Exception e)
            {
                CLog.logError(GetType().FullName, e);
            }
        }

        private void OnArchiveComplete(int current)
        {
            if (current != request || detail == null) return;
            try
            {
                ScaleAndSelect();
            }
            catch (Exception e)
            {
                CLog.logError(GetType().FullName, e);
            }
        }

        private void ScaleAndSelect()
        {
            // A series that never arrived counts as maximum 0.
            double max1 = sets[0] != null ? sets[0].Max : 0;
            double max2 = sets[1] != null ? sets[1].Max : 0;
            // Two axes scale each series separately. One axis uses the larger maximum of both
            // series.
            if (TwoAxes)
                detail.SetMaxValue(true, DataSet.AxisMaximum(max1), DataSet.AxisMaximum(max2));
            else
                detail.SetMaxValue(false, DataSet.AxisMaximum(Math.Max(max1, max2)), 0);
            // Re-applies the current selection now that values exist, which also updates the
            // buttons and txt_value.
            Select(0);
            if (sets[0] != null)
            {
                double[] info = { sets[0].Min, sets[0].Max, sets[0].Average };
                for (int i = 0; i < statistic.Length; i++)
                    if (statistic[i] != null) statistic[i]._text = Format(info[i], 0);
            }
        }

        // Moves the selected bar by step (0: shows the current one) and shows its time and value.
        private void Select(int step)
        {
            if (detail == null) return;
            detail.SetSelectedBar(ChartLayer, detail.SelectedBar + step);
            int last = data.Details[detailIndex].myBarLayer1_Data.Count - 1;
            // Previous is inactive on the first bar and next on the last one. The last index comes
            // from the layer-1 bar count of the current detail.
            if (previous != null) previous._active = detail.SelectedBar > 0;
            if (next != null) next._active = detail.SelectedBar < last;
            if (valueText == null) return;
            string text = detail.GetSelectedTimestamp() + "  " + Format(detail.GetSelectedValue(TwoSeries ? CGlobal.LAYER_1 : ChartLayer), 0);
            if (TwoSeries) text += "  " + Format(detail.GetSelectedValue(CGlobal.LAYER_2), 1);
            valueText._text = text;
        }

        private string Format(double value, int series)
        {
            // A negative precision is treated as 0 decimals. Trim removes the trailing space when
            // the unit is empty or null, e.g. "12.5 kWh" or "12.5".
            return (value.ToString("F" + Math.Max(0, Precision), CultureInfo.CurrentCulture) + " " + Units[series]).Trim();
        }

        // Design XML (client design <frames><frame_barchart ...>):
        // <frame_barchart left top width height config_bg ico="bg.xaml">
        //   <title .../> <txt_value .../> (CTextData)   <btn_close/> <btn_prev/> <btn_next/> <btn_period/> (CButtonData)
        //   <detail name timespan="1440" type id> <bar count="24" space1 space2 height left top width/> <axis_x count space1 space2 ignore .../> </detail>
        //   ... one <detail> per period (timespan in minutes, split into count bars)
        //   <axis> <ico_bg1/> <ico_bg2/> <axis_y|axis_y1|axis_y2> <label_unit/> <label_maxvalue/> <label_origin/> </axis_y...> </axis>
        //   <legend> <legend_ico_serial/> <legend_ico_serial_color/> </legend>   <legend2> ... </legend2> (series 2)
        //   <statistic left top width height> <txt .../> </statistic>   (minimum, maximum, average side by side, width apart)
        // </frame_barchart>
        protected new class Data : CFrame.Data
        {
            public Data(XmlReader xml)
                : base(xml)
            { }

            internal readonly List<ChartDetailData> Details = new List<ChartDetailData>();
            internal readonly CChartLegendData[] LegendData = new CChartLegendData[2];
            internal CChartYAxisData AxisData;
            internal CChartStatisticInfoData StatisticData;
            internal string BackgroundIconName;
            internal CTextData TitleData, ValueData;
            internal CButtonData CloseData, PreviousData, NextData, PeriodData;

            protected override void LoadAttributeAdditions(XmlReader xml)
            {
                BackgroundIconName = xml.GetAttribute("ico");
            }

            // xml: the subtree of one child element
            protected override void LoadDataAdditions(XmlReader xml)
            {
                // Read moves onto the first node of the subtree. Anything but an element, and any
                // unknown element name, is ignored.
                if (!xml.Read() || xml.NodeType != XmlNodeType.Element) return;
                switch (xml.Name)
                {
                    case "title": TitleData = new CTextData(xml); break;
                    case "txt_value": ValueData = new CTextData(xml); break;
                    case "btn_close": CloseData = new CButtonData(xml); break;
                    case "btn_prev": PreviousData = new CButtonData(xml); break;
                    case "btn_next": NextData = new CButtonData(xml); break;
                    case "btn_period": PeriodData = new CButtonData(xml); break;
                    // Details keep document order, so the first <detail> is the period shown
                    // initially.
                    case "detail": Details.Add(new ChartDetailData(xml)); break;
                    case "axis": AxisData = new CChartYAxisData(xml); break;
                    case "legend": LegendData[0] = new CChartLegendData(xml); break;
                    case "legend2": LegendData[1] = new CChartLegendData(xml); break;
                    case "statistic": StatisticData = new CChartStatisticInfoData(xml); break;
                }
            }
        }
    }

    // A bar chart configured by its tile's configuration element (the same one the CChartFrame reads):
    // <item ... archive1="<archive key>" archive2="<archive key>" unit1="kWh" unit2="" prec="1" aggregation="AVERAGE|MIN|MAX"/>
    // layout: one series (LAYER_SINGLE, LAYER_1), two on one axis (LAYER_2) or on two axes (LAYER_BOTH); simulation: demo
    // values (SimulationData) instead of the archive.
    public class CBarChartFrame : BarChartFrame
    {
        public CBarChartFrame(XmlReader xml, LAYOUT_TYPE layout, bool simulation)
        {
            Layout = layout;
            Simulation = simulation;
            xml.MoveToContent();
            int value;
            // A missing or non-numeric attribute leaves 0, so the key or precision becomes 0.
            int.TryParse(xml.GetAttribute("archive1"), out value); Keys[0] = value;
            int.TryParse(xml.GetAttribute("archive2"), out value); Keys[1] = value;
            int.TryParse(xml.GetAttribute("prec"), out value); Precision = value;
            Units[0] = xml.GetAttribute("unit1");
            Units[1] = xml.GetAttribute("unit2");
            ARCHIVE_AGGREGATION aggregation;
            // The name is matched case-insensitively. A missing or unknown value falls back to
            // AVERAGE.
            Aggregation = Enum.TryParse(xml.GetAttribute("aggregation"), true, out aggregation) ? aggregation : ARCHIVE_AGGREGATION.AVERAGE;
        }
    }
}
