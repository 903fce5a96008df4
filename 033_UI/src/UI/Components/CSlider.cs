/*
 * Provides a vertical slider canvas whose knob position maps to a value between 0 and Range.
 * CSliderData reads the slider's XML node and its layout cells; the CSlider constructor copies
 * that data, and run builds the background (two drawn borders when no background icon name is set,
 * otherwise an icon), the bar and knob icons, adds itself to the parent and wires mouse handlers.
 * While the left button is held, moves turn the pointer's Y into a value, reposition the knob and
 * bar through SetSliderValue and raise onSlide; releasing or leaving raises onClick. Type 1 puts
 * the maximum at the top, type 2 at the bottom.
 */
using System.Windows.Media;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;

namespace dalnetix.UI.Components
{
    public sealed class CSlider : Canvas
    {
        /// <summary>
        /// Canvas this slider adds itself to in run and removes itself from in clear.
        /// </summary>
        private Canvas parent;

        private int left;
        private int top;
        private int width;
        private int height;
        /// <summary>
        /// Height of the knob icon from the layout's knob cell; the usable track length is Height
        /// minus this.
        /// </summary>
        private int knobHeight;
        private string nameBG;
        private string nameBar;
        private string nameKnob;

        private CIconVector iconBG;
        private CIconVector iconBar;
        private CIconVector iconKnob;

        private Border borderBG;
        private Border borderBG_outside;
        private Border borderBar;
        private Border borderKnob;

        /// <summary>
        /// True from a left press until release or leave; mouse moves change the value only while
        /// it is set.
        /// </summary>
        private bool isDown;

        private Action<double> onSlideAction;
        private Action<double> onClickAction;

        private double sliderValue;
        /// <summary>
        /// Last value reported to onSlide; starts at 0, is the reference for the movement threshold
        /// and is what onClick receives when the pointer leaves while pressed.
        /// </summary>
        private double tmpValue;
        private Brush brushBG;
        /// <summary>
        /// Upper end of the value scale; 100 after construction and changeable through Range.
        /// </summary>
        private double range;
        /// <summary>
        /// Only 1 or 2 after loadData; selects the direction used in calculateValue and
        /// SetSliderValue.
        /// </summary>
        private int type = 1;

        /// <summary>
        /// Adds and removes handlers without a lock: the delegate is combined from a snapshot and
        /// swapped in only if the field still holds that snapshot; if another thread changed it in
        /// between, the loop retries with the newer value, so no subscription is lost.
        /// </summary>
        public event Action<double> onSlide
        {
            add
            {
                Action<double> current = this.onSlideAction;
                Action<double> wasUpdated;

                do
                {
                    wasUpdated = current;
                    Action<double> updated = (Action<double>)Delegate.Combine(wasUpdated, value);
                    current = System.Threading.Interlocked.CompareExchange<Action<double>>(ref this.onSlideAction, updated, wasUpdated);
                }
                while (current != wasUpdated);
            }
            remove
            {
                Action<double> current = this.onSlideAction;
                Action<double> wasUpdated;

                do
                {
                    wasUpdated = current;
                    Action<double> updated = (Action<double>)Delegate.Remove(wasUpdated, value);
                    current = System.Threading.Interlocked.CompareExchange<Action<double>>(ref this.onSlideAction, updated, wasUpdated);
                }
                while (current != wasUpdated);
            }
        }

        /// <summary>
        /// Same lock-free pattern as onSlide, for the handlers raised on release, on leaving while
        /// pressed and by Step.
        /// </summary>
        public event Action<double> onClick
        {
            add
            {
                Action<double> current = this.onClickAction;
                Action<double> wasUpdated;

                do
                {
                    wasUpdated = current;
                    Action<double> updated = (Action<double>)Delegate.Combine(wasUpdated, value);
                    current = System.Threading.Interlocked.CompareExchange<Action<double>>(ref this.onClickAction, updated, wasUpdated);
                }
                while (current != wasUpdated);
            }
            remove
            {
                Action<double> current = this.onClickAction;
                Action<double> wasUpdated;

                do
                {
                    wasUpdated = current;
                    Action<double> updated = (Action<double>)Delegate.Remove(wasUpdated, value);
                    current = System.Threading.Interlocked.CompareExchange<Action<double>>(ref this.onClickAction, updated, wasUpdated);
                }
                while (current != wasUpdated);
            }
        }

        public double SliderValue
        {
            get { return this.sliderValue; }
            set { this.SetSliderValue(value); }
        }

