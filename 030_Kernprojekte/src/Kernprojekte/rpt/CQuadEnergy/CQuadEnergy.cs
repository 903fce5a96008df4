/*
 * Logs when constructed and, in start(), runs its RptQuadBaseDescription, logging any exception
 * instead of passing it to the caller.
 */
using System;
using System.Windows;

using dalnetix;

namespace prileto_quad_energy
{
    public class CQuadEnergy
    {
        static string _titel;
        RptQuadBaseDescription viewInfo;

        public CQuadEnergy()
        {
            try
            {
                CLog.logInfo("CQuadEnergy");
            }
            catch (Exception e)
            {
                CLog.logError(e.ToString());
            }
        }

        public void start()
        {
            try
            {
                viewInfo.run();
            }
            catch (Exception e)
            {
                CLog.logError(e.ToString());
            }
        }
    }
}
