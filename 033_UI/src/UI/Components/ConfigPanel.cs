/*
 * Attaches a ConfigArea to a parent panel. Construction calls Run at once. Run adds a popup
 * parent's TopOffset to the offset, creates the area through ComponentFactory and sizes it below
 * that offset. It then assigns the action and caption and adds this canvas to the parent's
 * children. Clear undoes the attachment, and the static Dispose clears a panel and nulls the
 * caller's reference.
 */
namespace dalnetix.UI.Components
{
    using Panel = System.Windows.Controls.Panel; // dalnetix.UI.Panel is a namespace
    using Extension;
    using System;
    using System.Windows.Controls;

    public sealed class ConfigPanel : Canvas
    {
        private Panel parent;
        private ConfigArea area;
        private Action action;
        private String caption;
        private Double offset;

        public ConfigPanel(Panel parent, Action action)
            : this(parent, action, null, 0)
        {
        }
        public ConfigPanel(Panel parent, Action action, String caption)
           : this(parent, action, caption, 0)
        {
            
        }
        /// <summary>
        /// Every constructor and Create overload ends here, with caption null and offset 0 when
        /// omitted, so a panel is attached as soon as it is constructed.
        /// </summary>
        public ConfigPanel(Panel parent, Action action, String caption, Double offset)
        {
            this.parent = parent;
            this.action = action;
            this.caption = caption;
            this.offset = offset;
            Run();
        }

        public static ConfigPanel Create(Panel parent, Action action)
        {
            return ConfigPanel.Create(parent, action, null, 0);
        }
        public static ConfigPanel Create(Panel parent, Action action, String caption)
        {
            return ConfigPanel.Create(parent, action, caption, 0);
        }
        public static ConfigPanel Create(Panel parent, Action action, Double offset)
        {
            return ConfigPanel.Create(parent, action, null, offset);
        }
        public static ConfigPanel Create(Panel parent, Action action, String caption, Double offset)
        {
            return new ConfigPanel(parent, action, caption, offset);
        }
        /// <summary>
        /// The ref parameter lets it null the caller's own variable after clearing; a null panel is
        /// ignored.
        /// </summary>
        public static void Dispose(ref ConfigPanel panel)
        {
            if(panel != null)
            {
                panel.Clear();
                panel = null;
            }
        }

        public void Run()
        {
            try
            {
                if(this.parent != null)
                {
                    IPopupVisualParent popupParent = this.parent as IPopupVisualParent;
                    if(popupParent != null)
                    {
                        this.offset += popupParent.TopOffset;
                    }
                }
            
                // create area
                this.area = ComponentFactory.Create<ConfigArea>(ConfigArea.ID, this);

                // position area
                this.area.Top(this.parent.Top() + this.offset);
                // Example: parent height 300, offset 20 and a popup TopOffset of 10 give offset 30
                // and area height 270. An offset above the parent's height gives a negative
                // height, which WPF rejects with an exception that is logged below.
                this.area.Height = (this.parent.Height - this.offset);

                // configure area
                this.area.Action = this.action;
                // Only captions starting with "#" go through CTranslate.translate; other text and
                // null are used unchanged.
                this.area.Caption = this.caption != null && this.caption.StartsWith("#") ? CTranslate.translate(this.caption) : this.caption;
                
                // show area
                if(this.parent != null)
                {
                    this.parent.Children.Add(this);
                }
            }
            catch(Exception exception)
            {
                // Failures are logged, not rethrown, so a constructor still returns a panel even
                // when it was never added to the parent.
                CLog.logError(this.GetType().FullName, exception);
            }
        }
        public void Clear()
        {
            try
            {
                // remove area
                if(this.area != null)
                {
                    this.Children.Remove(this.area);
                    // Clearing the field makes a repeated Clear skip the area removal.
                    this.area = null;
                }

                // hide area container
                if(this.parent != null)
                {
                    this.parent.Children.Remove(this);
                }
            }
            catch(Exception exception)
            {
                CLog.logError(this.GetType().FullName, exception);
            }
        }
    }
}
