/*
 * Builds a Grid that pairs a BasicButton with a caption text block. Action, Icon and Caption are
 * buffered in fields, so they can be set before or after the child controls exist. OnInitialized
 * reuses named children or creates them, then copies the buffered values across. OnLoad drops two
 * caption rows once when the caption is empty.
 */
namespace dalnetix.UI.Components
{
    using Control;
    using System;
    using System.Windows;
    using System.Windows.Controls;

    public sealed class ConfigArea : Grid
    {
        public static readonly int ID = typeof(ConfigArea).FullName.GetHashCode();

        private Decorator buttonContainer;
        private BasicButton button;
        private TextBlock caption;
        private string icon;
        private Action action;
        private string captionText;
        /// <summary>
        /// Guards OnLoad so the caption rows are removed only once, even though Loaded fires again
        /// each time the grid re-enters the visual tree.
        /// </summary>
        private bool captionRowsRemoved;

        public ConfigArea()
        {
            // configure events
            Loaded += this.OnLoad;
            Unloaded += this.OnUnload;
        }
        
        public Action Action
        {
            // Before OnInitialized the buffered field is the only source; afterwards the button's
            // own value is reported, including an action assigned directly on the button.
            get { return this.button == null? this.action : this.button.Action; }
            set
            {
                this.action = value;
                if(this.button != null)
                {
                    this.button.Action = value;
                }
            }
        }
        public string Icon
        {
            get { return this.button == null ? this.icon : this.button.Icon; }
            set
            {
                // this is necessary because the button gets precreated, and we don't know
                // when it's going to get created (doing this in onInit wasn't working)..
                this.icon = value;
                // BasicButton turns the icon into graphics only in its Loaded handler, so an icon
                // forwarded after load shows at the button's next load.
                if (this.button != null)
                {
                    this.button.Icon = value;
                }
            }
        }
        public string Caption
        {
            get { return this.caption == null ? this.captionText : this.caption.Text; }
            set
            {
                this.captionText = value;
                if (this.caption != null)
                {
                    this.caption.Text = value;
                }
            }
        }
        
        protected override void OnInitialized(EventArgs args)
        {
            base.OnInitialized(args);

            // button
            this.buttonContainer = this.CreateComponent<Decorator>("button");
            this.button = ComponentFactory.Create<BasicButton>(BasicButton.ID);
            this.buttonContainer.Child = this.button;

            // Caption
            this.caption = this.CreateComponent<TextBlock>("caption");
            if (this.captionText != null)
            {
                this.caption.Text = this.captionText;
            }
            if (this.action != null)
            {
                this.button.Action = this.action;
            }
            
            // if they've already set the icon.. then update it on the button
            if (this.button.Icon == null) {
                // Reached only when the button has no icon yet, so an icon already on it is kept;
                // otherwise the buffered value, possibly null, is copied.
                this.button.Icon = this.icon;
            }
        }
        
        private void OnLoad(Object sender, RoutedEventArgs args)
        {
            // hide caption if necessary
            if (!this.captionRowsRemoved && String.IsNullOrEmpty(this.caption.Text))
            {
                // Removes two row definitions starting at index 2, so the grid must define at
                // least four rows or RemoveRange throws; a caption set after the first load does
                // not restore them.
                this.RowDefinitions.RemoveRange(2, 2);
                this.captionRowsRemoved = true;
            }
        }
        private void OnUnload(Object sender, RoutedEventArgs args) {}
        
        /// <summary>
        /// An element found under the name but of another type casts to null, so a second element
        /// with the same name is created and appended.
        /// </summary>
        private T CreateComponent<T>(String name) where T : FrameworkElement, new()
        {
            T component = null;

            // check if indicated component precreated
            component = this.FindName(name) as T;

            // if not precreated..
            if (component == null)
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
