using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Xml;
using dalnetix.UI.Extension;
using dalnetix.UI.Frame;

namespace dalnetix.UI.Panel
{
    // Design XML (client design, <panels><tiler .../></panels>): <tiler left="0" top="0" width="400" height="300" gap="4"/>
    // The tiles fill a grid of Design Grid_2x3 (2 columns, 3 rows) or Grid_1x3 (1 column of double-width tiles, 3 rows)
    // row by row; a tile is started when added and stopped when cleared.
    public class Tiler<T> : Canvas where T : CFrame
    {
        public enum Design
        {
            Grid_2x3 = 0,
            Grid_1x3 = 1
        }

        private const int Rows = 3;

        protected static Data data;

        private readonly List<T> tiles = new List<T>();
        private readonly Design design;

        public Tiler(Design design)
        {
            this.design = design;
            if (data != null)
            {
                this.Left(data.Left);
                this.Top(data.Top);
                Width = data.Width;
                Height = data.Height;
            }
        }

        public static void LoadDesignData(XmlReader xml)
        {
            if (data == null)
                data = new Data(xml);
        }

        private int Columns
        {
            get { return design == Design.Grid_1x3 ? 1 : 2; }
        }

        // Places the tile in the next free cell and starts it; false when the grid is full.
        public bool Add(T tile)
        {
            if (tiles.Count >= Columns * Rows) return false;

            int gap = data != null ? data.Gap : 0;
            double cellWidth = (Width - gap * (Columns - 1)) / Columns;
            double cellHeight = (Height - gap * (Rows - 1)) / Rows;
            int index = tiles.Count;

            tiles.Add(tile);
            Children.Add(tile);
            tile.Left((index % Columns) * (cellWidth + gap));
            tile.Top((index / Columns) * (cellHeight + gap));
            tile.Start();
            tile.Enable();
            return true;
        }

        public void Clear()
        {
            foreach (T tile in tiles)
            {
                try
                {
                    tile.Stop();
                }
                catch (Exception e)
                {
                    CLog.logError(GetType().FullName, e);
                }
                Children.Remove(tile);
            }
            tiles.Clear();
        }

        protected class Data : CArea.Data
        {
            public Data(XmlReader xml)
                : base(xml)
            { }

            public int Gap { get; private set; }

            protected override void LoadAttributeAdditions(XmlReader xml)
            {
                int gap;
                int.TryParse(xml.GetAttribute("gap"), out gap);
                Gap = gap;
            }
        }
    }
}
