/*
 * Keeps one process-wide translation table for the language in langCode and looks up "#"-prefixed
 * keys in it. Setting _langCode empties the table, so the language has to be set before
 * readTransData fills it from an XML file or stream. loadXmlData walks the document for <text>
 * elements. seekTranslation stores either the matching <lang> value or the default text under each
 * key.
 */
using System.Collections.Generic;

namespace dalnetix
{
	public static class CTranslate
	{
		static string langCode;
		static Dictionary<string, string> transDict = new Dictionary<string, string>();
		public static string _langCode
		{
			get { return langCode; }
			set
			{ 
				langCode = value;
				// A new table replaces the old one because entries loaded for the previous
				// language would otherwise still be returned.
				transDict = new Dictionary<string, string>();
			}
		}

		public static string LanguageCode
		{
			get { return langCode; }
		}

		/// <summary>
		/// Only strings starting with "#" are looked up. For example, "#save" returns its loaded
		/// text, while "Save", null or an unknown "#x" come back unchanged.
		/// </summary>
		public static string translate(string _key)
		{
			if ((_key != null) && (_key.StartsWith("#")))
			{
				if (transDict.ContainsKey(_key))
					return transDict[_key];
				return _key;
			}
			else
				return _key;
		}

		public static void readTransData(string _xmlFile)
		{
			try
			{				
				var xml = System.Xml.XmlReader.Create(_xmlFile);
				loadXmlData(xml);
			}
			catch (System.Exception ex)
			{
				// Open or parse failures are logged and swallowed, and entries already added
				// before the failure stay in the table.
				CLog.logError("kfreadtransdata", ex);
			}
		}
		
		public static void readTransData(System.IO.Stream _xmlStream)
		{
			try
			{				
				var xml = System.Xml.XmlReader.Create(_xmlStream);
				loadXmlData(xml);
			}
			catch (System.Exception ex)
			{
				CLog.logError("kfreadtransdata", ex);
			}
		}
	
		private static void loadXmlData(System.Xml.XmlReader _xml)
		{
			string _key;
			string _text;
			
			try
			{
				if (_xml != null)
				{					
					_xml.MoveToContent();
					// An empty root element holds no <text> entries, so nothing is read.
					if (!_xml.IsEmptyElement)
					{
						while (_xml.Read())
						{							
							// nur Start-Tags anschauen
							if (_xml.NodeType == System.Xml.XmlNodeType.Element)
							{
	                    		switch (_xml.Name)
	                    		{
	                        		case "text":
	                            		_key = _xml.GetAttribute("key");
	                            		_text = _xml.GetAttribute("default");
                                        seekTranslation(_key, _text, _xml);
                                        break;
	                    		}
	                		}
						}
					}
				}
        	}
        	catch (System.Exception ex)
			{
				CLog.logError("kwloadxml", ex);
			}
		}

        // (Key und) Text in richtiger Sprache suchen
        private static void seekTranslation(string _key, string _text, System.Xml.XmlReader _xml)
        {
            var hadTranslation = false;

            // A self-closing <text/> has no <lang> children, so its default text is stored.
            if (!_xml.IsEmptyElement)
            {
                var _tagName = _xml.Name; // Tag <text>
                while (_xml.Read())
                {
                    // Stopping at this end tag leaves the reader where the outer loop can go on
                    // with the next element.
                    if ((_xml.NodeType == System.Xml.XmlNodeType.EndElement) && (_xml.Name == _tagName)) // Ende von <text>
                        break;
                    if (_xml.NodeType == System.Xml.XmlNodeType.Element)
                    {
                        switch (_xml.Name)  // Start-Tags
                        {
                            case "lang":
                                var _langKey = _xml.GetAttribute("id");
                                var _trans = _xml.GetAttribute("value");
                                if (_langKey == langCode)
                                {
                                    hadTranslation = true;
                                    // If several <lang> children match the language, the last one
                                    // read wins.
                                    transDict[_key] = _trans;
                                }
                                break;
                        }
                    }
                }
            }
            if (hadTranslation == false)
                transDict[_key] = _text;
        }
	}
}
