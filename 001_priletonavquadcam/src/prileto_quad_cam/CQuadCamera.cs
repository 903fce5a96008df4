/*
 * Shows a list of network cameras on a WPF canvas, one at a time, by downloading the selected
 * camera's image over and over and drawing each result on the UI thread. onProjectData fills
 * camList and onDesignData fills the command-button layout. Then init, run (which supplies the
 * display canvas), show, and finally clear or onHaltPlugin make up the lifecycle, and show only
 * works after run. A one-shot timer fires loadCamPic on a pool thread, and loadCamPic posts each
 * downloaded buffer to displayCam through the dispatcher. A mutex keeps downloads and timer
 * restarts apart from camera switching and teardown, and a per-download copy of selectedCamera
 * lets late results from a camera that is no longer selected be dropped. The arrow sub-control
 * moves the selection, and clicking the display shows or hides the command buttons, which run the
 * selected camera's commands.
 */
using System;
using System.Net;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using System.IO;
using System.Threading;
using dalnetix;

using System.Collections.Generic;

namespace prileto_quad_cam
{
    public class CQuadCamera : IQuadContent
    {

        /// <summary>
        /// Bounds in milliseconds: CQuadCameraItem clamps its download timeout between minTimeout
        /// and maxTimeout, and minTimeout is also how long showCamera and onHaltPlugin wait for the
        /// mutex.
        /// </summary>
        internal const int maxTimeout = 30000;
        internal const int minTimeout = 3000;

        /// <summary>
        /// One-shot timer (AutoReset is false): each elapse downloads one image, and loadCamPic
        /// restarts it afterwards, so downloads for this view never overlap.
        /// </summary>
        private System.Timers.Timer camTimer;
        /// <summary>
        /// Kept in a field so that the same delegate instance can later be unsubscribed from
        /// camTimer.Elapsed.
        /// </summary>
        private ElapsedEventHandler timerEventHandler;
        private DisplayCameraImageDelegate displayCameraImageCallback;

        private Canvas display;
        private Canvas camCanvas;

        /// <summary>
        /// Image size that the last layout was computed for; calcImage does no work while frames
        /// keep this size, and show resets it to 0 so the first frame is always laid out.
        /// </summary>
        private double baseWidth;
        private double baseHeight;

        private Image camImage;

        /// <summary>
        /// Index into camList, or -1 after clear or onHaltPlugin. It is written on the UI thread
        /// and read on timer threads, so it is volatile, and a mismatch with a download's
        /// sessionCamera marks that download as stale.
        /// </summary>
        private volatile int selectedCamera;
        /// <summary>
        /// Taken around each download and around every stop, restart or disposal of camTimer; it is
        /// created in show.
        /// </summary>
        private Mutex mutex;
        private CQuadSubControl camControl;
        private List<CQuadCameraItem> camList;

        public CQuadCamera()
        {
            camList = new List<CQuadCameraItem>();
        }

        #region IQuadContent Member

        public int _id
        {
            get;
            set;
        }
        public string _title
        {
            get;
            set;
        }

        /// <summary>
        /// True only with two or more cameras; only then does show create the arrow sub-control,
        /// and only then does displayCam update it.
        /// </summary>
        private bool HasMultipleCameras
        {
            get
            {
                return this.camList != null && this.camList.Count > 1;
            }
        }

        public void onBroadcast(string msg, string value)
        {
        }

        public void onAbortAction()
        {
        }
        /// <summary>
        /// Setting -1 first makes any download still in progress fail the sessionCamera check, so
        /// it neither draws nor restarts the timer. The wait for the mutex is capped at minTimeout,
        /// and the mutex is released only if it was acquired, so halting cannot hang on a slow
        /// download.
        /// </summary>
        public void onHaltPlugin()
        {
            this.selectedCamera = -1;

            if (this.camTimer != null)
            {
                bool acquired = false;
                try
                {
                    acquired = this.mutex.WaitOne(minTimeout);
                    this.camTimer.Elapsed -= this.timerEventHandler;
                    this.camTimer.Stop();
                    this.camTimer.Close();
                    this.camTimer.Dispose();
                }
                catch (System.Exception ex)
                {
                    CLog.logError(GetType().FullName, ex);
                }
                finally
                {
                    if (acquired)
                    {
                        this.mutex.ReleaseMutex();
                    }
                    this.mutex.Close();
                    this.camTimer = null;
                }

            }
        }

