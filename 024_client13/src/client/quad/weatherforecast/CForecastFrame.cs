/*
 * Builds one clickable forecast tile from layout data and reports clicks by the tile's id. The
 * nested Data class reads the tile's XML element once and keeps a text or icon description for
 * each child element it recognises. run turns each description that was found into a live element
 * attached to this frame, and clear tears them down again before clearing the base area. A click
 * on the frame reaches onFrameClick, which passes the id given at construction to the callback
 * handed to run. The exposed text and icon elements are null until run, and stay null when their
 * data is absent.
 */
using dalnetix;
using dalnetix.UI;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

namespace prileto_quad_weatherforecast
{
	internal sealed class CForecastFrame : CClickArea
	{
		/// <summary>
		/// These getters return null before run, after clear, or when the layout data lacked the
		/// matching element.
		/// </summary>
		internal CIconVector ForecastIcon => forecastIcon;
		internal CText ForecastWeekday => forecastWeekday;
		internal CText ForecastDate => forecastDate;
		internal CText TempMax => tempMax;
		internal CText TempMin => tempMin;
		internal CMutableIconVector WindDirectionIcon => windDirectionIcon;
		internal CText WindDirectionValue => windDirectionValue;
		internal CText WindSpeedValue => windSpeedValue;
		internal CText PrecipitationAmountValue => precipitationAmountValue;
		internal CText PrecipitationProbabilityValue => precipitationProbabilityValue;
		/// <summary>
		/// Number passed in at construction; it is the only value handed to the click callback.
		/// </summary>
		internal int ID => id;

		#region XML Data

		/// <summary>
		/// Layout description for one frame, filled in while the constructor reads the XML; every
		/// member stays null unless its element was present.
		/// </summary>
		internal sealed class Data : CClickAreaData
		{

			internal CIconVectorData ForecastIconData => forecastIconData;
			internal CTextData ForecastWeekdayData => forecastWeekdayData;
			internal CTextData ForecastDateData => forecastDateData;
			internal CTextData TempMaxData => tempMaxData;
			internal CTextData TempMinData => tempMinData;

			internal CIconVectorData DetailsBackgroundData => detailsBackgroundData;
			internal CIconVectorData WindDirectionIconData => windDirectionIconData;
			internal CTextData WindDirectionValueData => windDirectionValueData;
			internal CIconVectorData WindSpeedIconData => windSpeedIconData;
			internal CTextData WindSpeedValueData => windSpeedValueData;
			internal CIconVectorData PrecipitationAmountIconData => precipitationAmountIconData;
			internal CTextData PrecipitationAmountValueData => precipitationAmountValueData;
			internal CIconVectorData PrecipitationProbabilityIconData => precipitationProbabilityIconData;
			internal CTextData PrecipitationProbabilityValueData => precipitationProbabilityValueData;

			/// <summary>
			/// The base class receives the reader before the child elements are scanned.
			/// </summary>
			internal Data(XmlReader xml) : base(xml)
			{
				LoadXMLData(xml);
			}

