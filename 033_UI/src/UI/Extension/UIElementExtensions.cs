/*
 * Shows, hides and fades WPF elements and solid brushes through short extension calls. The
 * Visualize group ties enabling to visibility. The Fade overloads write From and To into a
 * caller-supplied animation and start it on opacity or on brush color. FadeIn and FadeOut pass the
 * element and a storyboard to CAnimation.FadeInOut.
 */
#region + Using Directives +

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using dalnetix.UI.Util;

#endregion

//====================================================
//	+ Purpose +
//	Some syntactic sugar extensions to UI elements
//	in order to clean code when there a few
//	visualization animation procedures for a UI
//	element (UIElement).
//====================================================
namespace dalnetix.UI.Extension
{
    public static class UIElementExtensions
    {
        #region + Methods +

        #region [ Visibility ]

        /// <summary>
        /// An element stays enabled only while Visible, so Hidden and Collapsed both disable it as
        /// well. A null element is ignored.
        /// </summary>
        public static void Visualize(this UIElement element, Visibility visibility)
        {
            if (element != null)
            {
                element.IsEnabled = visibility == Visibility.Visible ? true : false;
                element.Visibility = visibility;
            }
        }

        public static void Enable(this UIElement element)
        {
            Visualize(element, Visibility.Visible);
        }

        /// <summary>
        /// Hidden keeps the element's layout space, unlike Collapse.
        /// </summary>
        public static void Disable(this UIElement element)
        {
            Visualize(element, Visibility.Hidden);
        }

        public static void Collapse(this UIElement element)
        {
            Visualize(element, Visibility.Collapsed);
        }

        #endregion

        #region [ Effects ]

        //========================================================
        /// <summary>
        /// Fades a frames UIElement by changing its opacity.
        /// </summary>
        public static void Fade(this UIElement element, bool @in, DoubleAnimation animation)
        {
            if(element == null)throw new ArgumentNullException("element");

            // IsEnabled follows the fade direction and is set at once, before the opacity
            // animation starts.
            element.IsEnabled = @in;
            element.Fade(@in, 0, 1, animation);
        }

        public static void Fade(this UIElement element, bool @in, double from, double to, DoubleAnimation animation)
        {   
            if(element == null) throw new ArgumentNullException("element");

            // Fading out swaps the endpoints: with from 0 and to 1, fading in runs 0 to 1 and
            // fading out runs 1 to 0. The supplied animation object is modified in place.
            double _from = @in ? from : to;
            double _to = @in ? to : from;

            // When opacity already equals the target, no animation starts, so it does not jump
            // back to its From value.
            if (element.Opacity != _to)
            {
                animation.From = _from;
                animation.To = _to;

                element.BeginAnimation(UIElement.OpacityProperty, animation);
            }
        }

        public static void Fade(this Brush brush, bool @in, Color from, Color to, ColorAnimation animation)
        {
            if (brush == null) throw new ArgumentNullException("brush");

            Fade(brush, @in, from, to, animation, false);
        }

        public static void Fade(this Brush brush, bool @in, Color from, Color to, ColorAnimation animation, bool force)
        {
            if (brush == null) throw new ArgumentNullException("brush");

            var solid = brush as SolidColorBrush;

			if (solid == null)
			{
				// With force, a non-solid brush is replaced by a new transparent SolidColorBrush,
				// and that new brush is the one animated. The passed brush itself is not changed.
				if (force)
				{
					solid = new SolidColorBrush(Colors.Transparent);
				}
			}

			if (solid != null)
			{
				Color _from = @in ? from : to;
				Color _to = @in ? to : from;

				// AreClose compares within a small tolerance, so a color already near the target
				// is not animated again.
				if (!Color.AreClose(solid.Color, _to))
				{
					animation.From = _from;
					animation.To = _to;

					solid.BeginAnimation(SolidColorBrush.ColorProperty, animation);
				}
			}
        }

        public static void FadeIn(this UIElement element, Storyboard storyboard)
        {
            // Uses 500 as the duration argument when none is given.
            CAnimation.FadeInOut(storyboard, element, true, 500);
        }

        public static void FadeOut(this UIElement element, Storyboard storyboard)
        {
            CAnimation.FadeInOut(storyboard, element, false, 500);
        }

        public static void FadeIn(this UIElement element, Storyboard storyboard, int duration)
        {
            CAnimation.FadeInOut(storyboard, element, true, duration);
        }

        public static void FadeOut(this UIElement element, Storyboard storyboard, int duration)
        {
            CAnimation.FadeInOut(storyboard, element, false, duration);
        }

        #endregion

        #endregion
    }
}