        public Brush BrushBG
        {
            get { return this.brushBG; }
            set { this.SetBrushBG(value); }
        }

        public double Range
        {
            get { return this.range; }
            set { this.range = value; }
        }

        /// <summary>
        /// Builds and runs a slider on the parent, or returns null when no data is given.
        /// </summary>
        public static CSlider create(CSliderData data, Canvas parent)
        {
            if (data != null)
            {
                CSlider slider = new CSlider(data);

                slider.run(parent);

                return slider;
            }
            return null;
        }

        public CSlider(CSliderData data)
        {
            // -1 lies outside 0..Range, so the first SetSliderValue call, even with 0, counts as a
            // change and positions the knob.
            this.sliderValue = -1;
            this.range = 100;

            if (data != null)
            {
                this.loadData(data);
            }
        }

        public static String GetClassName()
        {
            return typeof(CSlider).FullName;
        }

        /// <summary>
        /// Must be called before SliderValue is set or the mouse is used, since positioning reads
        /// the knob icon and the WPF Width and Height set here. Icons are created only while still
        /// null, so a repeated call keeps them.
        /// </summary>
        public void run(Canvas parent)
        {
            this.parent = parent;

            // An empty background name, as when drawing_bg is true or no layout icon was found,
            // makes the slider draw its background as a filled rounded border plus a 1-pixel black
            // outline of the same size.
            if (String.IsNullOrEmpty(this.nameBG))
            {
                double borderX = 0;
                double borderY = 0;
                double borderWidth = width;
                double borderHeight = height;

                if (this.type < 3)
                {
                    // The drawn track is 18 wide and centred across the slider: for width 40 the
                    // offset is (40 − 18) / 2 = 11, which is applied as Canvas.Left.
                    borderWidth = 18;
                    double borderCornerRadius = borderWidth / 2;
                    borderY = (width - borderWidth) / 2;
                }

                if (this.type >= 3)
                {
                    borderHeight /= 3;
                    double borderCornerRadius = borderHeight / 2;
                    borderX = borderHeight;
                }

                this.borderBG = new Border();
                this.borderBG.Width = borderWidth;
                this.borderBG.Height = borderHeight;
                this.borderBG.SetValue(Canvas.TopProperty, borderX);
                this.borderBG.SetValue(Canvas.LeftProperty, borderY);
                this.borderBG.BorderThickness = new System.Windows.Thickness(2.2, 2.2, 2.2, 2.2);
                this.borderBG.CornerRadius = new System.Windows.CornerRadius(8, 8, 8, 8);
                // Uses the brush held at run time; SetBrushBG later restyles these borders when
                // they exist.
                this.borderBG.Background = this.brushBG;
                this.borderBG.BorderBrush = this.brushBG;
                this.borderBG.Visibility = Visibility.Visible;
                this.Children.Add(this.borderBG);

                this.borderBG_outside = new Border();
                this.borderBG_outside.Width = borderWidth;
                this.borderBG_outside.Height = borderHeight;
                this.borderBG_outside.SetValue(Canvas.TopProperty, borderX);
                this.borderBG_outside.SetValue(Canvas.LeftProperty, borderY);
                this.borderBG_outside.BorderThickness = new System.Windows.Thickness(1, 1, 1, 1);
                this.borderBG_outside.CornerRadius = new System.Windows.CornerRadius(8, 8, 8, 8);
                this.borderBG_outside.BorderBrush = System.Windows.Media.Brushes.Black;
                this.borderBG_outside.Visibility = Visibility.Visible;
                this.Children.Add(this.borderBG_outside);
            }
            else if (this.iconBG == null)
            {
                this.iconBG = CIconVector.create(this.nameBG,
                                                 width,
                                                 height,
                                                 this);
                this.iconBG.Visibility = Visibility.Visible;
            }

            if (this.iconBar == null)
            {
                this.iconBar = CIconVector.create(this.nameBar,
                                                 width,
                                                 height,
                                                 this);
                this.iconBar.Visibility = Visibility.Visible;
            }

            if (this.iconKnob == null)
            {
                // The knob is as wide as the slider but only knobHeight tall, and SetSliderValue
                // moves it through its top offset.
                this.iconKnob = CIconVector.create(this.nameKnob,
                                                 width,
                                                 this.knobHeight,
                                                 this);
                this.iconKnob.Visibility = Visibility.Visible;
            }

            parent.Children.Add(this);

            this.SetValue(Canvas.LeftProperty, (double)left);
            this.SetValue(Canvas.TopProperty, (double)top);
            this.Width = this.width;
            this.Height = this.height;

            this.MouseMove += onMouseMove;
            this.MouseLeftButtonDown += onMouseLeftButtonDown;
            this.MouseLeftButtonUp += onMouseLeftButtonUp;
            this.MouseLeave += onMouseLeave;
        }

