#region + Using Directives +

using System;
using System.Windows;
using System.Windows.Controls;

#endregion

//====================================================
//	+ Purpose +
//	Syntactic sugar for the most used variable in
//	a System.Windows.Controls.Canvas Class:
//	It's properties Left and Top, with Widht and
//	Height has less usage comparing to the first
//	two.
//====================================================
namespace dalnetix.UI.Extension
{
	/// <summary>
	/// Null elements never throw here: getters return NaN and setters do nothing.
	/// </summary>
	public static class FrameworkElementExtensions
	{
		#region + Methods +

		/// <summary>
		/// The left side of an UI element component.
		/// Particularly used on a System.Windows.Controls.Canvas.
		/// </summary>
		/// <param name="element">The instance</param>
		/// <see cref="Canvas"/>
		public static double Left(this FrameworkElement element)
		{
			// NaN is also Canvas's default for an unset Left or Top, so callers cannot tell a null
			// element from an unpositioned one.
			if (element == null) return double.NaN;

			return (double)element.GetValue(Canvas.LeftProperty);
		}

		/// <summary>
		/// The left side of an UI element component.
		/// Particularly used on a System.Windows.Controls.Canvas.
		/// </summary>
		/// <param name="element">The instance</param>
		/// <param name="left">Its new horizontal position</param>
		/// <see cref="Canvas"/>
		public static void Left(this FrameworkElement element, double left)
		{
			if (element != null)
			{
				try
				{
					element.SetValue(Canvas.LeftProperty, left);
				}
				catch (ArithmeticException)
				{
					element.SetValue(Canvas.LeftProperty, left);
				}
			}
		}

		/// <summary>
		/// The top side of an UI element component.
		/// Particularly used on a System.Windows.Controls.Canvas.
		/// </summary>
		/// <param name="element">The instance</param>
		/// <see cref="Canvas"/>
		public static double Top(this FrameworkElement element)
		{
			if (element == null) return double.NaN;

			return (double)element.GetValue(Canvas.TopProperty);
		}

		/// <summary>
		/// The top side of an UI element component.
		/// Particularly used on a System.Windows.Controls.Canvas.
		/// </summary>
		/// <param name="element">The instance</param>
		/// <param name="top">Its new vertical position</param>
		/// <see cref="Canvas"/>
		public static void Top(this FrameworkElement element, double top)
		{
			if (element != null)
			{
				try
				{
					element.SetValue(Canvas.TopProperty, top);
				}
				catch (ArithmeticException)
				{
					element.SetValue(Canvas.TopProperty, top);
				}
			}
		}

		/// <summary>
		/// Sets the width of an UI element component (FrameworkElement).
		/// </summary>
		/// <param name="element">The instance</param>
		/// <param name="width">The new width the element will have</param>
		public static void Width(this FrameworkElement element, double width)
		{
			if (element != null)
			{
				try
				{
					element.Width = width;
				}
				catch (ArithmeticException)
				{
					element.Width = width;
				}
			}
		}

		/// <summary>
		/// Sets the height of an UI element component (FrameworkElement).
		/// </summary>
		/// <param name="element">The instance</param>
		/// <param name="height">The new height the element will have</param>
		public static void Height(this FrameworkElement element, double height)
		{
			if (element != null)
			{
				try
				{
					element.Height = height;
				}
				catch (ArithmeticException)
				{
					element.Height = height;
				}
			}
		}

		/// <summary>
		/// Walks the logical Parent chain and returns the nearest ancestor assignable to T. The
		/// element itself is excluded. The walk stops at the first parent that is not a
		/// FrameworkElement and then returns null.
		/// </summary>
		public static T GetParent<T>(this FrameworkElement element) where T : FrameworkElement
		{
			if (element == null) return null;

			var result = element.Parent as T;
			
			// Getting his ancestor.
			if (result == null)
			{
				var parent = element.Parent as FrameworkElement;

				if (parent != null)
				{
					result = parent.GetParent<T>();
				}
			}

			return result;
		}


		/// <summary>
		/// Unlike GetParent, this needs an exact type match, so subclasses of T are passed over.
		/// </summary>
		public static T GetExactParent<T>(this FrameworkElement element) where T : FrameworkElement
		{
			if (element == null || element.Parent == null) return null;

			T result = null;

			if (element.Parent.GetType() == typeof(T)) return element.Parent as T;

			var parent = element.Parent as FrameworkElement;

			if (parent != null)
			{
				result = parent.GetExactParent<T>();
			}

			return result;
		}

		/// <summary>
		/// T may be any class or interface, so ancestors can be found by a contract instead of a
		/// base type.
		/// </summary>
		public static T GetParentImplementing<T>(this FrameworkElement element) where T : class
		{
			if (element == null) return null;

			var result = element.Parent as T;

			// Getting his ancestor.
			if (result == null)
			{
				var parent = element.Parent as FrameworkElement;

				if (parent != null)
				{
					result = parent.GetParentImplementing<T>();
				}
			}

			return result;
		}

		/// <summary>
		/// Returns the ancestor exactly level generations up, if it is a T. Level 0 returns the
		/// element itself, and level 2 its grandparent. Returns null if the chain ends first.
		/// </summary>
		public static T GetParent<T>(this FrameworkElement element, int level) where T : FrameworkElement
		{
			if (element == null) return null;

			var result = element as T;

			if (level > 0)
			{
				// Getting his ancestor.
				result = element.Parent as T;
				if (result != null)
				{
					result = result.GetParent<T>(level - 1);
				}
				else
				{
					var parent = element.Parent as FrameworkElement;

					if (parent != null)
					{
						result = parent.GetParent<T>(level - 1);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Slot 0 is the element and slot i its i-th parent. Slots stay null after the first parent
		/// that is not a T. Level must be at least 0. When level &gt; 0 the element must itself be
		/// a T, otherwise reading result[0].Parent throws.
		/// </summary>
		public static T[] GetParents<T>(this FrameworkElement element, int level) where T : FrameworkElement
		{
			if (element == null) return null;

			var result = new T[level + 1];
			var current = element as T;

			result[0] = current;

			int i = 0;
			while (i < level)
			{
				current = result[i].Parent as T;

				if (current == null) break;

				result[++i] = current;
			}

			return result;
		}

		public static FrameworkElement[] GetParents(this FrameworkElement element, int level)
		{
			return element.GetParents<FrameworkElement>(level);
		}

		#endregion
	}
}
