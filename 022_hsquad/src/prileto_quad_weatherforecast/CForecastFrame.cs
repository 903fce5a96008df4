/*
 * Draws one clickable forecast tile made of optional text and icon elements described in XML
 * layout data. The nested Data class walks the layout element's subtree and creates text or icon
 * data for each child element name it knows; unknown names are ignored and missing ones stay null.
 * run builds a UI element, attached to the frame, only for each data entry that is present, and
 * registers a click handler that reports the frame's id to the callback passed to run. The
 * properties give the owner those elements so it can fill in values, but any of them is null
 * before run, after clear, or when the layout left that entry out. clear releases every created
 * element and then the base click area.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

using dalnetix;
using dalnetix.UI;

namespace prileto_quad_weatherforecast
{
    internal sealed class CForecastFrame : CClickArea
    {
        /// <summary>
        /// Layout for one tile: the base click-area data plus one optional text or icon description
        /// per forecast detail.
        /// </summary>
        internal sealed class Data : CClickAreaData
        {
            #region members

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

            #endregion

            #region properties

            internal CIconVectorData ForecastIconData
            {
                get { return forecastIconData; }
            }


            internal CTextData ForecastWeekdayData
            {
                get { return forecastWeekdayData; }
            }


            internal CTextData ForecastDateData
            {
                get { return forecastDateData; }
            }


            internal CTextData TempMaxData
            {
                get { return tempMaxData; }
            }


            internal CTextData TempMinData
            {
                get { return tempMinData; }
            }


            internal CIconVectorData DetailsBackgroundData
            {
                get { return detailsBackgroundData; }
            }


            internal CIconVectorData WindDirectionIconData
            {
                get { return windDirectionIconData; }
            }


            internal CTextData WindDirectionValueData
            {
                get { return windDirectionValueData; }
            }


            internal CIconVectorData WindSpeedIconData
            {
                get { return windSpeedIconData; }
            }


            internal CTextData WindSpeedValueData
            {
                get { return windSpeedValueData; }
            }


            internal CIconVectorData PrecipitationAmountIconData
            {
                get { return precipitationAmountIconData; }
            }


            internal CTextData PrecipitationAmountValueData
            {
                get { return precipitationAmountValueData; }
            }


            internal CIconVectorData PrecipitationProbabilityIconData
            {
                get { return precipitationProbabilityIconData; }
            }


            internal CTextData PrecipitationProbabilityValueData
            {
                get { return precipitationProbabilityValueData; }
            }


            #endregion

            /// <summary>
            /// LoadXMLData reads from the same reader after the base constructor has used it.
            /// </summary>
            internal Data(XmlReader xml) : base(xml)
            {
                LoadXMLData(xml);
            }

            /// <summary>
            /// ReadSubtree limits reading to the current element and its descendants. Disposing it
            /// at the end of the using block moves the outer reader to the end of that element, so
            /// the caller's parsing continues after it.
            /// </summary>
            private void LoadXMLData(XmlReader reader)
            {
                using (XmlReader element = reader.ReadSubtree())
                {
                    if (!element.IsEmptyElement)
                    {
                        while (element.Read())
                        {
                            XmlNodeType nodetype = element.NodeType;
                            // Only element nodes count, at any depth within the subtree. Names
                            // match case-sensitively, and if a name appears twice the later
                            // element replaces the earlier data.
                            if (nodetype == XmlNodeType.Element)
                            {
                                switch(element.Name)
                                {
                                    // Each data object is built from the subtree reader while it
                                    // is positioned on the matching element.
                                    case "txt_weekday":
                                        forecastWeekdayData = new CTextData(element);
                                        break;

                                    case "txt_date":
                                        forecastDateData = new CTextData(element);
                                        break;

                                    case "ico_forecast":
                                        forecastIconData = new CIconVectorData(element);
                                        break;

                                    case "txt_temp_max":
                                        tempMaxData = new CTextData(element);
                                        break;

                                    case "txt_temp_min":
                                        tempMinData = new CTextData(element);
                                        break;

                                    case "ico_details_bg":
                                        detailsBackgroundData = new CIconVectorData(element);
                                        break;

                                    case "ico_windDirection":
                                        windDirectionIconData = new CIconVectorData(element);
                                        break;

                                    case "txt_windDirection":
                                        windDirectionValueData = new CTextData(element);
                                        break;

                                    case "ico_windSpeed":
                                        windSpeedIconData = new CIconVectorData(element);
                                        break;

                                    case "txt_windSpeed":
                                        windSpeedValueData = new CTextData(element);
                                        break;

                                    case "ico_precipitationAmount":
                                        precipitationAmountIconData = new CIconVectorData(element);
                                        break;

                                    case "txt_precipitationAmount":
                                        precipitationAmountValueData = new CTextData(element);
                                        break;

                                    case "ico_precipitationProbability":
                                        precipitationProbabilityIconData = new CIconVectorData(element);
                                        break;

                                    case "txt_precipitationProbability":
                                        precipitationProbabilityValueData = new CTextData(element);
                                        break;
                                    }
                            }
                        }
                    }
                }
            }
        }

        #region members

        /// <summary>
        /// Layout passed to the constructor; run reads it to decide which elements to create.
        /// </summary>
        private Data data = null;

        private CIconVector forecastIcon = null;
        private CIconVector detailsBackground = null;

        /// <summary>
        /// Unlike the other icons, this one is a CMutableIconVector.
        /// </summary>
        private CMutableIconVector windDirectionIcon = null;
        private CIconVector windSpeedIcon = null;
        private CIconVector precipitationAmountIcon = null;
        private CIconVector precipitationProbabilityIcon = null;

        private CText forecastWeekday = null;
        private CText forecastDate = null;

        private CText tempMax = null;
        private CText tempMin = null;

        private CText windDirectionValue = null;
        private CText windSpeedValue = null;
        private CText precipitationAmountValue = null;
        private CText precipitationProbabilityValue = null;

        /// <summary>
        /// Callback from run; it receives the frame's id on each click.
        /// </summary>
        private Action<int> onClick = null;

        /// <summary>
        /// Identifies the frame to the click callback; it is fixed at construction.
        /// </summary>
        private int id = 0;

        #endregion

        /// <summary>
        /// Only stores the layout and id; nothing is drawn until run.
        /// </summary>
        public CForecastFrame (Data data, int id) : base(data)
        {
            this.data = data;
            this.id = id;
        }

        #region properties
        /// <summary>
        /// Like the other element properties, this returns null when the layout had no matching
        /// entry or before run.
        /// </summary>
        internal CIconVector ForecastIcon
        {
            get { return forecastIcon; }
        }


        internal CText ForecastWeekday
        {
            get { return forecastWeekday; }
        }


        internal CText ForecastDate
        {
            get { return forecastDate; }
        }


        internal CText TempMax
        {
            get { return tempMax; }
        }


        internal CText TempMin
        {
            get { return tempMin; }
        }


        internal CMutableIconVector WindDirectionIcon
        {
            get { return windDirectionIcon; }
        }


        internal CText WindDirectionValue
        {
            get { return windDirectionValue; }
        }


        internal CText WindSpeedValue
        {
            get { return windSpeedValue; }
        }


        internal CText PrecipitationAmountValue
        {
            get { return precipitationAmountValue; }
        }


        internal CText PrecipitationProbabilityValue
        {
            get { return precipitationProbabilityValue; }
        }


        internal int ID
        {
            get { return id; }
        }
        #endregion


        /// <summary>
        /// Registers the internal handler onFrameClick with the base class, keeps the caller's
        /// callback, then creates each element whose data exists. The first six are constructed and
        /// run with the frame as parent; the rest go through the static create helpers with the
        /// frame as parent.
        /// </summary>
        public void run(Action<int> onClick)
        {
            base.run(onFrameClick);
            this.onClick = onClick;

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

                // The create helpers are called with the frame as parent, in the same way as the
                // new-and-run elements above.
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
                // An exception stops creation at that element: those already created stay, and the
                // rest remain null.
                CLog.logError(GetType().FullName, e);
            }
        }

        /// <summary>
        /// Each element is null-checked and then set to null, so clear can follow a partial run or
        /// be called twice.
        /// </summary>
        public void clear()
        {
            try {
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
                    forecastIcon.clear ();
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
                // The finally block makes base.clear run even if an element's clear throws;
                // elements after the failing one are then not released.
                base.clear();
            }
        }

        /// <summary>
        /// The click position is ignored; only the frame id is passed on, and nothing happens if
        /// run received a null callback.
        /// </summary>
        private void onFrameClick(Point pos)
        {
            if (onClick != null)
            {
                onClick(id);
            }
        }
    }
}
