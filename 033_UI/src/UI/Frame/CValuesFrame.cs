/*
 * Shows up to three tag values as formatted text with units, configured from XML. The private
 * Configuration reads display type, labels, units and decimal scales. ApplyConfigurationData turns
 * the scales into format strings and copies the units onto the tags, and Start copies the display
 * type before starting the base. Each OnTagNChanged handler writes a numeric value through its
 * format string, or a text value as it is, into the matching line. Tags left with ID 0 have their
 * handlers released on load.
 */
#region " Using directives "

using System;
using System.Xml;
using System.Windows;
using dalnetix.UI.Widget;
using dalnetix.UI.Extension;
using dalnetix.Core.Extension;

#endregion

namespace	dalnetix.UI.Frame
{
	public class		ValuesFrame :
						CTripleTagFrame
	{
		#region " Constants "
		
		/// <summary>
		/// Fixed-point format; joined with a scale it gives, for example, F2.
		/// </summary>
		private	const	string	FormatSpecifier	= "F";

		#endregion

		#region " Locals "

		/// <summary>
		/// Format strings for tags 2 and 3, built in ApplyConfigurationData; tag 1 uses DatumFormat
		/// instead.
		/// </summary>
		private			string	datumFormat2		= null;

		private			string	datumFormat3		= null;


		#endregion

		#region " Public procedures "

		public ValuesFrame(XmlReader xml) : base(xml)
		{
		}

		#endregion

		#region " Inherited procedures "

		//====================================================
		/// <summary>
		/// Releases the change handlers of the tags
		/// that are not configured.
		/// </summary>
		protected override void OnLoad(object sender, RoutedEventArgs args)
		{
			base.OnLoad(sender, args);

			// Runs after base.OnLoad, which registers Tag3's handler. ID 0 is what Configuration
			// leaves when neither the co nor the ko attribute parses.
			if (this.Tag1.ID == 0)
				this.Tag1.Release(this.OnTag1Changed);
			
			if (this.Tag2.ID == 0)
				this.Tag2.Release(this.OnTag2Changed);

			if (this.Tag3.ID == 0)
				this.Tag3.Release(this.OnTag3Changed);
		}

		//====================================================
		/// <summary>
		/// Takes the display type from the configuration
		/// and starts the frame.
		/// </summary>
		public override void Start()
		{
			Configuration configuration = this.configuration as Configuration;

			// DisplayType is set first so it is already in place when base.Start runs.
			if(configuration != null)
				this.DisplayType = configuration.Type;

			base.Start();
		}

		#endregion
		
		#region " Overriding procedures "

		//====================================================
		/// <summary>
		/// Applies the configuration data to this instance.
		/// </summary>
		protected override void ApplyConfigurationData()
		{
			if(this.configuration != null)
			{
				if(this.LabelCaption != null) this.LabelCaption._text	= this.configuration.Caption;
				this.Icon._icon			= this.configuration.Icon;

				this.Area.Active		= false;

				// Configuration here names the private nested class, which also derives from
				// CTripleTagFrame.Configuration.
				Configuration configuration = this.configuration as Configuration;

				if(configuration != null)
				{
					this.Icon._icon				= configuration.Icon		;
					
					// Scale 2 gives "{0:F2} {1}", so 3.14159 with unit "bar" shows as "3.14 bar".
					// A scale of 0 rounds to a whole number.
					this.DatumFormat			= "{0:" + FormatSpecifier + configuration.Scale1 + "} {1}";
					this.datumFormat2			= "{0:" + FormatSpecifier + configuration.Scale2 + "} {1}";
					this.datumFormat3			= "{0:" + FormatSpecifier + configuration.Scale3 + "} {1}";

					this.Tag1.Unit				= configuration.Unit1;
					this.Tag2.Unit				= configuration.Unit2;
					this.Tag3.Unit				= configuration.Unit3;
				}
			}
		}

		//====================================================
		/// <summary>
		/// Loads a configuration based on the
		/// frame type.
		/// </summary>
		/// <param name="xml">Specific xml element
		/// that should be autonomous.</param>
		protected override void LoadConfigurationData(XmlReader xml)
		{
			if(this.configuration == null)
			{
				this.configuration = new Configuration(xml);
			}
		}

		//====================================================
		/// <summary>
		/// This handles cannonical variable "TagChanged" change event.
		/// </summary>
		protected override void OnTag1Changed(int tagID, double numericValue, string textValue)
		{
			if (string.IsNullOrEmpty(textValue))
			{
				this.Tag1.Value = numericValue;
				
				if (this.DisplayType > DISPLAY_TYPE.dtSingle)
				{
					this.ValueLabel[0]._text = this.Tag1.Text;
				}

				this.ValueString[0]._text = string.Format(this.DatumFormat, numericValue, this.Tag1.Unit);
			}
			else
			{
				// Text values go to Lines[0].Value, not to ValueString[0], which the numeric path
				// fills.
				this.Tag1.Text = textValue;
				this.Lines[0].Value._text = this.Tag1.Text;
			}
		}

		//====================================================
		/// <summary>
		/// This handles cannonical variable "TagChanged" change event.
		/// </summary>
		protected override void OnTag2Changed(int tagID, double numericValue, string textValue)
		{
			if (string.IsNullOrEmpty(textValue))
			{
				this.Tag2.Value = numericValue;
				this.Lines[1].Label._text = this.Tag2.Text;
				this.Lines[1].Value._text = string.Format(this.datumFormat2, numericValue, Tag2.Unit);
			}
			else
			{
				this.Tag2.Text = textValue;
				this.Lines[1].Value._text = this.Tag2.Text;
			}
		}

		//====================================================
		/// <summary>
		/// This handles cannonical variable "TagChanged" change event.
		/// </summary>
		protected override void OnTag3Changed(int tagID, double numericValue, string textValue)
		{
			if (string.IsNullOrEmpty(textValue))
			{
				this.Tag3.Value = numericValue;
				this.Lines[2].Label._text = this.Tag3.Text;
				this.Lines[2].Value._text = string.Format(this.datumFormat3, numericValue, Tag3.Unit);
			}
			else
			{
				this.Tag3.Text = textValue;
				this.Lines[2].Value._text = this.Tag3.Text;
			}
		}

		#endregion

		#region " Protected procedures "

		//====================================================
		protected	override	void		Show(Point	point)
		{
		}

		#endregion

		#region " Other definitions "

		/// <summary>
		/// This class shadows the base Configuration name, so LoadConfigurationData and the casts
		/// here create and expect this type. CTripleTagFrame still reads it as its own
		/// Configuration.
		/// </summary>
		private class	Configuration :
						CTripleTagFrame.Configuration
		{
			public Configuration(XmlReader xml) : base(xml)
			{
			}
			
			public override void LoadData(XmlReader xml)
			{
				base.LoadData(xml);

				if(xml.HasAttributes)
				{
					int index = 0;
					int.TryParse(xml.GetAttribute("displayType"), out index);
					// The parsed number is shifted by one before conversion, so a missing or
					// unparsable displayType becomes "1". Any result outside dtSingle to dtTriple
					// falls back to dtSingle.
					this.type = this.type.Parse<DISPLAY_TYPE>((index+1).ToString(), false);

					if(this.type < DISPLAY_TYPE.dtSingle || this.type > DISPLAY_TYPE.dtTriple)
						this.type = DISPLAY_TYPE.dtSingle;

					// A missing label or unit attribute gives null, since GetAttribute returns
					// null when the attribute is absent.
					this.Tag1.Text				= xml.GetAttribute("label1");
					this.Tag2.Text				= xml.GetAttribute("label2");
					this.Tag3.Text				= xml.GetAttribute("label3");

					this.unit1					= xml.GetAttribute("unit1");
					this.unit2					= xml.GetAttribute("unit2");
					this.unit3					= xml.GetAttribute("unit3");

					// A missing or unparsable scale leaves 0, which means no decimals.
					byte.TryParse(xml.GetAttribute("scale1"), out this.scale1);
					byte.TryParse(xml.GetAttribute("scale2"), out this.scale2);
					byte.TryParse(xml.GetAttribute("scale3"), out this.scale3);
				}
			}

			public DISPLAY_TYPE Type
			{
				get { return this.type; }
			}

			public string Unit1
			{
				get { return this.unit1; }
			}

			public string Unit2
			{
				get { return this.unit2; }
			}

			public string Unit3
			{
				get { return this.unit3; }
			}

			public byte Scale1
			{
				get { return this.scale1; }
			}

			public byte Scale2
			{
				get { return this.scale2; }
			}

			public byte Scale3
			{
				get { return this.scale3; }
			}

			//========================================================

			private	string			unit1					= null;

			private	string			unit2					= null;

			private	string			unit3					= null;

			private	byte			scale1					= 0;

			private	byte			scale2					= 0;

			private	byte			scale3					= 0;

			/// <summary>
			/// This default is kept when the element has no attributes and LoadData skips parsing.
			/// </summary>
			private DISPLAY_TYPE	type					= DISPLAY_TYPE.dtSingle;
		}

		#endregion
	}
}
