using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using Selsatia.QuadClient.Framework.Tool;
using Selsatia.QuadClient.Framework.UI;
using dalnetix.UI;
using Selsatia.QuadClient.Plugins.Miele.Core;
using Selsatia.QuadClient.Plugins.Miele.Net;
using Miele = Selsatia.QuadClient.Plugins.Miele.Core;

using dalnetix;

namespace prileto_quad_miele
{
    /// <summary>
    /// Detail view of a single device. It shows the device's information lines, lets the user step
    /// to neighbouring devices or go back to the overview, and mirrors notifications for the shown
    /// device.
    /// </summary>
    class CItem : Canvas
    {
        // Configuration
        private CItemData data;
        private CQuadMiele plugin;

        // Content
        private CIconVector background;
        private CNavigator scroller;
        private CPanelScroll scrollBar;

        // Functional
        private CQuadSubControl navigator;
        private int navigatorPosition;
        private CDeviceDetail deviceDetail;
        private Device device;

        /// <summary>
        /// Matches on DeviceInformation.Key only. CQuadMiele uses it to pick the last "Info" entry
        /// of a device detail.
        /// </summary>
        internal static Predicate<DeviceInformation> ByKey(string key)
        {
            return (DeviceInformation information) => { return information.Key == key; };
        }

        /// <summary>
        /// Both Key and Type must be equal for a match.
        /// </summary>
        internal static Predicate<DeviceInformation> ByKeyAndAttribute(string key, string attribute)
        {
            return (DeviceInformation information) => { return (information.Key == key && information.Type == attribute); };
        }

        public CItem(CItemData data, CQuadMiele plugin)
        {
            this.data = data;
            this.plugin = plugin;

            // Both handlers go onto the shared receiver. Clear removes the same two; otherwise the
            // receiver would keep this canvas referenced and it would keep reacting.
            if (this.plugin.receiver != null)
            {
                this.plugin.receiver.MulticastReceived += OnMulticastReceived;
                this.plugin.receiver.MulticastReceived += OnNotificationReceived;
            }
        }

        /// <summary>
        /// Children are built in a fixed order, and each one is skipped when its design data is
        /// absent. ShowDevice, Scroll and the notification methods use scroller, deviceDetail and
        /// navigator without null checks, so those parts need their design data. An exception is
        /// logged and leaves the canvas partly built.
        /// </summary>
        public void Run()
        {
            try
            {
                // Rendering the background image.
                if (data.BackgroundData != null)
                {
                    this.background = new CIconVector(data.BackgroundData);
                    this.Children.Add(background);
                    background.run();
                }

                // Create the defined device properties navigator.
                if (data.NavigatorData != null)
                {
                    this.scroller = new CNavigator(data.NavigatorData);

                    // Movements are handled by positive-index -> length of device properties [0;length-x];
                    // sub-controls move upwards/downwards.
                    //
                    // Device navigator/iterator logic...
                    this.scroller.AdditionalButtonAvailable = true;
                    this.Children.Add(this.scroller);
                    // Scroll receives the slot index when the user moves. ShowOverview is called
                    // by the additional button.
                    this.scroller.run(this.Scroll, this.ShowOverview);
                }

                // Create the defined slotted property panner/banner.
                if (data.ScrollBarData != null)
                {
                    this.scrollBar = new CPanelScroll(data.ScrollBarData);
                    this.Children.Add(this.scrollBar);
                    this.scrollBar.run();
                }

                // Rendering item(s) details.
                if (data.DeviceDetailData != null)
                {
                    this.deviceDetail = new CDeviceDetail(data.DeviceDetailData);
                    this.Children.Add(this.deviceDetail);
                    this.deviceDetail.Run();
                }

                // Rendering the command overlay system navigator.
                navigator = new CQuadSubControl();
                this.Children.Add(navigator);
                navigator.run(this.OnPreviousDevice, this.OnNextDevice);
            }
            catch (Exception error) { CLog.logError(GetType().FullName, error); }
        }

        // Disposing resources
        public void Clear()
        {
            try
            {
                // Unsubscribe first so that no multicast handler runs against controls that are
                // being torn down.
                if (plugin.receiver != null)
                {
                    plugin.receiver.MulticastReceived -= OnMulticastReceived;
                    plugin.receiver.MulticastReceived -= OnNotificationReceived;
                }

                // Disposing resources held by the Items document elements manually.
                if (background != null)
                {
                    background.clear();
                    background = null;
                }

                if (scroller != null)
                {
                    scroller.clear();
                    scroller = null;
                }

                if (scrollBar != null)
                {
                    scrollBar.clear();
                    scrollBar = null;
                }

                if (deviceDetail != null)
                {
                    deviceDetail.Clear();
                    deviceDetail = null;
                }

                if (navigator != null)
                {
                    // Only the navigator is detached from Children. The other children are cleared
                    // but stay attached.
                    this.Children.Remove(navigator);
                    navigator = null;
                }

                return;
            }
            catch (Exception error) { CLog.logError(GetType().FullName, error); }
        }


