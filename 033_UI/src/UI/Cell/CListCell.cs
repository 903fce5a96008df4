using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using dalnetix.UI.Panel;

namespace dalnetix.UI.Cell
{
    using Panel = System.Windows.Controls.Panel; // dalnetix.UI.Panel is a namespace

    // A row of a list popup showing one Item (icon and text); a click hands it to the list (OnClick).
    public class CListCell : Canvas
    {
        private CIconVector background;
        private CIconVector icon;
        private CText text;

        public Action<CListCell> OnClick { get; set; }

        public Item Current { get; private set; }

        protected Data Design { get; private set; }

        // Places the cell as row number index of the list.
        public virtual void run(Canvas parent, Data design, int index)
        {
            Design = design;
            SetLeft(this, design.Left);
            SetTop(this, design.Top + index * design.Height);
            Width = design.Width;
            Height = design.Height;
            Background = Brushes.Transparent;
            background = CIconVector.create(design.Icon, design.Width, design.Height, this);
            icon = CIconVector.create(design.IconData, this);
            text = CText.create(design.TextData, this);
            MouseLeftButtonUp += OnMouseUp;
            parent.Children.Add(this);
            Show(null);
        }

        public virtual void Show(Item item)
        {
            Current = item;
            Visibility = item != null ? Visibility.Visible : Visibility.Hidden;
            if (item == null) return;
            if (icon != null) icon._icon = item.Icon;
            if (text != null) text._text = item.Text;
        }

        // Reacts to a click; true when the click chooses the item (the list then finishes).
        public virtual bool Select()
        {
            return true;
        }

        public virtual void clear()
        {
            MouseLeftButtonUp -= OnMouseUp;
            Children.Clear();
            background = icon = null;
            text = null;
            Panel parent = Parent as Panel;
            if (parent != null) parent.Children.Remove(this);
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (Current != null && OnClick != null) OnClick(this);
        }

        public class Item
        {
            public Item(string text, string icon)
            {
                Text = text;
                Icon = icon;
            }

            public string Text { get; set; }
            public string Icon { get; set; }
        }

        // Design XML: <cell left top width height ico rows="5"> <ico .../> <txt .../> </cell>
        // left/top: the first row, height: one row; rows: the number of rows the list shows (default 5);
        // icon and text relative to the row. Consumes its own element.
        public class Data : CArea.Data
        {
            public Data(XmlReader xml)
                : base(xml)
            { }

            public int Rows { get; private set; }
            public CIconVectorData IconData { get; private set; }
            public CTextData TextData { get; private set; }

            protected override void LoadAttributeAdditions(XmlReader xml)
            {
                int rows;
                Rows = int.TryParse(xml.GetAttribute("rows"), out rows) && rows > 0 ? rows : 5;
            }

            protected override void LoadElement(XmlReader xml)
            {
                if (xml.Name == "ico") IconData = new CIconVectorData(xml);
                else if (xml.Name == "txt") TextData = new CTextData(xml);
            }
        }
    }

    // A row of a multiple-choice list: a click toggles the item's Selected state, shown by a check icon.
    public class CSelectableListCell : CListCell
    {
        private CIconVector check;

        public override void run(Canvas parent, CListCell.Data design, int index)
        {
            base.run(parent, design, index);
            Data data = design as Data;
            if (data != null)
                check = CIconVector.create(data.UncheckedIcon, data.CheckWidth, data.CheckHeight, this);
            if (check != null) SetLeft(check, data.CheckLeft);
        }

        public override void Show(CListCell.Item item)
        {
            base.Show(item);
            ShowCheck();
        }

        public override bool Select()
        {
            Item item = Current as Item;
            if (item != null) item.Selected = !item.Selected;
            ShowCheck();
            return false;
        }

        public override void clear()
        {
            check = null;
            base.clear();
        }

        private void ShowCheck()
        {
            Item item = Current as Item;
            Data data = Design as Data;
            if (check != null && item != null && data != null)
                check._icon = item.Selected ? data.CheckedIcon : data.UncheckedIcon;
        }

        public new class Item : CListCell.Item
        {
            public Item(string text, string icon, bool selected)
                : base(text, icon)
            {
                Selected = selected;
            }

            public bool Selected { get; set; }
        }

        // Design XML: <cell ... (as CListCell) ico_checked="check_on.xaml" ico_unchecked="check_off.xaml"
        //                   check_left="0" check_width="40"/>   (the check icon at check_left, square of the row height)
        public new class Data : CListCell.Data
        {
            public Data(XmlReader xml)
                : base(xml)
            { }

            public string CheckedIcon { get; private set; }
            public string UncheckedIcon { get; private set; }
            public int CheckLeft { get; private set; }
            public int CheckWidth { get; private set; }
            public int CheckHeight { get { return Height; } }

            protected override void LoadAttributeAdditions(XmlReader xml)
            {
                base.LoadAttributeAdditions(xml);
                CheckedIcon = xml.GetAttribute("ico_checked");
                UncheckedIcon = xml.GetAttribute("ico_unchecked");
                int value;
                int.TryParse(xml.GetAttribute("check_left"), out value); CheckLeft = value;
                CheckWidth = int.TryParse(xml.GetAttribute("check_width"), out value) && value > 0 ? value : Height;
            }
        }
    }
}
