/*
 * Runs a queue of downloads one after another and delivers each result through the item's own
 * callback on the client canvas's dispatcher thread. addDownload only enqueues items. run creates
 * the WebClient, builds the server URL prefix and calls tryDownload. tryDownload takes the next
 * item and either reads it from a local file, then moves on, or starts an asynchronous web
 * request. For web requests, onDownloadDataCompleted delivers the result and calls tryDownload
 * again. When the queue is empty, the all-complete callback is dispatched. haltDownload empties
 * the queue and drops that callback, so no further completion is reported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Threading;

using dalnetix;


namespace prileto_net
{
    //---------------------------------------------------------------------
    internal class CDownloader
    {
        public delegate void dlgOnDownloadComplete(CDownloadItem _item);
        public delegate void dlgOnAllComplete();

        private System.Net.WebClient webClient = null;
        /// <summary>
        /// A FIFO queue, so results arrive in the order the items were added.
        /// </summary>
        private Queue<CDownloadItem> itemList = null;
        private dlgOnAllComplete onAllComplete = null;
        private string mySessKey = null;
        private string myUrlPräfix = null;
        /// <summary>
        /// The path of the item in progress, kept only so error logs can name it.
        /// </summary>
        private string activeDownload = "";


        //-----------------------------------------------------------------
        public CDownloader()
        {
            itemList = new Queue<CDownloadItem>();
        }

        //-----------------------------------------------------------------
        public void addDownload(string _url, dlgOnDownloadComplete _onDownloadComplete, string _alternate)
        {
            try
            {
                CDownloadItem item = new CDownloadItem();
                item._url = _url;
                item._onDownloadComplete = _onDownloadComplete;
                item._alternate = _alternate;

                itemList.Enqueue(item);
            }
            catch (System.Exception e)
            {
                CLog.logError(e.ToString());
            }
        }
        //-----------------------------------------------------------------
        public void addDownload(string _url, dlgOnDownloadComplete _onDownloadComplete, object _info, string _alternate)
        {
            try
            {
                CDownloadItem item = new CDownloadItem();
                item._url = _url;
                item._onDownloadComplete = _onDownloadComplete;
                // The info object travels with the item unchanged, letting a callback tell items
                // with the same handler apart.
                item._info = _info;
                item._alternate = _alternate;

                itemList.Enqueue(item);
            }
            catch (System.Exception e)
            {
                CLog.logError(e.ToString());
            }
        }
        //-----------------------------------------------------------------
        public void run(string _sessKey, dlgOnAllComplete _onAllComplete)
        {
            try
            {
                mySessKey = _sessKey;
                onAllComplete = _onAllComplete;

                webClient = new System.Net.WebClient();
                webClient.DownloadDataCompleted += new DownloadDataCompletedEventHandler(onDownloadDataCompleted);
                // Built when run starts, so server address or port changes made before run take
                // effect for the whole queue.
                myUrlPräfix = "http://" + CConfig.homeServerIp + ":" + CConfig.homeServerPort + "/quad/";
                
                tryDownload();
            }
            catch (System.Exception e)
            {
                CLog.logError(e.ToString());
            }
        }

        //-----------------------------------------------------------------
        private void tryDownload()
        {
            try
            {
                try
                {
                    // An empty queue is the normal end, including a downloader that was run
                    // without any items.
                    if (itemList.Count > 0)
                    {
                        CDownloadItem item = itemList.Dequeue();

                        // A non-empty alternate is a path prefix: the item is read synchronously
                        // from the local file alternate+url instead of the server.
                        if (item._alternate != null && item._alternate.Length > 0)
                        {
                            string localFileName = item._alternate + item._url;
                            activeDownload = localFileName;
                            item._dataBuffer = System.IO.File.ReadAllBytes(localFileName);

                            // Invoke blocks until the callback has finished on the dispatcher
                            // thread, so callbacks never overlap.
                            if (item._onDownloadComplete != null)
                                CMain._item.clientCanvas.Dispatcher.Invoke(DispatcherPriority.Normal, item._onDownloadComplete, item);
                            // Local items recurse directly to the next item because no async
                            // completion event will follow them.
                            tryDownload();
                        }
                        else
                        {
                            // The session key is appended as the whole query string. Example: item
                            // "msg/12/50" becomes prefix + "msg/12/50?" + session key.
                            string url = myUrlPräfix + item._url + "?" + mySessKey;
                            activeDownload = myUrlPräfix + item._url;
                            System.Uri downloadUri = new System.Uri(url);

                            // The item is passed as the user state so the completion handler knows
                            // which request finished; the next item waits for that event.
                            webClient.DownloadDataAsync(downloadUri, item);
                        }
                    }
                    else
                    {
                        if (onAllComplete != null) // fertig
                            CMain._item.clientCanvas.Dispatcher.Invoke(DispatcherPriority.Normal, onAllComplete);
                    }

                }
                catch (System.Exception e)
                {
                    CLog.logError(activeDownload + "\r\n" + e.ToString());
                    // The callback is captured first because haltDownload sets the field to null.
                    // The caller is still told the queue ended even though the rest of the items
                    // are discarded.
                    dlgOnAllComplete allComplete = onAllComplete;
                    haltDownload();
                    if (allComplete != null) // fertig
                        CMain._item.clientCanvas.Dispatcher.Invoke(DispatcherPriority.Normal, allComplete);
                }
            }
            catch
            {
            }
        }

        //-----------------------------------------------------------------
        private void onDownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            try
            {
                try
                {
                    // A cancelled or empty result skips the callback for that item and is only
                    // logged. Reading Result when the request ended with an error throws, which
                    // lands in the catch below.
                    if (!e.Cancelled && e.Result != null)
                    {
                        CDownloadItem item = (CDownloadItem)e.UserState;
                        if (item._onDownloadComplete != null)
                        {
                            item._dataBuffer = e.Result;

                            // The buffer is stored only when a callback exists, and is delivered
                            // on the dispatcher thread.
                            CMain._item.clientCanvas.Dispatcher.Invoke(DispatcherPriority.Normal, item._onDownloadComplete, item);
                        }
                    }
                    else
                    {
                        CLog.logError("Abbruch Download ");
                    }
                }
                catch (System.Exception r)
                {
                    CLog.logError(activeDownload + "\r\n" + r.ToString());

                    // wenn die Verbindung noch nicht steht, bricht der Download immer ab
                    if (CHomeServer._item._state <= 1)
                    {
                        // Stops the queue before the shutdown request, so no later items are
                        // attempted against a connection that is not up.
                        haltDownload();
                        CMain._item.callShutdown(1);
                    }
                }

                // Continues with the next item after success or failure. After haltDownload the
                // queue is empty and the completion callback is null, so this call does nothing.
                tryDownload();
            }
            catch
            {
            }
        }

        //-----------------------------------------------------------------
        public void haltDownload()
        {
            try
            {
                // Cleared before cancelling, so a cancelled request's completion path cannot
                // report completion to the caller.
                onAllComplete = null;
                if (itemList != null)
                    itemList.Clear();

                if (webClient != null)
                    webClient.CancelAsync();
            }
            catch (System.Exception e)
            {
                CLog.logError(e.ToString());
            }
        }
    }
}
