/*
 * A popup dialog lets the user pick a weather country and station by querying a CWeatherRequest.
 * The run method builds the header, fields and click areas, show fills them from the stored
 * country and station state, and onKeyUp sends each click-area ID to its handler. Lookups run on
 * thread-pool threads and pass the result count back to the main canvas dispatcher. There,
 * RefreshCountry and RefreshStation select an entry and update the fields and the prev/next
 * buttons. The chosen country, station, their IDs and the city code stay in fields that are
 * exposed as properties, and clear releases the elements that run created.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

using System.Text.RegularExpressions;
using dalnetix;
using dalnetix.Core.Extension;
using prileto_quad_weatherforecast.Core;
using System.Windows.Threading;
using dalnetix.UI.Popup;
using System.Windows.Controls.Primitives;


namespace prileto_quad_weatherforecast
{
    class CConfigWeatherForecast: CAlphaPopupBase
    {
        /// <summary>
        /// Returns a predicate that matches a country whose Name equals the given name with an
        /// ordinal, case-sensitive comparison. RefreshCountry uses it to select the previously
        /// chosen country again. A null name matches no item whose Name is non-null.
        /// </summary>
        private static Predicate<CCountry> ByCountryName(string name)
        {
            return delegate(CCountry item) { 
                return item.Name.Equals(name);
            };
        }

        /// <summary>
        /// Returns a predicate that matches a station by exact Name. It compares against the bare
        /// name stored in station, not the "[Region]" text that UpdateStationField shows.
        /// </summary>
        private static Predicate<CStation> ByStationName(string name)
        {
            return delegate(CStation item) { 
                return item.Name.Equals(name);
            };
        }


        /// <summary>
        /// Country selection state is written by UpdateCountryField and read by show. The internal
        /// setters let the owning code preload a selection before the dialog is shown.
        /// </summary>
        private String country;
		public String Country
		{
			get{ return country; }
			internal set { country = value; }
		}
        private String countryID;
		public String CountryID
		{
			get{ return countryID; }
			internal set { countryID = value; }
		}

        /// <summary>
        /// Copied from the city field only after a station lookup returns results, so a failed
        /// lookup keeps the last good code.
        /// </summary>
        private String cityCode;
		public String CityCode
		{
			get{ return cityCode; }
			internal set { cityCode = value; }
		}

        /// <summary>
        /// Holds the bare station name, without the region suffix that the station field displays.
        /// </summary>
        private String station;
		public String Station
		{
			get{ return station; }
			internal set { station = value; }
		}
        private String stationID;
		public String StationID
		{
			get{ return stationID; }
			internal set { stationID = value; }
		}

        /// <summary>
        /// Supplied to run. While it is null, the background lookups do nothing and the fields keep
        /// their processing text.
        /// </summary>
        private CWeatherRequest weatherRequest;

        private CWeatherStations stations;

        /// <summary>
        /// Index of the station currently shown within stations. Prev/next move it, and
        /// UpdateStationField sets it.
        /// </summary>
        private int stationListEntry;

        private CWeatherCountries countries;

        /// <summary>
        /// Index of the country currently shown within countries, kept the same way as
        /// stationListEntry.
        /// </summary>
        private int countryListEntry;

        private CAlphaPopupHeader header;

        private CAlphaPopupField fldCountryQuery;

        private CAlphaPopupField fldCountry;

        private CAlphaPopupField fldCity;

        private CAlphaPopupField fldStation;

        private CPopupClickArea clickOk;

        private CPopupClickArea clickEsc;

        private CPopupClickArea clickRequestCountry;

        private CPopupClickArea clickRequestStation;

        private CPopupClickArea clickPrevCountry;

        private CPopupClickArea clickNextCountry;

        private CPopupClickArea clickPrevStation;

        private CPopupClickArea clickNextStation;

        /// <summary>
        /// Its _secState selects the search mode: false means beginning-match, true means exact
        /// (see SearchMethod).
        /// </summary>
        private CPopupClickArea searchMethodCheckBox;            

        private delegate void DisplayRefreshHandler();

        /// <summary>
        /// Parameterless callback type used for the OK and abort actions that the owner supplies.
        /// </summary>
        internal delegate void ActionHandler();

		private ActionHandler okayAction;
        internal ActionHandler OkayAction { set { okayAction = value; } }

		private ActionHandler abortAction;
        internal ActionHandler AbortAction { set { abortAction = value; } }

        /// <summary>
        /// Created in show. RequestCountry and RequestStation hand these to the UI dispatcher with
        /// the result count.
        /// </summary>
        private Action<int> refreshCountryCallback;

        private Action<int> refreshStationCallback;

        /// <summary>
        /// Created lazily by ShowPopup and reused for later messages. The clear method drops it.
        /// </summary>
        private CTextPopup popup;

        private string queryLanguageCode;

        private String popupTitle;

        /// <summary>
        /// Text for response message ID 10, formatted once in run with the portal URL.
        /// </summary>
        private String responseText10;

        /// <summary>
        /// A null language code means show leaves the header hint without a query-language suffix.
        /// </summary>
        public CConfigWeatherForecast(string queryLanguageCode)
        {
            this.queryLanguageCode = queryLanguageCode;
        }


		public void run(CWeatherRequest request)
		{
			try
			{
				weatherRequest = request;

				// The popup is run on the main canvas first. The header and click areas created
				// below are all attached to this popup.
				base.run(CQuadEnvironment._item.mainCanvas);

                header = new CAlphaPopupHeader(_defaultHeaderData);
				header.run(this);
				header._title = CTranslate.translate("#1-3_header");
			    header._hint = CTranslate.translate("#1-3_hint");
            
			    // --------------------------------------------------------------------
                fldCountryQuery = myInputList.createInputField(InputFieldData[0]);
                fldCountryQuery._caption = CTranslate.translate("#1-3_country");
                fldCountryQuery._value = country;
                    
                // Read-only list field in slot 1. Its value comes only from country lookups and
                // prev/next stepping, never from typing.
                fldCountry = myInputList.createInputField(ListFieldData[1]);
                fldCountry._caption = CTranslate.translate("#1-3_selectedCountry");
                fldCountry._value = country;
                fldCountry._isDisabled = true;

                fldCity = myInputList.createInputField(InputFieldData[3]);
                fldCity._caption = CTranslate.translate("#1-3_cityCode");
                fldCity._value = cityCode;

                fldStation = myInputList.createInputField(ListFieldData[4]);
                fldStation._caption = CTranslate.translate("#1-3_station");
                fldStation._value = Station;
                fldStation._isDisabled = true;

                // The numeric IDs given here (1, 2 and 5 to 11) are the keys that onKeyUp
                // dispatches on.
                clickRequestCountry = CPopupClickArea.create(this, FieldButtonData[0], this, 5, "#OK");

                clickRequestStation = CPopupClickArea.create(this, FieldButtonData[3], this, 6, "#OK");

                clickPrevCountry = CPopupClickArea.create(this, ClickFieldData[1,0], this, 7);
            	// A true _secState is the "no entry in this direction" state that
            	// UpdateCountryField sets at the list ends. The arrows start that way until a
            	// lookup returns results.
            	clickPrevCountry._secState = true;

                clickNextCountry = CPopupClickArea.create(this, ClickFieldData[1,1], this, 8);
                clickNextCountry._secState = true;

                clickPrevStation = CPopupClickArea.create(this, ClickFieldData[4,0], this, 9);
            	clickPrevStation._secState = true;

                clickNextStation = CPopupClickArea.create(this, ClickFieldData[4,1], this, 10);
                clickNextStation._secState = true;

                searchMethodCheckBox = CPopupClickArea.create(this, CheckBoxData[2], this, 11);
                searchMethodCheckBox._text = "#1-3_exactSearch";

                clickOk = CPopupClickArea.create(this, _defaultClickOkData, this, 1);

                clickEsc = CPopupClickArea.create(this, _defaultClickEscData, this, 2);

                popupTitle = CTranslate.translate("#1-3_popupTitle");
                // The translated text is expected to contain a {0} placeholder, which receives the
                // portal URL.
                responseText10 = String.Format(CTranslate.translate("#1-3_responseText10"), CQuadWeatherForecast.PortalUrl);
			}
			catch(Exception exc)
			{
				// Exceptions are logged and not rethrown, so a failure part-way leaves the later
				// fields null.
				CLog.logError(GetType().FullName, exc);
			}

		}



		public void show()
		{
			try
			{
				base.show();

                refreshCountryCallback = new Action<int>(RefreshCountry);
                refreshStationCallback = new Action<int>(RefreshStation);

                // OK starts in the same state that RefreshStation sets for an empty or failed
                // result. Only a successful station lookup changes it.
                clickOk._secState = true;

                if (this.queryLanguageCode != null)
                {
                    // Example hint: the translated hint, then "(", the translated query-language
                    // label, ": [", the code, and "])".
                    header._hint = String.Format("{0} ({1}: [{2}])", CTranslate.translate("#1-3_hint"), CTranslate.translate("#1-3_queryLanguage"), this.queryLanguageCode);
                }

                // Set values
                if (String.IsNullOrEmpty(stationID)) 
                {
                    // No station is chosen yet, so the country query is prefilled with the
                    // module's current country name and receives focus to start the search.
                    fldCountryQuery._value = CQuadWeatherForecast.CountryName;
                    fldCity._value = String.Empty;
                    CTastatur._item._focus = fldCountryQuery;
                }
                else 
                { 
                    // A station is already chosen, so the stored country and station are shown and
                    // focus goes to the city field for a new station search.
                    fldCountryQuery._value = String.Empty;
                    fldCountry._value = country;
                    fldCity._value = String.Empty;
                    fldStation._value = station;
                    CTastatur._item._focus = fldCity;

                }
            }
			catch(Exception exc)
			{
				CLog.logError(GetType().FullName, exc);
			}

		}



        /// <summary>
        /// Clears and nulls each element that exists, skipping any that run never created, then
        /// clears the base popup. Errors are logged.
        /// </summary>
        public void clear()
        {
            try
            {
                if(header != null)
                {
                    header.clear();
                    header = null;
                }
                if(fldCountry != null)
                {
                    fldCountry.clear();
                    fldCountry = null;
                }
                if (fldCity != null)
                {
                    fldCity.clear ();
                    fldCity = null;
                }
                if (fldStation != null)
                {
                    fldStation.clear ();
                    fldStation = null;
                }
                if (clickRequestCountry != null)
                {
                    clickRequestCountry.clear ();
                    clickRequestCountry = null;
                }
                if (clickRequestStation != null)
                {
                    clickRequestStation.clear ();
                    clickRequestStation = null;
                }
                if (clickPrevCountry != null)
                {
                    clickPrevCountry.clear ();
                    clickPrevCountry = null;
                }
                if (clickNextCountry != null)
                {
                    clickNextCountry.clear();
                    clickNextCountry = null;
                }
                if (clickPrevStation != null)
                {
                    clickPrevStation.clear ();
                    clickPrevStation = null;
                }
                if (clickNextStation != null)
                {
                    clickNextStation.clear ();
                    clickNextStation = null;
                }
                if (searchMethodCheckBox != null)
                {
                    searchMethodCheckBox.clear();
                    searchMethodCheckBox = null;
                }
                if(clickOk != null)
                {
                    clickOk.clear();
                    clickOk = null;
                }
                if (clickEsc != null)
                {
                    clickEsc.clear();
					clickEsc = null;
                }
                // The text popup is only dropped here; it is not hidden first.
                popup = null;
                base.clear();
            }
            catch (Exception exc)
            {
                CLog.logError(GetType().FullName, exc);
            }
        }
        

        /// <summary>
        /// Keys are the click-area IDs assigned in run. IDs 1 to 10 act only on a primary key-up,
        /// while ID 11, the exact-search checkbox, toggles on any key-up.
        /// </summary>
        public override void onKeyUp(int key, bool isPrimary)
        {
            if (isPrimary)
            {
                switch (key)
                {
                    case 1:
                        OnOkay();
                        break;
                    case 2:
                        OnAbort();
                        break;
                    case 5:
                        OnRequestCountry();
                        break;
                    case 6:
                        OnRequestStation();
                        break;
                    case 7:
                        OnPrevCountry();
                        break;
                    case 8:
                        OnNextCountry();
                        break;
                    case 9:
                        OnPrevStation();
                        break;
                    case 10:
                        OnNextStation();
                        break;
                }
            }

            switch (key)
            {
                case 11:
                    OnSearchMethodSelection();
                    break;
            }
        }

        /// <summary>
        /// Queues a country lookup, then a station lookup if a station name is stored. When a
        /// country is already set, the checkbox is forced on so the queued argument is the stored
        /// country rather than the query text; the checkbox is then switched back off.
        /// </summary>
        private void RequestStation() 
        {
            try
            {
                searchMethodCheckBox._secState = !String.IsNullOrEmpty(this.country);
                fldCountry._value = CTranslate.translate("#1-3_queryProcessing");
                ThreadPool.QueueUserWorkItem(new WaitCallback(RequestCountry), searchMethodCheckBox._secState ? this.country : fldCountryQuery._value);
                searchMethodCheckBox._secState = false;

                // the station search can only be executed with a valid station input
                if (!String.IsNullOrEmpty(this.station))
                {
                    // Regex.Split always returns at least one element, so the shortened form below
                    // is the one used.
                    string[] separatedValues = Regex.Split(this.station, @"\s");
                    if (separatedValues.Length > 0)
                    {
                        station.Remove(separatedValues[0].Length - 1);
                    }

                    // Remove keeps the characters before index (first word length - 1). Example:
                    // "Berlin Tegel" has a first word of 6 characters, so Remove(5) passes
                    // "Berli"; "Rom" passes "Ro".
                    ThreadPool.QueueUserWorkItem(new WaitCallback(RequestStation), separatedValues.Length > 0 ? station.Remove(separatedValues[0].Length - 1) : station);
                    fldStation._value = CTranslate.translate("#1-3_queryProcessing");
                }
                
            }
            catch(Exception exc)
            {
                CLog.logError(exc.Message);
            }



        }

        /// <summary>
        /// Shows the processing text, then looks up countries for the current query text off the UI
        /// thread.
        /// </summary>
        private void OnRequestCountry() 
        {
            fldCountry._value = CTranslate.translate("#1-3_queryProcessing");
            ThreadPool.QueueUserWorkItem(new WaitCallback(RequestCountry), fldCountryQuery._value);
        }

        private void OnRequestStation()
        {
            fldStation._value = CTranslate.translate("#1-3_queryProcessing");
            // The station lookup searches the city field text within the countryID of the last
            // chosen country.
            ThreadPool.QueueUserWorkItem(new WaitCallback(RequestStation), fldCity._value);
        }


        /// <summary>
        /// Runs on a thread-pool thread and stores the result in countries. Dispatcher.Invoke
        /// blocks this worker until RefreshCountry has run on the UI thread with the count.
        /// </summary>
        private void RequestCountry(Object context)
        {
            if (weatherRequest != null)
            {
                countries = weatherRequest.GetCountries(CQuadWeatherForecast.LanguageCode, context as string, this.SearchMethod, CQuadWeatherForecast.RegistrationCode);
                CQuadEnvironment._item.mainCanvas.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, refreshCountryCallback, countries.Count);
            }
        }

        /// <summary>
        /// Same pattern as RequestCountry. It fills stations and passes stations.Count to
        /// RefreshStation.
        /// </summary>
        private void RequestStation(Object context)
        {
            if (weatherRequest != null)
            {
                stations = weatherRequest.GetStations(CQuadWeatherForecast.LanguageCode, countryID, context as string, this.SearchMethod, CQuadWeatherForecast.RegistrationCode);
                CQuadEnvironment._item.mainCanvas.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, refreshStationCallback, stations.Count);
            }
        }

        /// <summary>
        /// Runs on the UI thread. Any response message is shown first, and then the previous
        /// country is selected again, falling back to the first entry. Example: with [A, B, C] and
        /// country "B", index 1 is selected and both arrows stay usable. With no results, the
        /// not-found text appears, while country and countryID keep their old values.
        /// </summary>
        private void RefreshCountry(int count) 
        {

            if (weatherRequest.ResponseMessage != null)
            {
                ShowPopup(weatherRequest.ResponseMessage);
            }
            

            if (count > 0) 
            {
                int index = countries.FindIndex(ByCountryName(country));
                if (index == -1)
                {
                    index = 0;
                }
                UpdateCountryField(index); 
                // The city input is emptied and focused so that the next step is entering a city
                // for the new country.
                fldCity._value = null;
                CTastatur._item._focus = fldCity;
            }
            else
            {
                fldCountry._value = CTranslate.translate("#1-3_countryNotFound");
                clickNextCountry._secState = true;
                clickPrevCountry._secState = true;
            }
        }

        private void RefreshStation(int count) 
        {
            if (weatherRequest.ResponseMessage != null)
            {
                ShowPopup(weatherRequest.ResponseMessage);
            }
            // OK stays in its blocked state when no stations came back or the request did not
            // succeed. Example: count 3 with RequestOkay true gives false.
            clickOk._secState = count == 0 || !stations.RequestOkay;
            if (count > 0)
            {
                int index = stations.FindIndex(ByStationName(station));
                if (index == -1)
                {
                    index = 0;
                }
                UpdateStationField(index); 
				// Taken from the field after the lookup has finished, so the stored code matches
				// the search that produced the selected station.
				cityCode = fldCity._value;
            }
            else
            {
                fldStation._value = CTranslate.translate("#1-3_stationNotFound");
                clickNextStation._secState = true;
                clickPrevStation._secState = true;
            }
        }


        /// <summary>
        /// Expects index to be in range for countries. Example with 3 countries: index 0 gives prev
        /// true and next false, while index 2 gives prev false and next true.
        /// </summary>
        private void UpdateCountryField(int index)
        {
            countryListEntry = index;

            this.country = countries[index].Name;
            this.countryID = countries[index].ID;

            fldCountry._value = country;

			clickPrevCountry._secState = (index <= 0);
            clickNextCountry._secState = !((countries.Count > 0) && (index < countries.Count - 1));
        }

        private void UpdateStationField(int index)
        {
            stationListEntry = index;

            this.station = stations[index].Name;
            this.stationID = stations[index].ID;
            String stationText = station;

            if (!String.IsNullOrEmpty(stations[index].Region))
            {
                // Example display text: "Tegel [Berlin]". Only the bare name goes into station, so
                // later name matching still works.
                stationText += " " + "[" + stations[index].Region + "]";
            }

            fldStation._value = stationText;

			clickPrevStation._secState = (index <= 0);
            clickNextStation._secState = !((stations.Count > 0) && (index < stations.Count - 1));
        }

        /// <summary>
        /// Does nothing else: closing or applying the selection is left to the owner's action, and
        /// nothing happens if none is set.
        /// </summary>
        private void OnOkay()
        {
            if(okayAction != null)
			    okayAction();
        }

        private void OnAbort()
        {
            if(abortAction != null)
				abortAction();
        }

        private void OnPrevCountry()
        {
            // The null check covers stepping before any country lookup. The pre-decrement value is
            // passed on, and UpdateCountryField stores it again.
            if ((countries != null) && (countryListEntry > 0)){ UpdateCountryField(--countryListEntry); }
        }

        private void OnNextCountry()
        {
            if ((countries != null) && (countryListEntry < countries.Count - 1)) { UpdateCountryField(++countryListEntry); }
        }

        private void OnPrevStation()
        {
            // Reaching index 0 stops further stepping back.
            if (stationListEntry > 0){ UpdateStationField(--stationListEntry); }
        }

        private void OnNextStation()
        {
            // Reads stations.Count, so it expects a station lookup to have completed.
            if (stationListEntry < stations.Count - 1){ UpdateStationField(++stationListEntry); }
        }

        private void OnSearchMethodSelection() 
        {
            searchMethodCheckBox._secState = !searchMethodCheckBox._secState;
        }

        private String SearchMethod 
        {
            get 
            {
                // Read on the worker thread when the request is made. Unchecked gives the
                // Beginning label and checked gives the Exact label, each converted with AsString
                // and the Label attribute.
                return !searchMethodCheckBox._secState ? CWeatherRequest.SearchMethod.Beginning.AsString<dalnetix.Core.Attribute.Label>() : CWeatherRequest.SearchMethod.Exact.AsString<dalnetix.Core.Attribute.Label>();
            }
        }


        private void ShowPopup(CWeatherRequest.ResponseData responseMessage)
        {
            // Only response ID 10 maps to a message. Every other ID shows nothing.
            switch(responseMessage.ID)
            {
                case 10:
                    ShowPopup(responseText10);
                    return;
                default:
                    return;

            }
        }

        private void ShowPopup(String text)
        {
            if (popup == null)
            {
                popup = new CTextPopup(false, true);
                // The popup is placed in the Panel that contains this dialog, or in this dialog
                // itself if the parent is not a Panel.
                Panel popupParent = this.Parent as Panel ?? this;
                popup.Run(popupParent);
            }
            popup.Show(popupTitle, text, this.OnPopupFinish);
        }


        private void OnPopupFinish(CPopup.PopupResult result)
        {
            // Hides on any result and keeps the instance for reuse by ShowPopup.
            popup.Hide();
        }        

    }
}
