/*
 * Keeps a static reference to the energy graphics quad, set from the CQuadEnergyGraphics
 * constructor, beside static display templates and counters for gas, power and water values. The
 * constructor only logs, and start() does nothing.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using dalnetix;

namespace prileto_quad_energy
{
    public class CQuadEnergyTendency
    {
        static CIconVectorData myConfigIconData;
        CIconVector configIcon;

        static CIconVectorData myBackgroundData;
        CIconVector background;

        static CTextData myGasData;
        CText gasValue;
        List<CMessageItem> myGasElements;
        /// <summary>
        /// The counters are static, start at 0 and are shared by all instances.
        /// </summary>
        static int myGasOldCounter = 0;
        
        static CTextData myPowerData;
        CText powerValue;
        List<CMessageItem> myPowerElements;
        static int myPowerOldCounter = 0;

        static CTextData myWaterData;
        CText waterValue;
        List<CMessageItem> myWaterElements;
        static int myWaterOldCounter = 0;

        /// <summary>
        /// Holds the most recently constructed CQuadEnergyGraphics.
        /// </summary>
        static CQuadEnergyGraphics chartGraphics;

        public CQuadEnergyTendency()
        {
            try
            {
                CLog.logInfo("CQuadEnergyTendency");
            }
            catch (Exception e)
            {
            }
        }

        public void start()
        {
            try
            {

            }
            catch (Exception e)
            {
            }
        }

        internal static void SetEnergyGraphics(CQuadEnergyGraphics graph)
        {
            chartGraphics = graph;
        }
    }
}
