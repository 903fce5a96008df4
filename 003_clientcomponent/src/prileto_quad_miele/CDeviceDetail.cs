/*
 * A canvas that shows one device's detail: caption, icon, status bubble, room, notification text,
 * up to two action buttons and a column of information lines. Run must be called first; it builds
 * each child control only if its data exists. Load then fetches the DeviceDetail from the gateway
 * and fills those controls, and Clear tears them down. Run and Clear log exceptions instead of
 * throwing them, while Load lets gateway errors reach its caller.
 */
using System;
using dalnetix;
using Selsatia.QuadClient.Framework.Tool;
using Selsatia.QuadClient.Framework.UI;
using dalnetix.UI.Cell;
using Selsatia.QuadClient.Plugins.Miele.Core;





namespace prileto_quad_miele
{
	/// <summary>Represents the <see cref="System.Windows.Controls.Canvas">Canvas</see> that shows the additional informations of a <see cref="Device"/></summary>
	internal class CDeviceDetail : System.Windows.Controls.Canvas
	{
		#region Attributes

		private CDeviceDetailData data;

		private CIconVector icon,
							bubble;
		private CText caption,
						room,
						notification;
		private CLine[] lines;
		private CButton iconAction1,
						iconAction2;
		private CButton.DelegateOnClick onAction1,
										onAction2;

		/// <summary>
		/// The actions bound to the two buttons. Each Load resets them to null, so a button with no
		/// matching action does nothing when clicked.
		/// </summary>
		private DeviceAction action1,
							action2;

		#endregion
		#region Properties

		internal DeviceDetail Detail
		{
			get;
			private set;
		}

        internal CText Notification
        {
            get { return notification; }
            set { notification = value; }
        }
		internal NotificationPulser NotificationPulser
		{
			get;
			private set;
		}
		#endregion

		public CDeviceDetail(CDeviceDetailData data)
		{
			this.data = data;

			onAction1 = new CButton.DelegateOnClick(ExecuteAction1);
			onAction2 = new CButton.DelegateOnClick(ExecuteAction2);
		}

		public void Run()
		{
			try
			{
				if (data.IconData != null)
				{
					icon = new CIconVector(data.IconData);
					icon.run(this);
				}
				if (data.BubbleData != null)
				{
					bubble = new CIconVector(data.BubbleData);
					bubble.run(this);
				}
				if (data.CaptionData != null)
				{
					caption = new CText(data.CaptionData);
					caption.run(this);
				}
				if (data.RoomData != null)
				{
					room = new CText(data.RoomData);
					room.run(this);
				}
				if (data.NotificationData != null)
				{
					notification = new CText(data.NotificationData);
					// The pulser gets the bubble built just above, so these blocks must keep their
					// order.
					NotificationPulser = NotificationPulser.Create(bubble, notification, CQuadMiele.NotificationDisplayPulse);
					notification.run(this);
				}
				if (data.IconAction1Data != null)
				{
					iconAction1 = new CButton(data.IconAction1Data);
					iconAction1.run(this, new CButton.DelegateOnClick(ExecuteAction1));
				}
				if (data.IconAction2Data != null)
				{
					iconAction2 = new CButton(data.IconAction2Data);
					iconAction2.run(this, new CButton.DelegateOnClick(ExecuteAction2));
				}
				if (data.LineData != null)
				{
					CreateLines();
				}
			}
			catch (Exception ex)
			{
				CLog.logError(GetType().FullName, ex);
			}
		}
		public void Clear()
		{
			try
			{
				// The pulser is stopped before its bubble and notification controls are cleared.
				NotificationPulser.Stop();
				if (icon != null)
				{
					icon.clear();
					icon = null;
				}
				if (bubble != null)
				{
					bubble.clear();
					bubble = null;
				}
				if (caption != null)
				{
					caption.clear();
					caption = null;
				}
				if (room != null)
				{
					room.clear();
					room = null;
				}
				if (notification != null)
				{
					notification.clear();
					notification = null;
				}
				if (iconAction1 != null)
				{
					iconAction1.clear();
					iconAction1 = null;
				}
				if (iconAction2 != null)
				{
					iconAction2.clear();
					iconAction2 = null;
				}
				// The line entries are set to null, but the array itself is kept.
				if (lines != null && lines.Length > 0)
				{
					for (int i = 0; i < lines.Length; i++)
					{
						lines[i].Clear();
						lines[i] = null;
					}
				}
			}
			catch (Exception ex)
			{
				CLog.logError(GetType().FullName, ex);
			}
		}

