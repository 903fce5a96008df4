/*
 * Shows archived pictures from one or more cameras inside a display canvas. Project XML supplies
 * the cameras, each with a title and an archive id. Design XML supplies up to six command buttons,
 * the date and time formats, and a hint text. The caller must call onDesignData, onProjectData and
 * run before show. show builds a hidden canvas, the buttons and the hint, then showCam asks
 * CQuadEnvironment for the archive list. onCamArchivComplete stores that list in reverse order,
 * and refreshCamPic decodes the selected JPEG and hands it to displayCam on the UI thread, which
 * scales the canvas and makes it visible. clear undoes what show built.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Xml;
using dalnetix;
using System.IO;
using System.Threading;
using System.Windows.Threading;

namespace prileto_quad_camarchiv
{
    /// <summary>
    /// All navigation state is two indexes: aktCamImage selects the camera in camList, and
    /// aktArchPic selects the picture in that camera's myPicList and myDateList.
    /// </summary>
    public class CQuadCamArch : IQuadContent
    {
 
        private string myTitel;
        private dalnetix.CText myHint;
        private dalnetix.CTextData myHintData;

        /// <summary>
        /// "d" and "t" are the .NET short date and short time patterns. A datetime element in the
        /// design data replaces both with its date and time attributes.
        /// </summary>
        private string myDateString = "d";
        private string myTimeString = "t";
        private int myId;

        /// <summary>
        /// Slot n-1 holds the button whose design element has pos n. The slots act as: 0 first, 1
        /// previous, 2 date label, 3 next, 4 last. show, showCam and the mouse toggle handle only
        /// slots 0 to 4, while clear walks all six.
        /// </summary>
        private dalnetix.CButtonData[] cmdBtnDataList = new dalnetix.CButtonData[6];
        private dalnetix.CButton[] cmdBtnList = new dalnetix.CButton[6];
        internal System.Windows.Controls.Image camImage;

        public static int countThread;
        private Thread camThread;
        private List<CQuadCameraArchiv> camList;
        private dalnetix.CQuadSubControl camControl;
        /// <summary>
        /// -1 in aktArchPic means "the last picture" and is turned into a real index by
        /// refreshCamPic.
        /// </summary>
        private int aktCamImage;
        private int aktArchPic;

        public int threadSession;

        private Canvas myDisplay;
        private Canvas myCamCanvas;
        /// <summary>
        /// The frame size calcImage last laid out for. show resets it to 0 so the first frame
        /// always triggers a layout.
        /// </summary>
        private double baseWidth;
        private double baseHeight;




        public CQuadCamArch()
            : base()
        {
            camList = new List<CQuadCameraArchiv>();
        }

        public int _id
        {
            get
            {
                return myId;
            }
            set
            {
                myId = value;
            }
        }

        public string _title
        {
            get
            {
                return myTitel;
            }
            set
            {
                myTitel = value;
            }
        }

        public void onBroadcast(string _msg, string _value)
        {

        }

        public void onAbortAction()
        {

        }

        /// <summary>
        /// Aborts the worker thread if one exists and drops the reference.
        /// </summary>
        public void onHaltPlugin()
        {
            if (camThread != null)
            {
                camThread.Abort();
                camThread = null;
            }
        }

        public void onSetConfigState(bool _state)
        {

        }

        /// <summary>
        /// Reads every element below the root until the root's end tag. cmd_btn elements fill
        /// cmdBtnDataList, datetime sets the format strings, and txt sets the hint. int.Parse
        /// throws if a pos attribute is not numeric.
        /// </summary>
        public void onDesignData(byte[] _data)
        {
            XmlReader xw = XmlReader.Create(new System.IO.MemoryStream(_data));
            xw.MoveToContent();
            if (!xw.IsEmptyElement)
            {
                String xText = xw.Name; //get element-name
                while (xw.Read())
                {
                    if (xw.NodeType == XmlNodeType.EndElement)
                        if (xw.Name == xText) break;
                    if (xw.NodeType == XmlNodeType.Element)
                        switch (xw.Name)
                        {
                            case "cmd_btn":
                                String xPos = xw.GetAttribute("pos"); //get key-value
                                // continue belongs to the while loop, so a button without pos, or
                                // with pos outside 1 to 6, is skipped and reading moves on.
                                if (xPos == null) continue;
                                int xPosI = int.Parse(xPos);
                                if (xPosI < 1 || xPosI > 6) continue;
                                cmdBtnDataList[xPosI - 1] = new dalnetix.CButtonData(xw);
                                break;
                            case "datetime":
                                myDateString = xw.GetAttribute("date");
                                myTimeString = xw.GetAttribute("time");
                                break;
                            case "txt":
                                myHintData = new dalnetix.CTextData(xw);
                                break;
                        }
                }
            }
        }

        /// <summary>
        /// Each camarchiv element adds one camera. camList is never emptied here, so repeated calls
        /// append to it.
        /// </summary>
        public void onProjectData(byte[] _data)
        {
            XmlReader xw = XmlReader.Create(new System.IO.MemoryStream(_data));
            xw.MoveToContent();
            if (!xw.IsEmptyElement)
            {
                String xText = xw.Name; //get element-name
                while (xw.Read())
                {
                    if (xw.NodeType == XmlNodeType.EndElement)
                        if (xw.Name == xText) break;
                    if (xw.NodeType == XmlNodeType.Element)
                        switch (xw.Name)
                        {
                            case "camarchiv":
                                CQuadCameraArchiv xCam = new CQuadCameraArchiv();
                                xCam.onProjectData(xw);
                                camList.Add(xCam);
                                break;
                        }
                }
            }
        }

        public void onUserDefData(byte[] _data)
        {

        }

        public void init(int _id, string _titel)
        {
            myId = _id;
            myTitel = _titel;
        }

        /// <summary>
        /// The canvas stored here is the parent for everything show creates, so run must come
        /// before show.
        /// </summary>
        public void run(System.Windows.Controls.Canvas _display)
        {
            try
            {
                myDisplay = _display;
            }
            catch (Exception ex)
            {
                CLog.logError(ex.ToString());
            }
        }

        /// <summary>
        /// _pos is the starting camera, and any out-of-range value falls back to 0. With three
        /// cameras, _pos 5 starts on camera 0. If camList is empty, nothing is built.
        /// </summary>
        public void show(int _pos)
        {
            try
            {
                aktArchPic = 0;

                if (camList.Count > 0)
                {
                    aktCamImage = 0;
                    if (_pos >= 0 && _pos < camList.Count) aktCamImage = _pos;

                    myCamCanvas = new Canvas();
                    myCamCanvas.SetValue(Canvas.TopProperty, 0.0);
                    myCamCanvas.SetValue(Canvas.LeftProperty, 0.0);
                    // The canvas stays hidden until displayCam has a first frame to show, so an
                    // empty or half-laid-out view never appears.
                    myCamCanvas.Visibility = Visibility.Hidden;
                    myDisplay.MouseLeftButtonDown += new MouseButtonEventHandler(onMouseLeftButtonDown);
                    myDisplay.Children.Add(myCamCanvas);
                    myCamCanvas.ClipToBounds = true;

                    for (int i = 0; i < 5; i++)
                    {
                        if (cmdBtnDataList[i] != null)
                        {
                            // Each button passes its slot index i as the key, and onCmdClick uses
                            // that key to pick the action.
                            cmdBtnList[i] = dalnetix.CButton.create(cmdBtnDataList[i],
                                                                    myDisplay,
                                                                    new dalnetix.CButton.DelegateOnClickKey(onCmdClick),
                                                                    i);
                            cmdBtnList[i]._visible = true;
                        }
                    }

                    if (myHintData != null)
                    {
                        myHint = dalnetix.CText.create(myHintData, myDisplay);
                        myHint._visible = true;
                    }

                    baseWidth = 0.0;
                    baseHeight = 0.0;
                    camImage = new System.Windows.Controls.Image();
                    myCamCanvas.Children.Add(camImage);
                    showCam();
                    
                    // A camera switcher appears only with two or more cameras. Its arrows are
                    // disabled at the ends of the list.
                    if (camList.Count > 1)
                    {
                        camControl = new dalnetix.CQuadSubControl();
                        myDisplay.Children.Add(camControl);
                        camControl.run(onLeftClick, onRightClick);
                        camControl._leftActive = aktCamImage > 0;
                        camControl._rightActive = aktCamImage < camList.Count - 1;
                        camControl._text = camList[aktCamImage].myTitel;
                    }
               }
            }
            catch (Exception ex)
            {
                CLog.logError(ex.ToString());
                // If building fails partway, clear removes whatever was already added to the
                // display.
                clear();
            }
        }

        /// <summary>
        /// Key 0 and key 4 fetch the archive again and then show index 0 or the last index. Keys 1
        /// and 3 step one picture within the list already fetched. Key 2, the date label, does
        /// nothing.
        /// </summary>
        private void onCmdClick(int _key)
        {
            try
            {
                if (_key == 0)
                {
                    aktArchPic = 0;
                    refreshCamArch();
                }
                if (_key == 1)
                {
                    if (aktArchPic > 0)
                    {
                        aktArchPic--;
                        refreshCamPic();
                    }
                }
                if (_key == 3)
                {
                    // This limit uses myPicList's length, while refreshCamPic sets button states
                    // from myDateList's length.
                    if (aktArchPic < camList[aktCamImage].myPicList.Length - 1)
                    {
                        aktArchPic++;
                        refreshCamPic();
                    }
                }
                if (_key == 4)
                {
                    aktArchPic = -1;
                    refreshCamArch();
                }
            }
            catch (Exception ex)
            {
                CLog.logError(ex.ToString());
            }
        }

        /// <summary>
        /// A click on the display flips each button's visibility. The hint takes the new state of
        /// the last existing button, and with no buttons v stays false, so the hint is hidden.
        /// </summary>
        private void onMouseLeftButtonDown(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Boolean v = false;
            for (int i = 0; i < 5; i++)
            {
                if (cmdBtnList[i] != null)
                {
                    v = !cmdBtnList[i]._visible;
                    cmdBtnList[i]._visible = !cmdBtnList[i]._visible;
                }
            }
            if (myHint != null) myHint._visible = v;
        }

        /// <summary>
        /// Recomputes the layout only when the frame size changes. The canvas gets a
        /// ScaleTransform, and its width and height are divided by the same factors so that, once
        /// scaled, it covers the whole display.
        /// </summary>
        public void calcImage(double _width, double _height)
        {
            if (baseWidth != _width || baseHeight != _height)
            {
                double displayWidth = myDisplay.Width;
                double displayHeight = myDisplay.Height;
                double xSX = 1.0;
                double xSY = 1.0;

                // A global display scale is undone on the canvas, and the display size is
                // converted into unscaled units before the camera fit is computed.
                if (CQuadEnvironment._item.scaleWidth > 0 && CQuadEnvironment._item.scaleHeight > 0)
                {
                    xSX = 1.0/CQuadEnvironment._item.scaleWidth;
                    xSY = 1.0 / CQuadEnvironment._item.scaleHeight;
                    displayWidth *= CQuadEnvironment._item.scaleWidth;
                    displayHeight *= CQuadEnvironment._item.scaleHeight;
                }

                // Mode 1 fills the display using the larger ratio, and ClipToBounds crops the
                // overflow. For an 800x600 display and a 400x400 frame, xV=2 and xH=1.5, so the
                // scale is 2. The canvas becomes 400x300 and the image top is (300-400)/2 = -50,
                // which centres it vertically and crops it.
                if (CQuadEnvironment._item.scaleCamera == 1)
                {
                    double xV = (double)displayWidth / (double)_width;
                    double xH = (double)displayHeight / (double)_height;
                    xSX *= Math.Max(xV, xH);
                    xSY *= Math.Max(xV, xH);
                }
                else if (CQuadEnvironment._item.scaleCamera == 2)
                {
                    double xV = (double)displayWidth / (double)_width;
                    double xH = (double)displayHeight / (double)_height;
                    xSX *= Math.Min(xV, xH);
                    xSY *= Math.Min(xV, xH);
                }
                if (xSX > 0 && xSY > 0)
                {
                    myCamCanvas.Width = myDisplay.Width / xSX;
                    myCamCanvas.Height = myDisplay.Height / xSY;
                    myCamCanvas.RenderTransform = new ScaleTransform(xSX, xSY);
                }
                else
                {
                    myCamCanvas.Width = myDisplay.Width;
                    myCamCanvas.Height = myDisplay.Height;
                }

                // Centres the frame in the canvas. The offsets are negative when the frame is
                // larger than the canvas.
                camImage.SetValue(Canvas.TopProperty, (myCamCanvas.Height - _height)/2);
                camImage.SetValue(Canvas.LeftProperty, (myCamCanvas.Width - _width) / 2);
                baseWidth = _width;
                baseHeight = _height;
            }
        }

        /// <summary>
        /// Moves to the previous camera, and does nothing at the first one.
        /// </summary>
        public void onLeftClick()
        {
            try
            {
                if (aktCamImage > 0)
                {
                    aktCamImage--;
                    setAktCam();
                }
            }
            catch (Exception ex)
            {
                CLog.logError(ex.ToString());
            }
        }
        /// <summary>
        /// Moves to the next camera, and does nothing at the last one.
        /// </summary>
        public void onRightClick()
        {
            try
            {
                if (aktCamImage < camList.Count - 1)
                {
                    aktCamImage++;
                    setAktCam();
                }
            }
            catch (Exception ex)
            {
                CLog.logError(ex.ToString());
            }
        }

        /// <summary>
        /// Updates the switcher arrows and title, then starts the new camera at picture 0 by
        /// fetching its archive again.
        /// </summary>
        private void setAktCam()
        {
            camControl._leftActive = aktCamImage > 0;
            camControl._rightActive = aktCamImage < camList.Count - 1;
            camControl._text = camList[aktCamImage].myTitel;
            aktArchPic = 0;
            showCam();
        }

        /// <summary>
        /// Removes each element that show created in its own try block, so one failed removal does
        /// not stop the rest. Each reference is set to null, so clear can run again.
        /// </summary>
        public void clear()
        {
            try
            {
                for (int i = 0; i < 6; i++)
                {
                    if (cmdBtnList[i] != null)
                    {
                        cmdBtnList[i].clear();
                        cmdBtnList[i] = null;
                    }
                }

                if (camControl != null)
                {
                    try
                    {
                        myDisplay.Children.Remove(camControl);
                        camControl.clear();
                    }
                    catch
                    {
                    }
                    finally
                    {
                        camControl = null;
                    }
                }

                if (camThread != null)
                {
                    try
                    {
                        // Increments the session counter and drops the thread reference without
                        // aborting the thread.
                        threadSession++;
                        camThread = null;
                    }
                    catch (Exception ex)
                    {
                        CLog.logError(ex.ToString());
                    }
                    finally
                    {
                        camThread = null;
                    }
                }
                if (myHint != null)
                {
                    try
                    {
                        myCamCanvas.Children.Remove(myHint);
                        myHint.clear();
                    }
                    catch
                    {
                    }
                    finally
                    {
                        myHint = null;
                    }
                }

                if (camImage != null)
                {
                    try
                    {
                        myCamCanvas.Children.Remove(camImage);
                    }
                    catch
                    {
                    }
                    finally
                    {
                        camImage = null;
                    }
                }
                if (myCamCanvas != null)
                {
                    try
                    {
                        myDisplay.Children.Remove(myCamCanvas);
                    }
                    catch
                    {
                    }
                    finally
                    {
                        myCamCanvas = null;
                    }
                }

                // Removing the handler with a new delegate instance still detaches it, because
                // delegates compare equal by target and method.
                myDisplay.MouseLeftButtonDown -= new MouseButtonEventHandler(onMouseLeftButtonDown);

            }
            catch (Exception ex)
            {
                CLog.logError(ex.ToString());
            }
        }

        /// <summary>
        /// Hides the picture until the next frame arrives. It then requests the current camera's
        /// archive list and passes onCamArchivComplete as the callback.
        /// </summary>
        public void refreshCamArch()
        {
            if (myCamCanvas != null) myCamCanvas.Visibility = Visibility.Hidden;
            CQuadEnvironment._item.getCamArchiv(camList[aktCamImage].myArchID, onCamArchivComplete);
        }

        /// <summary>
        /// Stores the received ids and dates in reverse order. Ids "5","7","9" become myPicList
        /// [9,7,5]. An id that does not parse stays 0. A null _date leaves the old lists as they
        /// are and the canvas hidden.
        /// </summary>
        public void onCamArchivComplete(int _key, String[] _date, String[] _id)
        {
            try
            {
                if (_date != null)
                {
                    camList[aktCamImage].myPicList = new int[_id.Length];
                    for (int i = 0; i < _id.Length; i++)
                    {
                        Int32.TryParse(_id[_id.Length - 1 - i], out camList[aktCamImage].myPicList[i]);
                    }
                    camList[aktCamImage].myDateList = new string[_date.Length];
                    for (int i = 0; i < _date.Length; i++)
                    {
                        camList[aktCamImage].myDateList[i] = _date[_date.Length - 1 - i];
                    }
                    refreshCamPic();
                }
            }
            catch (Exception ex)
            {
                CLog.logError(ex.ToString());
            }
        }

        /// <summary>
        /// Resolves -1 to the last index, updates the date label, hint and button states, and then
        /// loads the picture for the current index.
        /// </summary>
        public void refreshCamPic()
        {
            try
            {
                if (aktArchPic < 0) aktArchPic = camList[aktCamImage].myDateList.Length - 1;
                if (cmdBtnDataList[2] != null)
                {
                    // The date string is read by fixed offsets: 4 digits of year, then 2 digits
                    // each for month, day, hour, minute and second. It must have at least 14
                    // characters or the parse throws.
                    string xDate = camList[aktCamImage].myDateList[aktArchPic];
                    DateTime xDt = new DateTime(
                        Int32.Parse(xDate.Substring(0, 4)),
                        Int32.Parse(xDate.Substring(4, 2)),
                        Int32.Parse(xDate.Substring(6, 2)),
                        Int32.Parse(xDate.Substring(8, 2)),
                        Int32.Parse(xDate.Substring(10, 2)),
                        Int32.Parse(xDate.Substring(12, 2)));
                    cmdBtnList[2]._text = xDt.ToString(myDateString) + " " + xDt.ToString(myTimeString);
                    // Shows the position counted from 1, for example "3 / 10" for index 2 of ten
                    // pictures.
                    if (myHint != null) myHint._text = (aktArchPic + 1).ToString() + " / " + camList[aktCamImage].myPicList.Length.ToString();
                    // First and previous are disabled at index 0, and next and last are disabled
                    // at the final index.
                    if (cmdBtnList[0] != null) cmdBtnList[0]._active = aktArchPic != 0;
                    if (cmdBtnList[1] != null) cmdBtnList[1]._active = aktArchPic != 0;
                    if (cmdBtnList[3] != null) cmdBtnList[3]._active = aktArchPic != camList[aktCamImage].myDateList.Length - 1;
                    if (cmdBtnList[4] != null) cmdBtnList[4]._active = aktArchPic != camList[aktCamImage].myDateList.Length - 1;
                }

                Uri xUri = CQuadEnvironment._item.buildCamArchivPicUrl(camList[aktCamImage].myArchID, camList[aktCamImage].myPicList[aktArchPic]);
                // IgnoreImageCache makes every call fetch the picture again instead of reusing a
                // cached copy for the same URL.
                JpegBitmapDecoder xRawImage = new JpegBitmapDecoder(
                            xUri,
                            BitmapCreateOptions.IgnoreImageCache,
                            BitmapCacheOption.None);
                // Invoke runs displayCam on the image's dispatcher thread and waits for it,
                // because WPF controls can only be changed on their own thread.
                camImage.Dispatcher.Invoke(
                        System.Windows.Threading.DispatcherPriority.Normal,
                    new dlgDisplayCam(displayCam),
                    xRawImage.Frames[0]);
            }
            catch (Exception ex)
            {
                CLog.logError(ex.ToString());
            }
        }

        /// <summary>
        /// Lays out the frame with calcImage before setting Source, then shows the canvas if this
        /// is the first frame since it was hidden.
        /// </summary>
        private void displayCam(BitmapFrame _bmFrame)
        {
            try
            {
                if (camImage != null && _bmFrame != null)
                {
                    calcImage(_bmFrame.Width, _bmFrame.Height);
                    camImage.Source = _bmFrame;
                    if (myCamCanvas != null && myCamCanvas.Visibility == Visibility.Hidden) myCamCanvas.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                CLog.logError(ex.ToString());
            }
        }

        /// <summary>
        /// Shows the configured buttons again, clears the hint and the date label, and fetches the
        /// archive. It relies on show having created a button for every configured slot from 0 to
        /// 4.
        /// </summary>
        public void showCam()
        {
            try
            {
                for (int i = 0; i < 5; i++)
                {
                    if (cmdBtnDataList[i] != null)
                    {
                        cmdBtnList[i]._visible = true;
                    }
                }
                if (myHint != null) myHint._text = "";
                if (cmdBtnDataList[2] != null) cmdBtnList[2]._text = "";
                refreshCamArch();
            }
            catch (Exception ex)
            {
                CLog.logError(ex.ToString());
            }
        }

        public void onDataChanged(int _type, int _key)
        {

        }

        /// <summary>
        /// The signature Dispatcher.Invoke uses to pass the decoded frame to displayCam.
        /// </summary>
        public delegate void dlgDisplayCam(System.Windows.Media.Imaging.BitmapFrame _bmFrame);
        public delegate void dlgShowCam();
    }

    /// <summary>
    /// Settings for one camera plus the picture ids and date strings last fetched for it.
    /// </summary>
    class CQuadCameraArchiv
    {
        public String myTitel;
        public int myArchID;
        public String[] myDateList;
        public int[] myPicList;

        public void onProjectData(XmlReader _xml)
        {
            // myTitel is null without a title attribute, and myArchID stays 0 if archid is missing
            // or not a number.
            myTitel = _xml.GetAttribute("title");
            Int32.TryParse(_xml.GetAttribute("archid"), out myArchID);
        }
    }
}
