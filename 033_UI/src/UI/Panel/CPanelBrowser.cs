/*
 * Keeps one lazily created instance that shows a page over the main canvas below a close button.
 * Each open first hides any current page and sizes itself to the canvas. It then builds a new
 * WebBrowser below the bar and adds itself on top. When modal, it disables the canvas's other
 * elements. hideBrowser reverses these steps and disposes the browser, and the show methods
 * navigate only when open succeeded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using dalnetix.UI.Extension;

namespace dalnetix.UI.Panel
{
    using Panel = System.Windows.Controls.Panel; // dalnetix.UI.Panel is a namespace

    // The client's embedded web browser: covers the main canvas with a page (a link of a feed article, the HTML body
    // of a mail) and a close bar. Modal: the other elements of the main canvas are disabled while it is open.
    public class CPanelBrowser : Canvas
    {
        private const int BarHeight = 40;

        private static CPanelBrowser item;

        private WebBrowser browser;
        private bool modal;

        public static CPanelBrowser _item
        {
            // Created on first access and reused for every later page.
            get { return item ?? (item = new CPanelBrowser()); }
        }

        private CPanelBrowser()
        {
            Background = Brushes.Black;
            Button close = new Button();
            close.Content = CTranslate.translate("#close");
            close.Width = 120;
            // With a 40-pixel bar the button is 32 high, and top 4 leaves 4 pixels below it.
            close.Height = BarHeight - 8;
            Canvas.SetTop(close, 4);
            Canvas.SetLeft(close, 4);
            close.Click += delegate { hideBrowser(); };
            Children.Add(close);
        }

        public void showBrowser(Uri uri, bool _modal)
        {
            if (uri != null && open(_modal))
                browser.Navigate(uri);
        }

        public void showBrowser(string html, bool _modal)
        {
            if (html != null && open(_modal))
                browser.NavigateToString(html);
        }

        public void hideBrowser()
        {
            try
            {
                Panel display = Parent as Panel;
                if (display == null) return;
                // Uses the modal flag saved by open, so elements are re-enabled only if that open
                // disabled them.
                if (modal) this.EnableParentChildrenAndSiblings(1);
                display.Children.Remove(this);
                if (browser != null)
                {
                    Children.Remove(browser);
                    // Each open makes a new WebBrowser, so the old one is disposed here rather
                    // than reused.
                    browser.Dispose();
                    browser = null;
                }
            }
            catch (Exception e)
            {
                CLog.logError(GetType().FullName, e);
            }
        }

        private bool open(bool _modal)
        {
            try
            {
                Canvas display = CQuadEnvironment._item.mainCanvas;
                if (display == null) return false;
                // Hiding first keeps repeated opens from stacking two copies on the canvas.
                hideBrowser();

                modal = _modal;
                Width = display.ActualWidth;
                Height = display.ActualHeight;
                browser = new WebBrowser();
                browser.Width = Width;
                // On a 600-high canvas the browser gets 560; Math.Max keeps the height from going
                // negative on a canvas shorter than the bar.
                browser.Height = Math.Max(0, Height - BarHeight);
                Canvas.SetTop(browser, BarHeight);
                Children.Add(browser);
                // The highest z-index keeps the panel above every other child of the main canvas.
                Canvas.SetZIndex(this, int.MaxValue);
                display.Children.Add(this);
                if (modal) this.DisableParentChildrenAndSiblings(1);
                return true;
            }
            catch (Exception e)
            {
                CLog.logError(GetType().FullName, e);
                // Returning false makes showBrowser skip navigation.
                return false;
            }
        }
    }
}
