/*
 * Shows a web page in a WebBrowser on its own canvas inside the host display, and can reload it on
 * a timer. Design data sets the canvas position and size. Project data sets the start address and
 * the refresh interval in minutes, and both must arrive before run() and show() use them. run()
 * stores the display and prepares the refresh delegate, show() builds the canvas, navigates and
 * starts the timer, and clear() undoes all of that. Going to the background hides the canvas and
 * pauses the timer, and timer ticks are passed to the canvas dispatcher.
 */
using System;

using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Schema;

namespace prileto_quad_ajax
{
    using dalnetix;
    using System.Timers;

    public class CQuadAjax : IQuadContent
    {

        /// <summary>
        /// Start addresses whose path begins with this never get a timed refresh.
        /// </summary>
        const string AjaxUriPath = "/opt/hsav-selsatia";
        /// <summary>
        /// Bounds in minutes for the refresh interval; a value outside them becomes the maximum,
        /// not the nearer bound.
        /// </summary>
        const short minimumRefreshInterval = 5;
        const short maximumRefreshInterval = 720;
        /// <summary>
        /// Passed to WebBrowser.Refresh on a broadcast reconnect, so that reload does not demand
        /// bypassing the cache.
        /// </summary>
        const bool noCache = false;

        public int _id { get; set; }
        public string _title { get; set; }

        public void init(int id, string title)
        {
            _id = id;
            _title = title;
		}

        public void onBroadcast(String msg, String value)
        {
            // Only the "0-9" message with value RECONNECT is handled; the "refreshed" reply goes
            // out even when no browser exists, and the "exception" reply goes out if the refresh
            // or that first send throws.
            if (msg == "0-9")
            {
                switch (value)
                {
                    case "RECONNECT":
                        try
                        {
                            if (webBrowser != null)
                            {
                                Refresh(noCache);
                            }

                            CQuadEnvironment._item.sendBroadcast("1-100", "0-9: refreshed");
                        }
                        catch
                        {
                            CQuadEnvironment._item.sendBroadcast("1-100", "0-9: exception");
                        }
                        break;
                }
            }
        }

        public void onSetConfigState(Boolean state)
        {
        }

        public void onAbortAction()
        {
            // Abort disposes the browser but keeps the canvas and delegates, so going to the
            // background and back to the front rebuilds the browser and timer.
            if (refreshTimer != null)
            {
                DestructRefreshTimer();
            }

            StopBrowser();
        }

        public void onHaltPlugin()
        {
            clear();
        }

