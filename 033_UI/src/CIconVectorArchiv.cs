/*
 * Builds WPF Canvas icons from XAML files stored inside zip archives, and pools finished canvases
 * for reuse. Archives are registered first with addArchiv. getIcon then finds an entry by name,
 * searching the archives in the order they were added, and caches its bytes in memory. buildIcon
 * parses those bytes into a Canvas. getDepotIcon and returnDepotIcon form a pool: the first hands
 * out a canvas that was given back earlier, or builds a new one, and the second puts a canvas back
 * for later callers under the same icon name.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;

using ICSharpCode.SharpZipLib.Zip;

using System.Xml;
using System.IO;
using System.Windows.Markup;

namespace dalnetix
{
    class CIconVectorArchiv
    {
        private string archName = "";
        /// <summary>
        /// Archives are searched in insertion order, so when two archives hold the same entry name,
        /// the one added first wins.
        /// </summary>
        private List<ZipFile> zipList;
        /// <summary>
        /// Holds the decompressed bytes of each icon found, keyed by the name the caller asked for.
        /// The same MemoryStream instance is handed out on every hit.
        /// </summary>
        private Dictionary<string, System.IO.MemoryStream> cache;
        /// <summary>
        /// Pool of canvases given back through returnDepotIcon, one list per icon name. A list can
        /// stay empty after all of its canvases have been handed out again.
        /// </summary>
        private Dictionary<string, List<Canvas>> depot;

        /// <summary>
        /// These counters are only incremented here. cntDepotSize goes up on each return and down
        /// on each reuse, so it equals the number of canvases currently pooled.
        /// </summary>
        private int cntCreate;
        private int cntCreateNull;
        private int cntDepotGet;
        private int cntDepotReturn;
        private int cntDepotSize;
        private int cntDepotListen;
        private int infoCounter;

        internal CIconVectorArchiv()
        {
            zipList = new List<ZipFile>();
            cache = new Dictionary<string, System.IO.MemoryStream>();
            depot = new Dictionary<string, List<Canvas>>();
        }


        /// <summary>
        /// Opens a zip archive from a stream and appends it to the search list. If the data cannot
        /// be read as a zip, the error is logged and nothing is added.
        /// </summary>
        internal void addArchiv(Stream _archData)
        {
            try
            {
                ZipFile archiv = new ZipFile(_archData);
                zipList.Add(archiv);
            }
            catch (Exception e)
            {
                CLog.logError("Quad", e);
            }
        }


        /// <summary>
        /// Same as the stream overload, but opens the archive from a file path. The path is
        /// included in the error log if opening fails.
        /// </summary>
        internal void addArchiv(string _archFile)
        {
            try
            {
                ZipFile archiv = new ZipFile(_archFile);
                zipList.Add(archiv);
            }
            catch (Exception e)
            {
                CLog.logError("Quad", _archFile, e);
            }
        }


        /// <summary>
        /// Reuses the oldest pooled canvas for this name if there is one, and otherwise parses a
        /// new one from the archive. Returns null if building fails, because that error is caught
        /// and logged.
        /// </summary>
        internal Canvas getDepotIcon(string _iconName)
        {
            Canvas retCanvas = null;
            try
            {
                cntDepotGet++;
                if (depot.ContainsKey(_iconName))
                {
                    List<Canvas> iconList = depot[_iconName];

                    if (iconList.Count > 0)
                    {
                        retCanvas = iconList[0];
                        iconList.RemoveAt(0);

                        cntDepotSize--;
                    }
                    else
                    {
                        retCanvas = buildIcon(_iconName);
                    }
                }
                else
                {
                    retCanvas = buildIcon(_iconName);
                }
            }
            catch (Exception e)
            {
                CLog.logError("Quad", "getDepotIcon: " + _iconName, e);
            }

            return retCanvas;
        }


        /// <summary>
        /// Puts a canvas into the pool under the given name, creating the list on the first return
        /// for that name. A later getDepotIcon with the same name hands this instance out again.
        /// </summary>
        internal void returnDepotIcon(string _iconName, Canvas _icoCanvas)
        {
            try
            {
                // Clears any transform a previous user applied, so the next caller receives the
                // canvas untransformed.
                _icoCanvas.RenderTransform = null;
                cntDepotReturn++;
                cntDepotSize++;

                if (depot.ContainsKey(_iconName))
                {
                    List<Canvas> iconList = depot[_iconName];

                    iconList.Add(_icoCanvas);
                }
                else
                {
                    List<Canvas> myIconList = new List<Canvas>();
                    myIconList.Add(_icoCanvas);
                    depot[_iconName] = myIconList;
                    cntDepotListen++;
                }
            }
            catch (Exception e)
            {
                CLog.logError("Quad", "returnDepotIcon: " + _iconName, e);
            }
        }


        /// <summary>
        /// Parses the XAML for the name into a Canvas. If the root element is not a Canvas, the
        /// cast throws, the error is logged and null is returned.
        /// </summary>
        private Canvas buildIcon(string _iconName)
        {
            Canvas icon = null;
            try
            {
                Stream data = getIcon(_iconName);
                if (data == null)
                {
                    // An unknown name falls back to the "dummy.xaml" entry. If that entry is also
                    // missing, XmlReader.Create receives null and throws, and the method returns
                    // null.
                    data = getIcon("dummy.xaml");
                }

                XmlReader reader = XmlReader.Create(data);
                icon = (Canvas)XamlReader.Load(reader);
            }
            catch (Exception e)
            {
                CLog.logError("Quad", "buildIcon: " + _iconName, e);
            }
            return icon;
        }


        /// <summary>
        /// Returns a stream positioned at the start of the named entry, reading from the cache or
        /// else from the first archive that contains it. Returns null when no archive has the entry
        /// or reading fails, and counts those misses in cntCreateNull.
        /// </summary>
        internal System.IO.Stream getIcon(string _iconName)
        {
            try
            {
                cntCreate++;
                System.IO.MemoryStream myStream = null;

                if (cache.ContainsKey(_iconName))
                {
                    myStream = cache[_iconName];
                    // The cached stream was left at its end by the last reader, so it is rewound
                    // before being shared again.
                    myStream.Seek(0, System.IO.SeekOrigin.Begin);
                    return myStream;
                }

                ZipFile zipFile = null;
                int entryPos = 0;
                foreach (ZipFile zip in zipList)
                {
                    // SharpZipLib's second argument makes the name match case-insensitive; a
                    // negative result means the entry is not in this archive.
                    entryPos = zip.FindEntry(_iconName, true);
                    if (entryPos >= 0)
                    {
                        zipFile = zip;
                        break;
                    }
                }

                if (zipFile != null)
                {
                    System.IO.Stream zipData = zipFile.GetInputStream(entryPos);
                    myStream = new System.IO.MemoryStream();
                    // Copies the decompressed entry in chunks of 10000 bytes until Read returns 0,
                    // so the whole entry ends up in memory regardless of its size.
                    byte[] byteArray = new byte[10000];
                    int numbersOfBytes = zipData.Read(byteArray, 0, 10000);
                    while (numbersOfBytes > 0)
                    {
                        myStream.Write(byteArray, 0, numbersOfBytes);
                        numbersOfBytes = zipData.Read(byteArray, 0, 10000);
                    }
                    // Only successful lookups are cached, so a missing name searches all archives
                    // again on every call.
                    cache[_iconName] = myStream;
                    myStream.Seek(0, System.IO.SeekOrigin.Begin);
                    return myStream;
                }
            }
            catch (Exception e)
            {
                CLog.logError("Quad", "getIcon: " + _iconName, e);
            }
            cntCreateNull++;
            return null;
        }
    }
}
