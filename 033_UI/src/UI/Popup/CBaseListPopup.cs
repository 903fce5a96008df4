/*
 * Keeps one design per closed generic type, loaded once by LoadDesignData and handed to CPopup
 * when it has none. Run builds one cell per designed row plus the two paging click areas, so it
 * must come before Show. Show then swaps in the items, clears the selection, resets the page and
 * fills the cells before opening the popup. Paging keys move a page index that ShowPage turns into
 * item offsets, and cell clicks go through OnCellClick.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using dalnetix.UI.Cell;

namespace dalnetix.UI.Popup
{
    // A popup listing items in rows of cells, a page at a time (click_prev/click_next page). With CListCell a click on
    // a row chooses its item (SelectedItem) and finishes with OK; with CSelectableListCell it toggles the item's
    // Selected state and OK finishes. Size, title and OK/cancel come from the popup design (<popup>) as for every CPopup.
    public class CBaseListPopup<TCell, TData, TItem> : CPopup
        where TCell : CListCell, new()
        where TData : CListCell.Data
        where TItem : CListCell.Item
    {
        /// <summary>
        /// Static in a generic class, so each TCell/TData/TItem combination has its own design; it
        /// hides CPopup.data.
        /// </summary>
        protected static new Data data;

        private readonly List<TCell> cells = new List<TCell>();
        private CPopupClickArea clickNext;
        private CPopupClickArea clickPrevious;
        private IList<TItem> items = new List<TItem>();
        private int page;

        public static new void LoadDesignData(XmlReader xml)
        {
            if (data == null)
                data = new Data(xml);

            if (CPopup.data == null)
                CPopup.data = data;
        }

        public TItem SelectedItem { get; private set; }

        public IList<TItem> Items
        {
            get { return items; }
        }

        public override void Run(System.Windows.Controls.Panel display)
        {
            base.Run(display);
            // Without a design or a cell element, no cells or paging areas exist, and ShowPage
            // then fills nothing.
            if (data == null || data.CellData == null) return;

            clickNext = CPopupClickArea.create(this, data.ClickNextData, this, PopupButton.NEXT);
            clickPrevious = CPopupClickArea.create(this, data.ClickPreviousData, this, PopupButton.PREVIOUS);
            for (int i = 0; i < data.CellData.Rows; i++)
            {
                TCell cell = new TCell();
                cell.run(this, data.CellData, i);
                cell.OnClick = OnCellClick;
                cells.Add(cell);
            }
        }

        public void Show(string title, IList<TItem> items, Action<PopupResult> onFinish)
        {
            // A null list becomes empty, so the Count checks in paging and ShowPage need no null
            // test.
            this.items = items ?? new List<TItem>();
            SelectedItem = null;
            page = 0;
            ShowPage();
            Show(title, onFinish);
        }

        public override void onKeyUp(int key, bool isPrimary)
        {
            switch (key)
            {
                case PopupButton.NEXT:
                    // Example: 5 rows and 12 items give pages 0 to 2; from page 1, 10 < 12 allows
                    // the step, and from page 2, 15 < 12 stops it.
                    if (isPrimary && (page + 1) * cells.Count < items.Count) { page++; ShowPage(); }
                    break;
                case PopupButton.PREVIOUS:
                    if (isPrimary && page > 0) { page--; ShowPage(); }
                    break;
                default:
                    base.onKeyUp(key, isPrimary);
                    break;
            }
        }

        private void ShowPage()
        {
            for (int i = 0; i < cells.Count; i++)
            {
                int index = page * cells.Count + i;
                // Rows past the end are shown with null, such as three of five on the last page of
                // 12 items.
                cells[i].Show(index < items.Count ? items[index] : null);
            }
            if (clickPrevious != null) clickPrevious._secState = page == 0;
            // Each flag is true just when no paging that way is possible.
            if (clickNext != null) clickNext._secState = (page + 1) * cells.Count >= items.Count;
        }

        private void OnCellClick(CListCell cell)
        {
            // An empty row, or an item that is not a TItem, gives null; cell.Select decides
            // whether the click finishes with OK.
            SelectedItem = cell.Current as TItem;
            if (cell.Select()) OnOk();
        }

        // Design XML: <popup_list|popup_selection ... (as <popup>)> <cell .../> (TData) <click_prev .../> <click_next .../> </...>
        protected new class Data : CPopup.Data
        {
            public Data(XmlReader xml)
                : base(xml)
            { }

            public TData CellData { get; private set; }
            public CPopupClickAreaData ClickNextData { get; private set; }
            public CPopupClickAreaData ClickPreviousData { get; private set; }

            protected override void LoadDataAdditions(XmlReader xml)
            {
                // Each call reads one node; anything but an element, or an element not named
                // below, adds nothing.
                if (!xml.Read() || xml.NodeType != XmlNodeType.Element) return;
                switch (xml.Name)
                {
                    // TData needs a public constructor that takes the XmlReader, found at run
                    // time.
                    case "cell": CellData = (TData)Activator.CreateInstance(typeof(TData), xml); break;
                    case "click_next": ClickNextData = new CPopupClickAreaData(xml); break;
                    case "click_prev": ClickPreviousData = new CPopupClickAreaData(xml); break;
                }
            }
        }
    }
}
