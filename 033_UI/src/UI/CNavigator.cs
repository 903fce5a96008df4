/*
 * Draws a paging control on a Canvas for a list that is larger than its visible slots. position is
 * the index of the first visible item, count is the total, slotCount is how many items fit and
 * stepWidth is how far one line step moves. The constructor places the control, run builds
 * whichever buttons the data describes and clear drops them. The line and page handlers move
 * position and clamp it, then ExecuteOnChange refreshes the buttons and reports the move. The
 * owner sets itemCount when the list changes and calls Synchronize when it scrolls the list
 * itself.
 */
using System;
using System.Windows.Controls;
using dalnetix;

namespace dalnetix.UI
{
   public sealed class CNavigator : Canvas
   {
      #region Instance field(s)

      /// <summary>
      /// Held so run can create the buttons after construction.
      /// </summary>
      private CNavigatorData data;
      private Action<int> onChange;
      private Action<int> onClick;
      /// <summary>
      /// position and count both start at 0 until itemCount or Synchronize sets them.
      /// </summary>
      private int position, count, slotCount, stepWidth;

      /// <summary>
      /// Each button stays null when its data is missing or after clear, and SetActive and clear
      /// skip null buttons.
      /// </summary>
      private CButton button;
      private CButton prevPageButton;
      private CButton nextPageButton;
      private CButton prevLineButton;
      private CButton nextLineButton;

      #endregion


      #region Initialization

      public CNavigator(CNavigatorData data)
      {
         this.data = data;
         this.slotCount = data.SlotCount;
         this.stepWidth = data.StepWidth;

         // Canvas.Left and Canvas.Top are double-typed attached properties, so the integer
         // coordinates are cast before they are set.
         SetValue(Canvas.LeftProperty, (double)data.Left);
         SetValue(Canvas.TopProperty, (double)data.Top);

         Width = data.Width;
         Height = data.Height;
      }

      #endregion


      #region Public instance method(s)

      public void run(Action<int> onChange)
      {
         this.run(onChange, null);
      }

      /// <summary>
      /// Any exception while building the buttons is logged and swallowed, which leaves the buttons
      /// created before the failure in place. EnableButtons at the end applies the current count
      /// and position, so itemCount may be set before or after this call.
      /// </summary>
      public void run(Action<int> onChange, Action<int> onClick)
      {
         try
         {
            this.onChange = onChange;
            this.onClick = onClick;

            #region Button

            if (data.ButtonData != null)
            {
               button = new CButton(data.ButtonData);
               button.run(this, OnClick);
            }

            #endregion

            #region PreviousPageButton

            if (data.PreviousPageButtonData != null)
            {
               prevPageButton = new CButton(data.PreviousPageButtonData);
               prevPageButton.run(this, OnPagePrev);
            }

            #endregion

            #region NextPageButton

            if (data.NextPageButtonData != null)
            {
               nextPageButton = new CButton(data.NextPageButtonData);
               nextPageButton.run(this, OnPageNext);
            }

            #endregion

            #region PreviousLineButton

            if (data.PreviousLineButtonData != null)
            {
               prevLineButton = new CButton(data.PreviousLineButtonData);
               prevLineButton.run(this, OnLinePrev);
            }

            #endregion

            #region NextLineButton

            if (data.NextLineButtonData != null)
            {
               nextLineButton = new CButton(data.NextLineButtonData);
               nextLineButton.run(this, OnLineNext);
            }

            #endregion

            EnableButtons();
         }
         catch (Exception e)
         {
            CLog.logError(GetType().FullName, e);
         }
      }

      /// <summary>
      /// Clears and drops every created button, so run can be called again to recreate them.
      /// </summary>
      public void clear()
      {
         try
         {
            #region Button
   
            if (button != null)
            {
               button.clear();
               button = null;
            }
   
            #endregion

            #region PreviousPageButton
   
            if (prevPageButton != null)
            {
               prevPageButton.clear();
               prevPageButton = null;
            }

            #endregion

            #region NextPageButton
   
            if (nextPageButton != null)
            {
               nextPageButton.clear();
               nextPageButton = null;
            }

            #endregion

            #region PreviousLineButton
   
            if (prevLineButton != null)
            {
               prevLineButton.clear();
               prevLineButton = null;
            }

            #endregion

            #region NextLineButton
   
            if (nextLineButton != null)
            {
               nextLineButton.clear();
               nextLineButton = null;
            }

            #endregion
         }
         catch (Exception e)
         {
            CLog.logError(GetType().FullName, e);
         }
      }

