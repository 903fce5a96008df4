/*
 * Runs a TCP server that accepts connections on a background thread and gives each client its own
 * thread. Each client thread reads up to 4096 bytes at a time, decodes them as ASCII and raises
 * OnInfoMessage with the text. All threads share a client list guarded by one lock: an entry is
 * added when a client is accepted and removed when its reading loop ends. Quit closes every client
 * socket, which makes each pending read fail so its thread removes itself and raises OnDisconnect.
 * Close does the same, then stops the listener and aborts the accept thread.
 */
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using System.Net;
using dalnetix;

namespace Selsatia.TCP
{
    /// <summary>
    /// Receives the decoded text of one read chunk, not necessarily one whole message.
    /// </summary>
    public delegate void DlgInfoMessage(string _msg);
    /// <summary>
    /// Used for both the connect and the disconnect event.
    /// </summary>
    public delegate void DlgConnect(TcpClient _client);
    class TCPServer
    {
        /// <summary>
        /// Pairs a handler thread with its socket so the list can find and close a client later.
        /// </summary>
        private class ClientThread
        {
            private TcpClient myClient;
            public System.Net.Sockets.TcpClient Client
            {
                get { return myClient; }
            }

            private Thread myThread;
            public Thread Thread
            {
                get { return myThread; }
            }

            public ClientThread(Thread _thread, TcpClient _client)
            {
                myThread = _thread;
                myClient = _client;
            }
        }

        /// <summary>
        /// Raised on the client's own thread once per successful Read, so text the peer sent in one
        /// piece can arrive over several calls.
        /// </summary>
        public event DlgInfoMessage OnInfoMessage;
        public event DlgConnect OnConnect;
        public event DlgConnect OnDisconnect;

        private TcpListener myTcpListener;
        private Thread myListenThread;

        public bool IsLogging { get; set; }
        /// <summary>
        /// Shared between the accept thread, every client thread and callers of Quit; access it
        /// only under myClientListLock.
        /// </summary>
        private List<ClientThread> myClientList;
        private readonly object myClientListLock = new object();

        /// <summary>
        /// Counts clients that were accepted and whose handler has not yet removed them.
        /// </summary>
        public int ConnectedClients
        {
            get
            {
                return myClientList.Count;
            }
        }

        /// <summary>
        /// Listens on every local interface, and the accept thread starts as soon as the object is
        /// built.
        /// </summary>
        public TCPServer(int _port)
        {
            myTcpListener = new TcpListener(IPAddress.Any, _port);
            myListenThread = new Thread(new ThreadStart(ListenForClients));
            myListenThread.Start();
            myClientList = new List<ClientThread>();
            IsLogging = false;
        }

        /// <summary>
        /// Copies the list under the lock and closes the sockets outside it, because each closing
        /// handler takes the same lock to remove itself.
        /// </summary>
        public void Quit()
        {
            ClientThread[] clients;
            lock (myClientListLock)
                clients = myClientList.ToArray();
            foreach (ClientThread client in clients)
            {
                client.Client.Close();
            }
        }

        /// <summary>
        /// Clients are closed first, then the listener, then the accept thread, which blocks in
        /// AcceptTcpClient until aborted.
        /// </summary>
        public void Close()
        {
            Quit();
            myTcpListener.Stop();
            myListenThread.Abort();
        }

        private void ListenForClients()
        {
            myTcpListener.Start();
            if (IsLogging)
                CLog.logInfo("start Listener");
            // Errors from accepting are swallowed and the loop keeps waiting; only Abort from
            // Close ends this thread.
            while (!false)
            {
                try
                {
                    TcpClient client = this.myTcpListener.AcceptTcpClient();
                    Thread listenThread = new Thread(new ParameterizedThreadStart(HandleClient));
                    // The entry is added before the thread starts, so the handler's removal step
                    // always finds it.
                    lock (myClientListLock)
                        myClientList.Add(new ClientThread(listenThread, client));
                    listenThread.Start(client);
                }
                catch
                {
                }
            }
        }

        private void HandleClient(object _client)
        {
            TcpClient tcpClient = (TcpClient)_client;
            NetworkStream clientStream = tcpClient.GetStream();
            // Read once up front because the socket is closed by the time the disconnect is
            // logged.
            string remoteEndPoint = tcpClient.Client.RemoteEndPoint.ToString();
            if (OnConnect != null)
                OnConnect(tcpClient);

            if (IsLogging)
                CLog.logInfo("connected: " + remoteEndPoint);
            // The buffer is reused for each read; only the first bytesRead bytes are decoded each
            // time.
            byte[] message = new byte[4096];
            while (!false)
            {
                int bytesRead = 0;

                try
                {
                    // Throws once the socket is closed, for example by Quit, which ends the loop
                    // like a normal disconnect.
                    bytesRead = clientStream.Read(message, 0, 4096);
                }
                catch
                {
                    break;
                }

                // Zero bytes means the peer closed the connection gracefully.
                if (bytesRead == 0)
                {
                    break;
                }

                // ASCII decoding turns every byte above 127 into '?'.
                ASCIIEncoding encoder = new ASCIIEncoding();

                if (OnInfoMessage != null)
                    OnInfoMessage(encoder.GetString(message, 0, bytesRead));
                if (IsLogging)
                    CLog.logInfo("empfangen: " + encoder.GetString(message, 0, bytesRead));
            }
            lock (myClientListLock)
            {
                // Matches by reference and removes only the first match from the end.
                for (int i = myClientList.Count - 1; i >= 0; i--)
                {
                    if (myClientList[i].Client == tcpClient)
                    {
                        myClientList.RemoveAt(i);
                        break;
                    }
                }
            }

            // Raised before Close so handlers still get an open client object.
            if (OnDisconnect != null)
                OnDisconnect(tcpClient);
            tcpClient.Close();
            if (IsLogging)
                CLog.logInfo("disconnect: " + remoteEndPoint);
        }
    }
}
