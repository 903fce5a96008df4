using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using dalnetix.UI.Extension;
using dalnetix.UI.Panel;

namespace dalnetix.UI.Frame
{
    // A frame that shows a header and a scrolling text document with an action bar below (the frame form of CTextPopup).
    // Action bar items are numbered from 1: item 1 finishes (onFinish), items 2 and 3 run onAction1 and onAction2;
    // an item without a handler is inactive. btn_prev/btn_next page the document.
    public abstract class CTextFrame : CFrame
    {
        /// <summary>
        /// Shared by every instance, and hides CFrame.data. LoadDesignData fills it once, and the
        /// first XML wins.
        /// </summary>
        protected static new Data data;

        private readonly Data design;
        private CIconVector background;
        private CButton clickNext;
        private CButton clickPrevious;
        private CFlowDocumentView document;
        private ScrollViewer scroller;

        /// <summary>
        /// A null design is accepted. The frame then keeps its default position and size, and run
        /// only enables it.
        /// </summary>
        protected CTextFrame(Data data)
        {
            design = data;
            if (design == null) return;
            this.Left(design.Left);
            this.Top(design.Top);
            Width = design.Width;
            Height = design.Height;
        }

        public static new void LoadDesignData(XmlReader xml)
        {
            if (data == null)
                data = new Data(xml);

            // Seeds the base design with this one when the base has none yet, so both refer to the
            // same object.
            if (CFrame.data == null)
                CFrame.data = data;
        }

        public virtual string Header
        {
            get { return null; }
        }

        public virtual string Content
        {
            get { return null; }
        }

        protected CText Title { get; private set; }

        protected CActionBar<CCustomClickArea, CCustomClickArea.Data> ActionBar { get; private set; }

        protected virtual CFlowDocumentView Document
        {
            get { return document; }
            set { document = value; }
        }

        public override void Start()
        {
            this.Enable();
        }

        public override void Stop()
        {
            clear();
        }

        /// <summary>
        /// Exceptions are logged, not rethrown. Parts built before the failure stay in place until
        /// clear.
        /// </summary>
        public virtual void run(CQuadSubControl.DelegateOnClick onFinish, Action<Point> onAction1, Action<Point> onAction2)
        {
            try
            {
                this.Enable();
                if (design == null) return;

                background = CIconVector.create(design.BackgroundIconName, design.Width, design.Height, this);
                Title = CText.create(design.TitleData, this);

                CreateDocument();
                // The ScrollViewer is looked up only once the document has loaded, because it is
                // part of the document's visual tree. Until then the page buttons are not
                // adjusted.
                if (Document != null)
                    Document.Loaded += OnDocumentLoaded;

                clickPrevious = CButton.create(design.PreviousData, this, OnPrevious);
                clickNext = CButton.create(design.NextData, this, OnNext);

                ActionBar = new CActionBar<CCustomClickArea, CCustomClickArea.Data>(design.ActionBarData, this);
                // A null onFinish stays null, so action bar item 1 is inactive. Otherwise it is
                // wrapped in an anonymous method for the action bar.
                ActionBar.run(onFinish != null ? delegate { onFinish(); } : null, onAction1, onAction2);
            }
            catch (Exception e)
            {
                CLog.logError(GetType().FullName, e);
            }
        }

        /// <summary>
        /// Every part is null-checked and then dropped, so this can run more than once, for example
        /// from Stop and again from the owner.
        /// </summary>
        public virtual void clear()
        {
            // Unhook before dropping the reference so the old viewer no longer calls
            // AdjustScrollButtons.
            if (scroller != null) scroller.ScrollChanged -= OnScrollChanged;
            scroller = null;
            if (Document != null)
            {
                Document.Loaded -= OnDocumentLoaded;
                Children.Remove(Document);
                Document = null;
            }
            if (ActionBar != null) ActionBar.clear();
            ActionBar = null;
            if (clickNext != null) clickNext.clear();
            if (clickPrevious != null) clickPrevious.clear();
            clickNext = clickPrevious = null;
            if (Title != null) Title.clear();
            Title = null;
            if (background != null) background.clear();
            background = null;
        }

