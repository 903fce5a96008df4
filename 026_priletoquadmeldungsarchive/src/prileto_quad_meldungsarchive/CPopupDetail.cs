/*
 * Shows one archive entry in a popup that lies above a transparent full-size canvas, with a
 * timestamp header, a body paged over several text fields, up/down paging buttons and an OK
 * button. onDesignData reads the layout and run builds the controls hidden. onStart places the
 * popup over the quad and measures the body slice by slice through onSliceComplete, and only then
 * is the first page shown. sliceList holds the slice offsets shared by measuring and paging, and
 * callClose hides everything so the next onStart can reuse it.
 */
using Selsatia.Common.L10N;
using dalnetix;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;

namespace prileto_quad_meldungsarchive
{
    class CPopupDetail : Canvas, ILocalizable
    {
        private string myBgIcon = "";
        private CIconVector bgIcon;

        private CButtonData myBtnOkData = null;
        private CButtonData myBtnDownData = null;
        private CButtonData myBtnUpData = null;

        private CButton myBtnOk = null;
        private CButton myBtnDown = null;
        private CButton myBtnUp = null;

        /// <summary>
        /// Popup size from the design data; sizes baseCanvas and centres it over the quad.
        /// </summary>
        private int myWidth;
        private int myHeight;

        /// <summary>
        /// Carries the visible content; the popup canvas itself spans the whole main canvas.
        /// </summary>
        Canvas baseCanvas;

        private CTextData myHeaderData = null;
        private CText myHeader = null;

        private List<CTextData> myBodyListData;
        private List<CText> myBodyList;

        /// <summary>
        /// Body text of the current entry, at most 1000 characters.
        /// </summary>
        private string bodyValue;
        /// <summary>
        /// Offset in bodyValue up to which slices have been measured.
        /// </summary>
        private int bodyPos;
        /// <summary>
        /// Start offset of each slice plus one closing offset, so N slices give N+1 entries and
        /// slice k lies between entries k and k+1.
        /// </summary>
        private List<int> sliceList;
        /// <summary>
        /// Index of the slice shown in the first body field.
        /// </summary>
        private int topBodyPos;
        /// <summary>
        /// Which of the first two body fields measures the next slice; toggles between 0 and 1.
        /// </summary>
        private int bodyCase;

        private Canvas blockingCanvas;

        private DateTime timestamp;

        public void onDesignData(XmlReader xml)
        {
            myBodyListData = new List<CTextData>();
            myBodyList = new List<CText>();
            sliceList = new List<int>();

            // int.Parse throws when width or height is missing, so both attributes are required.
            myWidth = int.Parse(xml.GetAttribute("width"));
            myHeight = int.Parse(xml.GetAttribute("height"));
            myBgIcon = xml.GetAttribute("ico");

            if (!xml.IsEmptyElement)
            {
                String to = xml.Name;
                while (xml.Read())
                {
                    if (xml.NodeType == XmlNodeType.EndElement && xml.Name == to)
                    {
                        break;
                    }
                    else if (xml.NodeType == XmlNodeType.Element)
                    {
                        string elementName = xml.Name;
                        switch (elementName)
                        {
                            case "btn_ok":
                                myBtnOkData = new CButtonData(xml);
                                break;
                            case "btn_up":
                                myBtnUpData = new CButtonData(xml);
                                break;
                            case "btn_down":
                                myBtnDownData = new CButtonData(xml);
                                break;
                            case "header":
                                myHeaderData = new CTextData(xml);
                                break;
                            // Each body element adds one text field; the number of fields is the
                            // page size for paging.
                            case "body":
                                CTextData body = new CTextData(xml);
                                myBodyListData.Add(body);
                                break;
                        }

                    }
                }
            }
        }