        /// <summary>
        /// Removes drawn borders from this canvas, clears each icon and detaches the slider from
        /// its parent; each step checks for null, so a second call finds nothing to do.
        /// </summary>
        public void clear()
        { 
            if (this.iconBG != null)
            {
                this.iconBG.clear();
                this.iconBG = null;
            }

            if (this.borderBG != null)
            {
                this.Children.Remove(this.borderBG);
                this.borderBG = null;
            }

            if (this.borderBG_outside != null)
            {
                this.Children.Remove(this.borderBG_outside);
                this.borderBG_outside = null;
            }

            if (this.iconBar != null)
            {
                this.iconBar.clear();
                this.iconBar = null;
            }

            if (this.borderBar != null)
            {
                this.Children.Remove(this.borderBar);
                this.borderBar = null;
            }

            if (this.iconKnob != null)
            {
                this.iconKnob.clear();
                this.iconKnob = null;
            }

            if (this.borderKnob != null)
            {
                this.Children.Remove(this.borderKnob);
                this.borderKnob = null;
            }

            if (this.parent != null)
            {
                this.parent.Children.Remove(this);
                this.parent = null;
            }
        }

        /// <summary>
        /// Copies position, size and knob height; an icon name is kept only when its drawing flag
        /// is false, so a true drawing_bg leaves nameBG empty and run draws the background.
        /// </summary>
        private void loadData(CSliderData data)
        {
            try
            {
                this.left = data.Left;
                this.top = data.Top;
                this.width = data.Width;
                this.height = data.Height;
                this.knobHeight = data.KnobHeight;
                this.type = (data.Type == 2) ? 2 : 1;   // types 3 and 4 are not implemented: they stay type 1
                if (data.drawingBG == false)
                {
                    this.nameBG = data.iconBG;
                }
                if (data.drawingBar == false)
                {
                    this.nameBar = data.iconBar;
                }
                if (data.drawingKnob == false)
                {
                    this.nameKnob = data.iconKnob;
                }                
            }
            catch(Exception e)
            {
                CLog.logError(e.ToString());
            }
        }

        /// <summary>
        /// Only marks the press; the value changes when the pointer moves or is released.
        /// </summary>
        private void onMouseLeftButtonDown(object sender, MouseEventArgs e)
        {
            this.isDown = true;
        }

        /// <summary>
        /// Raised on any left release over the slider, whether or not the press started here. The
        /// release point gives the value, the knob moves there and onClick handlers receive it. The
        /// delegate is copied to a local first so a handler removed in between cannot leave a null
        /// to call. Without onClick subscribers the knob does not move on release.
        /// </summary>
        private void onMouseLeftButtonUp(object sender, MouseEventArgs e)
        {
            this.isDown = false;

            if(this.onClickAction != null)
            {
                double value = this.calculateValue(e.GetPosition(this));

                Action<double> action = this.onClickAction;                
                SetSliderValue(value);
                action(value);
            }
        }

        /// <summary>
        /// Reacts only while pressed and only when the new value differs from the last reported one
        /// by more than a hundredth of Range: with Range 100 a move from 40 to 40.8 is ignored, to
        /// 41.2 is reported. Without onSlide subscribers dragging does not move the knob.
        /// </summary>
        private void onMouseMove(object sender, MouseEventArgs e)
        {
            if (this.isDown)
            {
                double value = this.calculateValue(e.GetPosition(this));

                if (this.onSlideAction != null && (Math.Abs(this.tmpValue - value) > this.range / 100))
                {
                    this.tmpValue = value;
                    Action<double> action = this.onSlideAction;                    
                    SetSliderValue(value);
                    action(value);
                }
            }
        }

        /// <summary>
        /// Leaving while pressed reports the last dragged value as the final onClick value and ends
        /// the drag, so moving back in does not slide until the button is pressed again.
        /// </summary>
        private void onMouseLeave(object sender, MouseEventArgs e)
        {
            if (this.isDown == true && this.onClickAction != null)
            {
                Action<double> action = this.onClickAction;                
                action(this.tmpValue);
            }

            this.isDown = false;
        }

