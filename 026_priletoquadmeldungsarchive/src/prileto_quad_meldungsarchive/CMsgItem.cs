/*
 * One archive entry: its text plus a timestamp parsed from a fixed yyyyMMddHHmmss string.
 */
using System;
using System.Globalization;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("QuadClient.Tests")]

namespace prileto_quad_meldungsarchive
{
    internal class CMsgItem
    {
        private const string TimestampFormat = "yyyyMMddHHmmss";

        private DateTime timestamp;

        public CMsgItem(string text, string date)
        {
            Text = text;
            // If parsing fails, timestamp stays DateTime.MinValue; the null provider selects the
            // current culture.
            DateTime.TryParseExact(date, TimestampFormat, null, DateTimeStyles.None, out timestamp);
        }

        public string Text { get; private set; }
        public DateTime Timestamp { get { return this.timestamp; } }
    }
}
