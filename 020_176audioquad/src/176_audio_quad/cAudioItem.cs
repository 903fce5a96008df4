/*
 * Models one entry found under a base folder, either a subdirectory or a song, as a base path, a
 * name relative to that base, an extension and a directory flag. The static factories filter their
 * input and return null instead of an item. The constructor strips the base prefix from the full
 * path, and getCompleteUri rebuilds the full path from those parts. getBase and getPath turn a
 * path into a " > "-separated breadcrumb. Most methods log any exception through CLog and return a
 * fallback value.
 */
using dalnetix;
using System;
using System.IO;
using System.Text.RegularExpressions;


namespace prileto_quad_audio {

public class CAudioItem {

	public string myName	= null;
	public string myType	= null;
	public string myBaseUri	= null;
	public bool myIsDir		= false;
	public bool hasPlayed	= false;
	public int aktPos		= 0;

	//----------------------------------------------

	private static readonly string TrailingSeparatorPattern =
				new string(new char[] { '[', '\\', Path.DirectorySeparatorChar , Path.AltDirectorySeparatorChar, Path.VolumeSeparatorChar, ']', '$'});
	/// <summary>
	/// Matches a path that ends in a directory, alternate-directory or volume separator; the
	/// backslash placed first in the character class escapes the character that follows it.
	/// </summary>
	private static Regex TrailingSeparatorRegex = new Regex(TrailingSeparatorPattern, RegexOptions.Compiled);

	//----------------------------------------------

	public static CAudioItem createDir(string _baseUri, string _dir) {
		try {
			if (_dir != null) {
				return new CAudioItem(_baseUri, _dir, "", true);
			}
		} catch (Exception _ex) {
			CLog.logError(typeof(CAudioItem).FullName, _ex);
		}
		return null;
	}

	public static CAudioItem createSong(string _baseUri, string _file) {
		try {
			// pos > 0 rejects names with no dot and names whose only dot is the first character;
			// the last dot wins, so "C:\m\a.b.mp3" gives name "C:\m\a.b" and type "mp3".
			int pos = _file.LastIndexOf('.');
			if (pos > 0) {
				string songName = _file.Substring(0, pos);
				string songType = _file.Substring(pos + 1);
				// The comparison is case-sensitive, so "MP3" or "Wma" files are not listed.
				if ((songType == "mp3") || (songType == "wma")) {
					return new CAudioItem(_baseUri, songName, songType, false);
				}
			}
		} catch (Exception _ex) {
			CLog.logError(typeof(CAudioItem).FullName, _ex);
		}
		return null;
	}

	public CAudioItem(string _baseUri, string _url, string _type, bool _isDir) {
		try {
			this.myBaseUri = _baseUri;
			if (_url.StartsWith(_baseUri)) {
				// Skips the separator between base and rest unless the base already ends in one:
				// base "C:\Music" with url "C:\Music\Rock" gives "Rock", and base "C:\" with url
				// "C:\Rock" also gives "Rock".
				int dif = TrailingSeparatorRegex.IsMatch(_baseUri) ? 0 : 1;
				this.myName = _url.Substring(_baseUri.Length + dif);
			} else {
				this.myName = _url;
			}
			this.myType = _type;
			this.myIsDir = _isDir;
		} catch (Exception _ex) {
			CLog.logError(GetType().FullName, _ex);
		}
	}

	public string getName() {
		return myName;
	}

	/// <summary>
	/// Takes the other item's path without extension, drops the _urlBase prefix, trims backslashes
	/// and joins the segments: "D:\Music\Rock\Live" with base "D:\Music" becomes "Rock &gt; Live".
	/// </summary>
	public string getBase(CAudioItem _audioBase, string _urlBase) {
		try {
			if (_audioBase != null) {
				string uriBase = _audioBase.getCompleteUri(false);
				if ((_urlBase != null) && uriBase.StartsWith(_urlBase)) {
					uriBase = uriBase.Substring(_urlBase.Length);
				}
				uriBase = uriBase.Trim('\\');
				string[] parts = uriBase.Split('\\');
				if (parts.Length > 0) {
					return string.Join(" > ", parts);
				}
			}
		} catch (Exception _ex) {
			CLog.logError(GetType().FullName, _ex);
		}
		return "";
	}

	/// <summary>
	/// Like getBase, but takes this item's base folder relative to the full path of _audioBase;
	/// returns "" when _audioBase is null or is this item.
	/// </summary>
	public string getPath(CAudioItem _audioBase) {
		try {
			if ((_audioBase != null) && (_audioBase != this)) {
				string uriBase = this.myBaseUri;
				string path = _audioBase.getCompleteUri();
				if (this.myBaseUri.StartsWith(path)) {
					uriBase = uriBase.Substring(path.Length);
				}
				uriBase = uriBase.Trim('\\');
				string[] parts = uriBase.Split('\\');
				if (parts.Length > 0) {
					return string.Join(" > ", parts);
				}
			}
		} catch (Exception _ex) {
			CLog.logError(GetType().FullName, _ex);
		}
		return "";
	}

	public string getCompleteUri() {
		return getCompleteUri(true);
	}

	/// <summary>
	/// Directories, and calls with _withType false, leave out the extension; the parts are always
	/// joined with a backslash.
	/// </summary>
	public string getCompleteUri(bool _withType) {
		string uri = null;
		try {
			if (this.myIsDir || !_withType) {
				uri = this.myBaseUri + "\\" + this.myName;
			} else {
				uri = this.myBaseUri + "\\" + this.myName + "." + this.myType;
			}
		} catch (Exception _ex) {
			CLog.logError(GetType().FullName, _ex);
		}
		return uri;
	}
}
}
