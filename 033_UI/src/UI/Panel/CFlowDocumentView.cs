using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Xml;
using dalnetix.UI.Util;

namespace dalnetix.UI.Panel
{
    // A scrolling text document on a Canvas (text frames and text popups): one paragraph whose run Body holds the text.
    public class CFlowDocumentView : FlowDocumentScrollViewer
    {
        public CFlowDocumentView(Data data, Canvas owner)
        {
            Body = new Run();
            Paragraph = new Paragraph(Body);
            Document = new FlowDocument(Paragraph);
            VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            IsToolBarVisible = false;
            Focusable = false;

            if (data != null)
            {
                Canvas.SetLeft(this, data.Left);
                Canvas.SetTop(this, data.Top);
                Width = data.Width;
                Height = data.Height;
                Document.PagePadding = data.Padding;
                Document.FontSize = data.Size;
                Document.LineHeight = data.LineHeight > 0 ? data.LineHeight : data.Size * 1.3;
                Document.TextAlignment = TextAlignment.Left;
                try
                {
                    if (!string.IsNullOrEmpty(data.Font)) Document.FontFamily = new FontFamily(data.Font);
                    Document.Foreground = new SolidColorBrush(string.IsNullOrEmpty(data.Color)
                        ? Colors.White : (Color)ColorConverter.ConvertFromString(data.Color));
                }
                catch (Exception e)
                {
                    CLog.logError(GetType().FullName, e);
                }
            }
            if (owner != null) owner.Children.Add(this);
        }

        public Run Body { get; private set; }

        public Paragraph Paragraph { get; private set; }

        // Design XML: <document left="0" top="0" width="300" height="200" font="Arial" size="14" color="#FFFFFF"
        //                       line_height="18" padding="4,4,4,4"/>   (padding: left,top,right,bottom; line_height default size*1.3)
        // Read from the subtree the caller hands in.
        public class Data : CArea.Data
        {
            public Data(XmlReader xml)
                : base(xml)
            { }

            public string Font { get; private set; }
            public string Color { get; private set; }
            public double Size { get; private set; }
            public double LineHeight { get; private set; }
            public Thickness Padding { get; private set; }

            protected override void LoadAttributeAdditions(XmlReader xml)
            {
                double size;
                Font = xml.GetAttribute("font");
                Color = xml.GetAttribute("color");
                Size = double.TryParse(xml.GetAttribute("size"), NumberStyles.Float, CultureInfo.InvariantCulture, out size) && size > 0 ? size : 14;
                double.TryParse(xml.GetAttribute("line_height"), NumberStyles.Float, CultureInfo.InvariantCulture, out size);
                LineHeight = size;
                Padding = XmlWpfConversionUtils.CreateThickness(xml.GetAttribute("padding"));
            }
        }
    }

    // A document view with a picture floating at the start of its paragraph (feed articles): Figure holds Image; the
    // caller inserts the figure before Body when there is a picture and removes it otherwise.
    public class CFlowDocumentImageView : CFlowDocumentView
    {
        public CFlowDocumentImageView(Data data, Canvas owner)
            : base(data, owner)
        {
            Image = new Image();
            Image.Stretch = Stretch.Uniform;
            Figure = new Figure(new BlockUIContainer(Image));
            Figure.HorizontalAnchor = FigureHorizontalAnchor.ContentLeft;
            Figure.Padding = new Thickness(0, 0, 8, 4);
            if (data != null)
            {
                Figure.Width = data.FigureWidth;
                Image.MaxWidth = data.ImageWidth > 0 ? data.ImageWidth : Math.Max(1, data.Width / 3);
            }
        }

        public Figure Figure { get; private set; }

        public Image Image { get; private set; }

        // Design XML: <document ... (as CFlowDocumentView) figure_width="120,Pixel" image_width="120"/>
        // figure_width: value,unit (Pixel|Column|Content|Page|Auto; default Auto); image_width: the picture's largest width, default a third.
        public new class Data : CFlowDocumentView.Data
        {
            public Data(XmlReader xml)
                : base(xml)
            { }

            public FigureLength FigureWidth { get; private set; }
            public int ImageWidth { get; private set; }

            protected override void LoadAttributeAdditions(XmlReader xml)
            {
                base.LoadAttributeAdditions(xml);
                string width = xml.GetAttribute("figure_width");
                FigureWidth = string.IsNullOrEmpty(width) ? new FigureLength(1, FigureUnitType.Auto) : XmlWpfConversionUtils.CreateFigureLength(width);
                int value;
                int.TryParse(xml.GetAttribute("image_width"), out value);
                ImageWidth = value;
            }
        }
    }
}
