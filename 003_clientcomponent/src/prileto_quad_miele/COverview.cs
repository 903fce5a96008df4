/*
 * A canvas that pages through the plugin's device list using a fixed grid of six frames, two
 * columns by three rows. Run builds the background, navigator, scroll bar, brand and frames from
 * COverviewData. Scroll hides all frames, fills them from a list index and moves the scroll bar;
 * Load refetches the list and scrolls again. The constructor subscribes to the plugin receiver's
 * multicast events and Clear unsubscribes, so messages can trigger a refresh or jump to a
 * notifying device's frame and make it blink. Clicking a frame opens that device's detail through
 * the plugin.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using dalnetix;
using Selsatia.QuadClient.Framework.Tool;
using Selsatia.QuadClient.Framework.UI;
using dalnetix.UI;
using Selsatia.QuadClient.Plugins.Miele.Core;
using Selsatia.QuadClient.Plugins.Miele.Net;





namespace prileto_quad_miele
{
	internal class COverview : Canvas
	{
		#region Constants

		/// <summary>
		/// slots equals columns times rows; rowOffset limits how far a notification can scroll.
		/// </summary>
		internal const byte columns = 2,
							rows = 3,
							slots = 6,
							columnOffset = 1,
							rowOffset = 4;

		#endregion
		#region Attributes

		private COverviewData data;
		private CQuadMiele plugin;

		private CIconVector brand;
		private CIconVector background;
		internal CNavigator navigator;
		private CPanelScroll scrollBar;
		
		private CDevice[] frames;
		private Devices devices;

		#endregion
		#region Auxiliaries

		internal static Predicate<Device> ByUid(int uid)
		{
			return delegate(Device device) { return device.Uid == uid; };
		}
		private static Predicate<CDevice> ByIndex(int index)
		{
			return delegate(CDevice frame) { return frame.Index == index; };
		}

		#endregion
		#region Properties

		internal IDictionary<int, Device> DevicesBackingMap
		{
			get;
			private set;
		}

		#endregion

		public COverview(COverviewData data, CQuadMiele plugin)
		{
			this.data = data;
			this.plugin = plugin;

			devices = plugin.Devices;
			frames = new CDevice[slots];
			// Keyed by position in the device list. It is rebuilt from the list each time a frame
			// is clicked.
			DevicesBackingMap = new SortedList<int, Device>(slots + 2);

			if (this.plugin.receiver != null)
			{
				// Both handlers run for every multicast message.
				plugin.receiver.MulticastReceived += OnMulticastReceived;
				plugin.receiver.MulticastReceived += OnNotificationReceived;
			}
		}

		public void Run()
		{
			try
			{
				if (data.BackgroundData != null)
				{
					background = new CIconVector(data.BackgroundData);
					Children.Add(background);
					background.run();
				}
				if (data.NavigatorData != null)
				{
					navigator = new CNavigator(data.NavigatorData);
					Children.Add(navigator);
					navigator.run(Scroll);
				}
				if (data.ScrollBarData != null)
				{
					scrollBar = new CPanelScroll(data.ScrollBarData);
					Children.Add(scrollBar);
					scrollBar.run();
					// Gives the scroll bar the total row count: 5 devices give 5/2 + 5%2 = 3 rows,
					// and 7 devices give 3 + 1 = 4 rows.
					scrollBar.calcSize(rows, devices.Count / columns + devices.Count % columns);
				}
				if (data.BrandData != null)
				{
					brand = new CIconVector(data.BrandData);
					Children.Add(brand);
					brand.run();
				}
				if (data.FrameData != null)
				{
					CreateFrames();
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
				if (plugin.receiver != null)
				{
					// Unsubscribes first, so that no handler runs against controls being torn
					// down.
					plugin.receiver.MulticastReceived -= OnMulticastReceived;
					plugin.receiver.MulticastReceived -= OnNotificationReceived;
				}
				if (background != null)
				{
					background.clear();
					background = null;
				}
				if (navigator != null)
				{
					navigator.clear();
					navigator = null;
				}
				if (scrollBar != null)
				{
					scrollBar.clear();
					scrollBar = null;
				}
				if (brand != null)
				{
					brand.clear();
					brand = null;
				}
				if (frames != null)
				{
					foreach (CDevice frame in frames)
					{
						if (frame != null)
						{
							frame.Clear();
						}
					}
				}
			}
			catch (Exception ex)
			{
				CLog.logError(GetType().FullName, ex);
			}
		}

		internal void ShowNotification(object sender, MieleMessage message)
		{
			OnNotificationReceived(sender, message);
		}
		/// <exception cref="System.Net.WebException"></exception>
		internal void ShowDevices(int start)
		{
			// Fills up to six frames starting at list index start. Example: start 4 with 7 devices
			// gives stop = min(10, 7) = 7, so devices 4 to 6 go into slots 0 to 2, and the other
			// frames stay hidden from Scroll. frame.Index records the list index so that clicks
			// and notifications can map back to the list.
			for (int index = start, slot = 0, stop = Math.Min(start + frames.Length, devices.Count); index < stop; index++, slot++)
			{
				Device device = devices[index];
				CDevice frame = frames[slot];
				frame.Index = index;
				frame.Load(device);
				CheckNotifications(device, frame);

				frame.Visualize(System.Windows.Visibility.Visible);
			}
		}
		internal void Load(int index)
		{
			try
			{
				// The count is taken before reloading, so the navigator's item count changes only
				// when the list size changes.
				int count = devices.Count;
				devices.Load();

				Scroll(index);
				navigator.Synchronize(index);
				if (devices.Count != count)
				{
					navigator.itemCount = devices.Count;
				}
			}
			catch (System.Net.WebException ex)
			{
				// Gateway errors are shown to the user and logged; other exceptions propagate.
				plugin.ShowMessage("Miele@Home - Miele Gateway", ex);
				CLog.logError(string.Format("{0}: {1}.Load(int)", plugin.GetType().FullName, GetType().FullName), ex);
			}
		}
		private void Scroll(int index)
		{
			// Hiding the frames also stops every notification blink; ShowDevices restarts the
			// blink for shown devices that still have a stored notification.
			VisualizeFrames(System.Windows.Visibility.Hidden);
			ShowDevices(index);
			// The scroll position is in rows: index 5 gives row 2.
			if (scrollBar != null) scrollBar._pos = index / columns;
		}
		private void OnMulticastReceived(object sender, MieleMessage message)
		{
			// Refreshes while the canvas is enabled, or for any message that requires a refresh
			// even when it is disabled.
			if (IsEnabled || message.RequiresRefresh)
			{
				Load(navigator.Position);
			}
		}
		private void OnNotificationReceived(object sender, MieleMessage message)
		{
			if (IsEnabled && message.RequiresNotification)
			{
				// Clamps the target to [0, Count-1-rowOffset]. Example: with 10 devices and the
				// target at 8, min(8, 5) = 5, so devices 5 to 9 are shown, including 8. An unknown
				// uid gives -1, which clamps to 0.
				int index = devices.FindIndex(ByUid(message.ID)),
					position = Math.Max(0, Math.Min(index, plugin.Devices.Count - 1 - rowOffset));

				Scroll(position);
				navigator.Synchronize(position);

				CDevice frame = Array.Find(frames, ByIndex(index));
				if (frame != null)
				{
					Device device = devices[index];
					// A null text or "$quit$" ends the notification; the frame is then checked
					// again for any notification the plugin still holds for the device.
					if (message.Text == "$quit$" || message.Text == null)
					{
						ClearNotification(frame);
						CheckNotifications(device, frame);
					}
					else
					{
						RunNotification(message, frame, device);
					}
				}
			}
		}
		/// <exception cref="ArgumentOutOfRangeException"></exception>
		private void ShowItem(int slot)
		{
			// Rebuilds the backing map before opening the item, so that it matches the current
			// list.
			LoadDevicesBackingMap();
			int index = 0;
			try
			{
				// The frame's Index maps the clicked slot back to the list. An out-of-range index
				// is logged with the slot and index, then rethrown.
				index = frames[slot].Index;
				Device device = devices[index];
				plugin.Item.ShowDevice(device, index);
				plugin.ShowItem();
			}
			catch (ArgumentOutOfRangeException ex)
			{
				CLog.logError(string.Format("{0}: slot[{1}], index[{2}]", GetType().FullName, slot, index), ex);
				throw ex;
			}
		}

		private void CreateFrames()
		{
			if (frames.Length > 0)
			{
				// FrameWidth and FrameHeight are ints divided before the result becomes a double,
				// so a width of 401 gives 200 per column.
				double left = data.FrameLeft, top = data.FrameTop,
					width = data.FrameWidth / columns, height = data.FrameHeight / rows,
					offsetX = width, offsetY = height;
				int columnIndex = 0;

				for (int i = 0; i < slots; i++)
				{
					// columnIndex stays 0, so this is true when slot i starts a new row (i = 2 and
					// i = 4), which resets left and moves top down one row. Example: area
					// 0,0,400,600 places frames at (0,0), (200,0), (0,200), (200,200), (0,400),
					// (200,400).
					bool column = i >= columns && i % columns == columnIndex;
					CDevice frame = new CDevice(data.FrameData);
					frames[i] = frame;

					left = column ? data.FrameLeft : left;
					top += column ? offsetY : 0;

					frame.SetValue(Canvas.LeftProperty, left);
					frame.SetValue(Canvas.TopProperty, top);
					frame.Width = width;
					frame.Height = height;
					left += offsetX;

					Children.Add(frame);
					// A click on a frame calls ShowItem with that frame's slot number.
					frame.Run(ShowItem, i);
					frame.Visualize(System.Windows.Visibility.Hidden); // shown by ShowDevices once it holds a device
				}
			}
		}
		private void LoadDevicesBackingMap()
		{
			if (devices != null)
			{
				DevicesBackingMap.Clear();

				for (int index = 0; index < devices.Count; index++)
				{
					// Keys run from 0 to Count-1, in list order.
					DevicesBackingMap.Add(index, devices[index]);
				}
			}
		}
		private void VisualizeFrames(System.Windows.Visibility visibility)
		{
			if (frames != null && frames.Length > 0)
			{
				foreach (CDevice frame in frames)
				{
					if (visibility == System.Windows.Visibility.Hidden)
					{
						// Hiding a frame also stops its blink and clears its notification text.
						ClearNotification(frame);
					}
					frame.Visualize(visibility);
				}
			}
		}
		/// <exception cref="System.Net.WebException"></exception>
		private void CheckNotifications(Device device, CDevice frame)
		{
			// Asks the plugin for a stored notification for this device; if there is none, the
			// frame shows no notification.
			MieleMessage message = plugin.GetNotification(device.Uid);
			if (message != null)
			{
				RunNotification(message, frame, device);
			}
		}
		private void RunNotification(MieleMessage message, CDevice frame, Device device)
		{
			frame.Notification.SetContent(message.Text);
			// Sets OriginalIcon to the device's normal bubble, so that stopping the pulser
			// restores it.
			frame.NotificationPulser.OriginalIcon = CDevice.LoadBubble(device);
			frame.NotificationPulser.Start();
		}
		private static void ClearNotification(CDevice frame)
		{
			frame.NotificationPulser.Stop();
			frame.Notification.ClearContent();
		}
	}
}
