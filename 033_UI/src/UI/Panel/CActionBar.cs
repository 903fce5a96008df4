using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

namespace dalnetix.UI.Panel
{
    using Panel = System.Windows.Controls.Panel; // dalnetix.UI.Panel is a namespace

    // A click area with an icon and a caption (an item of an action bar).
    public class CCustomClickArea : CBaseClickArea
    {
        private readonly CIconVector icon;
        private readonly CText text;

        public CCustomClickArea(Data design)
            : base(design)
        {
            if (design == null) return;
            if (design.IconData != null) icon = CIconVector.create(design.IconData, this);
            if (design.TextData != null) text = CText.create(design.TextData, this);
        }

        public string Icon
        {
            get { return icon != null ? icon._icon : null; }
            set { if (icon != null) icon._icon = value; }
        }

        public string Text
        {
            get { return text != null ? text._text : null; }
            set { if (text != null) text._text = value; }
        }

        // Design XML: <item left top width height ico ico_down ico_inactive><ico .../><txt .../></item>
        // (icon and caption relative to the item; any element name for the item itself)
        public new class Data : CBaseClickArea.Data
        {
            public Data(XmlReader xml)
                : base(xml)
            { }

            public CIconVectorData IconData { get; private set; }
            public CTextData TextData { get; private set; }

            protected override void LoadElement(XmlReader xml)
            {
                switch (xml.Name)
                {
                    case "ico": IconData = new CIconVectorData(xml); break;
                    case "txt": TextData = new CTextData(xml); break;
                }
            }
        }
    }

    // A row of click areas (e.g. the buttons under a text frame). Items are numbered from 1 as in the design;
    // run hands item i the i-th action, and an item without an action is inactive.
    public class CActionBar<TArea, TData> : CArea
        where TArea : CBaseClickArea
        where TData : CBaseClickArea.Data
    {
        private readonly List<TArea> items = new List<TArea>();

        public CActionBar(Data design, Canvas parent)
            : base(design)
        {
            if (design != null)
            {
                for (int i = 1; i <= design.Count; i++)
                {
                    TArea item = (TArea)Activator.CreateInstance(typeof(TArea), design[i]);
                    items.Add(item);
                    Children.Add(item);
                }
            }
            if (parent != null) parent.Children.Add(this);
        }

        public TArea this[int number]
        {
            get { return number > 0 && number <= items.Count ? items[number - 1] : null; }
        }

        public void run(params Action<Point>[] actions)
        {
            for (int i = 0; i < items.Count; i++)
            {
                Action<Point> action = i < actions.Length ? actions[i] : null;
                items[i].run(action);
                items[i].Active = action != null;
            }
        }

        public override void clear()
        {
            foreach (TArea item in items)
                item.clear();
            items.Clear();
            base.clear();
            Panel parent = Parent as Panel;
            if (parent != null) parent.Children.Remove(this);
        }

        // Design XML: <bar left top width height ico> <item .../> <item .../> ... </bar>  (items as TData reads them)
        // Read from the subtree the caller hands in.
        public new class Data : CArea.Data
        {
            private readonly List<TData> items = new List<TData>();

            public Data(XmlReader xml)
                : base(xml)
            { }

            public int Count
            {
                get { return items.Count; }
            }

            // the item numbered from 1
            public TData this[int number]
            {
                get { return number > 0 && number <= Count ? items[number - 1] : null; }
            }

            protected override void LoadElement(XmlReader xml)
            {
                items.Add((TData)Activator.CreateInstance(typeof(TData), xml));
            }
        }
    }
}
