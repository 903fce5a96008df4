/*
 * Reads a navigator's layout from an XmlReader positioned on its element. It takes the position,
 * the size, how many items fit at once and how far a line step moves, plus the optional button
 * definitions nested inside. CNavigator reads these values to place itself and build its buttons.
 */
using System.Xml;
using dalnetix;

namespace dalnetix.UI
{
   public sealed class CNavigatorData
   {
      #region Constant field(s)

      /// <summary>
      /// Used when neither slots nor frames parses; stepWidth falls back to defaultStepWidth in the
      /// same way.
      /// </summary>
      private const int defaultSlotCount = 6;
      private const int defaultStepWidth = 1;

      #endregion


      #region Instance field(s)

      private int left;
      private int top;
      private int width;
      private int height;
      private int slotCount;
      private int stepWidth;

      #endregion


      #region Initialization

      /// <summary>
      /// The reader must be on the navigator's start element. Afterwards it sits on the matching
      /// end element if one is found, or stays where it was for an empty element.
      /// </summary>
      public CNavigatorData(XmlReader xml)
      {
         LoadXMLData(xml);
      }

      #endregion


      #region Private instance method(s)

      private void LoadXMLData(XmlReader xml)
      {
         // int.TryParse sets the out value to 0 on failure, so a missing or malformed left, top,
         // width or height yields 0. If the element has no attributes at all, this block is
         // skipped and slotCount and stepWidth also stay 0 instead of taking their defaults.
         if (xml.HasAttributes)
         {
            int.TryParse(xml.GetAttribute("left"), out left);
            int.TryParse(xml.GetAttribute("top"), out top);
            int.TryParse(xml.GetAttribute("width"), out width);
            int.TryParse(xml.GetAttribute("height"), out height);

            // slots takes precedence, frames is read only when slots is missing or not a number,
            // and the default applies only when both fail.
            if (!int.TryParse(xml.GetAttribute("slots"), out slotCount) && !int.TryParse(xml.GetAttribute("frames"), out slotCount))
               slotCount = defaultSlotCount;

            if (!int.TryParse(xml.GetAttribute("step_width"), out stepWidth))
               stepWidth = defaultStepWidth;
         }

         if (!xml.IsEmptyElement)
         {
            // Remembered so the loop stops at this element's own closing tag, not at the closing
            // tag of a child button element.
            string elementName = xml.Name;

            while (xml.Read())
            {
               switch (xml.NodeType)
               {
                  // Child elements are matched by name, and unknown names are ignored while the
                  // loop keeps reading through their content. A repeated name replaces the earlier
                  // button data.
                  case XmlNodeType.Element:
                     {
                        switch (xml.Name)
                        {
                           // btn and btn_blank both fill the single ButtonData, so whichever
                           // appears last is used.
                           case "btn":
                           case "btn_blank":
                              ButtonData = new CButtonData(xml);
                              break;
                           case "btn_prev_page":
                              PreviousPageButtonData = new CButtonData(xml);
                              break;
                           case "btn_next_page":
                              NextPageButtonData = new CButtonData(xml);
                              break;
                           case "btn_prev_line":
                              PreviousLineButtonData = new CButtonData(xml);
                              break;
                           case "btn_next_line":
                              NextLineButtonData = new CButtonData(xml);
                              break;
                        }

                        break;
                     }
                  case XmlNodeType.EndElement:
                     {
                        if (xml.Name == elementName)
                           return;

                        break;
                     }
               }
            }
         }
      }

      #endregion


      #region Instance propert(y/ies)

      /// <summary>
      /// Each button data stays null when its element is absent, and CNavigator then creates no
      /// button for it.
      /// </summary>
      public CButtonData ButtonData
      {
         get;
         private set;
      }

      public CButtonData PreviousPageButtonData
      {
         get;
         private set;
      }

      public CButtonData NextPageButtonData
      {
         get;
         private set;
      }

      public CButtonData PreviousLineButtonData
      {
         get;
         private set;
      }

      public CButtonData NextLineButtonData
      {
         get;
         private set;
      }

      public int Left
      {
         get { return left; }
      }

      public int Top
      {
         get { return top; }
      }

      public int Width
      {
         get { return width; }
      }

      public int Height
      {
         get { return height; }
      }

      public int SlotCount
      {
         get { return slotCount; }
      }

      public int StepWidth
      {
         get { return stepWidth; }
      }

      #endregion
   }
}
