/*
 * Shows weather station panels on a canvas, up to six at a time in two columns and three rows.
 * Layout and shared look come from design XML into static fields. The list of stations comes from
 * project XML, and each station holds values tied to DPT tags. The expected order is onDesignData
 * and onProjectData, then run to keep the canvas and register each tag, then show to build the
 * background, navigator, scroll bar and first panels. Navigator changes rebuild the panels from a
 * new start index, and clear removes every control that was added.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Windows.Controls;
using System.Windows;

using dalnetix;
using dalnetix.UI;

namespace prileto_quad_weather {
    public class CQuadWeatherStation : IQuadContent {
        /// <summary>
        /// One entry per station_item parsed from project data, in document order; it sets how many
        /// panels can be shown, the navigator item count and the scroll size.
        /// </summary>
        private List<CStationItemContent> myStationItemContentList;

        /// <summary>
        /// Static, so design data from the last onDesignData call is shared by every instance of
        /// this class; a null field means show does not create the matching control.
        /// </summary>
        private static CIconVectorData myBackgroundData;
        private static CNavigatorData myNavigatorData;
        private static CPanelScrollData myScrollBarData;

        /// <summary>
        /// Area of the panel grid in canvas units, read from the station_item attributes of design
        /// data; the left column starts at myPanel_left and the right one at myPanel_left +
        /// myPanel_width / 2.
        /// </summary>
        private int myPanel_left;
        private int myPanel_top;
        private int myPanel_width;
        private int myPanel_height;

        /// <summary>
        /// Template from design data, passed to every panel constructor whatever the panel type.
        /// </summary>
        private static CStationItemData tmpItemData;
        /// <summary>
        /// Panels currently on the canvas; show creates a new list and clear sets it to null.
        /// </summary>
        private List<CStationItem> myStationItemList;

        private CNavigator myNavigator;
        private CPanelScroll myScrollBar;

        private string myTitel;
        private int myId;

        private CIconVector myBackground;
        private Canvas myDisplay;

        public CQuadWeatherStation() {
            myStationItemContentList = new List<CStationItemContent>();
        }

        public void init(int _id, string _titel) {
            myId = _id;
            myTitel = _titel;
        }

        public int _id {
            set {
                myId = value;
            }
            get {
                return myId;
            }
        }

        public string _title {
            set {
                myTitel = value;
            }
            get {
                return myTitel;
            }
        }

        public void onBroadcast(string _msg, string _value) {
        }

        public void onAbortAction() {
        }

        public void onHaltPlugin() {
        }

        public void onSetConfigState(bool _state) {
        }

        /// <summary>
        /// Registers every value's DPT tag with its onDPTChanged handler. The whole loop sits in
        /// one try, so the first exception logs its message and leaves the remaining values
        /// unregistered.
        /// </summary>
        private void RegisterDPT() {
            try {
                foreach (CStationItemContent _content in myStationItemContentList) {
                    foreach (CStationItemValue _value in _content.myValueList) {
                        CQuadEnvironment._item.registerTag(_value.DPT,
                             new CQuadEnvironment.DelegateOnTagChanged(_value.onDPTChanged));
                    }
                }
            } catch (Exception ex) {
                CLog.logError(ex.Message);
            }   
        }

        /// <summary>
        /// Scans the elements inside the root element until the root's end tag; unknown names are
        /// ignored, and a later element with a known name replaces the data from an earlier one.
        /// </summary>
        public void onDesignData(byte[] _data) {
            XmlReader _xml = XmlReader.Create(new MemoryStream(_data));
            _xml.MoveToContent();
            if (!_xml.IsEmptyElement) {
                string _end_name = _xml.Name;
                while (_xml.Read()) {
                    if (_xml.NodeType == XmlNodeType.EndElement && _xml.Name == _end_name) {
                        break;
                    }
                    if (_xml.NodeType == XmlNodeType.Element) {
                        switch (_xml.Name) {
                            case "ico_bg":
                                myBackgroundData = new CIconVectorData(_xml);
                                break;
                            case "navigator":
                                myNavigatorData = new CNavigatorData(_xml);
                                break;
                            case "scroll":
                                myScrollBarData = new CPanelScrollData(_xml);
                                break;
                            case "station_item":
                                // int.Parse throws if an attribute is missing or not a whole
                                // number, and there is no catch here, so the exception leaves
                                // onDesignData.
                                myPanel_top = int.Parse(_xml.GetAttribute("top"));
                                myPanel_left = int.Parse(_xml.GetAttribute("left"));
                                myPanel_width = int.Parse(_xml.GetAttribute("width"));
                                myPanel_height = int.Parse(_xml.GetAttribute("height"));
                                tmpItemData = new CStationItemData(_xml);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends one CStationItemContent per station_item element; an element whose constructor
        /// throws is dropped without a log and reading goes on. Earlier entries are kept, so a
        /// second call adds its stations after the first.
        /// </summary>
        public void onProjectData(byte[] _data) {
            XmlReader _xml = XmlReader.Create(new MemoryStream(_data));
            _xml.MoveToContent();
            if (!_xml.IsEmptyElement) {
                string _end_name = _xml.Name;
                while (_xml.Read()) {
                    if (_xml.NodeType == XmlNodeType.EndElement && _xml.Name == _end_name) {
                        break;
                    }
                    if (_xml.NodeType == XmlNodeType.Element) {
                        CStationItemContent _itemContent;
                        switch (_xml.Name) {
                            case "station_item":
                                try {
                                    _itemContent = new CStationItemContent(_xml);
                                    myStationItemContentList.Add(_itemContent);
                                } catch {}
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Null or empty input is skipped, and any exception while reading is logged with its full
        /// text instead of being thrown.
        /// </summary>
        public void onUserDefData(byte[] _data) {
            try {
                if (_data != null && _data.Length > 0) {
                    XmlReader _xml = XmlReader.Create(new MemoryStream(_data));
                    if (_xml != null) {
                        _xml.MoveToContent();
                        if (!_xml.IsEmptyElement) {
                            string _end_name = _xml.Name;
                            while (_xml.Read()) {
                                if (_xml.NodeType == XmlNodeType.EndElement && _xml.Name == _end_name) {
                                    break;
                                }
                                if (_xml.NodeType == XmlNodeType.Element) {
                                    switch (_xml.Name) {
                                        case "...":
                                            break;
                                    }
                                }
                            }
                        }
                        _xml = null;
                    }
                }
            } catch (Exception ex) {
                CLog.logError(ex.ToString());
            }
        }

        /// <summary>
        /// Must come before show, because show and the layout helpers use myDisplay; the tag
        /// registration reads the content list, so onProjectData has to run first.
        /// </summary>
        public void run(Canvas _display) {
            myDisplay = _display;
            RegisterDPT();
        }

        /// <summary>
        /// Builds panels for list entries pos to pos + 5, numbering them 1 to 6 for GetLeft and
        /// GetTop, and stops at the end of the list. With 8 stations and pos 6, entries 6 and 7
        /// become panels 1 and 2 in the top row, then i reaches 8 and the method returns.
        /// </summary>
        private void showStationItems(int pos) {
            CStationItem _cstationItem = null;
            int _panelNo = 0;

            double _navigatorHeight = 0;
            if (myNavigator != null) {
                _navigatorHeight = myNavigator.Height;
            }

            for (int i = pos; i < (pos + 6); i++) {
                if (i >= myStationItemContentList.Count) {
                    return;
                }
                CStationItemContent _itemContent = myStationItemContentList[i];
                _cstationItem = null;
                _panelNo ++;
                // Only these three types create a panel; any other ContentType leaves
                // _cstationItem null, and the property sets below then throw.
                switch (_itemContent.ContentType) {
                    case (int)CQuadWeatherConst.TYPE.BASIC:
                        _cstationItem = new CStationItem1(tmpItemData);
                        (_cstationItem as CStationItem1).run();
                        break;
                    case (int)CQuadWeatherConst.TYPE.EXTEND_2:
                        _cstationItem = new CStationItem2(tmpItemData);
                        (_cstationItem as CStationItem2).run();
                        break;
                    case (int)CQuadWeatherConst.TYPE.EXTEND_3:
                        _cstationItem = new CStationItem3(tmpItemData);
                        (_cstationItem as CStationItem3).run();
                        break;
                }
                myStationItemList.Add(_cstationItem);
                // Width is half the grid; height splits what the navigator leaves into three rows,
                // so a height of 300 with a navigator of 30 gives 90 per panel.
                _cstationItem.Width = myPanel_width / 2;
                _cstationItem.Height = (myPanel_height - _navigatorHeight) / 3;
                _cstationItem.SetValue(Canvas.LeftProperty, GetLeft(_panelNo));
                _cstationItem.SetValue(Canvas.TopProperty, GetTop(_panelNo));
                _cstationItem.HeaderCaption = _itemContent.Caption;
                _cstationItem.HeaderIcon = _itemContent.Icon;
                // Every type needs myValueList[0]; an empty value list throws here.
                _cstationItem.Unit1 = _itemContent.myValueList[0].Unit;
                _cstationItem.Value1 = _itemContent.myValueList[0].DPTValue;
                // Hands the panel's first value field to the value object through myDisplayText.
                _itemContent.myValueList[0].myDisplayText = (_cstationItem as CStationItem1).myValue1;
                // Relies on the TYPE order BASIC < EXTEND_2 < EXTEND_3: EXTEND_2 and EXTEND_3 both
                // fill the second value from myValueList[1], and only EXTEND_3 also passes the
                // next check and reads myValueList[2].
                if (_itemContent.ContentType > (int)CQuadWeatherConst.TYPE.BASIC) {
                    (_cstationItem as CStationItem2).Unit1 = _itemContent.myValueList[0].Unit;
                    (_cstationItem as CStationItem2).Unit2 = _itemContent.myValueList[1].Unit;
                    (_cstationItem as CStationItem2).Title1 = _itemContent.myValueList[0].Title;
                    (_cstationItem as CStationItem2).Title2 = _itemContent.myValueList[1].Title;
                    (_cstationItem as CStationItem2).Value2 = _itemContent.myValueList[1].DPTValue;
                    _itemContent.myValueList[1].myDisplayText = (_cstationItem as CStationItem2).myValue2;
                }
                if (_itemContent.ContentType > (int)CQuadWeatherConst.TYPE.EXTEND_2) {
                    (_cstationItem as CStationItem3).Unit3 = _itemContent.myValueList[2].Unit;
                    (_cstationItem as CStationItem3).Title3 = _itemContent.myValueList[2].Title;
                    (_cstationItem as CStationItem3).Value3 = _itemContent.myValueList[2].DPTValue;
                    _itemContent.myValueList[2].myDisplayText = (_cstationItem as CStationItem3).myValue3;
                }
                // Called only after every display field for this entry is linked; the panel is
                // added to the canvas after that.
                _itemContent.Synchronize();
                myDisplay.Children.Add(_cstationItem);
            }
        }

        /// <summary>
        /// Adds each optional control whose design data exists, in the order background, navigator,
        /// scroll bar, so with equal z-index the later ones draw above the earlier ones. It then
        /// shows the first six panels. Any exception is logged, and clear removes whatever had been
        /// added so far.
        /// </summary>
        public void show(int _pos) {
            try {
                myStationItemList = new List<CStationItem>();

                if (myBackgroundData != null) {
                    myBackground = new CIconVector(myBackgroundData);
                    myDisplay.Children.Add(myBackground);
                    myBackground.run();
                }

                if (myNavigatorData != null) {
                    myNavigator = new CNavigator(myNavigatorData);
                    // onNavigatorChange is handed to the navigator as its change callback.
                    myNavigator.itemCount = myStationItemContentList.Count;
                    myDisplay.Children.Add(myNavigator);
                    myNavigator.run(onNavigatorChange);
                }

                // The scroll bar gets three visible rows and one row per two stations, rounded up:
                // with 5 stations the call is calcSize(3, 5 / 2 + 5 % 2), which is calcSize(3, 3).
                if (myScrollBarData != null) {
                    myScrollBar = new CPanelScroll(myScrollBarData);
                    myDisplay.Children.Add(myScrollBar);
                    myScrollBar.run();

                    // Maxは3行になる
                    // ただスクロール自体はアイテムを２つ単位のため、データ件数を２で
                    // 除算して画面の高さと同等になり、余りが生じた場合は１加算が必須
                    // ただし、加算は１回のみ
                    myScrollBar.calcSize(3, myStationItemContentList.Count / 2 + (myStationItemContentList.Count % 2));
                }
                // ページ送りがないため表示決め打ち
                showStationItems(0);
            } catch (Exception ex) {
                CLog.logError(ex.ToString());
                clear();
            }
        }

        /// <summary>
        /// Calls clear on each panel and removes it from the canvas, then empties the list but
        /// keeps it. Does nothing before show has created the list.
        /// </summary>
        private void clearStationItems() {
            if (myStationItemList != null) {
                foreach(CStationItem cs in myStationItemList) {
                    cs.clear();
                    myDisplay.Children.Remove(cs);
                }
                myStationItemList.Clear();
            }
        }

        /// <summary>
        /// Each control gets its own clear before it is removed from the canvas, and its field is
        /// set to null, so a second call skips it. myStationItemList ends as null, and the next
        /// show creates a new one.
        /// </summary>
        public void clear() {
            try {
                if (myBackground != null) {
                    myBackground.clear();
                    myDisplay.Children.Remove(myBackground);
                    myBackground = null;
                }
                if (myNavigator != null) {
                    myNavigator.clear();
                    myDisplay.Children.Remove(myNavigator);
                    myNavigator = null;
                }
                if (myScrollBar != null) {
                    myScrollBar.clear();
                    myDisplay.Children.Remove(myScrollBar);
                    myScrollBar = null;
                }
                clearStationItems();
                myStationItemList = null;
            } catch (Exception ex) {
                CLog.logError(ex.ToString());
            }
        }

        /*
         * ここから下はUIに配置するときのサイズ計算
         */

        private double GetLeft(int pos) {
            // Before run there is no canvas, and both helpers return 0.
            if (myDisplay == null) {
                return 0;
            }
            // Odd panel numbers go to the left column and even ones to the right: with left 10 and
            // width 400, panel 1 gives 10 + 200 * 0 = 10 and panel 2 gives 10 + 200 * 1 = 210.
            // Integer division drops the half unit of an odd width.
            return myPanel_left + myPanel_width / 2 * (1 - pos % 2);
        }

        private double GetTop(int pos) {
            if (myDisplay == null) {
                return 0;
            }
            // Panels 1 and 2 share row 0, panels 3 and 4 row 1, and panels 5 and 6 row 2: with top
            // 20 and height 300, panel 3 gives 20 + 100 * ((3 - 1) / 2) = 120. The row step uses
            // the full height, not the panel height reduced by the navigator.
            return myPanel_top + myPanel_height / 3 * ((pos - 1) / 2);
        }

        /*
         * ナビゲータの切り替え通知
         */
        private void onNavigatorChange(int pos) {
            // Replaces the visible panels with those starting at pos. The scroll position is a row
            // index of two panels per row, so pos 4 sets it to 2.
            clearStationItems();
            showStationItems(pos);
            if (myScrollBar != null) {
                myScrollBar._pos = pos / 2;
            }
        }
    }
}
