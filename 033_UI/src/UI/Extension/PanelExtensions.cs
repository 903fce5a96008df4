/*
 * Lets a panel act modally by disabling the elements around it in the layout tree and later
 * re-enabling them, and adds non-generic Panel shortcuts to the generic parent lookups. The
 * disable method climbs up to level Panel ancestors. At each step it turns off the enabled
 * siblings of the current panel and of its parent, tagging each one with
 * DisabledByModalPanelProperty. The enable method walks the same path and restores only tagged
 * elements, so the two calls are paired with the same panel and level.
 */
#region + Using Directives +

using System.Windows;
using System.Windows.Controls;

#endregion

//====================================================
//	+ Purpose +
//	Extension methods for Windows.Controls.Panel.
//====================================================
namespace dalnetix.UI.Extension
{
    using Panel = System.Windows.Controls.Panel; // dalnetix.UI.Panel is a namespace
    public static class PanelExtensions
    {
        #region + Attached Dependency Properties +

        /// <summary>
        /// Modal State attached property
        /// </summary>
        public static readonly DependencyProperty DisabledByModalPanelProperty =
									DependencyProperty.Register(
										"DisabledByModalPanel",
										typeof(bool),
										typeof(Panel),
										new PropertyMetadata(false));

        #endregion

        #region + Methods +

        #region [ Modal ]

        /// <summary>
        /// The panel must not be null. Elements that are already disabled are skipped and never
        /// tagged, so they stay disabled after the matching enable. With level 2, the first pass
        /// disables the panel's siblings and the parent's siblings. The recursive call on the
        /// parent then finds its own siblings already off and disables the grandparent's siblings.
        /// </summary>
        public static void DisableParentChildrenAndSiblings(this Panel panel, int level)
        {
            if (level > 0)
            {
                var parent = panel.Parent as Panel;

                // Grand father, parent and siblings.
                if (parent != null)
                {
                    foreach (UIElement element in parent.Children)
                    {
                        if (element == panel || !element.IsEnabled) continue;

                        element.IsEnabled = false;
                        element.SetValue(DisabledByModalPanelProperty, true);
                    }

                    // Uncles
                    var grand = parent.Parent as Panel;
                   
                    if (grand != null)
                    {
                        foreach (UIElement element in grand.Children)
                        {
                            if (element == panel.Parent || !element.IsEnabled) continue;

                            element.IsEnabled = false;
                            element.SetValue(DisabledByModalPanelProperty, true);
                        }
                    }

                    // Recursion also ends as soon as an ancestor is not a Panel.
                    if (level > 1)
                    {
                        parent.DisableParentChildrenAndSiblings(level - 1);
                    }
                }
            }
        }

        public static void EnableParentChildrenAndSiblings(this Panel panel, int level)
        {
            if (level > 0)
            {
                var parent = panel.Parent as Panel;

                // Grand father, parent and siblings.
                if (parent != null)
                {
                    foreach (UIElement element in parent.Children)
                    {
                        // Only elements that are still disabled and still tagged are restored, so
                        // anything that was off before the disable call stays off.
                        if (element == panel || element.IsEnabled ||
                                                    !(bool)element.GetValue(DisabledByModalPanelProperty)) continue;

                        element.IsEnabled = true;
                        element.SetValue(DisabledByModalPanelProperty, false);
                    }

                    // Uncles
                    var grand = parent.Parent as Panel;

                    if (grand != null)
                    {
                        foreach (UIElement element in grand.Children)
                        {
                            if (element == panel.Parent || element.IsEnabled ||
                                                    !(bool)element.GetValue(DisabledByModalPanelProperty)) continue;

                            element.IsEnabled = true;
                            element.SetValue(DisabledByModalPanelProperty, false);
                        }
                    }

                    if (level > 1)
                    {
                        parent.EnableParentChildrenAndSiblings(level - 1);
                    }
                }
            }
        }

		#endregion

		#region [ Without generics ]

		/// <summary>
		/// Level 0 returns the panel itself, and each level steps one Parent up. The result is null
		/// if that ancestor is not a Panel.
		/// </summary>
		public static Panel GetParent(this Panel panel, int level)
		{
			return panel.GetParent<Panel>(level);
		}

		/// <summary>
		/// Returns level + 1 slots, starting with the panel. If the Panel chain ends early the
		/// remaining slots stay null, so level 3 with one Panel parent gives panel, parent, null,
		/// null.
		/// </summary>
		public static Panel[] GetParents(this Panel panel, int level)
		{
			return panel.GetParents<Panel>(level);
		}

		#endregion

		#endregion
	}
}