			private void LoadXMLData(XmlReader reader)
			{
				// The subtree reader confines the scan to this element, and disposing it leaves
				// the outer reader on the element's end tag so the caller can continue past it.
				using (var xml = reader.ReadSubtree())
				{
					if (!xml.IsEmptyElement)
					{
						// Read walks every descendant, not only direct children, so a matching
						// name at any depth is taken; a name appearing twice keeps the later one,
						// and unknown names are ignored.
						while (xml.Read())
						{
							XmlNodeType nType = xml.NodeType;
							if (nType == XmlNodeType.Element)
							{
								switch (xml.Name)
								{
									case "txt_weekday":
										forecastWeekdayData = new CTextData(xml);
										break;
									case "txt_date":
										forecastDateData = new CTextData(xml);
										break;
									case "ico_forecast":
										forecastIconData = new CIconVectorData(xml);
										break;
									case "txt_temp_max":
										tempMaxData = new CTextData(xml);
										break;
									case "txt_temp_min":
										tempMinData = new CTextData(xml);
										break;
									case "ico_details_bg":
										detailsBackgroundData = new CIconVectorData(xml);
										break;
									case "ico_windDirection":
										windDirectionIconData = new CIconVectorData(xml);
										break;
									case "txt_windDirection":
										windDirectionValueData = new CTextData(xml);
										break;
									case "ico_windSpeed":
										windSpeedIconData = new CIconVectorData(xml);
										break;
									case "txt_windSpeed":
										windSpeedValueData = new CTextData(xml);
										break;
									case "ico_precipitationAmount":
										precipitationAmountIconData = new CIconVectorData(xml);
										break;
									case "txt_precipitationAmount":
										precipitationAmountValueData = new CTextData(xml);
										break;
									case "ico_precipitationProbability":
										precipitationProbabilityIconData = new CIconVectorData(xml);
										break;
									case "txt_precipitationProbability":
										precipitationProbabilityValueData = new CTextData(xml);
										break;
								}
							}
						}
					}
				}
			}



			private CIconVectorData forecastIconData;
			private CIconVectorData detailsBackgroundData;
			private CIconVectorData windDirectionIconData;
			private CIconVectorData windSpeedIconData;
			private CIconVectorData precipitationAmountIconData;
			private CIconVectorData precipitationProbabilityIconData;
			private CTextData forecastWeekdayData;
			private CTextData forecastDateData;
			private CTextData tempMaxData;
			private CTextData tempMinData;
			private CTextData windDirectionValueData;
			private CTextData windSpeedValueData;
			private CTextData precipitationAmountValueData;
			private CTextData precipitationProbabilityValueData;
		}

		#endregion

		/// <summary>
		/// Only stores the data and id; no child element exists until run.
		/// </summary>
		public CForecastFrame(Data data, int id) : base(data)
		{
			this.data = data;
			this.id = id;
		}

		/// <summary>
		/// Registers the click handler with the base area, then builds one child element for each
		/// description the data holds, attaching each to this frame. onClick is stored after the
		/// base run, so a click arriving in between finds it null and is dropped by the check in
		/// onFrameClick.
		/// </summary>
		public void run(Action<int> onClick)
		{
			run(onFrameClick);
			this.onClick = onClick;

			// An exception while building one element is logged and stops the remaining ones;
			// elements built before it stay in place.
			try
			{
				if (data.ForecastWeekdayData != null)
				{
					forecastWeekday = new CText(data.ForecastWeekdayData);
					forecastWeekday.run(this);
				}

				if (data.ForecastDateData != null)
				{
					forecastDate = new CText(data.ForecastDateData);
					forecastDate.run(this);
				}

				if (data.ForecastIconData != null)
				{
					forecastIcon = new CIconVector(data.ForecastIconData);
					forecastIcon.run(this);
				}

				if (data.TempMaxData != null)
				{
					tempMax = new CText(data.TempMaxData);
					tempMax.run(this);
				}

				if (data.TempMinData != null)
				{
					tempMin = new CText(data.TempMinData);
					tempMin.run(this);
				}

				if (data.DetailsBackgroundData != null)
				{
					detailsBackground = new CIconVector(data.DetailsBackgroundData);
					detailsBackground.run(this);
				}

				// The detail elements from here on are built with the create helpers, which take
				// the frame in the same call instead of a separate run.
				if (data.WindDirectionIconData != null)
				{
					windDirectionIcon = CMutableIconVector.create(data.WindDirectionIconData, this);
				}

				if (data.WindDirectionValueData != null)
				{
					windDirectionValue = CText.create(data.WindDirectionValueData, this);
				}

				if (data.WindSpeedIconData != null)
				{
					windSpeedIcon = CIconVector.create(data.WindSpeedIconData, this);
				}

				if (data.WindSpeedValueData != null)
				{
					windSpeedValue = CText.create(data.WindSpeedValueData, this);
				}

				if (data.PrecipitationAmountIconData != null)
				{
					precipitationAmountIcon = CIconVector.create(data.PrecipitationAmountIconData, this);
				}

				if (data.PrecipitationAmountValueData != null)
				{
					precipitationAmountValue = CText.create(data.PrecipitationAmountValueData, this);
				}

				if (data.PrecipitationProbabilityIconData != null)
				{
					precipitationProbabilityIcon = CIconVector.create(data.PrecipitationProbabilityIconData, this);
				}

				if (data.PrecipitationProbabilityValueData != null)
				{
					precipitationProbabilityValue = CText.create(data.PrecipitationProbabilityValueData, this);
				}

			}
			catch (Exception e)
			{
				CLog.logError(GetType().FullName, e);
			}
		}

