/*
 * Holds the entries of one folder in display order, directories first and then songs, with each
 * group sorted. It also holds a playback cursor, songPos, and a scroll position, topPos.
 * getFirstSong, getNextSong and getPrevSong move the cursor and mark each returned item as played;
 * in shuffle mode only items not yet played are picked. After clear() the list is null, so the
 * guarded getters return defaults and readContent fails and logs.
 */
using dalnetix;
using System;
using System.Collections.Generic;

namespace prileto_quad_audio {
	
public class CAudioList {

	private List<CAudioItem> songList;
	/// <summary>
	/// -1 means nothing is selected yet; getPrevSong treats this as a start from the end.
	/// </summary>
	private int songPos = -1;
	private int topPos = 0;

	private Random myRandom = null; 

	//--------------------------------------------

	public CAudioList() {
		songList = new List<CAudioItem>();
		myRandom = new Random();

	}

	public int getSize() {
		return songList.Count;
	}

	/// <summary>
	/// Shuffle picks any index uniformly; otherwise playback starts at index 0. Both set the
	/// cursor.
	/// </summary>
	public CAudioItem getFirstSong(bool _shuffle) {
		CAudioItem song = null;
		try {
			if ((songList != null) && (songList.Count > 0)) {
				if (_shuffle) {
					int range = songList.Count;
					int pos = myRandom.Next(0, range);
					songPos = pos;
					song = songList[songPos];
				} else {
					songPos = 0;
					song = songList[songPos];
				}
			}
			if (song != null) {
				song.hasPlayed = true;
			}
		} catch (Exception _ex) {
			CLog.logError(GetType().FullName, _ex);
		}
		return song;
	}

	public CAudioItem getNextSong(bool _shuffle) {
		CAudioItem song = null;
		try {
			if (songList != null) {
				if (_shuffle) {
					// Counts the items whose hasPlayed is still false; directory entries are
					// counted too if present.
					int playedSongs = 0;
					foreach (CAudioItem x in songList) {
						if (x.hasPlayed == false) {
							playedSongs++;
						}
					}
					// Draws random indices until one hits an unplayed item; once every item has
					// played the loop is skipped and null is returned.
					while (playedSongs > 0) {
						int range = songList.Count;
						int pos = myRandom.Next(0, range);
						if (!songList[pos].hasPlayed) {
							songPos = pos;
							song = songList[songPos];
							break;
						}
					}
				} else {
					// Sequential mode moves from -1 to 0 and so on, and returns null past the last
					// item without wrapping around.
					if (songPos < songList.Count - 1) {
						songPos++;
						song = songList[songPos];
					}
				}
			}
			if (song != null) {
				song.hasPlayed = true;
			}
		} catch (Exception _ex) {
			CLog.logError(GetType().FullName, _ex);
		}
		return song;
	}

	public CAudioItem getPrevSong() {
		CAudioItem song = null;
		try {
			if ((songList != null) && (songList.Count > 0)) {
				// From no selection this jumps to the last item; at index 0 it returns null and
				// leaves the cursor in place.
				if (songPos < 0) {
					songPos = songList.Count - 1;
					song = songList[songPos];
				} else if (songPos > 0) {
					songPos--;
					song = songList[songPos];
				}
			}
		} catch (Exception _ex) {
			CLog.logError(GetType().FullName, _ex);
		}
		if (song != null) {
			song.hasPlayed = true;
		}
		return song;
	}

	/// <summary>
	/// Returns 0 when the cursor is out of range, so 0 also stands for no selection.
	/// </summary>
	public int getAktPos() {
		if ((songList != null) && (songPos >= 0) && (songPos < songList.Count)) {
			return songPos;
		}
		return 0;
	}

	public void setAktPos(int _aktPos) {
		if ((songList != null) && (_aktPos >= 0) && (_aktPos < songList.Count)) {
			songPos = _aktPos;
		}
	}

	public int getTopPos() {
		if ((songList != null) && (topPos >= 0) && (topPos < songList.Count)) {
			return topPos;
		}
		return 0;
	}

	public void setTopPos(int _topPos) {
		if ((songList != null) && (_topPos >= 0) && (_topPos < songList.Count)) {
			topPos = _topPos;
		}
	}

	public CAudioItem getAktSong() {
		CAudioItem song = null;
		if ((songList != null) && (songPos >= 0) && (songPos < songList.Count)) {
			song = songList[songPos];
		}
		return song;
	}

	/// <summary>
	/// Moves the cursor to _pos. When _dirOnly is true and the entry is a song, it returns null and
	/// the cursor stays where it was.
	/// </summary>
	public CAudioItem getItemByPos(int _pos, bool _dirOnly) {
		if ((songList != null) && (_pos < songList.Count)) {
			if ((_dirOnly == false) || (songList[_pos].myIsDir)) {
				songPos = _pos;
				return songList[_pos];
			}
		}
		return null;
	}

	public string getItemUri(int _pos) {
		if ((songList != null) && (_pos < songList.Count)) {
			return songList[_pos].getCompleteUri();
		}
		return null;
	}

	public bool getLineIsDir(int _pos) {
		if ((songList != null) && (_pos < songList.Count)) {
			return songList[_pos].myIsDir;
		}
		return false;
	}

	/// <summary>
	/// Rows follow list order, so a row index equals the index used by getItemUri, getLineIsDir and
	/// getItemByPos; only the name is filled in.
	/// </summary>
	public List<CListeDataItem> getCompleteList() {
		List<CListeDataItem> localList = new List<CListeDataItem>();
		try {
			if (songList != null) {
				foreach (CAudioItem x in songList) {
					CListeDataItem data = new CListeDataItem();
					data.myText1 = x.getName();
					localList.Add(data);
				}
			}
		} catch (Exception _ex) {
			CLog.logError(GetType().FullName, _ex);
		}
		return localList;
	}

	public void clear() {
		try {
			if (songList != null) {
				while (songList.Count > 0) {
					CAudioItem audioItem = songList[0];
					songList.RemoveAt(0);
				}
				songList = null;
				songPos = -1;
			}
			myRandom = null;
		} catch (Exception _ex) {
			CLog.logError(GetType().FullName, _ex);
		}
	}

	/// <summary>
	/// Array.Sort sorts the caller's arrays in place; all directories are added before any files.
	/// </summary>
	public void readContent(string _uri, string[] _dirList, string[] _fileList) {
		try {
			Array.Sort(_dirList);
			foreach (string dirPath in _dirList) {
				CAudioItem audioItem = CAudioItem.createDir(_uri, dirPath);
				if (audioItem != null) {
					songList.Add(audioItem);
				}
			}

			Array.Sort(_fileList);
			foreach (string filePath in _fileList) {
				CAudioItem audioItem = CAudioItem.createSong(_uri, filePath);
				if (audioItem != null) {
					songList.Add(audioItem);
				}
			}
		} catch (Exception _ex) {
			CLog.logError(GetType().FullName, _ex);
		}
	}
}
}