        public void onStart(Canvas quad, DateTime timestamp, string body)
        {
            try
            {
                // Built on the first onStart only; later calls reuse it and the popup that is
                // already in the main canvas.
                if (blockingCanvas == null)
                {
                    blockingCanvas = new Canvas();
                    blockingCanvas.Width = CQuadEnvironment._item.mainCanvas.Width;
                    blockingCanvas.Height = CQuadEnvironment._item.mainCanvas.Height;
                    blockingCanvas.SetValue(Canvas.TopProperty, (double)0);
                    blockingCanvas.SetValue(Canvas.LeftProperty, (double)0);
                    blockingCanvas.Background = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
                    blockingCanvas.Visibility = System.Windows.Visibility.Hidden;

                    // Added before the popup, so it lies beneath it in the main canvas.
                    CQuadEnvironment._item.mainCanvas.Children.Add(blockingCanvas);
                    CQuadEnvironment._item.mainCanvas.Children.Add(this);
                }

                // The quad's parent has to be a Canvas; its position plus half the spare space
                // centres the popup, e.g. a 400-wide quad and a 300-wide popup give the parent's
                // left plus 50.
                double left = Canvas.GetLeft((Canvas)quad.Parent) + (quad.Width - myWidth) / 2;
                double top = Canvas.GetTop((Canvas)quad.Parent) + (quad.Height - myHeight) / 2;

                baseCanvas.SetValue(Canvas.TopProperty, top);
                baseCanvas.SetValue(Canvas.LeftProperty, left);


                this.timestamp = timestamp;
                this.PrepareHeader();

                sliceList.Clear();
                if (body.Length <= 1000)
                {
                    bodyValue = body;
                }
                else
                {
                    bodyValue = body.Substring(0, 1000);
                }
                bodyPos = 0;
                bodyCase = 0;
                myBtnUp._active = false;
                myBtnDown._active = false;
                sliceList.Add(0);
                topBodyPos = bodyPos;
                // Measuring starts only when there are at least two body fields; the first field
                // gets up to 80 characters and reports back through onSliceComplete.
                if (myBodyList.Count > 1)
                {
                    myBodyList[0].setMultilineText(bodyValue.Substring(0, Math.Min(80, bodyValue.Length)), onSliceComplete);
                }
            }
            catch (Exception err)
            {
                CLog.logError(err.ToString());
            }
        }

        private void PrepareHeader()
        {
            if (this.myHeader != null)
                this.myHeader._text = this.timestamp.ToString();
        }

        public void Localize()
        {
            PrepareHeader();
        }

        /// <summary>
        /// Receives the text a body field took from its slice, finds it in the rest of the body,
        /// moves bodyPos past it and records the offset, then hands the next 80 characters at most
        /// to the other field. E.g. for a 200-character body where the fields take 70 and then 75
        /// characters, sliceList grows to 0, 70, 145 and the last 55 characters go out next.
        /// </summary>
        public void onSliceComplete(string text)
        {
            try
            {
                bool showFirst = true;
                if (text.Length > 0)
                {
                    int _pos = bodyValue.Substring(bodyPos).IndexOf(text);
                    bodyPos += _pos + text.Length;
                    sliceList.Add(bodyPos);
                    if (bodyPos < bodyValue.Length)
                    {
                        showFirst = false;
                        bodyCase = Math.Abs(bodyCase - 1);
                        myBodyList[bodyCase].setMultilineText(bodyValue.Substring(bodyPos, Math.Min(80, bodyValue.Length - bodyPos)), onSliceComplete);
                    }
                }
                if (showFirst)
                {
                    // Reached at the end of the body or on an empty reply, which ends measuring.
                    showFirstPage();
                }
            }
            catch (Exception err)
            {
                CLog.logError(err.ToString());
            }
        }

        /// <summary>
        /// The blocking canvas and the popup become visible only after all slices are known.
        /// </summary>
        private void showFirstPage()
        {
            if (blockingCanvas != null)
            {
                blockingCanvas.Visibility = System.Windows.Visibility.Visible;
            }
            topBodyPos = 0;
            scrollTo();
            this.Visibility = System.Windows.Visibility.Visible;
        }

