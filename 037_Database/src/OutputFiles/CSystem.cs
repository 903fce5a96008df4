using System.Collections.Generic;
using System.IO;
using System.Text;
using Quadconverter.Datatypes;

namespace Quadconverter.OutputFiles
{
	// writes the home server's files of the upload (hsupload\system, not served to clients): per object the user groups
	// that may use it ("user_*": <external id>|<user-group mask>), the id translations ("trans_*": <external>|<internal>,
	// as in the .lst files), the users, the timers' user groups and the indexes of the files written
	static class CSystem
	{
		public const string system = "\\hsupload\\system\\";
		public static List<string> filelist = new List<string>();
		/// <summary>
		/// Code page 28591 is Latin-1, used for user_stamm.txt and timer.txt.
		/// </summary>
		internal static readonly Encoding latin1 = Encoding.GetEncoding(28591);

		// every file a writer puts into the upload is listed in filelist
		internal static void write(List<string> _lines, string _file, Encoding _enc)
		{
			CFileIO.writeToFile(_lines, _file, _enc);
			filelist.Add(_file);
		}

		internal static void write(List<string> _lines, string _file)
		{
			write(_lines, _file, CFileIO.encoding);
		}

		// copies a source file into the upload; a source that is not there is left out
		internal static bool copy(string _src, string _file)
		{
			// A missing source yields false and no filelist entry. Callers use the result as a
			// flag (UseComponents, hasIcons_zip).
			if (!File.Exists(_src)) return false;
			string dst = CFileIO.local(CConfig.OutputPath + _file);
			CLog.logInfo("COPY '" + _src + "' to '" + dst + "'");
			CFileIO.checkDirs(dst);
			// Overwrites a file left from an earlier copy.
			File.Copy(_src, dst, true);
			filelist.Add(_file);
			return true;
		}

		internal static void merge(List<string> _sources, string _file)
		{
			// Missing sources are dropped. If none remain, no zip is written and nothing is
			// listed.
			_sources = _sources.FindAll(File.Exists);
			if (_sources.Count == 0) return;
			CFileIO.mergeZip(_sources, _file);
			filelist.Add(_file);
		}

		// _used is keyed by internal ids; KOs (_byExternal) by external ones
		private static List<string> trans(Dictionary<long, ulong> _used, Dictionary<long, long> _intToExt, bool _byExternal)
		{
			List<string> lines = new List<string>();
			foreach (KeyValuePair<long, long> ie in _intToExt)
			{
				// The line is always external|internal; only the lookup key changes. Internal 5
				// mapped to external 1001 gives "1001|5".
				if (_used.ContainsKey(_byExternal ? ie.Value : ie.Key))
					lines.Add(ie.Value + "|" + ie.Key);
			}
			return lines;
		}

		private static List<string> user(Dictionary<long, ulong> _used, Dictionary<long, long> _intToExt)
		{
			List<string> lines = new List<string>();
			foreach (KeyValuePair<long, ulong> u in _used)
			{
				// Without a map, keys are written as they are (KO masks already keyed by external
				// id, timer ids).
				if (_intToExt == null)
					lines.Add(u.Key + "|" + u.Value);
				else if (_intToExt.ContainsKey(u.Key))
					lines.Add(_intToExt[u.Key] + "|" + u.Value);
			}
			return lines;
		}

		public static void write_user_ko(Dictionary<long, ulong> _kos) { write(user(_kos, null), system + "user_ko.txt"); }
		public static void write_trans_ko(Dictionary<long, ulong> _kos) { write(trans(_kos, CConvert.internalToExternalKOs, true), system + "trans_ko.txt"); }

