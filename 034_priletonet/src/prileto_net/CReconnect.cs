/*
 * A single shared overlay canvas that covers the whole display area and holds a centred,
 * icon-backed box with an optional close button. onDesignData reads the box geometry and button
 * settings, and run builds the visuals once for a display canvas. show and hide then attach the
 * overlay to that canvas and detach it again. The close button shuts the application down, but
 * only when the configuration allows closing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace prileto_net
{
    internal class CReconnect : Canvas
    {
        private static CReconnect myItem;
        private int myLeft;
        private int myTop;
        private int myWidth;
        private int myHeight;

        private String myIcoBgName;
        private dalnetix.CIconVector myIcoBg;

        private dalnetix.CButtonData closeBtnData;
        private dalnetix.CButton closeBtn;

        Canvas displayCanvas;
        Canvas baseCanvas;

        /// <summary>
        /// Created on first access, so all callers share one overlay.
        /// </summary>
        public static CReconnect _item
        {
            get
            {
                if (myItem == null)
                {
                    myItem = new CReconnect();
                }
                return myItem;
            }
        }

        /// <summary>
        /// The four geometry attributes are required: int.Parse throws on a missing or non-numeric
        /// value, and this method does not catch it. Child elements are read up to the matching end
        /// tag, and only "close_btn" is used.
        /// </summary>
        public void onDesignData(System.Xml.XmlReader _xml)
        {
            myLeft = int.Parse(_xml.GetAttribute("left"));
            myTop = int.Parse(_xml.GetAttribute("top"));
            myWidth = int.Parse(_xml.GetAttribute("width"));
            myHeight = int.Parse(_xml.GetAttribute("height"));

            myIcoBgName = _xml.GetAttribute("ico_bg");

            if (!_xml.IsEmptyElement)
            {
                String endElementName = _xml.Name;

                while (_xml.Read())
                {
                    if (_xml.NodeType == System.Xml.XmlNodeType.EndElement &&
                        _xml.Name == endElementName)
                        return;

                    if (_xml.NodeType == System.Xml.XmlNodeType.Element)
                    {
                        switch (_xml.Name)
                        {
                            case "close_btn":
                                closeBtnData = new dalnetix.CButtonData(_xml);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Must follow onDesignData, since it uses the parsed size, icon name and button data.
        /// </summary>
        public void run(Canvas _displayCanvas,
                        int _baseWidth,
                        int _baseHeight)
        {
            try
            {
                displayCanvas = _displayCanvas;

                this.Width = _baseWidth;
                this.Height = _baseHeight;
                this.SetValue(Canvas.TopProperty, 0.0);
                this.SetValue(Canvas.LeftProperty, 0.0);
                // A fully transparent but non-null background still takes hit tests in WPF, so the
                // overlay catches clicks across the whole area.
                this.Background = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));

                //-- Base Canvas
                baseCanvas = new Canvas();
                baseCanvas.Width = myWidth;
                baseCanvas.Height = myHeight;
                // Centres the box: a 1024x768 base with a 400x300 box gives left (1024-400)/2 =
                // 312 and top (768-300)/2 = 234, with integer division dropping an odd half pixel.
                // myBaseTop holds the horizontal offset and is applied to Left; myBaseLeft holds
                // the vertical one.
                double myBaseTop = (_baseWidth - myWidth) / 2;
                double myBaseLeft = (_baseHeight - myHeight) / 2;
                baseCanvas.SetValue(Canvas.TopProperty, myBaseLeft);
                baseCanvas.SetValue(Canvas.LeftProperty, myBaseTop);

                myIcoBg = dalnetix.CIconVector.create(myIcoBgName, myWidth, myHeight, baseCanvas);

                this.Children.Add(baseCanvas);

                if (closeBtnData != null)
                {
                    closeBtn = dalnetix.CButton.create(closeBtnData,
                                                   baseCanvas,
                                                   onCloseClick);
                }
            }
            catch (Exception e)
            {
                dalnetix.CLog.logError(e.ToString());
            }
        }

        /// <summary>
        /// Does nothing before run, and the close button's active state is refreshed from
        /// systemCanClose on every show. A second show while already attached makes Children.Add
        /// throw, which is logged.
        /// </summary>
        public void show()
        {
            try
            {
                if (displayCanvas != null)
                {
                    displayCanvas.Children.Add(this);

                    if (closeBtn != null)
                    {
                        closeBtn._active = CConfig.systemCanClose == 1;
                    }
                    this.Visibility = Visibility.Visible;
                }
            }
            catch (Exception e)
            {
                dalnetix.CLog.logError(e.ToString());
            }
        }

        /// <summary>
        /// Can be called when the overlay is not shown; the Contains check then skips the removal.
        /// </summary>
        public void hide()
        {
            try
            {
                this.Visibility = Visibility.Hidden;
                if (displayCanvas != null && displayCanvas.Children.Contains(this))
                {
                    displayCanvas.Children.Remove(this);
                }
            }
            catch (Exception e)
            {
                dalnetix.CLog.logError(e.ToString());
            }
        }

        #region private members

        /// <summary>
        /// The setting is checked again at click time, so shutdown with code 0 only happens while
        /// systemCanClose is 1.
        /// </summary>
        private void onCloseClick()
        {
            if (CConfig.systemCanClose == 1)
            {
                CMain._item.callShutdown(0);
            }
        }

        #endregion


    }
}
