/*
 * Holds the application's tag values in memory, indexed by tag id and, when set, by a ko number
 * used to address the home server. A local write on a CTagItem sends the value to the home server
 * if the tag has a ko. It then calls the item's own listeners and finally CTags.onTagChanged,
 * which notifies plugin listeners registered by tag id. Values arriving through setValueFromHS
 * take the same path but are not sent back. The internal setters notify only the item's listeners.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Xml;

namespace prileto_net
{
	/// <summary>
	/// Pairs a listener callback with its owner; sendValueChangedInternal compares the owner to
	/// skip the tag itself.
	/// </summary>
	public class CTagChange
	{
		public object owner;
		public DelegateOnValueChanged onChange;
		
		public CTagChange(object _owner,
		                  DelegateOnValueChanged _onChange)
		{
			owner = _owner;
			onChange = _onChange;
		}
	}


    #region CTagItem
    public class CTagItem
    {
        private int myId;
        private double myNumValue;
        private String myTextValue;
        /// <summary>
        /// Listeners called on each change of this tag, in registration order.
        /// </summary>
        private List<CTagChange> myEventList;

        /// <summary>
        /// Zero means no ko: the tag is never sent to the home server and is not entered in CTags'
        /// ko table.
        /// </summary>
        private int myKO;

        public CTagItem()
        {
            myEventList = new List<CTagChange>();
        }

        #region internal

        internal int _ko
        {
            get { return myKO; }
        }

        internal int _id
        {
            get { return myId; }
        }

        internal double _numValue
        {
            get { return myNumValue; }
        }

        internal String _textValue
        {
            get { return myTextValue; }
        }

        #endregion

        #region public
        /// <summary>
        /// The id attribute is required, since int.Parse throws when it is missing; ko stays 0 when
        /// its attribute is absent.
        /// </summary>
        public void onProjectData(System.Xml.XmlReader _xml)
        {
            myId = int.Parse(_xml.GetAttribute("id"));
            String sKo = _xml.GetAttribute("ko");
            if (sKo != null)
            {
                myKO = int.Parse(sKo);
            }
        }

        /// <summary>
        /// Flips between zero and _value: from 0, toggleValue(1) gives 1 and a second call gives 0.
        /// Any nonzero value, e.g. 0.5, goes to 0.
        /// </summary>
        public void toggleValue(double _value)
        {
            if (myNumValue != 0.0)
            {
                myNumValue = 0.0;
            }
            else
            {
                myNumValue = _value;
            }

            sendValueChanged(false, false);
        }

        /// <summary>
        /// With _fromHS true, listeners are told but nothing is sent back to the home server.
        /// Exceptions from listeners are swallowed here.
        /// </summary>
        public void setValueFromHS(String _value)
        {
            try
            {
                myTextValue = _value;
                sendValueChanged(true, true);
            }
            catch
            {
            }
        }

        public void setValueFromHS(double _value)
        {
            try
            {
                myNumValue = _value;
                sendValueChanged(false, true);
            }
            catch
            {
            }
        }

		/// <summary>
		/// Copies only the number, not the text; a null source is ignored.
		/// </summary>
		public void copyValue(CTagItem _tag)
		{
			if (_tag != null)
			{
				myNumValue = _tag._numValue;
				sendValueChanged(false, false);
			}
		}
		
        public void setValue(double _value)
        {
            myNumValue = _value;
            sendValueChanged(false, false);
        }

        public void setValue(String _value)
        {
            myTextValue = _value;
            sendValueChanged(true, false);
        }

		/// <summary>
		/// Updates the value without contacting the home server or CTags listeners, and skips item
		/// listeners whose owner is this tag.
		/// </summary>
		public void setValueInternal(double _value)
		{
			myNumValue = _value;
			sendValueChangedInternal();
		}
		
		/// <summary>
		/// Like setValueInternal, but every item listener is called, none excluded.
		/// </summary>
		public void setValueInternalAllways(double _value)
		{
			myNumValue = _value;
			sendValueChangedInternalAllways();
		}

        /// <summary>
        /// Adds _value and clamps at the upper _border: 18 stepped up by 5 with border 20 ends at
        /// 20.
        /// </summary>
        public void stepUp(double _value, double _border)
        {
            myNumValue += _value;
            if (myNumValue > _border)
            {
                myNumValue = _border;
            }
            sendValueChanged(false,false);
        }
	
        /// <summary>
        /// Lower-bound counterpart: 3 stepped down by 5 with border 0 ends at 0.
        /// </summary>
        public void stepDown(double _value, double _border)
        {
            myNumValue -= _value;
            if (myNumValue < _border)
            {
                myNumValue = _border;
            }
            sendValueChanged(false,false);
        }

        #endregion

        #region private members

		/// <summary>
		/// Order: home server first, then item listeners, then CTags listeners. _asText chooses
		/// which of the two stored values goes to the server, while CTags listeners always get
		/// both.
		/// </summary>
		private void sendValueChanged(Boolean _asText, Boolean _fromHS)
		{
            if (myKO > 0 && !_fromHS)
            {
                if (_asText)
                {
                    CHomeServer._item.sendTagValue(myKO, myTextValue);
                }
                else
                {
                    CHomeServer._item.sendTagValue(myKO, myNumValue);
                }
            }

			foreach(CTagChange item in myEventList)
			{
			    item.onChange();
			}
			
			CTags._item.onTagChanged(myId, myNumValue, myTextValue);
		}
		
		private void sendValueChangedInternal()
		{
            foreach (CTagChange item in myEventList)
            {
                if (item.owner != this)
                {
                    item.onChange();
                }
            }
		}

        private void sendValueChangedInternalAllways()
        {
            foreach (CTagChange item in myEventList)
            {
                item.onChange();
            }
        }

        /// <summary>
        /// Only owners that are CTagItem objects with a nonzero myId are added. For any other owner
        /// the cast yields null, and the resulting exception is logged instead of registering.
        /// </summary>
        public void registerValueChanged(Object owner, DelegateOnValueChanged _onValueChanged)
		{
			try
			{
				//-- Start and End Tag == 0 (sonst doppelter Start-Event)
				if ((owner as CTagItem).myId != 0)
				{
					myEventList.Add(new CTagChange(owner, _onValueChanged));
				}
			}
			catch (Exception e)
			{
                dalnetix.CLog.logError(e.ToString());
			}
		}
		
		/// <summary>
		/// Removes every entry holding an equal delegate, walking backwards so RemoveAt does not
		/// shift an unvisited entry.
		/// </summary>
		public void unregisterValueChanged(DelegateOnValueChanged _onValueChanged)
		{
			try
			{
			    for (int i = (myEventList.Count-1); i >= 0; i--)
				{
					if (myEventList[i].onChange == _onValueChanged)
					{
						myEventList.RemoveAt(i);
					}
				}
			}
			catch (Exception e)
			{
                dalnetix.CLog.logError(e.ToString());
			}
		}
		
		#endregion
    }
    #endregion

    #region CTags
    public class CTags
    {
        private static CTags myItem;
        /// <summary>
        /// Tags by id; a later tag with the same id replaces the earlier one.
        /// </summary>
        private Dictionary<int, CTagItem> hTags;
        /// <summary>
        /// Tags by ko, used for values arriving from the home server; only tags with ko &gt; 0 are
        /// entered.
        /// </summary>
        private Dictionary<int, CTagItem> hKoTags;

        /// <summary>
        /// Plugin listeners by tag id, filled through the register and release callbacks that
        /// CQuads.init sets on the environment.
        /// </summary>
        private Dictionary<int, List<dalnetix.CQuadEnvironment.DelegateOnTagChanged>> dictChangeEvents;

        public static CTags _item
        {
            get
            {
                if (myItem == null)
                {
                    myItem = new CTags();
                }
                return myItem;
            }
        }

        public CTags()
        {
            hTags = new Dictionary<int, CTagItem>();
            hKoTags = new Dictionary<int, CTagItem>();
            dictChangeEvents = new Dictionary<int, List<dalnetix.CQuadEnvironment.DelegateOnTagChanged>>();
        }

        #region public

        public void onProjectData(XmlReader _xml)
        {
            if (!_xml.IsEmptyElement)
            {
                String endElementName = _xml.Name;

                while (_xml.Read())
                {
                    if (_xml.NodeType == System.Xml.XmlNodeType.EndElement && _xml.Name == endElementName)
                    {
                        return;
                    }

                    if (_xml.NodeType == XmlNodeType.Element)
                    {
                        switch (_xml.Name)
                        {
                            case "tag":
                                CTagItem item = new CTagItem();
                                item.onProjectData(_xml);

                                hTags[item._id] = item;
                                if (item._ko > 0)
                                {
                                    hKoTags[item._ko] = item;
                                }
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Id 0 and unknown ids both return null.
        /// </summary>
        public CTagItem getTag(int _id)
        {
            try
            {
                if (_id != 0)
                {
                    if (hTags.ContainsKey(_id))
                    {
                        return hTags[_id];
                    }
                }
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Entry point for home-server values; an unknown ko is ignored.
        /// </summary>
        public void setValueFromHS(int _ko, String _value)
        {
            try
            {
                if (hKoTags.ContainsKey(_ko))
                {
                    hKoTags[_ko].setValueFromHS(_value);
                }
            }
            catch (Exception e)
            {
                dalnetix.CLog.logError(e.ToString());
            }
        }

        public void setValueFromHS(int _ko, double _value)
        {
            try
            {
                if (hKoTags.ContainsKey(_ko))
                {
                    hKoTags[_ko].setValueFromHS(_value);
                }
            }
            catch (Exception e)
            {
                dalnetix.CLog.logError(e.ToString());
            }
        }

        /// <summary>
        /// Null delegates are ignored. Registering the same delegate twice adds it twice, so it is
        /// then called twice per change.
        /// </summary>
        public void registerChangeEvents(int _tagId, dalnetix.CQuadEnvironment.DelegateOnTagChanged _onTagChanged)
        {
            if (_onTagChanged != null)
            {
                if (dictChangeEvents.ContainsKey(_tagId))
                {
                    dictChangeEvents[_tagId].Add(_onTagChanged);
                }
                else
                {
                    List<dalnetix.CQuadEnvironment.DelegateOnTagChanged> list = new List<dalnetix.CQuadEnvironment.DelegateOnTagChanged>();
                    list.Add(_onTagChanged);
                    dictChangeEvents[_tagId] = list;
                }

                // beim hinzufügen sofort einen Wert übertragen
                if(hTags.ContainsKey(_tagId))
                {
                    CTagItem tag = hTags[_tagId];
                    _onTagChanged(_tagId, tag._numValue, tag._textValue);
                }
            }
        }

        /// <summary>
        /// List.Remove takes out only the first matching delegate, so one release undoes one
        /// registration.
        /// </summary>
        public void releaseChangeEvent(int tagID, dalnetix.CQuadEnvironment.DelegateOnTagChanged action)
        {
            if (action != null && dictChangeEvents.ContainsKey(tagID))
            {
                dictChangeEvents[tagID].Remove(action);
            }
        }

        /// <summary>
        /// Walks the list by index, and a listener that throws is skipped without stopping the
        /// rest.
        /// </summary>
        public void onTagChanged(int _tagId, double _numValue, String _textValue)
        {
            try
            {
                if (dictChangeEvents.ContainsKey(_tagId))
                {
                    List<dalnetix.CQuadEnvironment.DelegateOnTagChanged> list = dictChangeEvents[_tagId];
                    for (int i = 0; i < list.Count; i++)
                    {
                        dalnetix.CQuadEnvironment.DelegateOnTagChanged action = list[i];
                        try
                        {
                            action(_tagId, _numValue, _textValue);
                        }
                        catch
                        {
                            //  skip one listener
                        }
                    }
                }
            }
            catch (Exception e)
            {
                dalnetix.CLog.logError(e.ToString());
            }
        }
		
        #endregion

        #region private members

		/// <summary>
		/// Unknown ids are ignored; CTagItem.setValueInternal decides which listeners are called.
		/// </summary>
		public void setValueInternal(int _id, double _value)
		{
			try
			{
                if (hTags.ContainsKey(_id))
				{
					hTags[_id].setValueInternal(_value);
				}
			}
			catch (Exception e)
			{
                dalnetix.CLog.logError(e.ToString());
			}
		}
		
        /// <summary>
        /// Called by plugins through the environment. These writes go through setValue, so a tag
        /// with a ko is also sent to the home server.
        /// </summary>
        public void writeTagNum(int _tagId, double _numValue)
        {
            try
            {
                if (hTags.ContainsKey(_tagId))
                {
                    CTagItem tag = hTags[_tagId];
                    tag.setValue(_numValue);
                }
            }
            catch (Exception e)
            {
                dalnetix.CLog.logError(e.ToString());
            }
        }

        public void writeTagString(int _tagId, string _stringValue)
        {
            try
            {
                if (hTags.ContainsKey(_tagId))
                {
                    CTagItem tag = hTags[_tagId];
                    tag.setValue(_stringValue);
                }
            }
            catch (Exception e)
            {
                dalnetix.CLog.logError(e.ToString());
            }
        }


        /// <summary>
        /// Goes through CTagItem.toggleValue: 0 becomes _numValue, and any nonzero value becomes 0.
        /// </summary>
        public void toggleTagNum(int _tagId, double _numValue)
        {
            try
            {
                if (hTags.ContainsKey(_tagId))
                {
                    CTagItem tag = hTags[_tagId];
                    tag.toggleValue(_numValue);
                }
            }
            catch (Exception e)
            {
                dalnetix.CLog.logError(e.ToString());
            }
        }

		#endregion
    }
    #endregion
}