        //
        // CQuad specifics

        // Renders incoming device notifications for syncing associated with navigation.
        internal void ShowNotification(object sender, MieleMessage message)
        {
            OnNotificationReceived(sender, message);
        }


        //
        // I T E M   S P E C I F I C S

        internal void ShowDevice(Device device, int index)
        {
            // index is the device's position in plugin.Devices and DevicesBackingMap. itemCount is
            // zeroed before slot 0 is loaded and set only afterwards, because the real count comes
            // from the detail that has just been loaded. Example: 9 informations give itemCount 8,
            // the highest zero-based index.
            this.device = device;

            // Applying filters by value.
            scroller.itemCount = 0;
            SetNavigatorState(index);

            // Applying zero (0) index filter.
            Load(0);

            // Notifications synchronization.
            CheckNotifications(this.device);

            // Total count of indexes'
            int count = deviceDetail.Detail.Informations.Count - 1;

            // Total count of information slots
            int slots = data.NavigatorData.SlotCount;

            // Using this property to indicate moveable max value range.
            scroller.itemCount = count;
            // The scroll bar is sized as SlotCount visible lines out of count.
            if (scrollBar != null) scrollBar.calcSize(slots, count);

            // Set indicated slot to outer property space.
            navigatorPosition = index;

            // Format the caption.
            navigator._text = string.Format(@"{0}  {1}/{2}", device.Name, navigatorPosition + 1, plugin.Overview.DevicesBackingMap.Count);
        }

        /// <summary>
        /// A WebException from the gateway is shown on the message canvas and logged. Other
        /// exceptions propagate to the caller.
        /// </summary>
        private void Load(int slot)
        {
            try
            {
                deviceDetail.Load(device, slot);
                return;
            }
            catch (System.Net.WebException exception)
            {
                plugin.ShowMessage("Miele@Home - Miele Gateway", exception);
                CLog.logError(string.Format(@"{0}: {1}.Load(int)", plugin.GetType().FullName, GetType().FullName), exception);
            }
        }

        // Synchronization link between several components and subscriptions
        // of device notifications and updates (multicasting).
        private void Scroll(int slot)
        {
            // The lines are hidden before LoadInformations refills them for the new slot.
            deviceDetail.VisualizeLines(System.Windows.Visibility.Hidden);
            deviceDetail.LoadInformations(slot);
            if (scrollBar != null) scrollBar._pos = slot;
        }

        // Handler to catch device detail changes.
        private void OnMulticastReceived(object sender, MieleMessage message)
        {
            // Only the currently shown device is handled, and only while this canvas is enabled.
            if (this.IsEnabled && message.ID == device.Uid)
            {
                // Force to show/render complete device reload in
                // recent device's state has changed.
                if ((message.RequiresRefresh) || (message.RequiresNotification))
                {
                    // Update the cached device information.
                    device = plugin.Devices.Find(COverview.ByUid(device.Uid));

                    // The device is re-fetched from plugin.Devices so that ShowDevice renders the
                    // freshly loaded state rather than the cached instance.
                    ShowDevice(device, navigatorPosition);
                    return;
                }

                // Load property values for already scrolled slot. Only differing property
                // values of a device (Refreshment, as this is a scenario where the user
                // resided on (detail) item level.
                Load(scroller.Position);
            }
        }

        // Handle displaying/clearing notifications of this plugin's master canvas (item).
        private void OnNotificationReceived(object sender, MieleMessage message)
        {
            // Both this handler and OnMulticastReceived are subscribed. A message carrying both
            // RequiresNotification and RequiresRefresh for the shown device is therefore handled
            // by both.
            if ((this.IsEnabled) && (message.RequiresNotification))
            {
                // Notification received the targeted, and actively
                // rendered device.
                if (message.ID == device.Uid)
                {
                    device = plugin.Devices.Find(COverview.ByUid(device.Uid));

                    // Cat. 1: Quit notification.
                    // Refreshment -> back to default state.

                    // Remove notification from UI representation.
                    if (message.Text == null || message.Text == CQuadMiele.NotificationQuit)
                    {
                        // Erasing a set and malformed notification warning.
                        ClearNotification();

                        // Cat. 1: Quit notification.
                        // When regular notification still outstanding
                        // (present state of time) show again for the
                        // needed time period.
                        //
                        // The state is depending on notifications
                        // FIFO queue.
                        CheckNotifications(device);
                        deviceDetail.LoadBubble(device.State);
                        return;
                    }

                    // Cat. 2: Regular notification or warning.
                    // A notification is, and was activated, hence notifications
                    // are allowed for rendering, in case the plugin window is
                    // active and prepared for this purpose.
                    RunNotification(message, device);
                    return;
                }

                // Try to find and hop to device that just reported a notification
                // to notify the user about this particular device.
                int where = -1;

                // A notification for a different device switches the view to that device, provided
                // it is in plugin.Devices.
                if ((where = plugin.Devices.FindIndex(COverview.ByUid(message.ID))) != -1)
                {
                    navigatorPosition = where;
                    SelectDevice(navigatorPosition);
                }
                return;
            }
            return;
        }

