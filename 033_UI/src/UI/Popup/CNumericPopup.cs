using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace dalnetix.UI.Popup
{
    // The number typed on a numeric keypad, within limits and a number of decimals (CNumericPopup).
    public class CNumericInput
    {
        private readonly double min;
        private readonly double max;
        private readonly int decimals;
        private string digits = string.Empty; // without sign, '.' as decimal point
        private bool negative;

        public CNumericInput(double min, double max, int decimals)
        {
            this.min = Math.Min(min, max);
            this.max = Math.Max(min, max);
            this.decimals = Math.Max(0, decimals);
        }

        // the input as typed, '.' as decimal point
        public string Text
        {
            get { return (negative ? "-" : string.Empty) + digits; }
        }

        public void Set(double value)
        {
            value = Math.Round(value, decimals);
            negative = value < 0;
            digits = Math.Abs(value).ToString("F" + decimals, CultureInfo.InvariantCulture);
        }

        // Takes a digit, '.' or ',' (decimal point), or '-' (sign, only where min is below 0);
        // false where it would make no number the limits and decimals allow.
        public bool Type(char c)
        {
            if (c == '-')
            {
                if (min >= 0) return false;
                negative = !negative;
                return true;
            }
            if (c == '.' || c == ',')
            {
                if (decimals == 0 || digits.Contains(".")) return false;
                digits = (digits.Length == 0 ? "0" : digits) + ".";
                return true;
            }
            if (c < '0' || c > '9') return false;

            int point = digits.IndexOf('.');
            if (point >= 0 && digits.Length - point > decimals) return false;
            string next = digits == "0" ? c.ToString() : digits + c;
            double magnitude = double.Parse(next, CultureInfo.InvariantCulture);
            if (magnitude > Math.Max(Math.Abs(min), Math.Abs(max))) return false;
            digits = next;
            return true;
        }

        public void Back()
        {
            if (digits.Length > 0) digits = digits.Substring(0, digits.Length - 1);
            else negative = false;
        }

        public void Clear()
        {
            digits = string.Empty;
            negative = false;
        }

        // The number, if the input is one and lies within the limits.
        public bool TryGetValue(out double value)
        {
            value = 0;
            if (digits.Length == 0 || digits == ".") return false;
            value = double.Parse(digits, CultureInfo.InvariantCulture) * (negative ? -1 : 1);
            return value >= min && value <= max;
        }
    }

    // A popup to enter a number on a keypad. Its click areas carry the key of the character they type: '0'..'9'
    // (48..57), '.' (46), '-' (45), back (8), clear (127); OK takes the number only within the limits (the limits text
    // shows them). Size, title and OK/cancel come from the popup design (<popup>) as for every CPopup.
    public class CNumericPopup : CPopup
    {
        public const int KEY_BACK = 8;
        public const int KEY_CLEAR = 127;

        protected static new Data data;

        private readonly List<CPopupClickArea> keys = new List<CPopupClickArea>();
        private CNumericInput input = new CNumericInput(0, 0, 0);
        private CText valueText;
        private CText limitsText;

        public static new void LoadDesignData(XmlReader xml)
        {
            if (data == null)
                data = new Data(xml);

            if (CPopup.data == null)
                CPopup.data = data;
        }

        public double Value { get; private set; }

        public override void Run(System.Windows.Controls.Panel display)
        {
            base.Run(display);
            if (data == null) return;
            valueText = CText.create(data.ValueData, this);
            limitsText = CText.create(data.LimitsData, this);
            foreach (CPopupClickAreaData key in data.KeyData)
                keys.Add(CPopupClickArea.create(this, key, this, key.myKey));
        }

        public void Show(string title, double value, double min, double max, int decimals, Action<PopupResult> onFinish)
        {
            input = new CNumericInput(min, max, decimals);
            input.Set(value);
            Value = value;
            if (limitsText != null)
                limitsText._text = min.ToString("F" + decimals, CultureInfo.CurrentCulture) + " .. " + max.ToString("F" + decimals, CultureInfo.CurrentCulture);
            ShowInput();
            Show(title, onFinish);
        }

        public override void onKeyUp(int key, bool isPrimary)
        {
            if (!isPrimary && !HasDesignButton) return;
            switch (key)
            {
                case PopupButton.OK:
                    double value;
                    if (!input.TryGetValue(out value)) return;
                    Value = value;
                    OnOk();
                    return;
                case PopupButton.CANCEL: OnCancel(); return;
                case KEY_BACK: input.Back(); break;
                case KEY_CLEAR: input.Clear(); break;
                default: input.Type((char)key); break;
            }
            ShowInput();
        }

        private void ShowInput()
        {
            if (valueText != null)
                valueText._text = input.Text.Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
        }

        // Design XML: <popup_numeric ... (as <popup>)> <txt_value .../> <txt_limits .../> <click_key key="48" .../> ... </popup_numeric>
        protected new class Data : CPopup.Data
        {
            public Data(XmlReader xml)
                : base(xml)
            { }

            public CTextData ValueData { get; private set; }
            public CTextData LimitsData { get; private set; }
            public readonly List<CPopupClickAreaData> KeyData = new List<CPopupClickAreaData>();

            protected override void LoadDataAdditions(XmlReader xml)
            {
                if (!xml.Read() || xml.NodeType != XmlNodeType.Element) return;
                switch (xml.Name)
                {
                    case "txt_value": ValueData = new CTextData(xml); break;
                    case "txt_limits": LimitsData = new CTextData(xml); break;
                    case "click_key": KeyData.Add(new CPopupClickAreaData(xml)); break;
                }
            }
        }
    }
}
