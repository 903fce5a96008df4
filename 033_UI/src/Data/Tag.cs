/*
 * Keeps the local value, text, unit and display format of a numbered tag, and registers or
 * releases change callbacks for its ID through _item; SetValue and SetText also pass new data to
 * _item. Tags is a fixed array of such tags addressed from 1.
 */
using System.Collections.Generic;
using System.Linq;
using dalnetix.Core.Extension;
using static dalnetix.CQuadEnvironment;

namespace dalnetix.Data
{
    public sealed class Tag
    {
        private List<DelegateOnTagChanged> actions;
        private DelegateOnTagChanged action;

        private const string defaultFormat = "{0:N1} {1}";

        private int id;
        private double value;
        private string text;
        private string unit;
        private string format = defaultFormat;

        public Tag() { }
        public Tag(int id) { this.id = id; }

        public int ID
        {
            get => id;
            set => id = value;
        }

        public double Value
        {
            get => value;
            set => this.value = value;
        }

        public string Text
        {
            get => text;
            set => text = value;
        }

        public string Unit
        {
            get => unit;
            set => unit = value;
        }

        public string Format
        {
            get => format;
            set => format = value;
        }

        /// <summary>
        /// With no unit the plain value is returned; otherwise 21.46 with unit "°C" and the default
        /// format gives "21.5 °C", with the current culture's separator.
        /// </summary>
        public string FormattedValue
        {
            get => string.IsNullOrEmpty(unit) ? value.ToString() : string.Format(format, value, unit);
        }

        /// <summary>
        /// IDs of 0 or below are ignored. The first callback is kept in action; a second starts the
        /// list holding both, and a callback already listed is neither added nor registered again.
        /// </summary>
        public void Register(DelegateOnTagChanged action)
        {
            if (ID <= 0) return;

            bool add = true;

            if (this.action == null) this.action = action; else
            {
                if (actions == null) 
                { 
                    actions = new List<DelegateOnTagChanged>(); 
                    actions.Add(this.action);
                }

                if (add = !actions.Contains(action)) actions.Add(action);
            }

            if (add) _item.registerTag(ID, action);
        }
        /// <summary>
        /// Without a list the single callback is cleared whatever is passed; with one, field and
        /// list are dropped once it empties. The release call is always made.
        /// </summary>
        public void Release(DelegateOnTagChanged action)
        {
            if (actions == null) this.action = null;
            else
            {
                actions.Remove(action);
                if (actions.IsEmpty()) { actions = null; this.action = null; }
            }

            _item.releaseTag(ID, action);
        }

        /// <summary>
        /// Releases every stored callback for the ID, then resets both the field and the list.
        /// </summary>
        public void Release()
        {
            if (actions == null) { if (action != null) _item.releaseTag(ID, action); action = null; return; }

            foreach(DelegateOnTagChanged a in actions)
            {
                _item.releaseTag(ID, a);
            }

            actions.Clear();
            actions = null;

            action = null;
        }

        /// <summary>
        /// The Value setter only stores locally; this also hands the number to _item.writeTagNum.
        /// </summary>
        public void SetValue(double value)
        {
            this.value = value;
            _item.writeTagNum(ID, value);
        }

        public void SetText(string text)
        {
            this.text = text;
            _item.writeTagText(ID, text);
        }

        public override string ToString()
        {
            return $"{GetType().Name} [{id}]: Value: [{value}], Unit: [{unit}], Format: [{format}], FormattedValue: [{FormattedValue}], Text: [{text}]";
        }
    }

    public sealed class Tags
    {
        private Tag[] tags;
        /// <summary>
        /// A zero or negative count gives an empty array.
        /// </summary>
        public Tags(int number) 
        {
            tags = new Tag[number > 0 ? number : 0];

            for(int i=0;i<number;i++)
            {
                tags[i] = new Tag();
            }
        }

        /// <summary>
        /// Indices run from 1 to Length and map to slot i - 1; out-of-range reads return null and
        /// writes are ignored.
        /// </summary>
        public Tag this[int i] 
        {
            get => IsValidIndex(i) ? tags[i - 1] : null;
            set { if (IsValidIndex(i)) { tags[i - 1] = value; } }

        }

        public bool IsEmpty { get { return tags.Length == 0; } }

        public bool IsValidIndex(int index) => !IsEmpty && index > 0 && index <= tags.Length;

        public int Length { get => tags.Length; }
    }
}