        public void onDesignData(Byte[] data)
        {
            try
            {
                using (XmlReader reader = XmlReader.Create(new MemoryStream(data)))
                {
                    // MoveToContent stops on the root element and the first Read moves past it, so
                    // only descendant elements are matched.
                    reader.MoveToContent();

                    while (reader.Read())
                    {
                        switch (reader.NodeType)
                        {
                            case XmlNodeType.Element:
                                switch (reader.Name)
                                {
                                    case "display":
                                        {
                                            // A missing or unparsable attribute makes TryParse
                                            // leave 0, so that value becomes 0 instead of keeping
                                            // its default; with width absent, the canvas is 0
                                            // wide.
                                            int locValue = 0;
                                            int.TryParse(reader.GetAttribute("left"), out locValue);
                                            displayLeft = locValue;
                                            int.TryParse(reader.GetAttribute("top"), out locValue);
                                            displayTop = locValue;
                                            int.TryParse(reader.GetAttribute("width"), out locValue);
                                            displayWidth = locValue;
                                            int.TryParse(reader.GetAttribute("height"), out locValue);
                                            displayHeight = locValue;
                                        }
                                        break;
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception ex) { CLog.logError(GetType().FullName, ex); }
        }

        public void onProjectData(Byte[] data)
        {
            try
            {
                using (XmlReader reader = XmlReader.Create(new MemoryStream(data)))
                {
                    reader.MoveToContent();

                    while (reader.Read())
                    {
                        switch (reader.NodeType)
                        {
                            case XmlNodeType.Element:
                                switch (reader.Name)
                                {
                                    case "settings":
                                        {
                                            Boolean isAjaxPage = false;
                                            // uri keeps its earlier value when starturl is missing
                                            // or empty; a relative or malformed address makes new
                                            // Uri throw, which the outer catch logs, ending the
                                            // parse.
                                            String locValue2 = reader.GetAttribute("starturl");
                                            if (!String.IsNullOrEmpty(locValue2))
                                            {
                                                uri = new Uri(locValue2);
                                                isAjaxPage = uri.AbsolutePath.StartsWith(AjaxUriPath);
                                            }

                                            int locInterval = -1;
                                            // reconnect is read only when refresh is absent or not
                                            // a number.
                                            if (!int.TryParse(reader.GetAttribute("refresh"), out locInterval))
                                            {
                                                int.TryParse(reader.GetAttribute("reconnect"), out locInterval);
                                            }
                                            // A failed TryParse leaves 0, not -1, so with neither
                                            // attribute the interval is 0 and becomes 720 below;
                                            // only a literal -1 reaches the no-refresh case.
                                            if (locInterval != -1)
                                            {
                                                // For example 3 and 1000 both become 720, while 5
                                                // and 720 stay as they are.
                                                if (locInterval < minimumRefreshInterval || locInterval > maximumRefreshInterval)
                                                {
                                                    locInterval = maximumRefreshInterval;
                                                }
                                            }
                                            refreshInterval = locInterval;
                                            // An Ajax start path turns the timer off whatever the
                                            // interval says.
                                            noRefresh = isAjaxPage || locInterval == -1;
                                        }
                                        break;
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception ex) { CLog.logError(GetType().FullName, ex); }
        }

        public void onUserDefData(Byte[] data)
        {
        }

        public void run(Canvas display)
        {
            try
            {
                // run() must follow onProjectData, since noRefresh decides whether the refresh
                // delegate and handler are prepared here.
                CQuadEnvironment._item.registerForegroundChange(new CQuadEnvironment.DelegateOnForegroundChanged(OnForegroundChanged));

                this.display = display;

                if (!noRefresh)
                {
                    PageRefresh = Refresh;
                    refreshTimerEventHandler = new ElapsedEventHandler(OnRefresh);
                }
            }
            catch (Exception ex) { CLog.logError(GetType().FullName, ex); }
        }

        public void show(int pos)
        {
            try
            {
                // A new canvas is made on each call and placed with the design-data geometry; it
                // must exist before RunBrowser so the browser gets its size and parent.
                browserCanvas = new Canvas();
                browserCanvas.SetValue(Canvas.LeftProperty, displayLeft);
                browserCanvas.SetValue(Canvas.TopProperty, displayTop);
                browserCanvas.Width = displayWidth;
                browserCanvas.Height = displayHeight;
                display.Children.Add(browserCanvas);

                RunBrowser();

                // The null check stops a second timer from being started when show() runs again
                // while one exists.
                if (!noRefresh && refreshTimer == null)
                {
                    CreateRefreshTimer();
                }
            }
            catch (Exception ex) { CLog.logError(GetType().FullName, ex); }
        }

        public void clear()
        {
            try
            {
                // The timer goes first so no further tick is raised, then the delegates, the
                // browser and last the canvas.
                if (refreshTimer != null)
                {
                    DestructRefreshTimer();
                }

                PageRefresh = null;
                refreshTimerEventHandler = null;

                StopBrowser();

                if (browserCanvas != null)
                {
                    display.Children.Remove(browserCanvas);
                    browserCanvas = null;
                }
            }
            catch (Exception ex) { CLog.logError(GetType().FullName, ex); }
        }

        private void CreateRefreshTimer()
        {
            PageRefresh = Refresh; // clear() drops both, and show() comes again after clear() without a new run()
            refreshTimerEventHandler = new ElapsedEventHandler(OnRefresh);
            // The interval is in milliseconds, 60000 per minute, so 5 gives 300000 ms and 720
            // gives 43,200,000 ms, twelve hours.
            refreshTimer = new System.Timers.Timer(60000 * refreshInterval);
            refreshTimer.Elapsed += refreshTimerEventHandler;
            refreshTimer.Start();
        }

        private void DestructRefreshTimer()
        {
            // Callers check refreshTimer for null first, since this dereferences it; the handler
            // is removed before disposal so the timer no longer refers to it.
            refreshTimer.Stop();
            refreshTimer.Elapsed -= refreshTimerEventHandler;
            refreshTimer.Close();
            refreshTimer.Dispose();
            refreshTimer = null;
        }

        private void RunBrowser()
        {
            // An existing browser is reused and only navigated again; a new one is sized to the
            // canvas and added to it, or left without a parent if no canvas exists.
            if (webBrowser == null)
            {
                webBrowser = new WebBrowser();

                if (browserCanvas != null)
                {
                    webBrowser.Width = browserCanvas.Width;
                    webBrowser.Height = browserCanvas.Height;
                    browserCanvas.Children.Add(webBrowser);
                }
            }

            ShowBrowser();
        }

        private void ShowBrowser()
        {
            try
            {
                // Navigation is skipped when no start address was configured, and the listed
                // exceptions are logged instead of reaching show().
                if (uri != null)
                {
                    webBrowser.Navigate(uri);
                }
            }
            catch (ObjectDisposedException ex) { CLog.logError(GetType().FullName, ex); }
            catch (InvalidOperationException ex) { CLog.logError(GetType().FullName, ex); }
            catch (System.Security.SecurityException ex) { CLog.logError(GetType().FullName, ex); }
        }

        private void StopBrowser()
        {
            if (webBrowser != null)
            {
                // Disposing and nulling lets RunBrowser and the foreground handler build a fresh
                // browser later.
                webBrowser.Dispose();
                webBrowser = null;
            }
        }

        /// <summary>
        /// The parameter hides the noCache constant; both the broadcast and timer paths pass false.
        /// </summary>
        private void Refresh(Boolean noCache)
        {
            try
            {
                if (webBrowser != null)
                {
                    webBrowser.Refresh(noCache);
                }
            }
            catch (ObjectDisposedException ex) { CLog.logError(GetType().FullName, ex); }
            catch (InvalidOperationException ex) { CLog.logError(GetType().FullName, ex); }
        }

        public void OnForegroundChanged(Boolean isFront)
        {
            try
            {
                // Acts only on a change of visibility: bringing forward a canvas already visible,
                // or sending back one already hidden, does nothing.
                if (browserCanvas != null)
                {
                    if (isFront)
                    {
                        if (!browserCanvas.IsVisible)
                        {
                            browserCanvas.Visibility = Visibility.Visible;

                            if (webBrowser == null)
                            {
                                RunBrowser();
                            }

                            if (!noRefresh)
                            {
                                // The timer is created here when clear() removed it; an existing
                                // one is just started again.
                                if (refreshTimer == null)
                                {
                                    CreateRefreshTimer();
                                }
                                else
                                {
                                    refreshTimer.Start();
                                }
                            }
                        }
                    }
                    else if (browserCanvas.IsVisible)
                    {
                        browserCanvas.Visibility = Visibility.Collapsed;

                        if (refreshTimer != null)
                        {
                            // The timer is stopped, not disposed, so returning to the front can
                            // restart it.
                            refreshTimer.Stop();
                        }
                    }
                }
            }
            catch (Exception ex) { CLog.logError(GetType().FullName, ex); }
        }

        private void OnRefresh(object source, ElapsedEventArgs args)
        {
            // Elapsed runs on a thread-pool thread while the WebBrowser belongs to the UI thread,
            // so the call to PageRefresh with false is queued on the canvas dispatcher at Render
            // priority.
            browserCanvas.Dispatcher.BeginInvoke(DispatcherPriority.Render, PageRefresh, false);
        }

        /// <summary>
        /// display is the host canvas given to run(); browserCanvas is the child made by show()
        /// that holds the browser.
        /// </summary>
        Canvas display = null;
        Canvas browserCanvas = null;
        WebBrowser webBrowser = null;
        Uri uri = null;
        System.Timers.Timer refreshTimer = null;

        /// <summary>
        /// Kept in a field so the same instance can be removed from Elapsed.
        /// </summary>
        ElapsedEventHandler refreshTimerEventHandler;

        int refreshInterval = 720; // minutes
        /// <summary>
        /// Set from project data: true for an Ajax start path or an explicit -1 interval.
        /// </summary>
        bool noRefresh = false;
        /// <summary>
        /// Used as long as no display element has arrived in design data.
        /// </summary>
        double displayLeft = 0;
        double displayTop = 40;
        double displayWidth = 507;
        double displayHeight = 273;
        /// <summary>
        /// Targets Refresh and is what OnRefresh invokes on the UI thread; clear() sets it to null.
        /// </summary>
        Action<Boolean> PageRefresh;
    }
}
