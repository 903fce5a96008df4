/*
 * Requests the list of archived pictures for one key and hands the caller parallel arrays of
 * picture dates and ids. run queues a single download on a CDownloader. onItemComplete parses the
 * reply, calls the caller's callback and clears it. onAllComplete then runs when the queue is
 * finished. Because the callback field is cleared after a successful parse, the caller is called
 * exactly once per run. That call carries the key and arrays when a reply arrived, or (0, null,
 * null) when nothing was requested or no reply was delivered.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Windows.Threading;
using System.Xml;

using dalnetix;


namespace prileto_net
{
    //---------------------------------------------------------------------
    public class CDownloadCamArchiv
    {
        private int myKey;
        private CQuadEnvironment.DelegateCamArchivComplete myOnComplete;

        private CDownloader myDownloader = null;

        //-----------------------------------------------------------------
        public CDownloadCamArchiv(int _key)
        {
            myKey = _key;
        }
        //-----------------------------------------------------------------
        public void run(string _sessKey, CQuadEnvironment.DelegateCamArchivComplete _onComplete)
        {
            try
            {
                myOnComplete = _onComplete;

                // A key of zero or less requests nothing and goes straight to the completion path,
                // which reports (0, null, null).
                if (myKey > 0)
                {
                    myDownloader = new CDownloader();
                    // No info object is attached because the key is already held in myKey.
                    myDownloader.addDownload("camarch/list/" + myKey.ToString(), onItemComplete, null);
                    myDownloader.run(_sessKey, onAllComplete);
                }
                else
                {
                    // Abbruch, wenn nichts anzufordern ist
                    onAllComplete();
                }
            }
            catch (System.Exception e)
            {
                CLog.logError(e.ToString());
            }
        }

        //-----------------------------------------------------------------
        private void onItemComplete(CDownloadItem _item)
        {
            try
            {
                if (myOnComplete != null)
                {
                    // Both arrays stay null unless the reply's header element announces a usable
                    // count, so the callback can receive nulls even for a parsed reply.
                    string[] timestamp = null;
                    string[] id = null;

                    int row = 0;

                    if (_item._dataBuffer != null && _item._dataBuffer.Length > 0)
                    {
                        using (XmlReader rd = XmlReader.Create(new MemoryStream(_item._dataBuffer)))
                        {
                            rd.MoveToContent();
                            if (!rd.IsEmptyElement)
                            {
                                string parentnode = rd.Name;
                                while (rd.Read())
                                {
                                    if (rd.NodeType == XmlNodeType.EndElement && rd.Name == parentnode)
                                        break;

                                    if (rd.NodeType == XmlNodeType.Element)
                                    {
                                        switch (rd.Name)
                                        {
                                            case "camarch":
                                                {
                                                    int itemCount = int.Parse(rd.GetAttribute("count"));
                                                    // Only counts from 1 to 1000 allocate storage; any
                                                    // other count leaves the arrays null, and every
                                                    // later pic element is then ignored.
                                                    if (itemCount > 0 && itemCount <= 1000)
                                                    {
                                                        timestamp = new string[itemCount];
                                                        id = new string[itemCount];
                                                    }
                                                }
                                                break;

                                            case "pic":
                                                // Pictures beyond the announced count are dropped,
                                                // but row still advances for each one. With count 3
                                                // and five pic elements, only the first three are
                                                // stored.
                                                if (timestamp != null && timestamp.Length > row)
                                                {
                                                    timestamp[row] = rd.GetAttribute("date");
                                                    id[row] = rd.GetAttribute("id");
                                                }
                                                row++;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Clearing the callback after this call stops onAllComplete from sending a
                    // second, empty report for the same run.
                    myOnComplete(myKey, timestamp, id);

                    myOnComplete = null;
                }
            }
            catch (System.Exception e)
            {
                CLog.logError(e.ToString());
            }
        }
        //-----------------------------------------------------------------
        private void onAllComplete()
        {
            try
            {
                // Reached with a callback still set only when onItemComplete did not run or failed
                // before clearing it, so the caller learns the request ended without data.
                if (myOnComplete != null)
                    myOnComplete(0, null, null);

                myDownloader = null;
                myOnComplete = null;
            }
            catch (System.Exception e)
            {
                CLog.logError(e.ToString());
            }
        }

    }
}
