#region + Using Directives +

using System.Windows;
using dalnetix.UI.Widget;

#endregion

//====================================================
//	+ Purpose +
//	Few syntactic sugar methods for UI
//	canvas components.
//====================================================
namespace dalnetix.UI.Extension
{
	/// <summary>
	/// Null targets are ignored. Null or empty content hides the component, and any other content
	/// shows it again.
	/// </summary>
	public static class CCanvasExtensions
	{
		#region + Methods +

		#region [ Clear ]

		/// <summary>
		/// Clears the specific text.
		/// </summary>
		/// <param name="text">Text component to be cleared.</param>
		public static void ClearContent(this CText text)
		{
			if (text != null)
			{
				// Clearing goes through SetContent, so the text becomes empty and the component is
				// hidden in the same step.
				SetContent(text, string.Empty);
			}
		}

		/// <summary>
		/// Clears the specific button.
		/// </summary>
		/// <param name="button">Button component to be cleared.</param>
		public static void ClearContent(this CButton button)
		{
			if (button != null)
			{
				SetContent(button, string.Empty);
			}
		}

		/// <summary>
		/// Clears the specific icon.
		/// </summary>
		/// <param name="icon">Icon component to be cleared.</param>
		public static void ClearContent(this CIconVector icon)
		{
			if (icon != null)
			{
				SetContent(icon, string.Empty);
			}
		}

		#endregion

		#region [ Set ]

		/// <summary>
		/// Sets the content of the specific text.
		/// </summary>
		/// <param name="text">Text component to be set.</param>
		public static void SetContent(this CText text, string content)
		{
			if (text != null)
			{
				// Null and empty content are treated the same, so both hide the component.
				bool enabled = !string.IsNullOrEmpty(content);

				text._text = content;
				text._visible = enabled;
			}
		}

		/// <summary>
		/// Sets the content of the specific button.
		/// </summary>
		/// <param name="button">Button component to be set.</param>
		public static void SetContent(this CButton button, string content)
		{
			if (button != null)
			{
				bool enabled = !string.IsNullOrEmpty(content);

				button._text = content;
				// A button without a caption is deactivated as well as hidden, so a hidden button
				// is never left active.
				button._active = enabled;
				button._visible = enabled;
			}
		}

		/// <summary>
		/// Sets the content of the specific icon.
		/// </summary>
		/// <param name="icon">Icon component to be set.</param>
		public static void SetContent(this CIconVector icon, string content)
		{
			if (icon != null)
			{
				bool enabled = !string.IsNullOrEmpty(content);

				icon._icon = content;
				// The icon follows the button's rule: no icon name means disabled and hidden.
				icon._enabled = enabled;
				icon._visible = enabled;
			}
		}

		#endregion

		#endregion
	}
}
