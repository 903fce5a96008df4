/*
 * Models one appliance read from a gateway XML element and runs the HTTP actions listed for it.
 * The constructor sets defaults, then Load reads child elements in a fixed order, filling
 * properties, the information and action lists and an optional room. LoadDetail looks up the
 * action named "Details" and parses its response into a DeviceDetail. Execute requests any action
 * URL through the same GatewayClient.
 */
using System;
using System.Xml;
using Selsatia.QuadClient.Plugins.Miele.Net;





namespace Selsatia.QuadClient.Plugins.Miele.Core
{
	public sealed class Device
	{
		#region Properties

		public DeviceClass Class
		{
			get;
			private set;
		}
		public DeviceState State
		{
			get;
			private set;
		}

		public int Uid
		{
			get;
			private set;
		}
		public string Name
		{
			get;
			private set;
		}
		public string AdditionalName
		{
			get;
			private set;
		}
		public Room Room
		{
			get;
			private set;
		}

		internal DeviceInformations Informations
		{
			get;
			private set;
		}
		internal DeviceActions Actions
		{
			get;
			private set;
		}

		#endregion

		private GatewayClient client;

		/// <summary>
		/// Defaults are set before Load so that properties keep a defined value for any element
		/// Load does not assign.
		/// </summary>
		public Device(XmlReader xml, GatewayClient client)
		{
			this.client = client;
			this.Class = DeviceClass.Unknown;
			this.State = DeviceState.Off;
			this.Uid = 0;
			this.Name = string.Empty;
			this.AdditionalName = string.Empty;
			this.Actions = new DeviceActions();
			this.Informations = new DeviceInformations();

			Load(xml);
		}

        /// <exception cref="UriFormatException"></exception>
		public DeviceDetail LoadDetail()
		{
			// If no action is named "Details", no request is made and null is returned.
			DeviceAction action = Actions.Find(detailsActionPredicate);
			DeviceDetail detail = null;

			if (action != null)
			{
				Uri url = null;
				System.Net.WebRequest request = null;
				System.Net.WebResponse response = null;
				XmlReader xml = null;

				try
				{
					url = new Uri(action.Url);
					request = client.CreateRequest(url);
					response = request.GetResponse();
					xml = XmlReader.Create(response.GetResponseStream());
					detail = new DeviceDetail(xml, client);
				}
				finally
				{
					// The reader is closed before the response whose stream it wraps, and both are
					// closed even when parsing throws.
					if (xml != null)
					{
						xml.Close();
					}
					if (response != null)
					{
						response.Close();
					}
				}
			}
			return detail;
		}

		/// <exception cref="UriFormatException"></exception>
		public bool Execute(string action)
		{
			bool executed = false;
			Uri url = null;
			System.Net.WebRequest request = null;
			System.Net.WebResponse response = null;

			try
			{
				url = new Uri(action);
				request = client.CreateRequest(url);
				response = request.GetResponse();
				// Success is marked only after a response arrives; request errors propagate after
				// the finally block closes any response.
				executed = true;
			}
			finally
			{
				if (response != null)
				{
					response.Close();
				}
			}

			return executed;
		}

		public override string ToString()
		{
			// For example, Name "Oven" and Uid 12 give "Oven [12]".
			return Name + " " + "[" + Uid + "]";
		}

		private void Load(XmlReader xml)
		{
			xml.ReadStartElement();
			Class = Class.Parse(xml.ReadElementContentAsString());
			Uid = xml.ReadElementContentAsInt();
			// The type element is optional and is skipped without being stored.
			if (xml.Name == "type")
			{
				xml.Skip();
			}
			Name = xml.ReadElementContentAsString();
			State = State.Parse(xml.ReadElementContentAsString());
			AdditionalName = xml.ReadElementContentAsString();

			// The attributes must be read before ReadElementContentAsString moves the reader past
			// the room element.
			string roomId = xml.GetAttribute("id"),
			roomLevel = xml.GetAttribute("level"),
			roomName = xml.ReadElementContentAsString();
			// An empty room name leaves Room null.
			if (!string.IsNullOrEmpty(roomName))
			{
				this.Room = new Room(roomName, roomId, roomLevel);
			}

			Informations.Load(xml);
			xml.Read();
			Actions.Load(xml, client);
			xml.ReadEndElement();
		}

		#region Auxiliaries

		private static readonly Predicate<DeviceAction> detailsActionPredicate =
			delegate(DeviceAction action) { return action.Name == "Details"; };

		#endregion
	}
}