		/// <summary>
		/// Clears and nulls each child, so a second clear skips it and a later run can build it
		/// anew.
		/// </summary>
		public void clear()
		{
			try
			{
				if (forecastWeekday != null)
				{
					forecastWeekday.clear();
					forecastWeekday = null;
				}

				if (forecastDate != null)
				{
					forecastDate.clear();
					forecastDate = null;
				}

				if (forecastIcon != null)
				{
					forecastIcon.clear();
					forecastIcon = null;
				}

				if (tempMax != null)
				{
					tempMax.clear();
					tempMax = null;
				}

				if (tempMin != null)
				{
					tempMin.clear();
					tempMin = null;
				}

				if (detailsBackground != null)
				{
					detailsBackground.clear();
					detailsBackground = null;
				}

				if (windDirectionIcon != null)
				{
					windDirectionIcon.clear();
					windDirectionIcon = null;
				}

				if (windDirectionValue != null)
				{
					windDirectionValue.clear();
					windDirectionValue = null;
				}

				if (windSpeedIcon != null)
				{
					windSpeedIcon.clear();
					windSpeedIcon = null;
				}

				if (windSpeedValue != null)
				{
					windSpeedValue.clear();
					windSpeedValue = null;
				}

				if (precipitationAmountIcon != null)
				{
					precipitationAmountIcon.clear();
					precipitationAmountIcon = null;
				}

				if (precipitationAmountValue != null)
				{
					precipitationAmountValue.clear();
					precipitationAmountValue = null;
				}

				if (precipitationProbabilityIcon != null)
				{
					precipitationProbabilityIcon.clear();
					precipitationProbabilityIcon = null;
				}

				if (precipitationProbabilityValue != null)
				{
					precipitationProbabilityValue.clear();
					precipitationProbabilityValue = null;
				}
			}
			catch (Exception e)
			{
				CLog.logError(GetType().FullName, e);
			}
			finally
			{
				// Runs even when a child's clear throws, so the base area is released although the
				// children after the failing one are not cleared.
				base.clear();
			}
		}

		/// <summary>
		/// The click position is ignored; only the frame's id is reported.
		/// </summary>
		private void onFrameClick(Point pos)
		{
			if (onClick != null)
			{
				onClick(id);
			}
		}

		private CIconVector forecastIcon;
		private CIconVector detailsBackground;
		private CIconVector windSpeedIcon;
		private CIconVector precipitationAmountIcon;
		private CIconVector precipitationProbabilityIcon;
		private CMutableIconVector windDirectionIcon;

		private CText forecastWeekday;
		private CText forecastDate;
		private CText tempMax;
		private CText tempMin;
		private CText windDirectionValue;
		private CText windSpeedValue;
		private CText precipitationAmountValue;
		private CText precipitationProbabilityValue;

		private Data data;
		private int id;

		/// <summary>
		/// Null until run stores it; onFrameClick checks it before calling.
		/// </summary>
		private Action<int> onClick;
	}
}
