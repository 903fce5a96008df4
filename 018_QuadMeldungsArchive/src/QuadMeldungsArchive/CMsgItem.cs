/*
 * Holds one archived message text with a timestamp parsed from fixed-width digits. The year is at
 * offsets 0 to 3, followed by two-digit month, day, hour, minute and second fields. On any failure
 * the date stays DateTime.MinValue.
 */
using System;
using dalnetix;

namespace prileto_quad_meldungsarchive
{
    class CMsgItem
    {
        public string myTitle;
        public DateTime myPubDate = new DateTime(DateTime.MinValue.Ticks);

        public CMsgItem(string _title, string _date)
        {
            myTitle = _title;
            try
            {
                myPubDate = new DateTime(int.Parse(_date.Substring(0, 4)), int.Parse(_date.Substring(4, 2)), int.Parse(_date.Substring(6, 2)), int.Parse(_date.Substring(8, 2)), int.Parse(_date.Substring(10, 2)), int.Parse(_date.Substring(12, 2)));
            }
            catch
            { };
        }
    }
}
