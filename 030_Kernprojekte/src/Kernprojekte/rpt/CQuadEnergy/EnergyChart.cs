/*
 * Draws the energy chart on a canvas: a time axis, a legend, icons and an EnergyChartGraph that
 * plots module data. The constructor stores the chart data in a static field shared by all charts.
 * run() rebuilds every part from that data's items, and drawGraph then hands each module's archive
 * data to the graph. clear() removes legend, axis and icons, while clearGraph() removes only the
 * graph.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;

using dalnetix;

namespace prileto_quad_energy
{
    public class CEnergyChart
    {
        static CTimeAxisData myTimeAxisData;
        CTimeAxis axis;

        static CLegendData myLegendData;
        CLegend legend;

        SortedDictionary<int, CIconVectorData> iconList;
        SortedDictionary<int, CIconVector> icon;

        EnergyChartGraph graph;

        static CEnergyChartData myData;

        Canvas disp;

        CIconVector back;
        CIconVector x_Caption;
        CIconVector y_Caption;

        double period;
        double height;

        public delegate void DelegateOnWriteUserDef();

        private static DelegateOnWriteUserDef _onWriteUserDef;


        public CEnergyChart(Canvas _disp,CEnergyChartData _chartData, DelegateOnWriteUserDef help)
        {
            disp = _disp;
            myData = _chartData;
            // Sum of the major, minor and micro Y tick counts.
            height = myData.NumYMajors + myData.NumYMindors + myData.NumYMicro;
            // Milliseconds per interval: a Period of one hour with Interval 60 gives 3,600,000 /
            // 60 = 60,000.
            period = (double)myData.Period.TotalMilliseconds / myData.Interval;
            _onWriteUserDef = help;
        }


        public void run()
        {
            try
            {
                // Drops any earlier graph, so run can be called again after clear.
                clearGraph();

                iconList = new SortedDictionary<int, CIconVectorData>();
                icon = new SortedDictionary<int, CIconVector>();
                // Items are processed in their XML order, and icons are keyed by that position.
                myData.Items.Sort(CEnergyChartData.CompareXMLpos);
                foreach (CEnergyChartData.Item item in myData.Items)
                {
                    switch (item.Name)
                    {
                        case CConst.TIMEAXIS:
                            myTimeAxisData = new CTimeAxisData(item.XmlData, myData.Area.Height, myData.Period, myData.Interval);
                            axis = new CTimeAxis(myTimeAxisData);
                            break;
                        case CConst.LEGEND:
                            myLegendData = new CLegendData(item.XmlData);
                            legend = new CLegend(myLegendData);
                            break;
                        case CConst.ICON:
                            iconList.Add(item.XmlPos, new CIconVectorData(item.XmlData));
                            break;
                    }
                }

                // Built after the loop so that it receives the axis from a timeaxis item. Without
                // a legend or time axis item, the run calls that follow throw and the exception is
                // logged.
                graph = new EnergyChartGraph(myData, axis, onSelectDay);
                legend.run(disp);
                graph.run(disp);

                foreach (KeyValuePair<int, CIconVectorData> item in iconList)
                {
                    icon.Add(item.Key, new CIconVector(item.Value));
                    // Icons are placed relative to the axis: x from the axis left edge, y from the
                    // top of the chart area, limited to the axis width.
                    if (axis != null)
                    {
                        icon[item.Key]._maxX = axis.Width;
                        icon[item.Key]._matrix.OffsetX = axis.Left;
                        icon[item.Key]._matrix.OffsetY = myData.Area.Top;
                        icon[item.Key].run(disp);
                    }
                }
                axis.run(disp);
            }
            catch (Exception ex)
            {
                CLog.logError(ex.ToString());
            }
        }

        public void clearGraph()
        {
            if (graph != null)
            {
                graph.Clear();
                graph = null;
            }
        }

        public void drawGraph(DateTime _since, CEnergyData data,CRateInfo rateInfo ,bool aktivState)
        {
            // Requires a prior run; aktivState is the module's VisibleFlag.
            graph.DrawGraph(_since, data,rateInfo, aktivState);
        }

        private void onSelectDay(DateTime daytime)
        {

        }

        public void clear()
        {
            if (legend != null)
            {
                legend.clear();
                legend = null;
            }

            if (axis != null)
            {
                axis.clear();
                axis = null;
            }

            if (icon != null)
            {
                foreach (var item in icon)
                {
                    item.Value.clear();
                }
            }
        }
    }
}