		/// <exception cref="System.Net.WebException"></exception>
		internal void Load(Device device, int slot)
		{
			if (device != null)
			{
				// The network call comes first; if it throws, the controls keep the previous
				// device's content. Load expects Run to have created the caption, icon, bubble,
				// room, lines and both buttons.
				Detail = device.LoadDetail();
				// The additional name is shown when it is non-empty; otherwise the plain name is
				// shown.
				caption._text = string.IsNullOrEmpty(device.AdditionalName) ? device.Name : device.AdditionalName;
				icon._icon = CDevice.LoadIcon(device.Class);
				LoadBubble(device);
				room.ClearContent();
				if (device.Room != null)
				{
					room.SetContent(device.Room.Name);
				}
				// Empties every line before refilling only as many as the information list
				// supplies, so lines left over from a previous device show nothing.
				ClearLinesContent();
				LoadInformations(slot);

				iconAction1.ClearContent();
				iconAction2.ClearContent();
				action1 = null;
				action2 = null;
				// Only the first two actions are bound; with three actions, the third is ignored.
				int index = 1;
				foreach (DeviceAction action in Detail.Actions)
				{
					switch (index++)
					{
						case 1:
							iconAction1.SetContent(action.Name);
							action1 = action;
							break;
						case 2:
							iconAction2.SetContent(action.Name);
							action2 = action;
							break;
					}
				}
			}
		}
		
		internal void LoadInformations(int start)
		{
			if (Detail != null)
			{
				DeviceInformations informations = Detail.Informations;
				
				int index = start, line = 0;
				int stop = Math.Min(start + lines.Length, informations.Count - 1);

				while (index < stop)
				{
					DeviceInformation information = informations[index + 1];
					CLine current = lines[line];
					// Only the last filled line is marked Last.
					current.Last = index >= stop - 1;
					current.Load(information.Key, information.Value);
					current.Visualize(System.Windows.Visibility.Visible);
					index++;
					line++;
				}
			}
		}
		internal void LoadBubble(DeviceState state)
		{
			bubble._icon = CDevice.LoadBubble(state);
		}
		internal void LoadBubble(Device device)
		{
			bubble._icon = CDevice.LoadBubble(device);
		}

		private void CreateLines()
		{
			// One CLine per configured slot, stacked vertically.
			lines = new CLine[data.LineData.Slots];
			if (lines.Length > 0)
			{
				CLine line = new CLine(data.LineData);
				lines[0] = line;
				if (lines.Length > 1)
				{
					// The first line uses the configured top, and each next line sits one height
					// lower; top 100 with height 30 gives 100, 130, 160.
					int top = data.LineData.Top, height = data.LineData.Height;
					for (int i = 1; i < data.LineData.Slots; i++)
					{
						top += height;
						line = new CLine(data.LineData, top);
						lines[i] = line;
					}
				}
				// At this point line is the last one created, so only the bottom line starts
				// marked Last.
				line.Last = true;

				for (int i = 0; i < data.LineData.Slots; i++)
				{
					line = lines[i];
					// Each line is added to the canvas before it runs.
					Children.Add(line);
					line.Run();
				}
			}
		}
		private void ClearLinesContent()
		{
			if (lines != null && lines.Length > 0)
			{
				foreach (CLine line in lines)
				{
					line.ClearContent();
					// Every line is marked Last here; LoadInformations then clears the flag on all
					// but the final filled line.
					line.Last = true;
				}
			}
		}

		private void ExecuteAction1()
		{
			if (action1 != null)
			{
				action1.Execute();
			}
		}
		private void ExecuteAction2()
		{
			if (action2 != null)
			{
				action2.Execute();
			}
		}

		/// <summary>
		/// Does nothing when CreateLines never ran.
		/// </summary>
		internal void VisualizeLines(System.Windows.Visibility visibility)
		{
			if (lines != null && lines.Length > 0)
			{
				foreach (CLine line in lines)
				{
					line.Visualize(visibility);
				}
			}
		}
	}
}
