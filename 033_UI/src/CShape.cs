/*
 * Manages one WPF Shape, a Rectangle or an Ellipse, placed inside a Canvas, along with its margin,
 * stroke thickness, fill flag and colour. Property setters store their values even before anything
 * is drawn, and draw reads those stored values when it builds the shape. Once the shape exists,
 * the setters also update it directly. draw creates the shape only when none exists, sizes it to
 * the parent minus the margin on each side, and adds it to the parent's children. clear removes
 * the shape, so a later draw can build it again, which is what a ShapeType change does.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls;

namespace dalnetix
{   
    public class CShape
    {
        #region myAttributs
        private Canvas myParent;
        private Shape myShape;
        private Border myBorder;

        private SHAPE_TYPE myType;
        /// <summary>
        /// Distance kept from every edge of the parent. SetShapeMargin keeps it between zero and
        /// half the parent height minus the thickness.
        /// </summary>
        private double myShapeMargin;
        private int myShapeThickness = 1;
        private bool myFillShape = true;
        private Brush myShapeColor = Brushes.Yellow;
        private Color myColor;
        #endregion

        #region myGetMethod
        public bool FillShape
        {
            get
            {
                return myFillShape;
            }
            set
            {
                myFillShape = value;
            }
        }

        public double ShapeMargin
        {
            get
            {
                return myShapeMargin;
            }
            set
            {
                SetShapeMargin(value);
            }
        }


        /// <summary>
        /// Negative input becomes 0, and the upper bound is half the parent height minus the stroke
        /// thickness, or 10 with no parent yet. Example: parent height 100, thickness 2, requested
        /// 60 gives a bound of 48, so the margin becomes 48.
        /// </summary>
        private void SetShapeMargin(double value)
        {
            if (value < 0)
            {
                value = 0;
            }
            myShapeMargin = value;
            double cand = 10;
            if (myParent != null)
            {
                // Raises the thickness to at least 1 before it is used in the bound.
                if (myShapeThickness < 1)
                {
                    myShapeThickness = 1;
                }
                cand = myParent.Height / 2 - myShapeThickness;
            }
            if (myShapeMargin > cand)
            {
                myShapeMargin = cand;
            }

            // Catches the case where the parent is so small that the bound itself was negative.
            if (myShapeMargin < 0)
            {
                myShapeMargin = 0;
            }

            // The shape is only non-null after draw has set myParent, so the parent sizes are
            // available here.
            if (myShape != null)
            {
                myShape.Width = myParent.Width - 2 * myShapeMargin;
                myShape.Height = myParent.Height - 2 * myShapeMargin;
                myShape.Margin = new Thickness(myShapeMargin, myShapeMargin, myShapeMargin, myShapeMargin);
            }
        }


        public int ShapeThickness
        {
            get
            {
                return myShapeThickness;
            }
            set
            {
                SetShapeThickness(value);
            }
        }



        /// <summary>
        /// Clamps the thickness to at least 1, and to at most twice the sum of margin and parent
        /// height, or 10 with no parent. The live shape is given value as it stands after the lower
        /// clamp.
        /// </summary>
        private void SetShapeThickness(int value)
        {
            if (value <= 1)
            {
                value = 1;
            }
            myShapeThickness = value;

            double cand = 10;
            if (myParent != null)
            {
                cand = 2 * (myShapeMargin + myParent.Height);
            }

            if (value > cand)
            {
                myShapeThickness = (int)cand;
            }
            if (myShape != null)
            {
                myShape.StrokeThickness = value;
            }
        }


        public Brush ShapeColor
        {
            get
            {
                return myShapeColor;
            }
            set
            {
                SetShapeColor(value);
            }
        }



        /// <summary>
        /// Stroke always uses the brush; fill uses it only while FillShape is true, and an existing
        /// fill is not cleared when FillShape is false.
        /// </summary>
        private void SetShapeColor(Brush _brush)
        {
            myShapeColor = _brush;
            if (myShape != null) {
                myShape.Stroke = _brush;
                if (myFillShape)
                {
                    myShape.Fill = _brush;
                }
            }
        }


        public Color Color
        {
            get
            {
                return myColor;
            }
            set
            {
                SetColor(value);
            }
        }



        /// <summary>
        /// The new brush is built from the passed value, so its alpha is kept, while the stored
        /// myColor has its alpha forced to 255.
        /// </summary>
        private void SetColor(Color value)
        {
            myColor = value;
            myColor.A = 255;
            myShapeColor = new SolidColorBrush(value);

            if (myShape != null)
            {
                myShape.Stroke = myShapeColor;
                if (myFillShape)
                {
                    myShape.Fill = myShapeColor;
                }
            }
        }


        public SHAPE_TYPE ShapeType
        {
            get
            {
                return myType;
            }
            set
            {
                SetShapeType(value);
            }
        }



        /// <summary>
        /// Only an actual change does anything. If a shape is already on the canvas, it is removed
        /// and rebuilt in the same parent.
        /// </summary>
        private void SetShapeType(SHAPE_TYPE value)
        {
            if (value != myType)
            {
                myType = value;

                if (myShape != null)
                {
                    clear();
                    draw(myParent, myType);
                }
            }
        }
        #endregion

        /// <summary>
        /// Does nothing if a shape already exists; call clear first to rebuild. Exceptions, for
        /// example from a null parent, are logged rather than thrown.
        /// </summary>
        public void draw(Canvas _parent, SHAPE_TYPE _type)
        {
            try
            {
                myParent = _parent;
                if (myShape == null)
                {
                    switch (_type)
                    {
                        case (SHAPE_TYPE.RECTANGLE):
                        {
                            myShape = new Rectangle();
                            break;
                        }
                        case (SHAPE_TYPE.BORDER):
                        {
                            myBorder = new Border();
                            myShape = new Rectangle();   // the border is drawn as a rectangle with its stroke and fill
                            break;
                        }
                        // Every type other than RECTANGLE and BORDER, including CIRCLE, becomes an
                        // Ellipse.
                        default:
                        {
                            myShape = new Ellipse();
                            break;
                        }
                    }

                    myType = _type;
                    myShape.Width = _parent.Width - 2 * myShapeMargin;
                    myShape.Height = _parent.Height - 2 * myShapeMargin;

                    myShape.SetValue(Canvas.LeftProperty, 0.0);
                    myShape.SetValue(Canvas.TopProperty, 0.0);

                    // Narrows the longer side so the ellipse is round and centred. Example: a 120
                    // by 100 parent gives diff 20, so the width drops by 20 and Left becomes 10.
                    // For a 100 by 120 parent, diff is -20, so the height drops by 20 and Top
                    // becomes 10.
                    if (myType == SHAPE_TYPE.CIRCLE)
                    {
                        double diff = _parent.Width - _parent.Height;
                        if (diff != 0)
                        {
                            if (diff > 0)
                            {
                                myShape.Width -= diff;
                                myShape.SetValue(Canvas.LeftProperty, diff / 2);
                            }
                            else
                            {
                                myShape.Height += diff;
                                myShape.SetValue(Canvas.TopProperty, -diff / 2);
                            }
                        }
                    }
                    myShape.StrokeThickness = myShapeThickness;
                    myShape.Margin = new Thickness(myShapeMargin, myShapeMargin, myShapeMargin, myShapeMargin);


                    myShape.Stroke = myShapeColor;
                    if (myFillShape)
                    {
                        myShape.Fill = myShapeColor;
                    }
                    // Guards against adding the same element to the canvas twice.
                    if (_parent.Children.IndexOf(myShape) < 0)
                    {
                        _parent.Children.Add(myShape);
                    }
                }
            }
            catch (Exception e)
            {
                CLog.logError("Quad-FW", "CShape.draw", e);
            }
        }


        /// <summary>
        /// Both the shape and the parent must be set. Afterwards ShapeType changes no longer redraw
        /// until draw is called again.
        /// </summary>
        public void clear()
        {
            if ((myShape != null) && (myParent != null))
            {
                myParent.Children.Remove(myShape);
                myShape = null;
            }
        }


        /// <summary>
        /// Only touches the live shape. myColor and ShapeColor keep their old values, and nothing
        /// happens before draw.
        /// </summary>
        public void SetColor(byte a, byte r, byte g, byte b)
        {
            if (myShape != null)
            {
                myShape.Stroke = new SolidColorBrush(System.Windows.Media.Color.FromArgb(a, r, g, b));
                if (myFillShape)
                {
                    myShape.Fill = myShape.Stroke;
                }
            }
        }


        /// <summary>
        /// Alpha is fixed at 255. Without a drawn shape the call is ignored, and myColor is not
        /// updated either.
        /// </summary>
        public void SetColor(dalnetix.Data.RGBValue value)
        {
            if (myShape != null)
            {
                myColor.R = (byte)value.ColorRed;
                myColor.G = (byte)value.ColorGreen;
                myColor.B = (byte)value.ColorBlue;
                myShape.Stroke = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, myColor.R, myColor.G, myColor.B));

                if (myFillShape)
                {
                    myShape.Fill = myShape.Stroke;
                }
            }
        }


        /// <summary>
        /// Each single-channel setter changes one component of myColor and then reapplies the whole
        /// colour through SetColor(Color), which also resets the stored alpha to 255.
        /// </summary>
        public void SetColor_R(byte _r)
        {
            myColor.R = _r;
            SetColor(myColor);
        }


        public void SetColor_G(byte _g)
        {
            myColor.G = _g;
            SetColor(myColor);
        }


        public void SetColor_B(byte _b)
        {
            myColor.B = _b;
            SetColor(myColor);
        }


        /// <summary>
        /// The brush gets _a as its alpha, but the stored myColor.A returns to 255 straight after.
        /// </summary>
        public void SetColor_A(byte _a)
        {
            myColor.A = _a;
            SetColor(myColor);
        }
    }
}
