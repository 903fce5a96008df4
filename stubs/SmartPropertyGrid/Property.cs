// Stand-in for VisualHint's Smart PropertyGrid.Net, a commercial WinForms control that no registry serves.
// Only the members QuadClientEditor's CMyPropertyGrid calls, written from those calls.
using System;
using System.ComponentModel;

namespace VisualHint.SmartPropertyGrid
{
    public enum NavigationKeyModes { ArrowKeys }

    // How a value is edited: "list", "checkbox", "editbutton"; no feel means a text box.
    public class PropertyFeel
    {
        internal readonly string name;
        internal PropertyFeel(string name) { this.name = name; }
    }

    // How a value is drawn.
    public class PropertyLook { }
    public class PropertyCheckboxLook : PropertyLook { }

    // The value of one property of a target object, read and written through its PropertyDescriptor.
    public class PropertyValue
    {
        internal readonly object target;
        internal readonly PropertyDescriptor descriptor;

        internal PropertyValue(object target, string name)
        {
            this.target = target;
            descriptor = TypeDescriptor.GetProperties(target)[name];
        }

        public object GetValue() { return descriptor.GetValue(target); }

        internal void SetValue(object value) { descriptor.SetValue(target, value); }
    }

    // One row of the grid: a category (Value null) or a property.
    public class Property
    {
        private readonly PropertyGrid grid;
        private PropertyFeel feel;
        internal readonly string name, comment;

        internal Property(PropertyGrid grid, int id, string name, PropertyValue value, string comment)
        {
            this.grid = grid;
            Id = id;
            this.name = name;
            Value = value;
            this.comment = comment;
        }

        public int Id { get; private set; }
        public PropertyValue Value { get; private set; }
        public PropertyLook Look { get; set; }

        public PropertyFeel Feel
        {
            get { return feel; }
            set { feel = value; grid.BuildEditor(this); }
        }
    }

    // Points at one row of the grid.
    public class PropertyEnumerator
    {
        private readonly PropertyGrid grid;
        private int index;

        internal PropertyEnumerator(PropertyGrid grid, int index)
        {
            this.grid = grid;
            this.index = index;
        }

        public Property Property { get { return grid.RowAt(index); } }

        public bool MoveNext()
        {
            if (grid.RowAt(index + 1) == null)
                return false;
            index++;
            return true;
        }
    }

    public class DisplayedValuesNeededEventArgs : EventArgs
    {
        public DisplayedValuesNeededEventArgs(PropertyEnumerator propEnum) { PropertyEnum = propEnum; }
        public PropertyEnumerator PropertyEnum { get; private set; }
        public object[] DisplayedValues { get; set; }
    }

    public class PropertyChangedEventArgs : EventArgs
    {
        public PropertyChangedEventArgs(PropertyEnumerator propEnum) { PropertyEnum = propEnum; }
        public PropertyEnumerator PropertyEnum { get; private set; }
    }

    public class PropertyButtonClickedEventArgs : EventArgs
    {
        public PropertyButtonClickedEventArgs(PropertyEnumerator propEnum) { PropertyEnum = propEnum; }
        public PropertyEnumerator PropertyEnum { get; private set; }
    }
}