        /// <summary>
        /// The slot argument is not used. This returns to the overview page that contains the shown
        /// device.
        /// </summary>
        private void ShowOverview(int slot)
        {
            ClearNotification();

            // Locate page-slot of right-clicked device.
            int index = plugin.Devices.FindIndex(COverview.ByUid(device.Uid));

            // Import: Adjust solution to fix left-down border offset.
            index = CalculateReturnPosition(index);

            // Switch from item to overview...
            plugin.Overview.Load(index);
            plugin.ShowOverview();
        }

        /// <summary>
        /// Maps a device index to the first index of an overview page of six. Examples: 3 gives 0.
        /// With 20 devices, 13 becomes 12, then min(12, 15) = 12. With 14 devices, 13 becomes 12,
        /// then min(12, 9) = 9.
        /// </summary>
        private int CalculateReturnPosition(int index)
        {
            // In case the first page is part of navigation no borders
            // required.
            if (index < 6) { return 0; }

            // Requires a next row-based (6) page.
            index -= index % 6;

            // In case the last page is partly loaded, a border
            // consisting of already outstanding items is required.
            // This is not popular in (2 x 3) grid layout!
            index = Math.Min(index, plugin.Devices.Count - 1 - 4);

            return index;
        }

        // Move to previous Miele device of plugin.
        private void OnPreviousDevice()
        {
            if (navigatorPosition >= 0)
            {
                // SelectDevice receives the already decremented position.
                SelectDevice(navigatorPosition -= 1);
            }
        }

        // Move to next Miele device of plugin.
        private void OnNextDevice()
        {
            if (navigatorPosition < plugin.Devices.Count)
            {
                SelectDevice(navigatorPosition += 1);
            }
        }

        /// <summary>
        /// index is a key into DevicesBackingMap, not into plugin.Devices directly. A missing key
        /// throws, and the exception is logged. The detail is hidden while it reloads and made
        /// visible again at the end.
        /// </summary>
        private void SelectDevice(int index)
        {
            try
            {
                // Hiding visual-disturbing devaice detail as necessary (while entering large device amount),
                // canvas penetration concerning image loading of device detail component.
                CanvasExtensions.Visualize(deviceDetail, System.Windows.Visibility.Hidden);

                // Cat. 3: Delayed notification.
                // There's a chance to select another item (deferred) during notification timeslice -{ 0,1ms}.
                ClearNotification();

                device = plugin.Overview.DevicesBackingMap[index];

                ShowDevice(device, index);
                // The pulser is stopped before the state bubble is loaded. CheckNotifications
                // below restarts it if a notification is still pending.
                deviceDetail.NotificationPulser.Stop();
                deviceDetail.LoadBubble(plugin.Devices.Find(COverview.ByUid(device.Uid)));

                // Synchronization of notification.
                CheckNotifications(device);

                CanvasExtensions.Visualize(deviceDetail, System.Windows.Visibility.Visible);
                return;
            }
            catch (Exception error) { CLog.logError(GetType().FullName, error); }
        }

        /// <summary>
        /// The left arrow is active from index 1 on, and the right arrow up to Devices.Count - 2.
        /// Example: with 5 devices, index 4 disables the right arrow.
        /// </summary>
        private void SetNavigatorState(int index)
        {
            navigatorPosition = index;
            navigator._leftActive = (navigatorPosition > 0);
            navigator._rightActive = (navigatorPosition < plugin.Devices.Count - 1);
        }

        private void CheckNotifications(Device device)
        {
            // This returns the newest queued message for the device, or null when there is none.
            MieleMessage message = plugin.GetNotification(device.Uid);

            if (message != null)
            {
                RunNotification(message, device);
            }
        }

        private void RunNotification(MieleMessage message, Device device)
        {
            CCanvasExtensions.SetContent(deviceDetail.Notification, message.Text);
            // The icon must be set before Start, since the pulser alternates from this original
            // icon.
            deviceDetail.NotificationPulser.OriginalIcon = CDevice.LoadBubble(device);
            deviceDetail.NotificationPulser.Start();
        }

        private void ClearNotification()
        {
            deviceDetail.NotificationPulser.Stop();
            CCanvasExtensions.ClearContent(deviceDetail.Notification);
        }
    }
}
