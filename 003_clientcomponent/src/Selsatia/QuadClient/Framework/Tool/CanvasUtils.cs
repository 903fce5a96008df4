/*
 * Hides or shows a Canvas with one extension method. It enables the canvas only when it is fully
 * visible, so Hidden and Collapsed both disable it.
 */
using System.Windows.Controls;
using System.Windows;
using dalnetix;

namespace Selsatia.QuadClient.Framework.Tool
{
   public static class CanvasExtensions
   {
      #region Layout

      public static void Visualize(this Canvas canvas, Visibility visibility)
      {
         if (canvas != null)
         {
            canvas.IsEnabled = visibility == Visibility.Visible;
            canvas.Visibility = visibility;
         }
      }

      #endregion
   }
}
