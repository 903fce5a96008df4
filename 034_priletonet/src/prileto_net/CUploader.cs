/*
 * Sends a named file's bytes to the server over a raw TCP connection, as one HTTP-style POST
 * request line followed directly by the data. run connects synchronously and starts an
 * asynchronous write. onComplete finishes the write and closes the connection. No reply from the
 * server is read.
 */
using System;
using System.Net.Sockets;
using System.Text;

using dalnetix;


namespace prileto_net
{
    //---------------------------------------------------------------------
    internal class CUploader
    {
        private System.Net.Sockets.TcpClient tcpClient;
        private System.Net.Sockets.NetworkStream tcpClientStream;
        private string myIp;
        private int myPort;
        private string mySessKey;

        //-----------------------------------------------------------------
        public CUploader(string _ip, int _port, string _sessKey)
        {
            myIp = _ip;
            myPort = _port;
            mySessKey = _sessKey;
        }

        //-----------------------------------------------------------------
        public void run(string _fileName, byte[] _daten)
        {
            try
            {
                tcpClient = new System.Net.Sockets.TcpClient();
                // The connect blocks the calling thread until it succeeds or throws.
                tcpClient.Connect(myIp, myPort);

                tcpClientStream = tcpClient.GetStream();

                // The header block is only the request line and a blank line. The session key
                // forms the query string, as in downloads.
                string msg = "POST /quad/save/" + _fileName + "?" + mySessKey + " HTTP/1.1\r\n\r\n";
                byte[] msgBuffer = Encoding.ASCII.GetBytes(msg);

                // Header and data are joined into one buffer so they go out in a single write.
                byte[] snd = new Byte[msgBuffer.Length + _daten.Length];
                msgBuffer.CopyTo(snd, 0);
                _daten.CopyTo(snd, msgBuffer.Length);

                // onComplete uses the stream and client fields, so one instance should handle one
                // upload at a time.
                tcpClientStream.BeginWrite(snd, 0, snd.Length, onComplete, null);
            }
            catch (System.Exception e)
            {
                CLog.logError(e.ToString());
            }
        }

        //-----------------------------------------------------------------
        private void onComplete(IAsyncResult ar)
        {
            try
            {
                // EndWrite reports any write error to the catch before the connection is closed.
                tcpClientStream.EndWrite(ar);
                tcpClient.Close();
            }
            catch (System.Exception e)
            {
                CLog.logError(e.ToString());
            }
        }
    }
}
