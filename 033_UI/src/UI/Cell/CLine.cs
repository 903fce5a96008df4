/*
 * Draws one key-value row of a cell, optionally followed by a separator icon, as a canvas
 * positioned by its Data. A line is built and added to a parent, then Run creates its key, value
 * and separator children. Load fills key and value and shows them, ClearContent empties them and
 * hides the separator, and Clear removes the children. CreateLines and ClearLines build and tear
 * down a row or column of lines sharing one Data, marking the final one Last so it gets no
 * separator.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using dalnetix.UI.Extension;
using dalnetix;

namespace dalnetix.UI.Cell
{
   public sealed partial class CLine : Canvas
   {
      #region Instance field(s)

      private Data data;
      private CText key;
      private CText value;
      private CIconVector separator;

      #endregion


      #region Initialization

      public CLine(Data data) : this(data, data.Top)
      {
      }

      /// <summary>
      /// The top may differ from data.Top so that lines sharing one Data can be stacked. Left
      /// starts at data.Left.
      /// </summary>
      public CLine(Data data, int top)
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

            // Last must be set before Run, because the separator is created only for lines that
            // are not last.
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

      /// <summary>
      /// Needs key and value from Run, as both are used without a null check. Both texts become
      /// empty and invisible through the CText extension.
      /// </summary>
      public void ClearContent()
      {
         key.ClearContent();
         value.ClearContent();

         if (separator != null)
            separator.Visualize(Visibility.Hidden);
      }

      /// <summary>
      /// The call is ignored if either argument or either text element is null, which leaves the
      /// previous contents shown. An empty string passes and is shown.
      /// </summary>
      public void Load(string key, string value)
      {
         if (key != null
             && value != null
             && this.key != null
             && this.value != null)
         {
            this.key._text = key;
            this.value._text = value;

            this.key.Visualize(Visibility.Visible);
            this.value.Visualize(Visibility.Visible);

            if (separator != null && !Last)
               separator.Visualize(Visibility.Visible);
         }
      }

      // Lines of one Data below each other (Vertical) or side by side (Horizontal), added to area and run.
      public static CLine[] CreateLines(Canvas area, Data data, int count, Orientation orientation)
      {
         CLine[] lines = new CLine[count];
         for (int i = 0; i < count; i++)
         {
            // Example with Top 10, Height 20, Left 5, Width 100: vertically, the third line (i =
            // 2) sits at top 50. Horizontally, it stays at top 10 and moves to left 205.
            lines[i] = new CLine(data, data.Top + (orientation == Orientation.Vertical ? i * data.Height : 0));
            if (orientation == Orientation.Horizontal)
               lines[i].SetValue(Canvas.LeftProperty, (double)(data.Left + i * data.Width));
            lines[i].Last = i == count - 1;
            area.Children.Add(lines[i]);
            lines[i].Run();
         }
         return lines;
      }

      /// <summary>
      /// A null array is ignored. Each line loses its children before it is removed from the area.
      /// </summary>
      public static void ClearLines(Canvas area, CLine[] lines)
      {
         if (lines == null)
            return;
         foreach (CLine line in lines)
         {
            line.Clear();
            area.Children.Remove(line);
         }
      }

      #endregion


      #region Instance propert(y/ies)

      public CText Label
      {
         get { return key; }
      }

      public CText Value
      {
         get { return value; }
      }

      /// <summary>
      /// Set by CreateLines for the final line. Run and Load read it to leave out the separator.
      /// </summary>
      public bool Last
      {
         get;
         set;
      }

      #endregion
   }
}
