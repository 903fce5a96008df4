/*
 * Holds a name and a numeric value as a pair of read-write properties.
 */
namespace dalnetix.UI.Module
{
	class ChartItem
	{
		private double myValue;
		private string myName;

		public double Value
		{
			get { return myValue; }
			set	{ myValue = value; }
		}

		public string Name
		{
			get	{ return myName; }
			set { myName = value; }
		}
	}
}
