/*
 * An IQuadContent plugin that lets the user browse a music folder as a list and play from it.
 * onProjectData reads the base folder from the "path" attribute of a "music" element, and
 * onDesignData reads the "action_btn" button settings. run starts the navigation and show builds
 * the list view. Clicks on the list reach the two callbacks, which navigate or play and refresh
 * the view through onArchivChanged. Project data must arrive before run so that baseUri is set.
 */
using dalnetix;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

namespace prileto_quad_audio {
public class CQuadAudioArchiv:IQuadContent {
	
	private string myTitel;
	private int myId;
	private string baseUri;

	private CButtonData dataBtnAction = null;

	private CQuadListe listeFull = null;
	private CAudioNavigation audioNav = null;
	private Canvas myDisplay = null;

	//----------------------------------------------------------
	
	public CQuadAudioArchiv() {
		// Every instance gets the same shared navigation object, so all of them share the same
		// folder state.
		audioNav = CAudioNavigation.create();
	}

	public void init(int _id, string _titel) {
		myId = _id;
		myTitel = _titel;
	}

	public int _id {
		get { return myId; }
		set { myId = value; }
	}

	public string _title {
		get {return myTitel;}
		set {myTitel = value;}
	}

	public void onAbortAction() {
	}

	public void onHaltPlugin() {
	}

	public void onSetConfigState(bool _state) {
	}

	/// <summary>
	/// Walks the elements inside the root until the root's end tag; if several "music" elements
	/// appear, the last one wins.
	/// </summary>
	public void onProjectData(byte[] _data) {
		XmlReader reader = XmlReader.Create(new MemoryStream(_data));
		reader.MoveToContent();
		if (!reader.IsEmptyElement) {
			string endName = reader.Name;
			while (reader.Read()) {
				if ((reader.NodeType == XmlNodeType.EndElement) && (reader.Name == endName)) {
					break;
				}
				if (reader.NodeType == XmlNodeType.Element) {
					string nodeName = reader.Name;
					switch (nodeName) {
					case "music":
						baseUri = reader.GetAttribute("path");
						break;
					default:
						break;
					}
				}
			}
		}
	}

	public void onUserDefData(byte[] _data) {
	}

	public void onBroadcast(string _msg, string _value) {
	}

	public void onDesignData(byte[] _data) {
		XmlReader reader = XmlReader.Create(new MemoryStream(_data));
		reader.MoveToContent();
		if (!reader.IsEmptyElement) {
			string endName = reader.Name;
			while (reader.Read()) {
				if ((reader.NodeType == XmlNodeType.EndElement) && (reader.Name == endName)) {
					break;
				}
				if (reader.NodeType == XmlNodeType.Element) {
					string nodeName = reader.Name;
					switch (nodeName) {
					case "action_btn":
						dataBtnAction = new CButtonData(reader);
						break;
					default:
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// With baseUri still null, navigation does nothing and show displays an empty list.
	/// </summary>
	public void run(Canvas _display) {
		this.myDisplay = _display;
		audioNav.run(baseUri);
	}

	public void show(int _pos) {
		try {
			listeFull = new CQuadListe();
			listeFull.show(myDisplay, true, dataBtnAction, true, false);
			// The last argument tells the list whether the view is below the top folder.
			listeFull.setDataList(audioNav.getArchivList(true), audioNav.getTopPos(), 
								  onLineClickCallback, onActionClickCallback, (audioNav.getArchivLevel() > 0));

		} catch (Exception _ex) {
			CLog.logError(GetType().FullName, _ex);
		}
	}

	public void clear() {
		if (listeFull != null) {
			listeFull.clear(myDisplay);
			listeFull = null;
		}
	}

	public void onDataChanged(int _type, int _key) {
	}

	public void onActionClickCallback(int _topLine, int _clickLine) {
		if (_clickLine >= 0) {
			audioNav.playLocal(_clickLine);
		}
	}

	/// <summary>
	/// -1 and -2 stand for back and top. Other values index the current list: a folder is opened
	/// and a song is played.
	/// </summary>
	public void onLineClickCallback(int _topLine, int _clickLine) {
		if (_clickLine == -1) {
			audioNav.goBack(onArchivChanged);
		} else if (_clickLine == -2) {
			audioNav.goTop(onArchivChanged);
		} else {
			if (audioNav.getLineIsDir(_clickLine)) {
				// Stores the scroll position in the current list before it is pushed, so goBack
				// later returns to the same place.
				audioNav.setTopPos(_topLine);
				audioNav.selectPos(_clickLine, onArchivChanged);
			} else {
				audioNav.playLocal(_clickLine);
			}
		}
	}
	
	/// <summary>
	/// Reads without reloading and relies on listeFull, so show must have run before any navigation
	/// callback.
	/// </summary>
	public void onArchivChanged() {
		listeFull.setDataList(audioNav.getArchivList(false), audioNav.getTopPos(), 
							  onLineClickCallback, onActionClickCallback, (audioNav.getArchivLevel() > 0));
	}

}
}