        /// <summary>
        /// Turns the pointer's Y into a knob top offset, capped at Height minus knob height so the
        /// knob stays inside; smaller Y values pass through unchanged. Types other than 1 and 2
        /// give 0.
        /// </summary>
        private double calculatePosition(Point pnt)
        {
            switch(this.type)
            {
                case (1):
                    {
                        if (pnt.Y > this.Height - this.iconKnob.Height)
                        {
                            return this.Height - this.iconKnob.Height;
                        }
                        else
                        {
                            return pnt.Y;
                        }                        
                    }

                case (2):
                    {
                        if (pnt.Y > this.Height - this.iconKnob.Height)
                        {
                            return this.Height - this.iconKnob.Height;
                        }
                        else
                        {
                            return pnt.Y;
                        }                        
                    }
            }

            return 0;
        }

        /// <summary>
        /// Scales the offset to the value range over the track length Height − knob height. With
        /// Height 200, knob 20 and Range 100 the track is 180; Y = 45 gives 100 − 45 × 100 / 180 =
        /// 75 for type 1, where the top is the maximum, and 45 × 100 / 180 = 25 for type 2.
        /// </summary>
        private double calculateValue(Point pnt)
        {
            switch(this.type)
            {
                case (1):
                    {
                        return this.range - this.calculatePosition(pnt) * this.range / (this.Height - this.iconKnob.Height);                        
                    }

                case (2):
                    {
                        return this.calculatePosition(pnt) * this.range / (this.Height - this.iconKnob.Height);                        
                    }
            }

            return 0;
        }

        /// <summary>
        /// Clamps to 0..Range and stops if the value is unchanged. Otherwise it stores the value
        /// and moves the visuals: type 1 puts the knob's top at track − track × value / Range, so
        /// with track 180 and Range 100 value 75 gives 45, and sets the bar's top clip to that
        /// offset; type 2 uses track × value / Range for the knob and the bar's bottom clip. Types
        /// 3 and 4 only store the value.
        /// </summary>
        private void SetSliderValue(double value)
        {
            if (value < 0)
            {
                value = 0;
            }
            if (value > this.Range)
            {
                value = this.Range;
            }

            if (value != this.sliderValue)
            {
                this.sliderValue = value;

                switch (this.type)
                {
                    case (1):
                        {
                            int position = (int)(this.Height - this.iconKnob.Height - ((this.Height - this.iconKnob.Height) * value / this.range));
                            iconKnob._top = position;
                            iconBar._clipTop = position;
                        }
                        break;

                    case (2):
                        {
                            int position = (int)((this.Height - this.iconKnob.Height) * value / this.range);
                            iconKnob._top = (int)((this.Height - this.iconKnob.Height) * value / this.range);
                            iconBar._clipBottom = position;
                        }
                        break;

                    case (3):
                        {
                        }
                        break;

                    case (4):
                        {
                        }
                        break;
                }                                
            }
        }

        /// <summary>
        /// Moves the value by a percentage of Range, e.g. Range 100 and percent 10 adds 10; percent
        /// must lie strictly between −100 and 100, else nothing happens. The setter clamps the
        /// result, and onClick handlers then receive the value even if clamping left it unchanged.
        /// onSlide is not raised.
        /// </summary>
        public void Step(double percent)
        {
            if (percent > -100 && percent < 100)
            {
                double address = this.Range / 100 * percent;
                this.SliderValue += address;

                if (this.onClickAction != null)
                {
                    Action<double> action = this.onClickAction;

                    action(this.SliderValue);
                }
            }
            
        }

        /// <summary>
        /// Stores the brush for a later run. When the drawn borders exist they get fixed light and
        /// dark green edges and the brush as fill, and the bar icon, when present, is hidden.
        /// </summary>
        private void SetBrushBG(Brush value)
        {
            this.brushBG = value;

            if(this.borderBG != null)
            {
                Brush brush = new System.Windows.Media.SolidColorBrush(Color.FromArgb(0, 0, 0, 0));

                this.borderBG.BorderBrush = new System.Windows.Media.SolidColorBrush(Color.FromArgb(255, 200, 255, 200));
                this.borderBG_outside.BorderBrush = new System.Windows.Media.SolidColorBrush(Color.FromArgb(255, 53, 80, 53));

                this.borderBG.Background = value;
            }

            if(this.iconBar != null)
            {
                this.iconBar.Visibility = Visibility.Hidden;
            }
        }
    }

