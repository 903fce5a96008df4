/*
 * Extends the two-tag frame with a third tag. Its ID is read from the frame's XML configuration,
 * and its change handler is registered on load and released on stop. The nested Configuration owns
 * the Tag instance, and the frame's Tag3 property points to that same object. So the ID parsed in
 * LoadData is the one OnTag3Changed compares against.
 */
#region + Using Directives +

using System.Xml;
using dalnetix.Data;
using dalnetix.UI.Frame;
using dalnetix.UI.Widget;
using dalnetix.UI.Widget.Util;
using dalnetix.UI.Extension;
using dalnetix.Core.Extension;
using System.Windows;

#endregion

namespace dalnetix.UI.Frame
{
	public abstract class CTripleTagFrame : CTwinTagFrame
	{
		#region [ Constructors ]
		
		public CTripleTagFrame(XmlReader xml)
			: base(xml)
		{
			#region [ Initialization ]

			Configuration configuration = this.configuration as Configuration;

			// Without a Configuration of this type, Tag3 falls back to a new Tag with its default
			// ID.
			Tag3 = (configuration != null) ? configuration.Tag3 : new Tag();

			#endregion
		}

		#endregion

		#region [ Properties ]

		public Tag Tag3 { get; set; }

		#endregion

		#region [ Methods ]

		#region [ Public ]

		#region [ Overrided ]

		protected override void LoadConfigurationData(XmlReader xml)
		{
			// An existing configuration is reused rather than rebuilt.
			if (configuration == null)
			{
				configuration = new Configuration(xml);
			}
		}

		protected override void OnLoad(object sender, RoutedEventArgs args)
		{
			base.OnLoad(sender, args);

			Tag3.Register(OnTag3Changed);
		}

		public override void Stop()
		{
			Tag3.Release(OnTag3Changed);

			base.Stop();
		}

		#endregion

		#endregion

		#region [ Protected ]

		protected virtual void OnTag3Changed(int tagID, double numericValue, string textValue)
		{
			if (tagID == Tag3.ID)
			{
				if (string.IsNullOrEmpty(textValue))
				{
					Tag3.Value = numericValue;
				}
				else
				{
					Tag3.Text = textValue;
				}
			}
		}

		#endregion

		#endregion

		#region [ Nested Classes ]

		#region [ Configuration ]

		public class Configuration : CTwinTagFrame.Configuration
		{
			#region [ Variables ]

			private Tag tag3 = new Tag();

			#endregion

			#region [ Constructors ]

			public Configuration(XmlReader xml) : base(xml)
			{
			}

			#endregion

			#region [ Methods ]

			public override void LoadData(XmlReader xml)
			{
				base.LoadData(xml);

				if (xml.HasAttributes)
				{
					int index = 0;
					// co3 is tried first, then ko3. If neither parses, TryParse leaves index at 0,
					// while co3="x" with ko3="12" gives 12.
					if (!int.TryParse(xml.GetAttribute("co3"), out index))
					{						
						int.TryParse(xml.GetAttribute("ko3"), out index);
					}

					Tag3.ID = index;
				}
			}

			public Tag Tag3
			{
				get { return tag3; }
			}

			#endregion
		}

		#endregion
		
		#endregion
	}
}
