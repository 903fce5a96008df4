/*
 * Reads input lists from under CConfig.ProjectPath, writes and copies output under
 * CConfig.OutputPath, and merges zip archives into one. Each path is built from the configured
 * root plus a backslash-separated relative name and passed through local to get system separators.
 * Before any write, checkDirs creates the missing parent directories.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace Quadconverter
{
    static class CFileIO
    {
        public static Encoding encoding = Encoding.ASCII;
        public const int BufferSize = 4096;
        public const int IconsArchiveCapacity = 256;
        public static string zipExtractingPath = "\\temp\\zip\\";

        /// <summary>
        /// Joins the lines with the platform newline, adds one more at the end, and overwrites any
        /// existing file. With the ASCII default, characters outside ASCII are written as '?'. An
        /// empty list gives a file that holds only a newline.
        /// </summary>
        public static void writeToFile(List<string> _content, string _filename)
        {
            string fullFilename = local(CConfig.OutputPath + _filename);
            CLog.logInfo("WRITE file: " + fullFilename);
            checkDirs(fullFilename);

			System.IO.File.WriteAllText(fullFilename, string.Join(Environment.NewLine, _content.ToArray()) + Environment.NewLine, encoding);
        }

        public static void writeToFile(List<string> _content, string _filename, Encoding _enc)
        {
            string fullFilename = local(CConfig.OutputPath + _filename);
            CLog.logInfo("WRITE file: " + fullFilename);
            checkDirs(fullFilename);

			System.IO.File.WriteAllText(fullFilename, string.Join(Environment.NewLine, _content.ToArray()) + Environment.NewLine, _enc);
		}

		/// <summary>
		/// Both names are relative to the output path, and an existing destination is overwritten.
		/// </summary>
		public static void copyFile(string _fileSrc, string _fileDst)
		{
            string fullFileSrc= local(CConfig.OutputPath + _fileSrc);
			string fullFileDst = local(CConfig.OutputPath + _fileDst);
			checkDirs(fullFileDst);
            System.IO.File.Copy(fullFileSrc, fullFileDst, true);
		}

        /// <summary>
        /// A missing file is not an error here: the method returns an empty list and logs nothing.
        /// </summary>
        public static List<string> readFromFile(string _filename)
        {
            string fullFilename = local(CConfig.ProjectPath + _filename);
            if(System.IO.File.Exists(fullFilename))
            {
                CLog.logInfo("READ file: " + fullFilename);
                return new List<string>(System.IO.File.ReadAllLines(fullFilename, encoding));
            }

			return new List<string>();
        }
        
        // the code joins paths with '\\'; elsewhere than on Windows they take the system's separator
        public static string local(string _path)
        {
            return _path.Replace('\\', Path.DirectorySeparatorChar);
        }

        public static void checkDirs(string _path)
        {
            String dirName = System.IO.Path.GetDirectoryName(_path);
            if (!System.IO.Directory.Exists(dirName))
            {
                System.IO.Directory.CreateDirectory(dirName);
            }
        }
        /// <summary>
        /// Source paths are opened as given, without the output root. Entries are deduplicated by
        /// name across all sources, so the first archive holding a name wins and later entries with
        /// that name are skipped. Only the entry name is carried over. The returned names are in
        /// the order they were written.
        /// </summary>
        public static List<string> mergeZip(List<string> _sources, string _target)
        {
            // 256 is only the initial capacity, not a limit.
            List<string> filenames = new List<string>(IconsArchiveCapacity);
            byte[] buffer = new byte[BufferSize];
            int bytesRead = 0;

			checkDirs(local(CConfig.OutputPath + _target));
            using (ZipOutputStream targetOutputStream = new ZipOutputStream(File.Create(local(CConfig.OutputPath + _target))))
            {
                targetOutputStream.SetLevel(9); // 0-9, 9 being the highest level of compression
                foreach (string source in _sources)
                {
					CLog.logInfo("MERGE '" + source + "' to '" + _target + "'");
					using (ZipInputStream inputStream = new ZipInputStream(File.OpenRead(source)))
					{
						ZipEntry entry;
						while ((entry = inputStream.GetNextEntry()) != null)
						{
							if (!filenames.Contains(entry.Name))
							{
								filenames.Add(entry.Name);

								targetOutputStream.PutNextEntry(new ZipEntry(entry.Name));

								while ((bytesRead = inputStream.Read(buffer, 0, buffer.Length)) > 0)
								{
									targetOutputStream.Write(buffer, 0, bytesRead);
								}
							}
						}
					}
				}
            }
            return filenames;
        }
    }
}