        public void onSetConfigState(bool state)
        {
        }

        /// <summary>
        /// Only cmd_btn elements whose pos is 1..CMD_COUNT are kept, each stored at pos-1 (pos="3"
        /// fills slot 2); other positions are ignored, and a pos that is not a number stops the
        /// parse and is logged.
        /// </summary>
        public void onDesignData(byte[] data)
        {
            try
            {
                using (XmlReader xml = XmlReader.Create(new MemoryStream(data)))
                {
                    xml.MoveToContent();
                    while (xml.Read())
                    {
                        switch (xml.NodeType)
                        {
                            case XmlNodeType.Element:
                                switch (xml.Name)
                                {
                                    case "cmd_btn":
                                        {
                                            string pos = xml.GetAttribute("pos");
                                            if (pos != null)
                                            {
                                                int iBtn = int.Parse(pos);
                                                if (iBtn >= 1 && iBtn <= Protocol.CMD_COUNT)
                                                {
                                                    this.cmdBtnDataList[iBtn - 1] = new CButtonData(xml);
                                                }
                                            }
                                         }
                                        break;
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CLog.logError(this.GetType().FullName, ex);
            }
        }

        /// <summary>
        /// Each cam element appends one CQuadCameraItem in document order, and that order gives the
        /// indexes used by show(pos) and the arrows. The list is not emptied first, so a second
        /// call adds to the cameras already loaded.
        /// </summary>
        public void onProjectData(byte[] data)
        {
            try
            {
                using (XmlReader xml = XmlReader.Create(new MemoryStream(data)))
                {
                    xml.MoveToContent();

                    while (xml.Read())
                    {
                        switch (xml.NodeType)
                        {
                            case XmlNodeType.Element:
                                switch (xml.Name)
                                {
                                    case "cam":
                                        {
                                            CQuadCameraItem camItem = new CQuadCameraItem();
                                            
                                            // ReadSubtree limits the item to this cam element;
                                            // when it is disposed the outer reader sits on the
                                            // element's end, so the loop goes on with the next
                                            // sibling.
                                            using (XmlReader xmlNested = xml.ReadSubtree())
                                            {
                                                camItem.onProjectData(xmlNested);
                                            }

                                            this.camList.Add(camItem);
                                        }
                                        break;
                                }
                                break;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                CLog.logError(GetType().FullName, ex);
            }
        }

        public void onUserDefData(byte[] _data)
        {
        }

        public void init(int id, string title)
        {
            this._id = id;
            this._title = title;
        }

        public void run(Canvas display)
        {
            this.display = display;
        }

        /// <summary>
        /// Does nothing when camList is empty; a pos outside 0..Count-1 falls back to camera 0.
        /// display must already be set by run.
        /// </summary>
        public void show(int pos)
        {
            try
            {
                if (0 < this.camList.Count)
                {
                    this.selectedCamera = 0;//when no configured camera as initial one was found, use first instead.
                    if (pos >= 0 && pos < this.camList.Count)
                    {
                        this.selectedCamera = pos;
                    }

                    this.camCanvas = new Canvas();
                    this.camCanvas.SetValue(Canvas.TopProperty, 0.0);
                    this.camCanvas.SetValue(Canvas.LeftProperty, 0.0);

                    // A click anywhere on the display shows or hides the command buttons (see
                    // onMouseLeftButtonDown).
                    this.display.MouseLeftButtonDown += this.onMouseLeftButtonDown;
                    this.display.Children.Add(this.camCanvas);
                    
                    this.camCanvas.ClipToBounds = true;

                    //Intialize Commandbuttons
                    for (int i = 0; i < Protocol.CMD_COUNT; i++)
                    {
                        // Buttons are created only for slots that have design data, and they start
                        // hidden until the display is clicked.
                        if(this.cmdBtnDataList[i] != null)
                        {
                            this.cmdBtnList[i] = CButton.create(this.cmdBtnDataList[i], this.display, this.onCmdClick, i);
                            this.cmdBtnList[i]._visible = false;
                        }
                    }

                    this.baseWidth = 0;
                    this.baseHeight = 0;

                    this.camImage = new Image();
                    this.camCanvas.Children.Add(camImage);

                    if (this.HasMultipleCameras)
                    {
                        this.camControl = new CQuadSubControl();
                        this.display.Children.Add(this.camControl);
                        this.camControl.run(this.onLeftClick, this.onRightClick);

                        this.updateCamControl(selectedCamera);
                    }

                    // The mutex starts owned by this thread while the timer and delegates are
                    // built, and it is released before showCamera, which takes it again itself.
                    this.mutex = new Mutex(true);
                    this.displayCameraImageCallback = new DisplayCameraImageDelegate(displayCam);
                    this.timerEventHandler = new ElapsedEventHandler(onCamTimerElapsed);
                    this.camTimer = new System.Timers.Timer();                    
                    this.camTimer.AutoReset = false;
                    this.camTimer.Elapsed += this.timerEventHandler;
                    this.mutex.ReleaseMutex();
                    // showCamera sets the timer to 1 ms, so the first image loads almost at once.
                    this.showCamera();
                }
            }
            catch (System.Exception ex)
            {
                CLog.logError(GetType().FullName, ex);
                // A failure partway through setup tears down whatever was already built.
                this.clear();
            }
        }
        /// <summary>
        /// Reverses show: stops and disposes the timer under the mutex, then removes the buttons,
        /// arrow control, image and canvas. Each part has its own try block so that one failure
        /// does not leave the rest in place. Unlike onHaltPlugin it waits without limit for the
        /// mutex, so it blocks until a running download ends, which the item's Timeout bounds.
        /// </summary>
        public void clear()
        {
            try
            {
                if (this.camTimer != null)
                {
                    try
                    {
                        this.mutex.WaitOne();
                        this.camTimer.Stop();
                        this.camTimer.Elapsed -= this.timerEventHandler;
                        this.camTimer.Close();
                        this.camTimer.Dispose();
                    }
                    catch (System.Exception ex)
                    {
                        CLog.logError(GetType().FullName, ex);
                    }
                    finally
                    {
                        this.mutex.ReleaseMutex();
                        this.mutex.Close();
                        this.camTimer = null;
                    }
                }
                for (int btn = 0; btn < Protocol.CMD_COUNT; btn++)
                {
                    try
                    {
                        if (this.cmdBtnList[btn] != null)
                        {
                            this.cmdBtnList[btn].clear();
                            this.cmdBtnList[btn] = null;
                        }
                    }
                    catch (System.Exception ex)
                    {
                        CLog.logError(GetType().FullName, ex);
                    }
                }
                if (this.camControl != null)
                {
                    try
                    {
                        if (this.display.Children.Contains(this.camControl))
                        {
                            this.display.Children.Remove(this.camControl);
                        }
                        this.camControl.clear();
                    }
                    catch (System.Exception ex)
                    {
                        CLog.logError(GetType().FullName, ex);
                    }
                    finally
                    {
                        this.camControl = null;
                    }
                }
                // With -1, callbacks already queued on the dispatcher fail the session check and
                // drop their frames.
                this.selectedCamera = -1;
                if (this.camImage != null)
                {
                    try
                    {
                        if (this.camCanvas.Children.Contains(this.camImage))
                        {
                            this.camCanvas.Children.Remove(this.camImage);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        CLog.logError(GetType().FullName, ex);
                    }
                    finally
                    {
                        this.camImage = null;
                    }
                }
                if (this.camCanvas != null)
                {
                    try
                    {
                        if (this.display.Children.Contains(this.camCanvas))
                        {
                            this.display.Children.Remove(this.camCanvas);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        CLog.logError(GetType().FullName, ex);
                    }
                    finally
                    {
                        this.camCanvas = null;
                    }
                }
                // Unsubscribes the handler added in show, so calling show again does not attach it
                // twice.
                this.display.MouseLeftButtonDown -= this.onMouseLeftButtonDown;

                this.displayCameraImageCallback = null;
                this.timerEventHandler = null;
            }
            catch (System.Exception ex)
            {
                CLog.logError(GetType().FullName, ex);
            }
        }
        #endregion

        /// <summary>
        /// Both arrays are indexed by pos-1: the data comes from onDesignData, and the buttons are
        /// built from it in show and released in clear.
        /// </summary>
        private CButtonData[] cmdBtnDataList = new CButtonData[ Protocol.CMD_COUNT ];
        private CButton[] cmdBtnList = new CButton[ Protocol.CMD_COUNT ];

        /// <summary>
        /// key is the button index 0..CMD_COUNT-1 passed to CButton.create. It runs the command in
        /// the same slot of the selected camera, and it does nothing when that camera has no
        /// command list or no command there.
        /// </summary>
        private void onCmdClick(int key)
        {
            try
            {
                if (key >= 0 && key < Protocol.CMD_COUNT)
                {
                    if (this.camList[this.selectedCamera].myCmdList != null && this.camList[this.selectedCamera].myCmdList[key] != null)
                    {
                        this.camList[this.selectedCamera].myCmdList[key].callCmd();
                    }
                }
            }
            catch (System.Exception ex)
            {
                CLog.logError(GetType().FullName, ex);
            }
        }

        /// <summary>
        /// Shows or hides every existing button, but only when the selected camera has commands;
        /// showCamera hides them all again on each camera switch.
        /// </summary>
        private void onMouseLeftButtonDown(object sender, MouseEventArgs args)
        {
            try
            {
                if (this.camList[this.selectedCamera].myCmdList != null)
                {
                    for (int btn = 0; btn < Protocol.CMD_COUNT; btn++)
                    {
                        if (this.cmdBtnList[btn] != null)
                        {
                            this.cmdBtnList[btn]._visible = !this.cmdBtnList[btn]._visible;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                CLog.logError(GetType().FullName, ex);
            }
        }

        /// <summary>
        /// Sizes camCanvas and scales it with a RenderTransform so that the transformed canvas
        /// covers the display, then centres the image in it. The environment scale factors are
        /// applied as their inverse. scaleCamera 1 fills the view (the larger ratio, with the
        /// excess clipped by ClipToBounds), 2 fits the view (the smaller ratio), and any other
        /// value leaves the image unscaled. Example with no environment scaling, display 800x600,
        /// image 400x400: the ratios are 2 and 1.5. Fill uses 2, giving a 400x300 canvas with the
        /// image at top -50 and left 0. Fit uses 1.5, giving a 533x400 canvas with the image at
        /// left 66.7.
        /// </summary>
        public void calcImage(double width, double height)
        {
            if (this.baseWidth != width || this.baseHeight != height)
            {
                double viewWidth = display.Width;
                double viewHeight = display.Height;

                double scaleWidth = 1.0;
                double scaleHeight = 1.0;

                if (CQuadEnvironment._item.scaleWidth > 0 && CQuadEnvironment._item.scaleHeight > 0)
                {
                    scaleWidth = (1.0 / CQuadEnvironment._item.scaleWidth);
                    scaleHeight = (1.0 / CQuadEnvironment._item.scaleHeight);

                    viewWidth *= CQuadEnvironment._item.scaleWidth;
                    viewHeight *= CQuadEnvironment._item.scaleHeight;
                }

                if (CQuadEnvironment._item.scaleCamera == 1)
                {
                    double scaleX = viewWidth / width;
                    double scaleY = viewHeight / height;

                    scaleWidth *= Math.Max(scaleX, scaleY);
                    scaleHeight *= Math.Max(scaleX, scaleY);
                }
                else if (CQuadEnvironment._item.scaleCamera == 2)
                {
                    double scaleX = viewWidth / width;
                    double scaleY = viewHeight / height;

                    scaleWidth *= Math.Min(scaleX, scaleY);
                    scaleHeight *= Math.Min(scaleX, scaleY);
                }

                // A zero or negative factor, for example from a zero-sized image, falls back to an
                // unscaled canvas the size of the display.
                if (scaleWidth > 0 && scaleHeight > 0)
                {
                    this.camCanvas.Width = display.Width / scaleWidth;
                    this.camCanvas.Height = display.Height / scaleHeight;
                    this.camCanvas.RenderTransform = new ScaleTransform(scaleWidth, scaleHeight);

                }
                else
                {
                    this.camCanvas.Width = display.Width;
                    this.camCanvas.Height = display.Height;
                }
                this.camImage.SetValue(Canvas.TopProperty, (this.camCanvas.Height - height) / 2);
                this.camImage.SetValue(Canvas.LeftProperty, (this.camCanvas.Width - width) / 2);

                this.baseWidth = width;
                this.baseHeight = height;
            }
        }

        /// <summary>
        /// The arrow buttons only change the index within range and restart polling through
        /// showCamera; their enabled state and title are refreshed by displayCam when the first
        /// frame of the new camera arrives.
        /// </summary>
        public void onLeftClick()
        {
            try
            {
                if (this.selectedCamera > 0)
                {
                    this.selectedCamera += -1;
                    this.showCamera();
                }
            }
            catch (System.Exception ex)
            {
                CLog.logError(GetType().FullName, ex);
            }
        }

        public void onRightClick()
        {
            try
            {
                if (this.selectedCamera < this.camList.Count - 1)
                {
                    this.selectedCamera += 1;
                    this.showCamera();
                }
            }
            catch (System.Exception ex)
            {
                CLog.logError(GetType().FullName, ex);
            }
        }

        /// <summary>
        /// Takes the title shown in the arrow control from the camera's myTitel.
        /// </summary>
        private void updateCamControl(int index)
        {
            this.updateCamControl(index, this.camList[index].myTitel);
        }

        private void updateCamControl(int index, string title)
        {
            this.camControl._leftActive = (0 < index);
            this.camControl._rightActive = (this.camList.Count - 1 > index);
            this.camControl._text = title;
        }

        /// <summary>
        /// Runs on a thread-pool thread, and passes the index selected at this moment as the
        /// session so that a camera switch during the download can be detected.
        /// </summary>
        private void onCamTimerElapsed(object source, ElapsedEventArgs args)
        {
            try
            {
                this.loadCamPic(this.selectedCamera);
            }
            catch (System.Exception ex)
            {
                CLog.logError(GetType().FullName, ex);
            }
        }

        /// <summary>
        /// Holds the mutex for the whole synchronous download, using the item's credentials and
        /// timeout. The buffer, or null after a WebException, is always posted to displayCam, so a
        /// failed download blanks the image instead of leaving an old frame. The timer is restarted
        /// only when the selection has not changed, because on a switch showCamera has already
        /// restarted it.
        /// </summary>
        private void loadCamPic(int sessionCamera)
        {

            try
            {
                this.mutex.WaitOne();
                try
                {
                    if (this.camImage != null && this.camList[selectedCamera].myUri != null
                        && sessionCamera == selectedCamera)
                    {
                        CQuadCameraItem camItem = this.camList[selectedCamera];
                        using (var webClient = new ResponsiveWebClient(camItem.myCredential, camItem.Timeout))
                        {
                            byte[] buffer = null;
                            try
                            {
                                buffer = webClient.DownloadData(camItem.myUri);
                            }
                            catch (WebException ex)
                            {
                                CLog.logError(GetType().FullName, ex);
                            }
                            finally
                            {
                                // Posted from finally, so displayCam runs even when the download
                                // failed. Render priority and the session index travel with the
                                // buffer.
                                this.camImage.Dispatcher.BeginInvoke(
                                    System.Windows.Threading.DispatcherPriority.Render,
                                    this.displayCameraImageCallback,
                                    buffer, sessionCamera);
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    CLog.logError(this.GetType().FullName, ex);
                }

                if (sessionCamera == this.selectedCamera)
                {
                    // Moves from showCamera's 1 ms start interval to the camera's own refresh
                    // period in ms.
                    if(this.camTimer.Interval != camList[selectedCamera].myRefresh)
                    {
                        this.camTimer.Interval = this.camList[selectedCamera].myRefresh;
                    }
                    
                    this.camTimer.Start();
                }
            }
            catch (System.Exception ex)
            {
                CLog.logError(GetType().FullName, ex);
            }
            finally
            {
                this.mutex.ReleaseMutex();
            }
        }

        private delegate void DisplayCameraImageDelegate(byte[] buffer, int sessionCamera);

        /// <summary>
        /// Runs on the UI thread and drops buffers whose session no longer matches the selection.
        /// It decodes the image fully from memory, freezes it, lays it out, and clears the image
        /// when the data is missing or cannot be decoded.
        /// </summary>
        private void displayCam(byte[] buffer, int sessionCamera)
        {
            try
            {
                if (this.camImage != null && sessionCamera == this.selectedCamera)
                {
                    if (this.HasMultipleCameras)
                    {
                        this.updateCamControl(this.selectedCamera);
                    }

                    if (buffer != null)
                    {
                        using (MemoryStream ms = new MemoryStream(buffer))
                        {
                            try
                            {
                                // OnLoad reads the whole stream now, which is needed because ms is
                                // disposed as soon as this block ends.
                                var img = BitmapFrame.Create(ms,
                                                BitmapCreateOptions.None,
                                                BitmapCacheOption.OnLoad);
                                if (img.CanFreeze)
                                {
                                    img.Freeze();
                                }

                                // Layout comes before the source is set, and calcImage only
                                // recomputes it when the frame size changes.
                                this.calcImage(img.Width, img.Height);
                                this.camImage.Source = img;
                            }
                            catch (NotSupportedException ex)
                            {
                                CLog.logError(this.GetType().FullName, ex);

                                camImage.Source = null;
                            }
                        }
                    }
                    else
                    {
                        camImage.Source = null;
                    }
                }
            }
            catch (System.Exception ex)
            {
                CLog.logError(GetType().FullName, ex);
            }
        }

        /// <summary>
        /// Stops polling, sets each button's text from the newly selected camera's command in the
        /// same slot (or null) and hides the buttons, then schedules a download after 1 ms. The
        /// image is hidden only while this runs, because finally makes it visible again.
        /// </summary>
        public void showCamera()
        {
            try
            {
                this.mutex.WaitOne(minTimeout);
                camTimer.Stop();

                this.camImage.Visibility = Visibility.Hidden;
                for (int btn = 0; btn < Protocol.CMD_COUNT; btn++)
                {
                    if (cmdBtnList[btn] != null)
                    {
                        cmdBtnList[btn]._visible = false;
                        if (camList[selectedCamera].myCmdList != null && camList[selectedCamera].myCmdList[btn] != null)
                        {
                            cmdBtnList[btn]._text = camList[selectedCamera].myCmdList[btn].Text;
                        }
                        else
                        {
                            cmdBtnList[btn]._text = null;
                        }
                    }
                }
                
                camTimer.Interval = 1.0;
                camTimer.Start();
            }
            catch (System.Exception ex)
            {
                CLog.logError(GetType().FullName, ex);
            }
            finally
            {
                this.camImage.Visibility = Visibility.Visible;
                try
                {
                    // Mutex.ReleaseMutex throws ApplicationException when this thread does not own
                    // the mutex, which happens when the capped WaitOne above timed out.
                    this.mutex.ReleaseMutex();
                }
                catch (System.ApplicationException ex)
                {
                    CLog.logError(GetType().FullName, ex);
                }
            }
        }
    }
}
