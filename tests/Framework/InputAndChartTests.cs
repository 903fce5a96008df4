using System;
using System.IO;
using System.Xml;
using dalnetix;
using dalnetix.UI.Module.Chart;
using dalnetix.UI.Popup;
using Xunit;

namespace QuadClient.Tests.Framework
{
    // The non-WPF rules under the on-screen keyboard, the numeric popup and the bar chart.
    public class InputAndChartTests
    {
        private static XmlReader Read(string xml)
        {
            XmlReader reader = XmlReader.Create(new StringReader(xml));
            // The design constructor expects the reader positioned on <keyboard>, not on the XML
            // declaration.
            reader.MoveToContent();
            return reader;
        }

        [Fact]
        public void KeyboardDesignGivesEachKeyItsCharacterPerLanguageAndShift()
        {
            CTastaturData data = new CTastaturData(Read(
                "<keyboard left='0' top='400' key_width='60' key_height='50' gap='6' indent='20'>" +
                "<txt size='20'/>" +
                "<layout lang='de'><row keys='qwertz' shift='QWERTZ'/><row keys='asdföä,' shift='ASDFÖÄ'/></layout>" +
                "<layout lang='en'><row keys='qwerty'/></layout>" +
                "<key cmd='back' left='700' top='6' width='90' height='50' text='#back'/>" +
                "</keyboard>"));

            // The language lookup ignores case: "DE" finds the "de" layout.
            CKeyboardLayout de = data.layoutFor("DE");
            Assert.Equal("de", de.Lang);
            // charAt takes row, column and shift.
            Assert.Equal("z", de.charAt(0, 5, false));
            Assert.Equal("Z", de.charAt(0, 5, true));
            Assert.Equal("Ö", de.charAt(1, 4, true));
            Assert.Equal(",", de.charAt(1, 6, true));   // shift row shorter: the key's own character (no upper case)
            // A column past the end of the row gives null.
            Assert.Null(de.charAt(1, 7, false));
            Assert.Equal("y", data.layoutFor("en").charAt(0, 5, false));
            Assert.Same(de, data.layoutFor("fr"));       // unknown language: the first layout

            // Row 1 is shifted by the indent. Left = gap 6 + indent 20 + 2 × (key_width 60 + gap
            // 6) = 158. The keyboard's own left and top are not included.
            Assert.Equal(6 + 20 + 2 * 66, data.keyLeft(1, 2));
            // Top = gap 6 + 1 × (key_height 50 + gap 6) = 62.
            Assert.Equal(6 + 56, data.keyTop(1));
            Assert.Equal("back", data.CommandKeys[0].Command);
            Assert.Equal(20, data.KeyTextData.Size);
        }

        [Fact]
        public void NumericInputKeepsLimitsAndDecimals()
        {
            // The limits are -10 to 100, with 1 decimal.
            CNumericInput input = new CNumericInput(-10, 100, 1);
            input.Set(22.46);
            // Set rounds to the allowed decimals: 22.46 becomes "22.5".
            Assert.Equal("22.5", input.Text);

            input.Clear();
            Assert.True(input.Type('1'));
            Assert.True(input.Type('2'));
            Assert.False(input.Type('3'));               // 123 is above every limit
            // A comma is accepted as the decimal point too.
            Assert.True(input.Type(','));
            Assert.False(input.Type('.'));               // one decimal point
            Assert.True(input.Type('5'));
            Assert.False(input.Type('7'));               // one decimal
            double value;
            Assert.True(input.TryGetValue(out value));
            Assert.Equal(12.5, value);

            // A minus typed after the digits is accepted and gives -12.5. Limits are checked only
            // by TryGetValue.
            Assert.True(input.Type('-'));
            Assert.False(input.TryGetValue(out value));  // -12.5 is below -10
            // Three backspaces remove "5", the point and "2"; the sign stays.
            input.Back();
            input.Back();
            input.Back();
            Assert.Equal("-1", input.Text);
            Assert.True(input.TryGetValue(out value));
            Assert.Equal(-1, value);

            // With minimum 0 there is no minus, with 0 decimals there is no point, and empty input
            // has no value.
            Assert.False(new CNumericInput(0, 10, 0).Type('-'));
            Assert.False(new CNumericInput(0, 10, 0).Type('.'));
            Assert.False(new CNumericInput(0, 10, 0).TryGetValue(out value));   // nothing typed
        }

        [Fact]
        public void ArchiveBlocksBecomeChartValues()
        {
            DateTime start = new DateTime(2024, 3, 1, 0, 0, 0);
            int[] count = { 2, 0, 4 };
            double[] sum = { 10, 0, 8 };
            double[] min = { 1, 0, 0.5 };
            double[] max = { 9, 0, 4 };

            // Blocks are 60 minutes long. Average per block = sum / count: 10/2 = 5 and 8/4 = 2.
            // The block with count 0 gives 0.
            DataSet average = DataSet.FromArchive(start, 60, count, sum, min, max, ARCHIVE_AGGREGATION.AVERAGE);
            Assert.Equal(new[] { 5.0, 0.0, 2.0 }, new[] { average.Values[0].Value, average.Values[1].Value, average.Values[2].Value });
            // Block i starts at start + i × 60 minutes.
            Assert.Equal(start.AddHours(2), average.Values[2].Time);
            Assert.Equal(5.0, average.Max);
            // The empty block counts as 0 in Min and Average: (5 + 0 + 2) / 3 = 7/3.
            Assert.Equal(0.0, average.Min);
            Assert.Equal(7.0 / 3, average.Average, 10);

            // MAX and MIN take the per-block max and min arrays instead of the average.
            Assert.Equal(9.0, DataSet.FromArchive(start, 60, count, sum, min, max, ARCHIVE_AGGREGATION.MAX).Max);
            Assert.Equal(0.5, DataSet.FromArchive(start, 60, count, sum, min, max, ARCHIVE_AGGREGATION.MIN).Values[2].Value);
        }

        [Fact]
        public void ChartPeriodEndsWithTheCurrentBlockAndTheAxisRoundsUp()
        {
            DateTime now = new DateTime(2024, 3, 10, 14, 25, 0);
            // At 14:25 the current 60-minute block ends at 15:00, so 24 blocks start at 15:00 the
            // day before.
            Assert.Equal(new DateTime(2024, 3, 9, 15, 0, 0), DataSet.PeriodStart(now, 60, 24));
            // A 1440-minute block ends at the next midnight, so 7 blocks start at midnight six
            // days before today.
            Assert.Equal(new DateTime(2024, 3, 4), DataSet.PeriodStart(now, 1440, 7));
            // 15-minute blocks: the current one ends at 14:30, so 2 blocks start at 14:00.
            Assert.Equal(new DateTime(2024, 3, 10, 14, 0, 0), DataSet.PeriodStart(now, 15, 2));

            // The maximum rounds up to 1, 2 or 5 times a power of ten: 1.3 → 2, 23 → 50, 512 →
            // 1000, 0.17 → 0.2. A 0 gives 1, so the axis never has zero height.
            Assert.Equal(1, DataSet.AxisMaximum(0));
            Assert.Equal(1, DataSet.AxisMaximum(1));
            Assert.Equal(2, DataSet.AxisMaximum(1.3));
            Assert.Equal(50, DataSet.AxisMaximum(23));
            Assert.Equal(1000, DataSet.AxisMaximum(512));
            Assert.Equal(0.2, DataSet.AxisMaximum(0.17), 10);
        }
    }
}
