/*
 * Shows one message in a popup over the main canvas, with a header, a set of body text lines and
 * OK, up and down buttons. onDesignData reads the layout and run builds the controls; run must
 * come before onStart. onStart centres the popup on the given quad, cuts the body to 1000
 * characters and starts a callback chain in which onSliceComplete records in sliceList where each
 * display slice begins. When the body is used up, showFirstPage shows the first lines, the arrow
 * buttons page through the slices, and callClose hides everything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;
using dalnetix;

namespace prileto_quad_meldungsarchive
{
    class CPopupDetail : Canvas
    {
        private string myBgIcon = "";
        private CIconVector bgIcon;

        private CButtonData myBtnOkData;
        private CButtonData myBtnDownData;
        private CButtonData myBtnUpData;
        private CButton myBtnOk;
        private CButton myBtnDown;
        private CButton myBtnUp;


        private int myWidth, myHeight;
        private Canvas baseCanvas;

        private CTextData myHeaderData;
        private CText myHeader;
        private List<CTextData> myBodyListData;
        private List<CText> myBodyList;

        private string bodyValue;
        private int bodyPos;
        /// <summary>
        /// Start offsets into bodyValue. Slice i spans from sliceList[i] up to sliceList[i + 1], so
        /// the number of slices is Count - 1.
        /// </summary>
        private List<int> sliceList;
        /// <summary>
        /// Index of the slice shown in the first body line.
        /// </summary>
        private int topBodyPos;
        /// <summary>
        /// Which of the first two body elements measures the next chunk; it toggles between 0 and
        /// 1.
        /// </summary>
        private int bodyCase;

        /// <summary>
        /// Transparent canvas covering the whole main canvas. It is added once beneath this popup
        /// and is shown or collapsed together with it.
        /// </summary>
        private Canvas blockingCanvas;


        /// <summary>
        /// Expects the reader on the popup element; width and height must parse as integers, and
        /// the loop stops at the matching end element. Several body elements may appear, and their
        /// order sets the order of the body lines.
        /// </summary>
        public void onDesignData(XmlReader _xml)
        {
            myBodyListData = new List<CTextData>();
            myBodyList = new List<CText>();
            sliceList = new List<int>();

            myWidth = int.Parse(_xml.GetAttribute("width"));
            myHeight = int.Parse(_xml.GetAttribute("height"));

            myBgIcon = _xml.GetAttribute("ico");

            if (!_xml.IsEmptyElement)
            {
                string _en = _xml.Name;

                while (_xml.Read())
                {
                    if ((_xml.NodeType == XmlNodeType.EndElement) && (_xml.Name == _en))
                    {
                        return;
                    }

                    if (_xml.NodeType == XmlNodeType.Element)
                    {
                        switch (_xml.Name)
                        {
                            case "btn_ok":
                                myBtnOkData = new CButtonData(_xml);
                                break;

                            case "btn_up":
                                myBtnUpData = new CButtonData(_xml);
                                break;

                            case "btn_down":
                                myBtnDownData = new CButtonData(_xml);
                                break;

                            case "header":
                                myHeaderData = new CTextData(_xml);
                                break;

                            case "body":
                                CTextData _data = new CTextData(_xml);
                                myBodyListData.Add(_data);
                                break;
                        }
                    }
                }
            }
        }

        public void onStart(Canvas _quad, string _header, string _body)
        {
            try
            {
                // The first call adds the blocking canvas and then this popup to the main canvas,
                // so the popup lies above it. Later calls reuse both.
                if (blockingCanvas == null)
                {
                    blockingCanvas = new Canvas();
                    blockingCanvas.Width = CQuadEnvironment._item.mainCanvas.Width;
                    blockingCanvas.Height = CQuadEnvironment._item.mainCanvas.Height;
                    blockingCanvas.SetValue(Canvas.TopProperty, 0.0d);
                    blockingCanvas.SetValue(Canvas.LeftProperty, 0.0d);
                    blockingCanvas.Background = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
                    blockingCanvas.Visibility = Visibility.Hidden;

                    CQuadEnvironment._item.mainCanvas.Children.Add(blockingCanvas);
                    CQuadEnvironment._item.mainCanvas.Children.Add(this);
                }

                // Centres the popup over the quad, measured from its parent's position. Example: a
                // parent left of 100, a quad width of 400 and a popup width of 300 give a left of
                // 150.
                double _l = (double)_quad.Parent.GetValue(Canvas.LeftProperty) + (_quad.Width - (double)myWidth) / 2.0d;
                double _t = (double)_quad.Parent.GetValue(Canvas.TopProperty) + (_quad.Height - (double)myHeight) / 2.0d;


                baseCanvas.SetValue(Canvas.TopProperty, _t);
                baseCanvas.SetValue(Canvas.LeftProperty, _l);

                if (myHeader != null) myHeader._text = _header;

                sliceList.Clear();
                // Bodies longer than 1000 characters are cut to their first 1000.
                if (_body.Length <= 1000)
                {
                    bodyValue = _body;
                }
                else
                {
                    bodyValue = _body.Substring(0, 1000);
                }
                bodyPos = 0;
                bodyCase = 0;

                // Both scroll buttons stay off until slicing finishes and scrollTo sets them.
                myBtnUp._active = false;
                myBtnDown._active = false;

                // The first slice starts at offset 0.
                sliceList.Add(0);
                topBodyPos = bodyPos;

                // Slicing, and with it showFirstPage, only starts when the design has at least two
                // body elements. Each chunk offered is at most 80 characters.
                if (myBodyList.Count > 1)
                {
                    myBodyList[0].setMultilineText(bodyValue.Substring(0, Math.Min(80, bodyValue.Length)), onSliceComplete);
                }
            }
            catch (Exception squ)
            {
                CLog.logError(squ.ToString());
            }
        }

        public void onSliceComplete(string _text)
        {
            try
            {
                bool tmp1 = true;

                // An empty text ends slicing. Otherwise the returned text is located in the rest
                // of the body, and bodyPos moves just past it, so that offset becomes the start of
                // the next slice.
                if (_text.Length > 0)
                {
                    int _index = bodyValue.Substring(bodyPos).IndexOf(_text);
                    bodyPos += (_index + _text.Length);

                    sliceList.Add(bodyPos);

                    if (bodyPos < bodyValue.Length)
                    {
                        tmp1 = false;
                        // Alternates between body elements 0 and 1 for the next chunk, whose
                        // result calls back into this method again.
                        bodyCase = Math.Abs(bodyCase - 1);
                        myBodyList[bodyCase].setMultilineText(bodyValue.Substring(bodyPos, Math.Min(80, bodyValue.Length - bodyPos)), onSliceComplete);
                    }
                }

                if (tmp1)
                {
                    showFirstPage();
                }
            }
            catch (Exception squ)
            {
                CLog.logError(squ.ToString());
            }
        }

        private void showFirstPage()
        {
            if (blockingCanvas != null)
            {
                blockingCanvas.Visibility = Visibility.Visible;
            }
            topBodyPos = 0;
            scrollTo();
            Visibility = Visibility.Visible;
        }

        private void scrollTo()
        {
            try
            {
                // Body line i shows slice topBodyPos + i; lines past the last slice get empty
                // text.
                for (int i = 0; i < myBodyList.Count; i++)
                {
                    string _text = "";

                    int _index = topBodyPos + i;
                    if (_index < (sliceList.Count - 1))
                    {
                        _text = bodyValue.Substring(sliceList[_index], (sliceList[_index + 1] - sliceList[_index]));
                    }

                    myBodyList[i].setMultilineText(_text, null);
                }

                myBtnUp._active = (topBodyPos > 0);
                // Down stays active while slices remain below the last line. With 3 body lines and
                // 7 slices, sliceList has 8 entries, so the top can go up to 4.
                myBtnDown._active = (topBodyPos < (sliceList.Count - myBodyList.Count - 1));
            }
            catch (Exception squ)
            {
                CLog.logError(squ.ToString());
            }
        }

        private void callListUp()
        {
            try
            {
                // Moves up one page, stopping at the first slice.
                topBodyPos -= myBodyList.Count;

                if (topBodyPos < 0)
                    topBodyPos = 0;

                scrollTo();
            }
            catch (Exception squ)
            {
                CLog.logError(squ.ToString());
            }
        }

        private void callListDown()
        {
            try
            {
                // Moves down one page, clamped so the last page is full. With 3 lines, 7 slices
                // and a top of 3, adding 3 gives 6, which is clamped to 4. The lower clamp covers
                // bodies with fewer slices than lines.
                topBodyPos += myBodyList.Count;
                if (topBodyPos > sliceList.Count - myBodyList.Count - 1)
                    topBodyPos = sliceList.Count - myBodyList.Count - 1;

                if (topBodyPos < 0)
                    topBodyPos = 0;

                scrollTo();
            }
            catch (Exception squ)
            {
                CLog.logError(squ.ToString());
            }
        }

        /// <summary>
        /// Builds the visual tree from the design data. It must run before onStart, which uses
        /// baseCanvas, the buttons and the body texts.
        /// </summary>
        public void run()
        {
            try
            {
                // The popup itself covers the whole main canvas with a transparent background,
                // while its content sits in baseCanvas at the designed size.
                Width = CQuadEnvironment._item.mainCanvas.Width;
                Height = CQuadEnvironment._item.mainCanvas.Height;
                SetValue(Canvas.TopProperty, 0.0d);
                SetValue(Canvas.LeftProperty, 0.0d);
                Background = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));

                baseCanvas = new Canvas();
                baseCanvas.Width = (double)myWidth;
                baseCanvas.Height = (double)myHeight;
                baseCanvas.SetValue(Canvas.TopProperty, 0.0d);
                baseCanvas.SetValue(Canvas.LeftProperty, 0.0d);

                if (myBgIcon != null)
                {
                    bgIcon = CIconVector.create(myBgIcon, myWidth, myHeight, baseCanvas);
                }

                myBtnOk = CButton.create(myBtnOkData, baseCanvas, callClose);
                myBtnUp = CButton.create(myBtnUpData, baseCanvas, callListUp);
                myBtnDown = CButton.create(myBtnDownData, baseCanvas, callListDown);

                myHeader = CText.create(myHeaderData, baseCanvas);
                foreach (CTextData _data in myBodyListData)
                {
                    myBodyList.Add(CText.create(_data, baseCanvas));
                }

                // Stays hidden until showFirstPage.
                Visibility = Visibility.Hidden;

                Children.Add(baseCanvas);
            }
            catch (Exception squ)
            {
                CLog.logError(squ.ToString());
            }
        }

        public void abort()
        {
            callClose();
        }

        /// <summary>
        /// Collapses the popup and the blocking canvas. Both stay in the main canvas and become
        /// visible again when the next slicing run finishes.
        /// </summary>
        private void callClose()
        {
            Visibility = Visibility.Collapsed;

            if (blockingCanvas != null)
            {
                blockingCanvas.Visibility = Visibility.Collapsed;
            }
        }
    }
}