    /// <summary>
    /// Settings for one slider, parsed from its XML node and layout cells; Type starts at 1 and
    /// everything else at its default until the reader fills it.
    /// </summary>
    public class CSliderData
    {
        internal int Left {get; set;}
        internal int Top { get; set; }
        internal int Width { get; set; }
        internal int Height { get; set; }
        internal int KnobHeight { get; set; }
        internal string iconBG { get; set; }
        internal string iconBar { get; set; }
        internal string iconKnob { get; set; }
        internal bool drawingBG { get; set; }
        internal bool drawingBar { get; set; }
        internal bool drawingKnob { get; set; }
        internal int Type { get; set; }

        public CSliderData(XmlReader reader)
        {
            this.Type = 1;
            this.loadXmlData(reader);
        }

        /// <summary>
        /// Reads only the current element's subtree. Attribute parse failures keep the defaults,
        /// type 1 and false for each drawing flag. Any exception, such as from a missing layout
        /// cell, is logged and stops reading, leaving later properties unset.
        /// </summary>
        private void loadXmlData(XmlReader reader)
        {
            int type = 1;
            string data = null;

            CDesignCell iconCell = null;
            
            try
            {
                using (XmlReader subroot = reader.ReadSubtree())
                {
                    subroot.MoveToContent();

                    if (subroot.HasAttributes)
                    {
                        data = subroot.GetAttribute("type");

                        if (!String.IsNullOrEmpty(data))
                        {
                            Int32.TryParse(data, out type);
                        }

                        this.Type = type;

                        bool bgdrawing = false;

                        data = subroot.GetAttribute("drawing_bg");

                        if(!String.IsNullOrEmpty(data))
                        {
                            Boolean.TryParse(data, out bgdrawing);
                        }

                        this.drawingBG = bgdrawing;

                        bool bardrawing = false;

                        data = subroot.GetAttribute("drawing_bar");

                        if (!String.IsNullOrEmpty(data))
                        {
                            Boolean.TryParse(data, out bardrawing);
                        }

                        this.drawingBar = bardrawing;

                        bool knobdrawing = false;

                        data = subroot.GetAttribute("drawing_knob");

                        if (!String.IsNullOrEmpty(data))
                        {
                            Boolean.TryParse(data, out knobdrawing);
                        }

                        this.drawingKnob = knobdrawing;

                        CDesignCell layout = null;

                        string layoutConfig = subroot.GetAttribute("layout");

                        if(!String.IsNullOrEmpty(layoutConfig))
                        {
                            // A layout name without '+' after its first character is qualified
                            // with the grid attribute: layout "volume" with grid "main" becomes
                            // "main+volume".
                            if(layoutConfig.IndexOf('+') <= 0)
                            {
                                layoutConfig = subroot.GetAttribute("grid") + "+" + layoutConfig;
                            }

                            layout = CDesignLayouts._item.getLayoutCell(layoutConfig);

                            if(layout != null)
                            {
                                // Types 1 and 2 use the vertical cells with the "_v" suffixes,
                                // higher types the "_h" ones; the knob cell supplies both the knob
                                // icon and its height.
                                if(type <= 2)
                                {
                                    iconBG = CDesignLayouts._item.getLayoutCell(layoutConfig + ".bg_v").Icon;
                                    iconBar = CDesignLayouts._item.getLayoutCell(layoutConfig + ".bar_v").Icon;
                                    iconCell = CDesignLayouts._item.getLayoutCell(layoutConfig + ".knob_v");
                                    iconKnob = iconCell.Icon;
                                    KnobHeight = iconCell.Height;
                                }
                                else
                                {
                                    iconBG = CDesignLayouts._item.getLayoutCell(layoutConfig + ".bg_h").Icon;
                                    iconBar = CDesignLayouts._item.getLayoutCell(layoutConfig + ".bar_h").Icon;
                                    iconCell = CDesignLayouts._item.getLayoutCell(layoutConfig + ".knob_h");
                                    iconKnob = iconCell.Icon;
                                    KnobHeight = iconCell.Height;
                                }
                            }
                        }

                        // The slider's rectangle is taken from the layout cell itself, not from
                        // the icon cells.
                        Left = layout.Left;
                        Top = layout.Top;
                        Width = layout.Width;
                        Height = layout.Height;
                    }

                    // Child elements are read to the end of the subtree, but none of them is acted
                    // on.
                    if(!subroot.IsEmptyElement)
                    {
                        while(subroot.Read())
                        {
                            switch(subroot.NodeType)
                            {
                                case XmlNodeType.Element:
                                    {
                                        switch(subroot.Name)
                                        {
                                            case "..":
                                                {
                                                
                                                }
                                                break;
                                        }                                        
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                CLog.logError(0, "QUAD", "layout for <slider>: invalid data", ex);
            }
        }
    }
}
