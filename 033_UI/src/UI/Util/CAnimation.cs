using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace dalnetix.UI.Util
{
    public static class CAnimation
    {
        // Fades the element's opacity to 1 (in) or 0 (out) in duration ms on the given storyboard, whose Completed
        // event tells the caller when the fade is done.
        public static void FadeInOut(Storyboard storyboard, UIElement element, bool fadeIn, int duration)
        {
            storyboard.Children.Clear();
            if (fadeIn) element.Visibility = Visibility.Visible;
            DoubleAnimation animation = new DoubleAnimation(fadeIn ? 1.0 : 0.0, new Duration(TimeSpan.FromMilliseconds(duration)));
            Storyboard.SetTarget(animation, element);
            Storyboard.SetTargetProperty(animation, new PropertyPath(UIElement.OpacityProperty));
            storyboard.Children.Add(animation);
            storyboard.Begin();
        }
    }
}
