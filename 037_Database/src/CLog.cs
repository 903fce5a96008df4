/*
 * Sends log messages to a text window, to two append-only files and, for errors, to the in-memory
 * experteList. init must run first: it truncates both files and creates experteList, which
 * logError adds to on every call. logError also raises the project's global status. Every logError
 * overload funnels into the six-argument one.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Quadconverter
{
    class CLog
    {
        private static string myErrPath = null;
        private static string myInfoPath = null;
		public static List<string[]> experteList;
		//experteList[*][0] => ERROR=2, WARNING=1, INFO=0
		//experteList[*][1] => errorKey
		//experteList[*][2] => ladtext(Latin1)
		//experteList[*][3] => typ

		public enum Errortype
		{
			info=0,
			warning=1,
			fatal=2
		}

		public enum Itemtype
		{
			none = 0,
			action = 1,
			actioncmd = 2,
			device = 3,
			floor = 4,
			function = 5,
			functiondevice = 6,
			menu = 7,
			myTouchButton = 8,
			myTouchButtons = 9,
			plugin = 10,
			pluginInstance = 11,
			room = 12,
			slot = 13,
			template = 14,
			timer = 15,
			user = 16,
			archiv = 17,
			msgarchiv =18,
			browser = 19
		}

		/// <summary>
		/// Creating the two files empties any log left from a previous run.
		/// </summary>
		public static void init(string _errorPath, string _infoPath)
		{
			myErrPath = _errorPath;
			System.IO.File.Create(myErrPath).Close();
			myInfoPath = _infoPath;
			System.IO.File.Create(myInfoPath).Close();
			logInfo("STARTING...");
			logInfo("Quadtransfer Version: " + CConfig.Version);
			experteList = new List<string[]>();
		}

		public static void logError(string _msg, Errortype _errortype, string _key, Itemtype _type, long _id)
		{
			logError(_msg, _errortype, _key, _type, _id.ToString(), "");
		}

		public static void logError(string _msg, Errortype _errortype, string _key, Itemtype _type, long _id, string _opt)
		{
			logError(_msg, _errortype, _key, _type, _id.ToString(), _opt);
		}

		public static void logError(string _msg, Errortype _errortype, string _key, Itemtype _type, string _id)
		{
			logError(_msg, _errortype, _key, _type, _id, "");
		}
		
        public static void logError(string _msg, Errortype _errortype, string _key, Itemtype _type, string _id, string _opt)
        {
			// Each entry holds six strings: [4] is the item id and [5] the optional text. Line
			// breaks and '|' in the message become spaces, so the stored text contains neither.
			experteList.Add(new string[6] {((int)_errortype).ToString(), _key, _msg.Replace('\r', ' ').Replace('\n', ' ').Replace('|', ' '), ((int)_type).ToString(), _id, _opt});

			string errHead = "";
			// The status only ever rises. A warning lifts 0 to 1 and leaves 2 alone, a fatal error
			// always sets 2, and info leaves it as it is.
			if (_errortype == Errortype.warning)
			{
				if (OutputFiles.CProject.globalStatus == 0)
				{
					OutputFiles.CProject.globalStatus = 1;
				}
				errHead = "WARNING: "; 
			}
			if (_errortype == Errortype.fatal)
			{
				OutputFiles.CProject.globalStatus = 2;
				errHead = "FATAL ERROR: "; 
			}

			Form1.form.writeStr(errHead + _msg, ((int)_errortype));

			// Failures while writing the file are swallowed, so they do not propagate out of
			// logError. The lock serialises writers that share this path string.
			try
			{
				if (myErrPath != null && myErrPath.Length>0)
				{
					lock (myErrPath)
					{
						StreamWriter textWriter = File.AppendText(myErrPath);
						try
						{
							// Each record is a separator line carrying the current time, followed
							// by the message.
							textWriter.WriteLine("---------- " + DateTime.Now.ToString());
							textWriter.WriteLine(_msg);
						}
						finally
						{
							textWriter.Close();
						}
					}
				}
			}
			catch
			{
			}
        }

        /// <summary>
        /// Unlike logError, this shows level 0 in the window, touches neither experteList nor the
        /// status, and writes to the info file with the same record layout.
        /// </summary>
        public static void logInfo(string _msg)
        {
			Form1.form.writeStr(_msg, 0);
			try
			{
				if (myInfoPath != null && myInfoPath.Length > 0)
				{
					lock (myInfoPath)
					{
						StreamWriter textWriter = File.AppendText(myInfoPath);
						try
						{
							textWriter.WriteLine("---------- " + DateTime.Now.ToString());
							textWriter.WriteLine(_msg);
							textWriter.Flush();
						}
						finally
						{
							textWriter.Close();
						}
					}
				}
			}
			catch (Exception)
			{
			}
        }

        public static void showInfo()
        {
            try { System.Diagnostics.Process.Start("notepad", myInfoPath); }
            catch (System.ComponentModel.Win32Exception) { } // no notepad outside Windows
        }

        public static void showError()
        {
            try { System.Diagnostics.Process.Start("notepad", myErrPath); }
            catch (System.ComponentModel.Win32Exception) { } // no notepad outside Windows
        }
    }
}
