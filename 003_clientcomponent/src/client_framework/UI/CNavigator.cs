using System;
using System.Windows.Controls;
using Selsatia.QuadClient.Plugins.Miele.Core;
using Selsatia.QuadClient.Framework.Tool;
using dalnetix;

namespace Selsatia.QuadClient.Framework.UI
{
   public sealed class CNavigator : Canvas
   {
      #region Instance field(s)

      private CNavigatorData data;
      private Action<int> onChange;
      private Action<int> onClick;
      private int position, itemCount, slotCount, stepWidth;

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

         SetValue(Canvas.LeftProperty, (double)data.Left);
         SetValue(Canvas.TopProperty, (double)data.Top);

         Width = data.Width;
         Height = data.Height;
      }

      #endregion


      #region Public instance method(s)

      public void Run(Action<int> onChange)
      {
         this.Run(onChange, null);
      }

      public void Run(Action<int> onChange, Action<int> onClick)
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

      public void Clear()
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

      public void Reset(int itemCount)
      {
         this.itemCount = itemCount;
         position = 0;

         EnableButtons();
      }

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

      private void EnableButtons()
      {
         button._active = AdditionalButtonAvailable;
         prevLineButton._active = itemCount > slotCount && position >= stepWidth;
         prevPageButton._active = prevLineButton._active;
         nextLineButton._active = itemCount > slotCount && position < itemCount - slotCount + (itemCount % stepWidth);
         nextPageButton._active = nextLineButton._active;
      }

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

      private void OnLineNext()
      {
         int lastPosition = position;

         if (position + stepWidth <= itemCount - slotCount + 1 + (itemCount % stepWidth))
            position += stepWidth;

         ExecuteOnChange(lastPosition);
      }

      private void OnPagePrev()
      {
         int lastPosition = position;
         position -= slotCount;

         if (position < 0)
            position = 0;

         ExecuteOnChange(lastPosition);
      }

      private void OnPageNext()
      {
         int lastPosition = position;

         if (position + slotCount <= itemCount - slotCount + 1 + (itemCount % stepWidth))
            position += slotCount;
         else
            position = itemCount - slotCount + (itemCount % stepWidth);

         ExecuteOnChange(lastPosition);
      }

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

      public bool AdditionalButtonAvailable
      {
         get; 
         set;
      }

      #endregion
   }
}