        private void scrollTo()
        {
            try
            {
                // Fills each field with its slice and clears fields past the last one. Down stays
                // active while slices remain past the page, e.g. 3 fields and 7 slices (8 offsets)
                // allow tops 0 to 4.
                for (int i = 0; i < myBodyList.Count; ++i)
                {
                    string text = "";
                    int val = topBodyPos + i;
                    // The last offset only closes the final slice, so val must be below Count - 1.
                    if (val < sliceList.Count - 1)
                    {
                        text = bodyValue.Substring(sliceList[val], sliceList[val + 1] - sliceList[val]);
                    }
                    myBodyList[i].setMultilineText(text, null);
                }
                // Up
                myBtnUp._active = (topBodyPos > 0);

                //Down
                myBtnDown._active = (topBodyPos < sliceList.Count - myBodyList.Count - 1);
            }
            catch (Exception err)
            {
                CLog.logError(err.ToString());
            }
        }

        /// <summary>
        /// Pages back by one page of fields, clamped at the first slice.
        /// </summary>
        private void callListUp()
        {
            try
            {
                topBodyPos -= myBodyList.Count;
                if (topBodyPos < 0)
                {
                    topBodyPos = 0;
                }
                scrollTo();
            }
            catch (Exception err)
            {
                CLog.logError(err.ToString());
            }
        }

        private void callListDown()
        {
            try
            {
                // Pages forward by one page, clamped so the last page is full; e.g. 3 fields and 7
                // slices go from top 0 to 3, then to 4 instead of 6. The second clamp covers
                // bodies with fewer slices than fields.
                topBodyPos += myBodyList.Count;
                if (topBodyPos > sliceList.Count - myBodyList.Count - 1)
                {
                    topBodyPos = sliceList.Count - myBodyList.Count - 1;
                }
                if (topBodyPos < 0)
                {
                    topBodyPos = 0;
                }
                scrollTo();
            }
            catch (Exception err)
            {
                CLog.logError(err.ToString());
            }
        }

        public void run()
        {
            try
            {

                // The popup canvas covers the main canvas with a transparent background, and
                // baseCanvas holds the visible part.
                this.Width = CQuadEnvironment._item.mainCanvas.Width;
                this.Height = CQuadEnvironment._item.mainCanvas.Height;
                this.SetValue(Canvas.TopProperty, (double)0);
                this.SetValue(Canvas.LeftProperty, (double)0);
                this.Background = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
                this.baseCanvas = new Canvas();
                this.baseCanvas.Width = myWidth;
                this.baseCanvas.Height = myHeight;
                this.baseCanvas.SetValue(Canvas.TopProperty, (double)0);
                this.baseCanvas.SetValue(Canvas.LeftProperty, (double)0);


                if (myBgIcon != null)
                {
                    bgIcon = CIconVector.create(myBgIcon, myWidth, myHeight, baseCanvas);
                }

                this.myBtnOk = CButton.create(myBtnOkData, baseCanvas, new CButton.DelegateOnClick(callClose));
                this.myBtnUp = CButton.create(myBtnUpData, baseCanvas, new CButton.DelegateOnClick(callListUp));
                this.myBtnDown = CButton.create(myBtnDownData, baseCanvas, new CButton.DelegateOnClick(callListDown));

                this.myHeader = CText.create(myHeaderData, baseCanvas);

                foreach (CTextData tdata in myBodyListData)
                {
                    myBodyList.Add(CText.create(tdata, baseCanvas));
                }

                // Stays hidden until onStart has measured a body.
                this.Visibility = System.Windows.Visibility.Hidden;
                this.Children.Add(baseCanvas);
            }
            catch (Exception err)
            {
                CLog.logError(err.ToString());
            }
        }

        public void abort()
        {
            callClose();
        }

        private void callClose()
        {
            // Only hides the popup and the blocking canvas; both stay in the main canvas for the
            // next onStart.
            this.Visibility = System.Windows.Visibility.Collapsed;
            if (blockingCanvas != null)
            {
                blockingCanvas.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
    }
}
