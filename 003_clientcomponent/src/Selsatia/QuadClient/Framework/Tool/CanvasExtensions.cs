using System.Windows.Controls;
using dalnetix;

namespace Selsatia.QuadClient.Framework.Tool
{
   /// <summary>
   /// Every method here ignores a null receiver, so callers can pass controls that were never
   /// created.
   /// </summary>
   public static class CCanvasExtensions
   {
      #region Clear

      /// <summary>
      /// Bereinigt den Inhalt der Beschriftungsfläche
      /// </summary>
      /// <param name="text">Die Beschriftungsfläche</param>
      public static void ClearContent(this CText text)
      {
         // Clearing goes through SetContent, so an empty text is also hidden.
         if (text != null)
            text.SetContent(string.Empty);
      }

      /// <summary>
      /// Bereinigt den Inhalt der Beschriftungsfläche
      /// </summary>
      /// <param name="button">Die Beschriftungsfläche</param>
      public static void ClearContent(this CButton button)
      {
         // Clearing goes through SetContent, so the button is also hidden and deactivated.
         if (button != null)
            button.SetContent(string.Empty);
      }

      #endregion


      #region Update

      /// <summary>
      /// Setzt die Beschriftung
      /// </summary>
      /// <param name="text">Die Beschriftungsfläche</param>
      /// <param name="content">Die Beschriftung</param>
      public static void SetContent(this CText text, string content)
      {
         if (text != null)
         {
            // Null and empty content both hide the text; any other string shows it.
            bool visible = !string.IsNullOrEmpty(content);
            text._text = content;
            text._visible = visible;
         }
      }

      /// <summary>
      /// Setzt die Beschriftung
      /// </summary>
      /// <param name="button">Die Beschriftungsfläche</param>
      /// <param name="content">Die Beschriftung</param>
      public static void SetContent(this CButton button, string content)
      {
         if (button != null)
         {
            bool visible = !string.IsNullOrEmpty(content);
            button._text = content;
            // A button without a caption is deactivated as well as hidden, so it cannot be clicked
            // while invisible.
            button._active = visible;
            button._visible = visible;
         }
      }

      #endregion
   }
}
