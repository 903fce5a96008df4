/*
 * Presents an edit form for one Channel: a caption field, a URL field and a read-only refresh
 * field that is stepped through a fixed list of eight intervals by left and right click areas. run
 * builds the widgets and must come before show, which fills them from the channel. clear tears the
 * widgets down and drops the channel and both callbacks, so OnEditOkay and OnEditAbort have to be
 * assigned again after each clear. Click areas report their ids through onKeyUp, which sends them
 * to finish, abort, the delete handler or the interval steppers. finish writes the form back into
 * the channel given to show and passes it to the okay callback, together with a flag telling
 * whether delete was pressed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using dalnetix;

namespace obraNia
{
    public sealed class CPopupChannelEdit : CAlphaPopupBase
    {
        private CAlphaPopupHeader header;
        private CAlphaPopupField fieldCaption;
        private CAlphaPopupField fieldUrl;
        private CAlphaPopupField fieldInterval;
        private CPopupClickArea fieldInterval_left;
        private CPopupClickArea fieldInterval_right;
        private CPopupClickArea clickOk;
        private CPopupClickArea clickEsc;
        private CPopupClickArea clickDelete;

        /// <summary>
        /// Creates one shared instance on first access; the public constructor still allows
        /// separate instances.
        /// </summary>
        public static CPopupChannelEdit Item
        {
            get
            {
                if (item == null)
                    item = new CPopupChannelEdit();
                return item;
            }
        }

        /// <summary>
        /// The bool passed to the okay callback is the cancelation flag: it is true once the delete
        /// area was clicked since the last show, meaning the channel comes back emptied.
        /// </summary>
        internal Action<Channel, bool> OnEditOkay { set { this.onOkay = value; } }
        internal Action OnEditAbort { set { this.onAbort = value; } }

        private Action<Channel, bool> onOkay;
        private Action onAbort;
        private string headerTitle, headerHint, urlCaption, captionCaption, refreshCaption, removeCaption;
        private Channel channel;
        private bool cancelation;

        private static CPopupChannelEdit item;
        /// <summary>
        /// Shared by all instances and ordered by ascending minutes; intervalPos indexes into it,
        /// so its count bounds both steppers.
        /// </summary>
        private static List<Interval> intervals;
        /// <summary>
        /// Builds a match on Time for List.Find; when nothing matches, Find returns null.
        /// </summary>
        private static Predicate<Interval> ByTime(int value)
        {
            return delegate(Interval interval)
            {
                return interval.Time == value;
            };
        }

        /// <summary>
        /// Names are translated once, when the type is first used, so they keep the language that
        /// was active at that moment.
        /// </summary>
        static CPopupChannelEdit()
        {
            CPopupChannelEdit.intervals = new List<Interval>(8);
            CPopupChannelEdit.intervals.Add(new Interval(CTranslate.translate("#timeout_off"), 0));
            CPopupChannelEdit.intervals.Add(new Interval(CTranslate.translate("#timeout_1min"), 1));
            CPopupChannelEdit.intervals.Add(new Interval(CTranslate.translate("#timeout_5min"), 5));
            CPopupChannelEdit.intervals.Add(new Interval(CTranslate.translate("#timeout_10min"), 10));
            CPopupChannelEdit.intervals.Add(new Interval(CTranslate.translate("#timeout_15min"), 15));
            CPopupChannelEdit.intervals.Add(new Interval(CTranslate.translate("#timeout_30min"), 30));
            CPopupChannelEdit.intervals.Add(new Interval(CTranslate.translate("#timeout_45min"), 45));
            CPopupChannelEdit.intervals.Add(new Interval(CTranslate.translate("#timeout_1h"), 60));
        }

        public CPopupChannelEdit()
        {
            this.headerTitle = CTranslate.translate("#1-13_feededit_title");
            this.headerHint = CTranslate.translate("#1-13_feededit_hint");
            this.captionCaption = CTranslate.translate("#1-13_channel_caption");
            this.urlCaption = CTranslate.translate("#1-13_channel_url");
            this.refreshCaption = CTranslate.translate("#1-13_channel_refresh");
            this.removeCaption = CTranslate.translate("#1-13_channel_remove");
        }

        public void run(Canvas display)
        {
            try
            {
                base.run(display);

                this.header = new CAlphaPopupHeader(_defaultHeaderData);
                this.header.run(this);
                this.header._hint = this.headerHint;
                this.header._title = this.headerTitle;

                this.fieldCaption = this.myInputList.createInputField(CAlphaPopupBase.InputFieldData[0]);
                this.fieldCaption._caption = this.captionCaption;
                this.fieldCaption._isPassword = false;

                this.fieldUrl = this.myInputList.createInputField(CAlphaPopupBase.InputFieldData[1]);
                this.fieldUrl._caption = this.urlCaption;

                this.fieldInterval = this.myInputList.createInputField(CAlphaPopupBase.ListFieldData[2]);
                this.fieldInterval._caption = this.refreshCaption;
                // The interval field is disabled and unfocused, so its text changes only through
                // the two arrow areas.
                this.fieldInterval._focus = false;
                this.fieldInterval._isDisabled = true;
                this.fieldInterval._textAlign = 1;

                // The last argument is the id that comes back as the key code in onKeyUp: 5 and 6
                // step the interval, 7 deletes, 1 is okay and 2 is escape.
                this.fieldInterval_left = CPopupClickArea.create(this, CAlphaPopupBase.ClickFieldData[2, 0], this, 5);
                this.fieldInterval_right = CPopupClickArea.create(this, CAlphaPopupBase.ClickFieldData[2, 1], this, 6);

                this.clickDelete = CPopupClickArea.create(this, CAlphaPopupBase.ClickButtonData[3, 0], this, 7);
                this.clickDelete._text = this.removeCaption;

                this.clickOk = CPopupClickArea.create(this, _defaultClickOkData, this, 1);
                this.clickEsc = CPopupClickArea.create(this, _defaultClickEscData, this, 2);
            }
            catch (Exception ex)
            {
                CLog.logError(this.GetType().FullName, ex);
            }
        }

        public void clear()
        {
            try
            {
                // The base is cleared first; each child is then cleared and nulled only if it
                // exists, so a second call skips children already released.
                base.clear();

                if (this.header != null)
                {
                    this.header.clear();
                    this.header = null;
                }

                if (this.fieldCaption != null)
                {
                    this.fieldCaption.clear();
                    this.fieldCaption = null;
                }

                if (this.fieldUrl != null)
                {
                    this.fieldUrl.clear();
                    this.fieldUrl = null;
                }

                if (this.fieldInterval != null)
                {
                    this.fieldInterval.clear();
                    this.fieldInterval = null;
                }

                if (this.fieldInterval_left != null)
                {
                    this.fieldInterval_left.clear();
                    this.fieldInterval_left = null;
                }

                if (this.fieldInterval_right != null)
                {
                    this.fieldInterval_right.clear();
                    this.fieldInterval_right = null;
                }

                if (this.clickOk != null)
                {
                    this.clickOk.clear();
                    this.clickOk = null;
                }

                if (this.clickEsc != null)
                {
                    this.clickEsc.clear();
                    this.clickEsc = null;
                }

                if (this.clickDelete != null)
                {
                    this.clickDelete.clear();
                    this.clickDelete = null;
                }

                this.channel = null;

                // Callbacks are dropped here, so the owner has to assign them again before the
                // next show.
                this.onAbort = null;
                this.onOkay = null;
            }
            catch (Exception ex)
            {
                CLog.logError(this.GetType().FullName, ex);
            }
        }

        public void show(Channel channel)
        {
            // Requires run to have created the fields, because the values below are written
            // straight into them.
            base.show();

            this.channel = channel;
            // Resets the delete flag so a previous delete does not carry into this edit.
            this.cancelation = false;
            this.intervalPos = 0;

            // pre-set data
            this.fieldCaption._value = channel.Title;
            this.fieldUrl._value = channel.Url;

            // Example: channel.Interval 30 finds the 30-minute entry at index 5; a value not in
            // the list, such as 7, makes Find return null, IndexOf(null) return -1, and the
            // position fall back to 0, the off entry.
            Interval interval = intervals.Find(ByTime(channel.Interval));
            intervalPos = intervals.IndexOf(interval);
            if (intervalPos < 0)
                intervalPos = 0;

            AdjustInterval();
        }

        public override void onKeyUp(int key, bool isPrimary)
        {
            try
            {
                // Only primary key-ups are handled; the codes are the ids given to the click areas
                // in run, and any other code is ignored.
                if (isPrimary)
                    switch (key)
                    {
                        case 1:
                            this.finish();
                            break;
                        case 2:
                            this.abort();
                            break;
                        case 7:
                            this.OnCancelation();
                            break;
                        case 5:
                            this.onPreviousInterval();
                            break;
                        case 6:
                            this.onNextInterval();
                            break;
                    }
            }
            catch (Exception ex)
            {
                CLog.logError(this.GetType().FullName, ex);
            }
        }

        /// <summary>
        /// Edits are written into the same Channel object that was passed to show before the
        /// callback runs, so passing a Channel.Copy keeps the original unchanged until the callback
        /// decides.
        /// </summary>
        private void finish()
        {
            this.channel.Title = this.fieldCaption._value;
            this.channel.Url = this.fieldUrl._value;
            // Stores the entry's Time, which Channel reads as minutes between fetches.
            this.channel.Interval = intervals[intervalPos].Time;

            if (this.onOkay != null)
                this.onOkay(channel, this.cancelation);
        }

        private void abort()
        {
            if (this.onAbort != null)
                this.onAbort();
        }

        private void onPreviousInterval()
        {
            // Clamped rather than wrapped: at index 0, a further step left keeps 0.
            intervalPos--;
            if (intervalPos < 0)
                intervalPos = 0;

            AdjustInterval();
        }

        private void onNextInterval()
        {
            // Clamped at the last index, 7 for the eight entries, so stepping right past one hour
            // stays at one hour.
            intervalPos++;
            if (intervalPos >= intervals.Count)
                intervalPos = intervals.Count - 1;

            AdjustInterval();
        }

        private int intervalPos;
        /// <summary>
        /// Only empties the form and raises the flag; nothing is removed here, and the okay
        /// callback receives cancelation true when finish runs afterwards.
        /// </summary>
        private void OnCancelation()
        {
            // clear all data
            this.fieldCaption._value = string.Empty;
            this.fieldUrl._value = string.Empty;
            this.intervalPos = 0;
            this.fieldInterval._value = intervals[intervalPos].ToString();
            this.cancelation = true;

            AdjustInterval();
        }

        private void AdjustInterval()
        {
            // Shows the entry's translated name through Interval.ToString.
            fieldInterval._value = intervals[intervalPos].ToString();
            // disable left click if we are at the most left interval
            fieldInterval_left._secState = intervalPos <= 0;
            // disable right click if we are at the most right interval
            fieldInterval_right._secState = intervalPos >= intervals.Count - 1;
        }

        /// <summary>
        /// Pairs a display name with a minute count; ToString returns the name so the field can
        /// show it directly.
        /// </summary>
        public sealed class Interval
        {
            public int Time;
            public string Name;

            public Interval(string name, int time)
            {
                this.Time = time;
                this.Name = name;
            }

            public override string ToString()
            {
                return this.Name;
            }
        }
    }
}