      /// <summary>
      /// A new count always jumps back to the first item without calling onChange, so the owner
      /// must show the list from index 0 itself.
      /// </summary>
      public int itemCount
      {
         set
         {
            count = value;
            position = 0;

            EnableButtons();
         }
      }

      /// <summary>
      /// Adopts a position chosen elsewhere. Unlike the button handlers, it neither clamps the
      /// value nor raises onChange, and it does nothing when the position is unchanged.
      /// </summary>
      public void Synchronize(int position)
      {
         if (this.position != position)
         {
            this.position = position;
            EnableButtons();
         }
      }

      #endregion


      #region Private instance method(s)

      /// <summary>
      /// prev needs the list to overflow the slots and position to be at least one step in. next
      /// compares position with count - slotCount + count % stepWidth. For example, count 11, slots
      /// 6 and step 2 give 5 + 1 = 6, so next stays active while position is below 6.
      /// </summary>
      private void EnableButtons()
      {
         bool prev = count > slotCount && position >= stepWidth;
         bool next = count > slotCount && position < count - slotCount + (count % stepWidth);

         SetActive(button, AdditionalButtonAvailable);
         SetActive(prevLineButton, prev);
         SetActive(prevPageButton, prev);
         SetActive(nextLineButton, next);
         SetActive(nextPageButton, next);
      }

      private static void SetActive(CButton button, bool active)
      {
         if (button != null)
            button._active = active;
      }

      /// <summary>
      /// Reports the current first index to onClick only while AdditionalButtonAvailable is true,
      /// read at click time.
      /// </summary>
      private void OnClick()
      {
         if (onClick != null && AdditionalButtonAvailable)
            onClick(position);
      }

      private void OnLinePrev()
      {
         int lastPosition = position;
         position -= stepWidth;

         if (position < 0)
            position = 0;

         ExecuteOnChange(lastPosition);
      }

      /// <summary>
      /// Moves forward one step only when the new position stays within count - slotCount + 1 +
      /// count % stepWidth. Otherwise position stays put and ExecuteOnChange does nothing.
      /// </summary>
      private void OnLineNext()
      {
         int lastPosition = position;

         if (position + stepWidth <= count - slotCount + 1 + (count % stepWidth))
            position += stepWidth;

         ExecuteOnChange(lastPosition);
      }

      /// <summary>
      /// Goes back a whole page of slotCount items and stops at 0.
      /// </summary>
      private void OnPagePrev()
      {
         int lastPosition = position;
         position -= slotCount;

         if (position < 0)
            position = 0;

         ExecuteOnChange(lastPosition);
      }

      /// <summary>
      /// With count 20, slots 6 and step 1 the bound is 15. So 0 goes to 6, 6 goes to 12, and 12
      /// would pass the bound, so it goes to 20 - 6 + 0 = 14, which shows items 14 to 19.
      /// </summary>
      private void OnPageNext()
      {
         int lastPosition = position;

         if (position + slotCount <= count - slotCount + 1 + (count % stepWidth))
            position += slotCount;
         else
            position = count - slotCount + (count % stepWidth);

         ExecuteOnChange(lastPosition);
      }

      /// <summary>
      /// Button states and onChange are touched only when a handler actually moved position, so
      /// clicks at either end raise nothing.
      /// </summary>
      private void ExecuteOnChange(int lastPosition)
      {
         if (position != lastPosition)
         {
            EnableButtons();

            if (onChange != null)
               onChange(position);
         }
      }

      #endregion


      #region Instance propert(y/ies)

      public int Position
      {
         get { return position; }
      }

      /// <summary>
      /// Setting this does not refresh the extra button's active state until the next EnableButtons
      /// call, which comes from a move, itemCount or Synchronize.
      /// </summary>
      public bool AdditionalButtonAvailable
      {
         get; 
         set;
      }

      #endregion
   }
}
