/*
 * A static logger that appends timestamped, framed entries to an error file and an info file. init
 * must set the paths before anything is written. While a path is null or empty, the matching log
 * calls do nothing. Before each write, a file larger than 500000 bytes is renamed to a ".bak"
 * copy, which replaces any earlier one. All I/O errors are swallowed, so logging never throws to
 * the caller.
 */
using System;
using System.IO;

namespace dalnetix
{
    public static class CLog
    {
        private static string myErrPath;
        private static string myInfoPath;

        public static void init(string _errorPath, string _infoPath)
        {
            myErrPath = _errorPath;
            myInfoPath = _infoPath;
            // Writes an opening entry to each file right away, which also creates or rotates them.
            logError("START", "Starting Error-Log", null);
            logInfo("START", "Starting Info-Log");
        }

        /// <summary>
        /// Main error writer; every other logError overload ends up here. Writes a header frame,
        /// the message and, if given, the exception text below a dashed separator.
        /// </summary>
        public static void logError(string _module, string _msg, Exception _ex)
        {
            try
            {
                // An empty or unset path disables error logging entirely.
                if ((myErrPath != null) && (myErrPath.Length > 0))
                {
                    lock (myErrPath)
                    {
                        checkFile(myErrPath);
                        StreamWriter myWriter = File.AppendText(myErrPath);
                        try
                        {
                            string head = "================================";
                            string bott = "--------------------------------";
                            // The frames widen by one character per module-name character. For
                            // example, the module "START" (5 chars) gives 32 + 5 = 37 '='
                            // characters.
                            for (int i = 0; i < _module.Length; i++)
                            {
                                head += "=";
                                bott += "-";
                            }
                            myWriter.WriteLine(head);
                            myWriter.WriteLine("--- " + _module + " --- " + DateTime.Now.ToString() + " ---");
                            myWriter.WriteLine(head);

                            myWriter.WriteLine(_msg);

                            if (_ex != null)
                            {
                                myWriter.WriteLine(bott);
                                myWriter.WriteLine(_ex.ToString());
                            }
                            myWriter.WriteLine("");
                        }
                        finally
                        {
                            myWriter.Close();
                        }
                    }
                }
            }
            catch {}
        }


        public static void logError(string _msg)
        {
            logError("Error", _msg, null);
        }


        /// <summary>
        /// The exception text goes in as the message, so it is written without the dashed separator
        /// that _ex would add.
        /// </summary>
        public static void logError(string _module, Exception _ex)
        {
            logError(_module, _ex.ToString(), null);
        }


        /// <summary>
        /// _level is ignored by this and every other level overload; all of them write the same
        /// entry as the overload without a level.
        /// </summary>
        public static void logError(int _level, string _module, Exception _ex)
        {
            logError(_module, _ex.ToString(), null);
        }


        public static void logError(int _level, string _module, string _msg, Exception _ex)
        {
            logError(_module, _msg, _ex);
        }


        public static void logError(int _level, string _module, string _msg)
        {
            logError(_module, _msg, null);
        }


        /// <summary>
        /// Works like logError but without an exception section, writing to the info path.
        /// </summary>
        public static void logInfo(string _module, string _msg)
        {
            try
            {
                if ((myInfoPath != null) && (myInfoPath.Length > 0))
                {
                    lock (myInfoPath)
                    {
                        checkFile(myInfoPath);
                        StreamWriter myWriter = File.AppendText(myInfoPath);
                        try
                        {
                            string head = "================================";
                            for (int i = 0; i < _module.Length; i++)
                            {
                                head += "=";
                            }
                            myWriter.WriteLine(head);
                            myWriter.WriteLine("--- " + _module + " --- " + DateTime.Now.ToString() + " ---");
                            myWriter.WriteLine(head);
                            myWriter.WriteLine(_msg);
                            myWriter.WriteLine("");
                        }
                        finally
                        {
                            myWriter.Close();
                        }
                    }
                }
            } 
            catch { }
        }


        public static void logInfo(string _msg)
        {
            logInfo("Info", _msg);
        }


        public static void logInfo(int _level, string _module, string _msg)
        {
            logInfo(_module, _msg);
        }


        /// <summary>
        /// Rotates the log before a write. At 500000 bytes or less nothing happens; above that, the
        /// file is moved to path + ".bak", so the next append starts a fresh file.
        /// </summary>
        private static void checkFile(string _path)
        {
            try
            {
                if (File.Exists(_path))
                {
                    FileInfo myFInfo = new FileInfo(_path);
                    // For example, a 600000-byte log is moved to the backup, and any older backup
                    // is deleted first because File.Move will not overwrite.
                    if (myFInfo.Length > 500000)
                    {
                        if (File.Exists(_path + ".bak"))
                        {
                            File.Delete(_path + ".bak");
                        }
                        File.Move(_path, _path + ".bak");
                    }
                }
            }
            catch { }
        }
    }
}
