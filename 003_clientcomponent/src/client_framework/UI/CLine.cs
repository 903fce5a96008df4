using System;
using System.Windows;
using System.Windows.Controls;
using Selsatia.QuadClient.Framework.Tool;
using dalnetix;

namespace Selsatia.QuadClient.Framework.UI
{
   public sealed class CLine : Canvas
   {
      #region Instance field(s)

      private CLineData data;
      private CText key;
      private CText value;
      private CIconVector separator;

      #endregion


      #region Initialization

      public CLine(CLineData data) : this(data, data.Top)
      {
      }

      public CLine(CLineData data, int top)
      {
         this.data = data;

         Width = data.Width;
         Height = data.Height;

         SetValue(Canvas.LeftProperty, (double)data.Left);
         SetValue(Canvas.TopProperty, (double)top);
      }

      #endregion


      #region Public instance method(s)

      public void Run()
      {
         try
         {
            if (data.KeyData != null)
            {
               key = new CText(data.KeyData);
               key.run(this);
            }

            if (data.ValueData != null)
            {
               value = new CText(data.ValueData);
               value.run(this);
            }

            if (data.SeparatorData != null && !Last)
            {
               separator = new CIconVector(data.SeparatorData);
               separator.run(this);
            }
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
            if (key != null)
            {
               key.clear();
               key = null;
            }

            if (value != null)
            {
               value.clear();
               value = null;
            }

            if (separator != null)
            {
               separator.clear();
               separator = null;
            }
         }
         catch (Exception e)
         {
            CLog.logError(GetType().FullName, e);
         }
      }

      public void ClearContent()
      {
         Tool.CCanvasUtils.ClearContent(key, value);

         if (separator != null)
            separator.Visualize(Visibility.Hidden);
      }

      public void Load(string key, string value)
      {
         if (key != null
             && value != null)
         {
            this.key._text = key;
            this.value._text = value;

            this.key.Visualize(Visibility.Visible);
            this.value.Visualize(Visibility.Visible);

            if (separator != null && !Last)
               separator.Visualize(Visibility.Visible);
         }
      }

      #endregion


      #region Instance propert(y/ies)

      public bool Last
      {
         get;
         set;
      }

      #endregion
   }
}
