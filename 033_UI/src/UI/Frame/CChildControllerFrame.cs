/*
 * Frame that owns a child frame shown in place of the tiler. Start and Stop start, stop, attach
 * and detach the child. Show collapses the tiler and enables the child, and OnFinish reverses both
 * steps.
 */
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using dalnetix.UI.Extension;
using dalnetix.UI.Panel;

namespace dalnetix.UI.Frame
{
    public abstract class CChildControllerFrame : CBasicFrame, IDisappearable
    {
        public virtual CFrame Child { get; set; }

        public CChildControllerFrame(XmlReader xml) : base(xml)
        { }

        public override void Start()
        {
            base.Start();

            try
            {
                if (Child != null)
                {
                    Child.Start();

                    System.Windows.Controls.Panel[] parents = this.GetParents(2);
                    // The child goes into the panel two levels up, or into the direct parent when
                    // that panel is null. Stop makes the same choice, so it finds the panel the
                    // child was added to.
                    System.Windows.Controls.Panel target = parents[2] ?? parents[1];

                    // This avoids adding the child a second time when Start runs again.
                    if (!target.Children.Contains(Child))
                        target.Children.Add(Child);
                }
            }
            catch (System.Exception e)
            {
                CLog.logError(this.GetType().FullName, e);
            }
        }

        public override void Stop()
        {
            try
            {
                if (Child != null)
                {
                    Child.Stop();

                    System.Windows.Controls.Panel[] parents = this.GetParents(2);
                    System.Windows.Controls.Panel target = parents[2] ?? parents[1];

                    target.Children.Remove(Child);
                }
            }
            catch (System.Exception e)
            {
                CLog.logError(this.GetType().FullName, e);
            }
            finally
            {
                // This runs even if detaching fails, so the base components are always released.
                base.Stop();
            }
        }

        public virtual void Disappear()
        {
            // The argument 1 is passed through to OnFinish overrides.
            OnFinish(1);
        }

        protected override void Show(Point point)
        {
            Tiler.Collapse();
            Child.Enable();
        }

        protected virtual void OnFinish(int value)
        {
            Child.Disable();
            Tiler.Enable();
        }
    }
}
