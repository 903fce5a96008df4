/*
 * Receives UDP multicast datagrams on a background thread and passes each one, decoded as UTF-8,
 * to a callback on the dispatcher of the thread that built the listener. Connect must run first:
 * it creates and binds the socket and joins the group. Start then launches the worker thread, Stop
 * signals it through a reset event, and Close stops it, aborts a worker that is still alive and
 * closes the socket. The Connected flag gates Start and Close, so they do nothing before Connect.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using Selsatia.QuadClient.Framework.Net;





namespace Selsatia.QuadClient.Framework.Net
{
	public sealed class MulticastListener
	{
		#region Constants

		private const ThreadPriority DefaultPriority = ThreadPriority.BelowNormal;
		private const int DefaultBufferSize = 256;

		#endregion
		#region Attributes

		private IPAddress multicastAddress, localAddress;
		private int multicastPort;
		private MulticastOption multicastOption;
		private Socket multicastSocket;
		private EndPoint localEndPoint;

		private Dispatcher dispatcher;
		private Action<string> receiver;
		private Thread worker;
		private ManualResetEvent stopEvent;

		#endregion
        #region Properties

		public bool Connected
		{
			get;
			private set;
		}
		public ThreadPriority Priority
		{
			get;
			set;
		}
		public int BufferSize
		{
			get;
			set;
		}

		#endregion

		public MulticastListener(IPAddress multicastAddress, int multicastPort, Action<string> receiver) 
			: this(multicastAddress, multicastPort, NetUtils.GetLocalIPv4Address(), receiver)
		{
			
		}
		public MulticastListener(IPAddress multicastAddress, int multicastPort, IPAddress localAddress, Action<string> receiver)
		{
			this.multicastAddress = multicastAddress;
			this.multicastPort = multicastPort;
			// Captures the constructing thread's dispatcher, so the receiver always runs there;
			// build the listener on the UI thread whose controls the receiver touches.
			this.dispatcher = Dispatcher.CurrentDispatcher;
			this.receiver = receiver;
			this.localAddress = localAddress;
			
			this.Priority = DefaultPriority;
			this.BufferSize = DefaultBufferSize;
			// Created unsignaled; Start resets it and Stop sets it to end the Listen loop.
			this.stopEvent = new ManualResetEvent(false);
		}
		/// <summary>
		/// Closes the socket if the listener is collected without Close having been called.
		/// </summary>
		~MulticastListener()
		{
			if (multicastSocket != null)
			{
                multicastSocket.Close();
			}
		}

		/// <exception cref="System.Net.Sockets.SocketException"></exception>
		public void Connect()
		{
			// A second Connect while connected does nothing, so the socket is created and bound
			// only once per Close.
			if (!Connected)
			{
			multicastSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			// Binds to the local interface on the group's port so that datagrams sent to that port
			// reach this socket.
			localEndPoint = new IPEndPoint(localAddress, multicastPort);
			multicastSocket.Bind(localEndPoint);

			multicastOption = new MulticastOption(multicastAddress, localAddress);
			// Joins the multicast group on the interface given by localAddress.
			multicastSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, multicastOption);
			multicastSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
				Connected = true;
			}
		}
		public void Close()
		{
			if (Connected)
			{
				// Stop only sets the event, and a worker blocked in ReceiveFrom sees it only after
				// the next datagram, so a thread that is still alive is aborted here.
				Stop();
				if (ThreadIsAlive())
				{
					worker.Abort();
				}
				if (multicastSocket != null && multicastSocket.IsBound)
				{
					multicastSocket.Close();
					multicastSocket = null;
				}
				Connected = false;
			}
		}
		public void Start()
		{
			if (Connected)
			{
				// Clears any earlier Stop signal so that a newly started worker does not exit on
				// its first check.
				stopEvent.Reset();
				if (worker == null)
				{
					Work();
				}
				else
				{
					// Only a finished worker is replaced. If a worker is still blocked after Stop,
					// it keeps running, and the reset above lets it continue listening.
					if (!worker.IsAlive)
					{
						worker.Abort();
						Work();
					}
				}
			}
		}
		public void Stop()
		{
			if (ThreadIsAlive())
			{
				// Signals only when a worker is running; otherwise there is nothing to stop.
				stopEvent.Set();
			}
		}

		private void Work()
		{
			worker = new Thread(Listen);
			worker.Priority = Priority;
			worker.Start();
			// Spins until the thread reports alive, so that ThreadIsAlive is already true for Stop
			// and Close once Work returns.
			do { } while (!worker.IsAlive);
		}
		private void Listen()
		{
			// BufferSize is read when each worker starts, so a change takes effect at the next
			// Start.
			byte[] buffer = new byte[BufferSize];
			// The stop event is polled with a zero timeout, only between datagrams.
			while (!stopEvent.WaitOne(0))
			{
				// Blocks until a datagram arrives and overwrites localEndPoint with the sender's
				// endpoint.
				int read = multicastSocket.ReceiveFrom(buffer, ref localEndPoint);
				string message = Encoding.UTF8.GetString(buffer, 0, read);
				object[] args = { message };
				// Invoke is synchronous, so the worker waits for the receiver to finish on the
				// dispatcher thread before it reads the next datagram.
				dispatcher.Invoke(receiver, args);
			}
		}

		private bool ThreadIsAlive()
		{
			return worker != null && worker.IsAlive;
		}
	}
}
