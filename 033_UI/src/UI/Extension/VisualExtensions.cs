#region + Using Directives +

using System.Windows;
using System.Windows.Media;
using dalnetix.UI.Widget;

#endregion

//====================================================
//	+ Purpose +
//	Visual extension methods.
//====================================================
namespace dalnetix.UI.Extension
{
    /// <summary>
    /// Depth-first search: each child's whole subtree is searched before its next sibling is
    /// checked.
    /// </summary>
    public static class VisualExtensions
    {
        #region + Methods +

        /// <summary>
        /// Gets the closes children of a specified visual.
        /// </summary>
        /// <typeparam name="T">Children type.</typeparam>
        /// <param name="parent">Where the root is.</param>
        /// <returns>A specified visual.</returns>
        public static T GetVisualChild<T>(this Visual parent) where T : Visual
        {
            // A null parent, no children or no match all yield null.
            if (parent == null) return null;
            
            T result = null;
            
            for (int i = 0, len = VisualTreeHelper.GetChildrenCount(parent); i < len; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i) as Visual;

                // A child that is not a Visual ends the scan of this level, so its later siblings
                // are never checked.
                if (child == null) break;

                // We like it!
                result = child as T;
                
                // We don't, let's find the next generation.
                if (result == null)
                {
                    // Recursion goes through every generation, so a deep match under an earlier
                    // child wins over a shallower one under a later child.
                    result = child.GetVisualChild<T>();
                }

                if (result != null)
                {
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the closes children of a specified visual.
        /// </summary>
        /// <typeparam name="T">Children type.</typeparam>
        /// <param name="parent">Where the root is.</param>
        /// <returns>A specified visual.</returns>
        public static T GetVisualChild<T>(this DependencyObject parent) where T : Visual
        {
            // Objects that are not Visuals give null instead of throwing.
            if (parent == null || !(parent is Visual)) return null;

            return (parent as Visual).GetVisualChild<T>();
        }

        #endregion
    }
}
