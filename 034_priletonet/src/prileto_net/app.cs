/*
 * Catches exceptions left unhandled on the UI dispatcher, logs them and marks them handled so the
 * application keeps running.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace prileto_net
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>

    public partial class App : Application
    {
        private void MainExHandler(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                dalnetix.CLog.logError("Global-Exception: " + e.Exception.ToString());
            }
            catch { }
            // Set outside the try so it applies even when logging fails.
            e.Handled = true;
        }
    }
}
