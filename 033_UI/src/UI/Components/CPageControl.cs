/*
 * Keeps a parent canvas field and a list of canvases that the constructor creates empty; the
 * loading, run, show and clear methods have empty bodies, so calling them changes neither.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Xml;

namespace dalnetix.UI.Components
{
    public sealed class CPageControl
    {
        private Canvas parentCanvas;
        private List<Canvas> canvasList;

        public CPageControl()
        {
            this.canvasList = new List<Canvas>();
        }

        public static String GetClassName()
        {
            return typeof(CPageControl).FullName;
        }

        private void loadData(XmlReader xml)
        {
        }

        public void run()
        {
        }

        public void show()
        { }

        public void clear()
        { }
    }
}
