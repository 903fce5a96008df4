/*
 * Implements a clickable Grid from a border holding a Viewbox for the icon and an overlay border
 * shown while the pointer is pressed. OnInitialized finds or creates both parts. OnLoad subscribes
 * the mouse handlers, loads the icon and hides the overlay, and OnUnload removes the handlers
 * again. Releasing the mouse over the grid runs the Action.
 */
namespace dalnetix.UI.Components.Control
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public class BasicButton : Grid
    {
        public static readonly int ID = typeof(BasicButton).FullName.GetHashCode();
        public static readonly DependencyProperty BorderProperty = DependencyProperty.Register("Border", typeof(Border), typeof(BasicButton));
        public static readonly DependencyProperty OverlayProperty = DependencyProperty.Register("Overlay", typeof(Border), typeof(BasicButton));

        private Viewbox iconContainer;
        private Action action;
        private String icon;

        public BasicButton()
        {
            // configure events
            this.Loaded += this.OnLoad;
            this.Unloaded += this.OnUnload;
        }
        
        public Border Border
        {
            get { return (Border)this.GetValue(BasicButton.BorderProperty); }
            set { this.SetValue(BasicButton.BorderProperty, value); }
        }
        public Border Overlay
        {
            get { return (Border)this.GetValue(BasicButton.OverlayProperty); }
            set { this.SetValue(BasicButton.OverlayProperty, value); }
        }
        public Action Action
        {
            get { return this.action; }
            set { this.action = value; }
        }
        public String Icon
        {
            get { return this.icon; }
            set { this.icon = value; }
        }

        protected override void OnInitialized(EventArgs args)
        {
            base.OnInitialized(args);
            
            // Border
            this.Border = this.CreateComponent<Border>("border");
            this.iconContainer = this.Border.Child as Viewbox;
            // A Viewbox child is reused and an empty border gets a new one; a border with any
            // other child leaves iconContainer null.
            if(this.iconContainer == null && this.Border.Child == null)
            {
                this.iconContainer = new Viewbox();
                this.Border.Child = this.iconContainer;
            }

            // Overlay
            this.Overlay = this.CreateComponent<Border>("overlay");
        }
        
        /// <summary>
        /// Handlers are added here and removed in OnUnload, so an element that is unloaded and
        /// loaded again keeps one subscription each. The icon is loaded only here, so an Icon set
        /// after loading appears at the next load.
        /// </summary>
        protected virtual void OnLoad(Object sender, RoutedEventArgs args)
        {
            // configure events
            this.MouseDown += this.OnPress;
            this.MouseEnter += this.OnEnter;
            this.MouseLeave += this.OnLeave;
            this.MouseUp += this.OnRelease;

            // configure icon
            this.iconContainer.Child = GraphicsLoader.Load(this.icon);
            
            // hide overlay
            this.Overlay.Visibility = Visibility.Hidden;
        }
        protected virtual void OnUnload(Object sender, RoutedEventArgs args)
        {
            // remove events
            this.MouseDown -= this.OnPress;
            this.MouseEnter -= this.OnEnter;
            this.MouseLeave -= this.OnLeave;
            this.MouseUp -= this.OnRelease;
        }

        private void OnEnter(Object sender, MouseEventArgs args) 
        {
            // Shows the overlay again when the pointer comes back in with the left button still
            // down, as after dragging out and back.
            if(args.LeftButton == MouseButtonState.Pressed && this.Overlay.IsEnabled)
            {
                this.Overlay.Visibility = Visibility.Visible;
            }
        }
        private void OnPress(Object sender, MouseButtonEventArgs args) 
        {
            if(this.Overlay.IsEnabled)
            {
                this.Overlay.Visibility = Visibility.Visible;
            }
        }
        private void OnLeave(Object sender, MouseEventArgs args) 
        {
            if(this.Overlay.IsEnabled)
            {
                // Leaving only hides the overlay and cancels nothing; a later release over the
                // button still runs the action.
                this.Overlay.Visibility = Visibility.Hidden;
            }
        }
        private void OnRelease(Object sender, MouseButtonEventArgs args) 
        {
            if(this.Overlay.IsEnabled)
            {
                this.Overlay.Visibility = Visibility.Hidden;
            }
            // MouseUp fires for any mouse button and wherever the press began, so a release over
            // the button is enough to run the action. Overlay.IsEnabled governs only the visual
            // feedback, while the button's own IsEnabled governs the action.
            if(this.IsEnabled && this.action != null)
            {
                this.action.Invoke();
            }
        }

        /// <summary>
        /// Same lookup as in ConfigArea: a named element of type T is reused, otherwise a new one
        /// is named and appended after the grid's existing children.
        /// </summary>
        private T CreateComponent<T>(String name) where T : FrameworkElement, new()
        {
            T component = null;

            // check if indicated component precreated
            component = this.FindName(name) as T;

            // if not precreated..
            if(component == null)
            {
                // create component
                component = new T();
                component.Name = name;
                this.Children.Add(component);
            }

            return component;
        }
    }
}
