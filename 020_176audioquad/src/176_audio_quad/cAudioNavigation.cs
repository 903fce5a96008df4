/*
 * Browses a folder tree starting at a base directory. It keeps the folder now shown as one
 * CAudioList and a stack of the parent folders' lists. run loads the top folder. selectPos opens a
 * subfolder and pushes the current list. goBack pops the last parent, and goTop restores the first
 * one and clears the rest. After each successful load, loadContent fires the callback that
 * selectPos stored, while goBack and goTop call the callback passed to them. create hands out a
 * shared static instance, although the constructor is public as well.
 */
using dalnetix;
using System;
using System.Collections.Generic;
using System.IO;

namespace prileto_quad_audio {

public class CAudioNavigation {

	public delegate void DelegateOnArchivChanged();

	private static CAudioNavigation audioNavInstance = null;

	private string baseUri = null;
	/// <summary>
	/// Index 0 holds the top folder and the last entry holds the direct parent; Count is the depth
	/// reported by getArchivLevel.
	/// </summary>
	private List<CAudioList> stackList = null;
	private CAudioList audioList = null;
	private DelegateOnArchivChanged onArchivChanged = null;

	//-----------------------------------------

	public static CAudioNavigation create() {
		if (audioNavInstance == null) {
			audioNavInstance = new CAudioNavigation();
		}
		return audioNavInstance;
	}

	public CAudioNavigation() {
	}

	/// <summary>
	/// stackList is created only here, and getArchivLevel, goTop and goBack read it, so run with a
	/// non-null path has to come first.
	/// </summary>
	public void run(string _baseUri) {
		try {
			baseUri = _baseUri;
			if (baseUri != null) {
				stackList = new List<CAudioList>();
				callTop();
			}
		} catch (Exception _ex) {
			CLog.logError(GetType().FullName, _ex);
		}
	}

	private void clearStackList() {
		try {
			if (stackList != null) {
				while (stackList.Count > 0) {
					stackList[0].clear();
					stackList.RemoveAt(0);
				}				
			}
		} catch (Exception _ex) {
			CLog.logError(GetType().FullName, _ex);
		}
	}

	/// <summary>
	/// With _canReload false and nothing loaded, this returns an empty list instead of reading the
	/// disk.
	/// </summary>
	public List<CListeDataItem> getArchivList(bool _canReload) {
		if (audioList != null) {
			return audioList.getCompleteList();
		} else if (_canReload) {
			callTop();
			if (audioList != null) {
				return audioList.getCompleteList();
			}
		}
		return new List<CListeDataItem>();
	}

	public bool getLineIsDir(int _line) {
		if (audioList != null) {
			return audioList.getLineIsDir(_line);
		}
		return false;;
	}
	
	/// <summary>
	/// Discards the current list and the whole stack first, so loadContent pushes nothing and the
	/// level goes back to 0.
	/// </summary>
	private void callTop() {
		try {
			if (baseUri != null) {
				if (audioList != null) {
					audioList.clear();
					audioList = null;
				}
				clearStackList();
				loadContent(baseUri);
			}
		} catch (Exception _ex) {
			CLog.logError(GetType().FullName, _ex);
		}
	}

	/// <summary>
	/// A non-null callback is kept and also fires on later loads, including reloads through
	/// callTop.
	/// </summary>
	public void selectPos(int _pos, DelegateOnArchivChanged _onArchivChanged) {
		try {
			if (audioList != null) {
				string uri = audioList.getItemUri(_pos);
				if (uri != null) {
					if (_onArchivChanged != null) {
						onArchivChanged = _onArchivChanged;
					}
					loadContent(uri);
				}
			}
		} catch (Exception _ex) {
			CLog.logError(GetType().FullName, _ex);
		}
	}

	public int getTopPos() {
		if (audioList != null) {
			return audioList.getTopPos();
		}
		return 0;
	}

	public void setTopPos(int _topPos) {
		if (audioList != null) {
			audioList.setTopPos(_topPos);
		}
	}

	public int getArchivLevel() {
		return stackList.Count;
	}

	/// <summary>
	/// At depth 2 the stack is [top, parent] with the child current: the child is cleared, top
	/// becomes current and the parent is cleared. At depth 0 only the scroll position is reset.
	/// </summary>
	public void goTop(DelegateOnArchivChanged _onArchivChanged) {
		try {
			if (stackList.Count > 0) {
				if (audioList != null) {
					audioList.clear();
					audioList = null;
				}
				audioList = stackList[0];
				stackList.RemoveAt(0);
				clearStackList();
			}
			audioList.setTopPos(0);
			if (_onArchivChanged != null) {
				_onArchivChanged();
			}
		} catch (Exception _ex) {
			CLog.logError(GetType().FullName, _ex);
		}
	}

	/// <summary>
	/// Restores the parent list as it was pushed, with its saved topPos; at depth 0 only the
	/// callback runs.
	/// </summary>
	public void goBack(DelegateOnArchivChanged _onArchivChanged) {
		try {
			if (stackList.Count > 0) {
				if (audioList != null) {
					audioList.clear();
					audioList = null;
				}
				audioList = stackList[stackList.Count - 1];
				stackList.RemoveAt(stackList.Count - 1);
			}
			if (_onArchivChanged != null) {
				_onArchivChanged();
			}
		} catch (Exception _ex) {
			CLog.logError(GetType().FullName, _ex);
		}
	}

	public void playLocal(int _pos) {
		try {
			if (audioList != null) {
				// Passing _dirOnly false lets this also pick directories, and it moves the cursor
				// of the current list.
				CAudioItem audioItem = audioList.getItemByPos(_pos, false);
				if (audioItem != null) {
					CAudioPlayer.setBase(audioItem, baseUri);
				}
			}
		} catch (Exception _ex) {
			CLog.logError(GetType().FullName, _ex);
		}
	}

	/// <summary>
	/// The current list is pushed only after the path is confirmed to be a directory, so an invalid
	/// path is logged and leaves the navigation state unchanged.
	/// </summary>
	private void loadContent(string _uri) {
		try {
			if (System.IO.Directory.Exists(_uri)) {
				string[] dirList = System.IO.Directory.GetDirectories(_uri);
				string[] fileList = System.IO.Directory.GetFiles(_uri);

				if (audioList != null) {
					stackList.Add(audioList);
				}

				audioList = new CAudioList();
				audioList.readContent(_uri, dirList, fileList);

				if (onArchivChanged != null) {
					onArchivChanged(); 
				}
			} else {
				CLog.logError(0, GetType().FullName, string.Format("Invalid URI: [{0}].", _uri));
			}
		} catch (Exception _ex) {
			CLog.logError(GetType().FullName, _ex);
		}
	}
}
}