		public static void write_trans_arch(Dictionary<long, ulong> _archs)
		{
			List<string> lines = new List<string>();   // <external>|<internal>|<columns>, as in archive.lst
			foreach (KeyValuePair<long, long> ie in CConvert.internalToExternalArchives)
			{
				if (_archs.ContainsKey(ie.Key))
					lines.Add(ie.Value + "|" + ie.Key + "|" + CConvert.internalArchivesToSpalten[ie.Key]);
			}
			write(lines, system + "trans_arch.txt");
		}
		public static void write_user_arch(Dictionary<long, ulong> _archs) { write(user(_archs, CConvert.internalToExternalArchives), system + "user_arch.txt"); }

		public static void write_trans_msg(Dictionary<long, ulong> _msgs) { write(trans(_msgs, CConvert.internalToExternalMsgs, false), system + "trans_msg.txt"); }
		public static void write_user_msg(Dictionary<long, ulong> _msgs) { write(user(_msgs, CConvert.internalToExternalMsgs), system + "user_msg.txt"); }

		public static void write_trans_camarch(Dictionary<long, ulong> _cams) { write(trans(_cams, CConvert.internalToExternalCamArchs, false), system + "trans_camarch.txt"); }
		public static void write_user_camarch(Dictionary<long, ulong> _cams) { write(user(_cams, CConvert.internalToExternalCamArchs), system + "user_camarch.txt"); }

		public static void write_trans_scene(Dictionary<long, ulong> _scenes) { write(trans(_scenes, CConvert.internalToExternalScenes, false), system + "trans_scene.txt"); }
		public static void write_user_scenes(Dictionary<long, ulong> _scenes) { write(user(_scenes, CConvert.internalToExternalScenes), system + "user_scenes.txt"); }

		public static void write_trans_sequence(Dictionary<long, ulong> _seqs) { write(trans(_seqs, CConvert.internalToExternalSequences, false), system + "trans_sequence.txt"); }
		public static void write_user_sequences(Dictionary<long, ulong> _seqs) { write(user(_seqs, CConvert.internalToExternalSequences), system + "user_sequences.txt"); }

		// <id>|<name>|<password>|<user group 1..60>|<su>|<rsy>|<rsu>|<rno>|<caption> (flags 1/0)
		public static void write_user_stamm(List<CUser> _users)
		{
			List<string> lines = new List<string>();
			foreach (CUser u in _users)
			{
				lines.Add(u.id + "|" + u.name + "|" + u.pw + "|" + u.usergrp + "|" + (u.su ? 1 : 0) + "|" + (u.rsy ? 1 : 0)
					+ "|" + (u.rsu ? 1 : 0) + "|" + (u.rno ? 1 : 0) + "|" + u.caption);
			}
			write(lines, system + "user_stamm.txt", latin1);
		}

		// the files the clients write at run time: favorites and URLs per user group, user data of remanent plug-in instances
		public static void write_index_var(List<CUser> _users)
		{
			List<string> lines = new List<string>();
			foreach (CUser u in _users)
			{
				string fav = CClient.hsupload + "\\favorites\\usergroup_" + u.usergrp + ".xml";
				// One favorites/urls pair per user group; later users of the same group are
				// skipped.
				if (lines.Contains(fav)) continue;
				lines.Add(fav);
				lines.Add(CClient.hsupload + "\\urls\\usergroup_" + u.usergrp + ".xml");
			}
			foreach (CPluginInstance inst in CReader.pluginInstances)
			{
				if (inst.parentPlugin.remanent)
					lines.Add(CClient.hsupload + "\\plugins\\userdef\\" + CPlugins.instanceFile(inst));
			}
			write(lines, system + "index_var.txt");
		}

		// every file of this upload
		public static void write_index_fix(List<CUser> _users)
		{
			// A snapshot, so index_fix.txt does not list itself. Anything written after this call
			// is missing, so it must run last.
			write(new List<string>(filelist), system + "index_fix.txt");
		}

		// <timer id>|<user-group mask>
		public static void write_user_uhr()
		{
			write(user(CConvert.timerToUsergroups, null), system + "user_uhr.txt");
		}
	}
}
