/*
 * Shows an error message panel: a WPF Canvas that builds an icon and three text elements from
 * CMessageData and fills the texts from an exception. Run must come before Load, because Load
 * writes into the text elements that Run created. Clear tears the elements down and nulls them so
 * Run can build them again. Failures inside Run and Clear are logged instead of thrown.
 */
using System;
using System.Text.RegularExpressions;

namespace prileto_quad_miele
{
    class CMessage : System.Windows.Controls.Canvas
    {
        #region Constants
        /// <summary>
        /// Matches a comma, period, exclamation mark or question mark followed by one space. The
        /// replacement keeps the mark and swaps the space for a line break.
        /// </summary>
        const string pattern = "([,.!?])[ ]";
        const string replacement = "$1\n";
        const byte lineLength = 80;
        #endregion

        #region Properties
        CMessageData data;
        dalnetix.CIconVector icon;
        dalnetix.CText caption;
        dalnetix.CText line1;
        dalnetix.CText line2;
        #endregion

        #region Constructors
        public CMessage(CMessageData data)
        {
            this.data = data;
        }
        #endregion

        #region Methods
        public void Run()
        {
            try
            {
                // Each element is created only when its data was present in the XML. An exception
                // partway through is logged and leaves the later elements unbuilt.
                if (this.data.IconData != null)
                {
                    this.icon = new dalnetix.CIconVector(this.data.IconData);
                    this.icon.run(this);
                }
                if (this.data.CaptionData != null)
                {
                    this.caption = new dalnetix.CText(this.data.CaptionData);
                    this.caption.run(this);
                }
                if (this.data.Line1Data != null)
                {
                    this.line1 = new dalnetix.CText(this.data.Line1Data);
                    this.line1.run(this);
                }
                if (this.data.Line2Data != null)
                {
                    this.line2 = new dalnetix.CText(this.data.Line2Data);
                    this.line2.run(this);
                }
            }
            catch (Exception e)
            {
                dalnetix.CLog.logError(this.GetType().FullName, e);
            }
        }
        /// <summary>
        /// Each element is cleared and then nulled, so a repeated Clear does nothing and a later
        /// Run starts fresh.
        /// </summary>
        public void Clear()
        {
            try
            {
                if (this.icon != null)
                {
                    this.icon.clear();
                    this.icon = null;
                }
                if (this.caption != null)
                {
                    this.caption.clear();
                    this.caption = null;
                }
                if (this.line1 != null)
                {
                    this.line1.clear();
                    this.line1 = null;
                }
                if (this.line2 != null)
                {
                    this.line2.clear();
                    this.line2 = null;
                }
            }
            catch (Exception e)
            {
                dalnetix.CLog.logError(this.GetType().FullName, e);
            }
        }
        #endregion

        #region Utilities

        /// <summary>
        /// Expects Run to have built caption, line1 and line2; if missing data left one of them
        /// null, the matching assignment throws. A null caption leaves everything unchanged, and
        /// exception must not be null.
        /// </summary>
        internal void Load(string caption, Exception exception)
        {
            if (caption != null)
            {
                this.caption._text = caption;
                this.line1._text = exception.Message;
                if (exception.InnerException != null)
                {
                    // Only the first inner exception is shown, broken at punctuation: "Timeout.
                    // Try again, later" becomes "Timeout.\nTry again,\nlater".
                    string text = exception.InnerException.Message;
                    text = Regex.Replace(text, pattern, replacement);
                    this.line2._text = text;
                }
                else
                {
                    // Cleared so that text from an earlier Load does not remain.
                    this.line2._text = string.Empty;
                }
            }
        }
        #endregion
    }
}
