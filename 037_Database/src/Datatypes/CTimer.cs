/*
 * Declares an empty class that has only a parameterless constructor.
 */
namespace Quadconverter.Datatypes
{
	class CTimer
	{
		public CTimer()
		{
		}
	}
}