        public virtual void Hide()
        {
            this.Collapse();
        }

        protected virtual void CreateDocument()
        {
            // Needs a non-null design; run returns before this when there is none.
            Document = new CFlowDocumentView(design.DocumentData, this);
        }

        // Shows Header and Content from the top of the document.
        protected virtual void View()
        {
            if (Title != null) Title._text = Header;
            PrepareText(Content);
            if (scroller != null) scroller.ScrollToTop();
            AdjustNavigation();
        }

        protected void PrepareText(string text)
        {
            if (Document != null)
                Document.Body.Text = text ?? string.Empty;
        }

        protected virtual void AdjustNavigation()
        {
            AdjustScrollButtons();
        }

        private void AdjustScrollButtons()
        {
            if (scroller == null) return;
            // Next is active until the bottom is reached, and Previous once the view has left the
            // top. With ScrollableHeight 300 and VerticalOffset 300, Next is inactive and Previous
            // is active.
            if (clickNext != null) clickNext._active = scroller.VerticalOffset < scroller.ScrollableHeight;
            if (clickPrevious != null) clickPrevious._active = scroller.VerticalOffset > 0;
        }

        private void OnDocumentLoaded(object sender, RoutedEventArgs args)
        {
            // WPF can raise Loaded more than once. This guard keeps the scroll handler from being
            // attached twice.
            if (scroller != null || Document == null) return;
            scroller = Document.GetVisualChild<ScrollViewer>();
            if (scroller != null)
            {
                scroller.ScrollChanged += OnScrollChanged;
                AdjustScrollButtons();
            }
        }

        private void OnScrollChanged(object sender, ScrollChangedEventArgs args)
        {
            AdjustScrollButtons();
        }

        private void OnNext()
        {
            if (scroller != null) scroller.PageDown();
        }

        private void OnPrevious()
        {
            if (scroller != null) scroller.PageUp();
        }

        // Design XML (client design <frames><frame_text ...>, or a quad's own frame design):
        // <frame_text left top width height config_bg ico="bg.xaml">
        //   <title .../> (CTextData)  <document .../> (CFlowDocumentView.Data)  <btn_prev .../> <btn_next .../> (CButtonData)
        //   <bar ...><item .../><item .../><item .../></bar> (action bar, CCustomClickArea.Data items 1..3)
        // </frame_text>
        protected new class Data : CFrame.Data
        {
            public Data(XmlReader xml)
                : base(xml)
            { }

            public string BackgroundIconName { get; private set; }
            public CTextData TitleData { get; private set; }
            public CButtonData PreviousData { get; private set; }
            public CButtonData NextData { get; private set; }
            public CFlowDocumentView.Data DocumentData { get; protected set; }
            public CActionBar<CCustomClickArea, CCustomClickArea.Data>.Data ActionBarData { get; protected set; }

            protected override void LoadAttributeAdditions(XmlReader xml)
            {
                BackgroundIconName = xml.GetAttribute("ico");
            }

            protected override void LoadDataAdditions(XmlReader xml)
            {
                // Reads to the end of the reader. document and bar go through subtree readers, and
                // disposing one leaves xml on that element's end tag, so their children are never
                // matched here. The children of title and the buttons are visited, however.
                while (xml.Read())
                {
                    if (xml.NodeType != XmlNodeType.Element) continue;
                    switch (xml.Name)
                    {
                        case "title": TitleData = new CTextData(xml); break;
                        case "btn_prev": PreviousData = new CButtonData(xml); break;
                        case "btn_next": NextData = new CButtonData(xml); break;
                        case "document":
                            // Only the first document element is used, and later ones are ignored.
                            // A later bar replaces an earlier one.
                            if (DocumentData == null)
                                using (XmlReader sub = xml.ReadSubtree())
                                    DocumentData = new CFlowDocumentView.Data(sub);
                            break;
                        case "bar":
                            using (XmlReader sub = xml.ReadSubtree())
                                ActionBarData = new CActionBar<CCustomClickArea, CCustomClickArea.Data>.Data(sub);
                            break;
                    }
                }
            }
        }
    }
}
