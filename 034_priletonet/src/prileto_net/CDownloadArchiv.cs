/*
 * Fetches archived statistics for several keys and turns each server reply into per-block count,
 * sum, min and max arrays. run queues one request per key on a CDownloader and starts it. The
 * downloader then calls onItemComplete once per successful reply. When the queue is finished it
 * calls onAllComplete. Both caller callbacks are stored in fields between run and the end of the
 * queue, and onAllComplete clears them at the end, so each instance reports one run.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Windows.Threading;
using System.Xml;

using dalnetix;


namespace prileto_net
{
    //---------------------------------------------------------------------
    public class CDownloadArchiv
    {
        /// <summary>
        /// Holds DateTime.MaxValue until the constructor stores the real start; run formats it into
        /// every request path.
        /// </summary>
        private DateTime myStart = DateTime.MaxValue;
        private int myBlockSize;
        private int myBlockCount;
        /// <summary>
        /// myKeys and myPrec are read by the same index in run, so entry i of myPrec is the
        /// precision sent with key i.
        /// </summary>
        private int[] myKeys;
        private int[] myPrec;
        private CQuadEnvironment.DelegateArchivItemComplete myOnItemComplete;
        private CQuadEnvironment.DelegateArchivComplete myOnComplete;

        private CDownloader myDownloader = null;
        /// <summary>
        /// A format with "." as decimal separator, so the sum, min and max attributes parse the
        /// same way under any UI culture.
        /// </summary>
        System.Globalization.NumberFormatInfo nfi = null;

        //-----------------------------------------------------------------
        public CDownloadArchiv(DateTime _start, int _blockSize, int _blockCount, int[] _keys, int[] _prec)
        {
            try
            {
                myStart = _start;
                myBlockSize = _blockSize;
                myBlockCount = _blockCount;
                myKeys = _keys;
                myPrec = _prec;

                nfi = new NumberFormatInfo();
                nfi.NumberDecimalSeparator = ".";
            }
            catch (System.Exception e)
            {
                CLog.logError(e.ToString());
            }
        }
        //-----------------------------------------------------------------
        public void run(string _sessKey, CQuadEnvironment.DelegateArchivItemComplete _onItemComplete, CQuadEnvironment.DelegateArchivComplete _onComplete)
        {
            try
            {
                myOnItemComplete = _onItemComplete;
                myOnComplete = _onComplete;

                // Two-digit year, month, day, hour and minute, giving a ten-character path segment
                // with no separators.
                string date = myStart.ToString("yyMMddHHmm");

                // With no keys nothing is downloaded, but onAllComplete still runs so the caller's
                // completion callback fires.
                if (myKeys != null && myKeys.Length > 0)
                {
                    myDownloader = new CDownloader();

                    // Each key is passed as the item's info object so onItemComplete can tell
                    // which key a reply belongs to. Example: key 7, block size 60, block count 24,
                    // precision 2 and date segment D give "arch/7/D/60/24/2".
                    for (int key = 0; key < myKeys.Length; key++)
                        myDownloader.addDownload("arch/" + myKeys[key].ToString() + "/" + date + "/" + myBlockSize + "/" + myBlockCount + "/" + myPrec[key], onItemComplete, myKeys[key], null);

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
                if (myOnItemComplete != null)
                {
                    // Arrays are sized by the requested block count, and rows are stored in the
                    // order they appear in the reply. Blocks with no row keep 0 in all four
                    // arrays.
                    int[] count = new int[myBlockCount];
                    double[] sum = new double[myBlockCount];
                    double[] min = new double[myBlockCount];
                    double[] max = new double[myBlockCount];

                    // Recovers the key stored by addDownload in run.
                    int key = (int)_item._info;
                    int row = 0;

                    // An empty or missing buffer skips parsing, and the callback still receives
                    // the key with all-zero arrays.
                    if (_item._dataBuffer != null && _item._dataBuffer.Length > 0)
                    {
                        using (XmlReader rd = XmlReader.Create(new MemoryStream(_item._dataBuffer)))
                        {
                            rd.MoveToContent();
                            if (!rd.IsEmptyElement)
                            {
                                // Only the children of the root element are scanned; reading stops
                                // at the root's closing tag.
                                string parentnode = rd.Name;
                                while (rd.Read())
                                {
                                    if (rd.NodeType == XmlNodeType.EndElement && rd.Name == parentnode)
                                        break;

                                    if (rd.NodeType == XmlNodeType.Element)
                                    {
                                        switch (rd.Name)
                                        {
                                            case "row":
                                                // Each row element fills the next block slot from
                                                // its count, sum, min and max attributes.
                                                count[row] = int.Parse(rd.GetAttribute("count"));
                                                sum[row] = double.Parse(rd.GetAttribute("sum"), nfi);
                                                min[row] = double.Parse(rd.GetAttribute("min"), nfi);
                                                max[row] = double.Parse(rd.GetAttribute("max"), nfi);
                                                row++;
                                                break;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Called once per key, in queue order, on the thread the downloader dispatches
                    // to.
                    myOnItemComplete(key, count, sum, min, max);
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
                if (myOnComplete != null)
                    myOnComplete();

                // Dropping the downloader and both callbacks means later downloader events cannot
                // reach the caller again.
                myDownloader = null;
                myOnItemComplete = null;
                myOnComplete = null;
            }
            catch (System.Exception e)
            {
                CLog.logError(e.ToString());
            }
        }

    }
}
