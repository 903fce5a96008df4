/*
 * Shows a popup where the user looks up a country by name, steps through the matching countries,
 * then looks up a city code inside the chosen country and steps through the weather stations
 * found. Each lookup is queued on the thread pool and calls CWeatherRequest. The result is passed
 * back to the main canvas dispatcher, where RefreshCountry or RefreshStation stores the list and
 * fills the disabled result fields. The chosen names and IDs are exposed through the public
 * properties. OK and ESC only forward to delegates supplied by the owner. run(request) builds
 * every UI element, so it has to come before show or Localize, and clear releases those elements
 * again.
 */
using dalnetix;
using dalnetix.UI;
using dalnetix.UI.Popup;
using dalnetix.Core.Extension;
using prileto_quad_weatherforecast.Core;

using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace prileto_quad_weatherforecast
{
    internal class CConfigWeatherForecast : CAlphaPopupBase
    {
        #region members
        /// <summary>
        /// Current selection. country and station keep the last chosen names so that a later search
        /// can select the same entry again.
        /// </summary>
        private string country;
        private string countryID;
        /// <summary>
        /// Set only after a station search returns at least one station, and then it is copied from
        /// the city field.
        /// </summary>
        private string cityCode;
        private string station;
        private string stationID;

        // city search
        private CWeatherRequest weatherRequest;

        /// <summary>
        /// Result of the last station search; stationListEntry is the index shown in fldStation.
        /// </summary>
        private CWeatherStations stations;
        private int stationListEntry;

        // country search
        private CWeatherCountries countries;
        /// <summary>
        /// Index into countries of the country shown in fldCountry.
        /// </summary>
        private int countryListEntry;

        // UI
        private CAlphaPopupHeader header;
        private CAlphaPopupField fldCountryQuery;
        private CAlphaPopupField fldCountry;
        private CAlphaPopupField fldCity;
        private CAlphaPopupField fldStation;

        // buttons
        private CPopupClickArea clickOk;
        private CPopupClickArea clickEsc;
        private CPopupClickArea clickRequestCountry;
        private CPopupClickArea clickRequestStation;
        private CPopupClickArea clickPrevCountry;
        private CPopupClickArea clickNextCountry;
        private CPopupClickArea clickPrevStation;
        private CPopupClickArea clickNextStation;
        private CPopupClickArea searchMethodCheckBox;
        #endregion

        internal delegate void ActionHandler();
        private ActionHandler okayAction;
        private ActionHandler abortAction;

        #region Internationalisation
        private string queryLanguageCode;
        /// <summary>
        /// RefreshCountry and RefreshStation wrapped as delegates; they run on the UI thread with
        /// the result count.
        /// </summary>
        private Action<Int32> refreshCountryCallback;
        private Action<Int32> refreshStationCallback;
        /// <summary>
        /// Created on first use by ShowPopup and reused for later messages; clear drops the
        /// reference.
        /// </summary>
        private CTextPopup popup;

        // Localization variables
        private string popupTitle;
        /// <summary>
        /// Text for response message ID 10, with CQuadWeatherForecast.PortalUrl inserted; it is
        /// rebuilt on every Localize call.
        /// </summary>
        private string responseText10;
        private delegate void DisplayRefreshHandler();
        #endregion

        /// <summary>
        /// Exact, case-sensitive match through string.Equals. If no country was chosen yet, name is
        /// null, Equals(null) is false for every item, and FindIndex returns -1.
        /// </summary>
        private static Predicate<CCountry> ByCountryName(string name)
        {
            return item => item.Name.Equals(name);
        }
        
        private static Predicate<CStation> ByStationName(string name)
        {
            return item => item.Name.Equals(name);
        }
        
        /// <summary>
        /// Only stores the language code and the callbacks; no UI exists until run is called.
        /// </summary>
        public CConfigWeatherForecast(string queryLanguageCode)
        {
            refreshCountryCallback = new Action<Int32>(RefreshCountry);
            refreshStationCallback = new Action<Int32>(RefreshStation);
            this.queryLanguageCode = queryLanguageCode;
        }

        #region properties
        public string Country {
            get 
            {
                return country;
            }
            internal set
            {
                country = value;
            }
        }

        public string CountryID {
            get 
            {
                return countryID;
            }
            internal set 
            {
                countryID = value;
            }
        }

        public string CityCode {
            get 
            {
                return cityCode;
            }
            internal set {
                cityCode = value;
            }
        }

        public string Station {
            get 
            {
                return station;
            }
            internal set 
            {
                station = value;
            }
        }

        public string StationID {
            get 
            {
                return stationID;
            }
            internal set 
            {
                stationID = value;
            }
        }

        /// <summary>
        /// Write-only; if it is left null, OK does nothing.
        /// </summary>
        internal ActionHandler OkayAction
        {
            set
            { 
                okayAction = value;
            }
        }

        internal ActionHandler AbortAction
        {
            set
            {
                abortAction = value;
            }
        }
        #endregion

        /// <summary>
        /// The numbers passed to CPopupClickArea.create (1, 2 and 5 to 11) are the keys that
        /// onKeyUp dispatches on. If an exception occurs it is logged, and the popup may be left
        /// partly built.
        /// </summary>
        public void run(CWeatherRequest request)
        {
            try 
            {
                weatherRequest = request;
                run(CQuadEnvironment._item.mainCanvas);

                header = new CAlphaPopupHeader(_defaultHeaderData);
                header.run (this);

                // country input
                fldCountryQuery = myInputList.createInputField(InputFieldData[0]);
                // Disabled because only search results are written here, never typed input.
                fldCountry = myInputList.createInputField(ListFieldData[1]);
                fldCountry._isDisabled = true;

                // city input
                fldCity = myInputList.createInputField(InputFieldData[3]);
                fldStation = myInputList.createInputField(ListFieldData[4]);
                fldStation._isDisabled = true;

                clickRequestCountry = CPopupClickArea.create(this, FieldButtonData[0], this, 5, "#OK");
                clickRequestStation = CPopupClickArea.create(this, FieldButtonData[3], this, 6, "#OK");

                // Country navigation buttons
                clickPrevCountry = CPopupClickArea.create(this, ClickFieldData[1,0], this, 7);
                // Set to true here, the value that UpdateCountryField gives a button with no entry
                // in its direction, because there is no result list yet.
                clickPrevCountry._secState = true;
                clickNextCountry = CPopupClickArea.create(this, ClickFieldData[1,1], this, 8);
                clickNextCountry._secState = true;

                // Stations navigation buttons
                clickPrevStation = CPopupClickArea.create(this, ClickFieldData[4,0], this, 9);
                clickPrevStation._secState = true;
                clickNextStation = CPopupClickArea.create(this, ClickFieldData[4,1], this, 10);
                clickNextStation._secState = true;

                // Its _secState holds the exact-search choice that SearchMethod reads.
                searchMethodCheckBox = CPopupClickArea.create(this, CheckBoxData[2], this, 11);

                clickOk = CPopupClickArea.create(this, _defaultClickOkData, this, 1);
                clickEsc = CPopupClickArea.create(this, _defaultClickEscData, this, 2);

                // Localize has to come last because it writes captions on every element created
                // above.
                Localize(queryLanguageCode);
            }
            catch (Exception e)
            {
                CLog.logError(GetType().FullName, e);
            }
        }

        /// <summary>
        /// Also used to switch language later. For example, with code "en" the hint becomes the
        /// translated hint followed by " (&lt;translated queryLanguage&gt;: [en])"; with a null
        /// code the hint key is used unchanged.
        /// </summary>
        internal void Localize(string queryLanguageCode)
        {
            this.queryLanguageCode = queryLanguageCode;

            header._title = "#1-3_header";
            header._hint = this.queryLanguageCode != null ? string.Format("{0} ({1}: [{2}])",
                CTranslate.translate("#1-3_hint"), CTranslate.translate("#1-3_queryLanguage"), this.queryLanguageCode)
                : "#1-3_hint";
            fldCountryQuery._caption = "#1-3_country";
            fldCountry._caption = "#1-3_selectedCountry";
            fldCity._caption = "#1-3_cityCode";
            fldStation._caption = "#1-3_station";
            searchMethodCheckBox._text = "#1-3_exactSearch";

            // Localize Popup Strings
            popupTitle = "#1-3_popupTitle";
            responseText10 = string.Format(CTranslate.translate("#1-3_responseText10"), CQuadWeatherForecast.PortalUrl);

            // Updates a popup that is already open, so a language switch shows at once.
            if (popup != null && popup.IsVisible) {
                popup.SetText(responseText10);
            }
        }

        public void show()
        {
            try 
            {
                base.show();

                // OK starts with _secState true; RefreshStation sets it false only after a station
                // search that succeeded.
                clickOk._secState = true;
                clickOk._text = "#OK";
                clickEsc._text = "#ESC";

                // With no station ID there is no earlier selection: the query is prefilled with
                // CQuadWeatherForecast.CountryName and focus goes to it. Otherwise the earlier
                // country and station are shown and focus goes to the city field.
                if (string.IsNullOrEmpty(stationID)) 
                {
                    // a search wasn't yet done
                    fldCountryQuery._value = CQuadWeatherForecast.CountryName;
                    fldCity._value = string.Empty;
                    CTastatur._item._focus = fldCountryQuery;
                } else 
                {
                    fldCountryQuery._value = string.Empty;
                    fldCountry._value = country;
                    fldCity._value = string.Empty;
                    fldStation._value = station;
                    CTastatur._item._focus = fldCity;
                }
            }
            catch (Exception e) 
            {
                CLog.logError(GetType().FullName, e);
            }
        }

        /// <summary>
        /// Each element is null-checked and then set to null, so clear can run after a failed run
        /// or a second time; base.clear runs last.
        /// </summary>
        public void clear()
        {
            try 
            {
                if (header != null)
                {
                    header.clear();
                    header = null;
                }

                if (fldCountry != null)
                {
                    fldCountry.clear();
                    fldCountry = null;
                }

                if (fldCity != null)
                {
                    fldCity.clear();
                    fldCity = null;
                }

                if (fldStation != null)
                {
                    fldStation.clear();
                    fldStation = null;
                }

                if (clickRequestCountry != null)
                {
                    clickRequestCountry.clear();
                    clickRequestCountry = null;
                }

                if (clickRequestStation != null)
                {
                    clickRequestStation.clear();
                    clickRequestStation = null;
                }

                if (clickPrevCountry != null)
                {
                    clickPrevCountry.clear();
                    clickPrevCountry = null;
                }

                if (clickNextCountry != null)
                {
                    clickNextCountry.clear();
                    clickNextCountry = null;
                }

                if (clickPrevStation != null)
                {
                    clickPrevStation.clear();
                    clickPrevStation = null;
                }

                if (clickNextStation != null)
                {
                    clickNextStation.clear();
                    clickNextStation = null;
                }

                if (searchMethodCheckBox != null)
                {
                    searchMethodCheckBox.clear();
                    searchMethodCheckBox = null;
                }
                
                if (clickOk != null)
                {
                    clickOk.clear();
                    clickOk = null;
                }

                if (clickEsc != null)
                {
                    clickEsc.clear();
                    clickEsc = null;
                }

                popup = null;
                base.clear();
            }
            catch (Exception e)
            {
                CLog.logError(GetType().FullName, e);
            }
        }

        #region EVENT

        /// <summary>
        /// Keys 1 to 10 act only when isPrimary is true; key 11 (the checkbox) toggles in both
        /// cases.
        /// </summary>
        public override void onKeyUp(int key, bool isPrimary)
        {
            if (isPrimary) {
                switch(key)
                {
                    case 1: OnOkay(); break;
                    case 2: OnAbort(); break;
                    case 5: OnRequestCountry(); break;
                    case 6: OnRequestStation(); break;
                    case 7: OnPrevCountry (); break;
                    case 8: OnNextCountry (); break;
                    case 9: OnPrevStation (); break;
                    case 10: OnNextStation (); break;
                }
            }

            if (key == 11) {
                OnSearchMethodSelection();
            }
        }

        /// <summary>
        /// Shows a processing placeholder, then reads the query text and search method on the UI
        /// thread into the argument array, so the worker does not need to read UI fields.
        /// </summary>
        private void OnRequestCountry()
        {
            fldCountry._value = "#1-3_queryProcessing";
            ThreadPool.QueueUserWorkItem(new WaitCallback(RequestCountry), new string[] { fldCountryQuery._value, SearchMethod });
        }

        private void OnRequestStation()
        {
            fldStation._value = "#1-3_queryProcessing";
            // Argument order is city, method, country ID; RequestStation reorders them for
            // GetStations. countryID is still null if no country search has succeeded.
            ThreadPool.QueueUserWorkItem(new WaitCallback(RequestStation), new string[] { fldCity._value, SearchMethod, countryID });
        }
        /// <summary>
        /// Runs on a thread-pool thread. The result is stored on the UI thread even if the popup is
        /// hidden, but the fields refresh only while it is visible. If GetCountries throws, the
        /// error is logged and fldCountry keeps the processing text.
        /// </summary>
        private void RequestCountry(object context)
        {
            try
            {
                CWeatherRequest request = weatherRequest;
                if (request != null)
                {
                    string[] args = (string[])context;
                    CWeatherCountries result = request.GetCountries(CQuadWeatherForecast.LanguageCode, args[0], args[1], CQuadWeatherForecast.RegistrationCode);

                    // Invoke blocks the worker until the UI thread has run the update.
                    CQuadEnvironment._item.mainCanvas.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
                        countries = result;
                        if (this.IsVisible)
                        {
                            refreshCountryCallback(result.Count);
                        }
                    }));
                }
            }
            catch (Exception e)
            {
                CLog.logError(GetType().FullName, e);
            }
        }

        /// <summary>
        /// Same pattern as RequestCountry, for stations; an exception leaves fldStation showing the
        /// processing text.
        /// </summary>
        private void RequestStation(object context)
        {
            try
            {
                CWeatherRequest request = weatherRequest;
                if (request != null)
                {
                    string[] args = (string[])context;
                    CWeatherStations result = request.GetStations(CQuadWeatherForecast.LanguageCode, args[2], args[0], args[1], CQuadWeatherForecast.RegistrationCode);

                    CQuadEnvironment._item.mainCanvas.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
                        stations = result;
                        if (this.IsVisible)
                        {
                            refreshStationCallback(result.Count);
                        }
                    }));
                }
            }
            catch (Exception e)
            {
                CLog.logError(GetType().FullName, e);
            }
        }

        /// <summary>
        /// Any message the server returned is shown first. With results, the earlier country is
        /// selected again if its name is in the new list: a previous "Austria" with results
        /// [Germany, Austria] gives index 1. If it is missing, index 0 is used. The city field is
        /// then emptied and focused for the station search. With no results, both navigation
        /// buttons are set to their end state.
        /// </summary>
        private void RefreshCountry(Int32 count)
        {
            // defer api message
            if (weatherRequest.ResponseMessage != null)
            {
                ShowPopup(weatherRequest.ResponseMessage);
            }

            if (count > 0)
            {
                int findCountry = countries.FindIndex(ByCountryName(country));
                if (findCountry == -1) // not found, use first country in the list
                {
                    findCountry = 0;
                }

                UpdateCountryField (findCountry);
                fldCity._value = null;
                CTastatur._item._focus = fldCity;
            } else
            {
                // invalid country
                fldCountry._value = "#1-3_countryNotFound";
                clickNextCountry._secState = true;
                clickPrevCountry._secState = true;
            }
        }
        
        private void RefreshStation (Int32 count)
        {
            // defer api message
            if (weatherRequest.ResponseMessage != null)
            {
                ShowPopup(weatherRequest.ResponseMessage);
            }

            // OK is set true when no station was found or the request failed. For example, 3
            // stations with RequestOkay true gives false.
            clickOk._secState = count == 0 || !stations.RequestOkay;

            if (count > 0)
            {
                int findStation = stations.FindIndex(ByStationName(station));
                if (findStation == -1) // not found, use first station in the list
                {
                    findStation = 0;   
                }

                UpdateStationField (findStation);
                // cityCode is recorded only here, so a search that finds nothing keeps the earlier
                // code.
                cityCode = fldCity._value;
            } else
            {
                // invalid station
                fldStation._value = "#1-3_stationNotFound";
                clickNextStation._secState = true;
                clickPrevStation._secState = true;
            }
        }

        /// <summary>
        /// index must lie inside countries. For example, Count 3 and index 2 give prev false and
        /// next true; index 0 gives prev true.
        /// </summary>
        private void UpdateCountryField(int index)
        {
            countryListEntry = index;
            Country = countries[index].Name;
            CountryID = countries[index].ID;

            fldCountry._value = Country;

            clickPrevCountry._secState = index <= 0;
            clickNextCountry._secState = countries.Count <= 0 || index >= countries.Count - 1;
        }

        private void UpdateStationField (int index)
        {
            stationListEntry = index;
            Station = stations[index].Name;
            StationID = stations[index].ID;
            
            // Adds the region in brackets when there is one, as "Name [Region]".
            fldStation._value = String.IsNullOrEmpty(stations[index].Region) ?
                Station : Station + " " + "[" + stations[index].Region + "]";
            
            clickPrevStation._secState = index <= 0;
            clickNextStation._secState = stations.Count <= 0 || index >= stations.Count - 1;
        }
        
        private void OnOkay()
        {
            if (okayAction != null) {
                okayAction();
            }
        }

        private void OnAbort()
        {
            if (abortAction != null) {
                abortAction();
            }
        }

        private void OnPrevCountry()
        {
            if (countries != null && countryListEntry > 0)
            {
                // The prefix decrement updates the stored index before the field is refreshed.
                UpdateCountryField(--countryListEntry);
            }
        }

        private void OnNextCountry()
        {
            if (countries != null && countryListEntry < countries.Count - 1)
            {
                UpdateCountryField(++countryListEntry);
            }
        }

        private void OnPrevStation()
        {
            // Unlike the country buttons, these do not check stations for null, so they rely on a
            // station search having completed.
            if (stationListEntry > 0)
            {
                UpdateStationField(--stationListEntry);
            }
        }

        private void OnNextStation()
        {
            if (stationListEntry < stations.Count - 1)
            {
                UpdateStationField(++stationListEntry);
            }
        }

        /// <summary>
        /// Takes effect at the next search, because SearchMethod is read when the search is queued.
        /// </summary>
        private void OnSearchMethodSelection()
        {
            searchMethodCheckBox._secState = !searchMethodCheckBox._secState;
        }

        private string SearchMethod
        {
            get
            {
                return (searchMethodCheckBox._secState
                            ? CWeatherRequest.SearchMethod.Exact.AsString()
                            : CWeatherRequest.SearchMethod.Beginning.AsString());
            }
        }

        /// <summary>
        /// Only response ID 10 has a text; all other IDs show nothing.
        /// </summary>
        private void ShowPopup(CWeatherRequest.ResponseData responseMessage)
        {
            Int32 id = responseMessage.ID;
            switch (id) 
            {
                case 10: ShowPopup(responseText10); break;
                    
            }
        }
        
        /// <summary>
        /// The popup is attached to the parent Panel if there is one, otherwise to this popup, and
        /// only on first use; later messages reuse the same instance.
        /// </summary>
        private void ShowPopup(String text)
        {
            if (popup == null) 
            {
                popup = new CTextPopup(false, true);

                // run on the parent panel if there is one
                Panel baseScreen = this.Parent as Panel ?? this;
                popup.Run(baseScreen);
            }

            popup.Show(popupTitle, text, OnPopupFinish);
        }

        /// <summary>
        /// Only hides the popup; the instance is kept for the next message.
        /// </summary>
        private void OnPopupFinish(CPopup.PopupResult result)
        {
            popup.Hide();
        }

        #endregion
    }
}
