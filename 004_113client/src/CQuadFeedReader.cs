/*
 * Shows a set of news-feed channels inside a quad panel, switching between an overview of all
 * channels, the item list of one channel and a full frame for a single item. Channels come first
 * from project data, whose copies are kept for a later reset, and user data replaces them when it
 * holds at least one channel element. run queues each channel's reload on the thread pool, and
 * show builds the canvas, list, selector and a one-minute reload timer. channelPos survives clear,
 * so a later show reopens the same channel. Entering configuration state stops the timer and lets
 * the config button offer edit, new and reset rows through popups; leaving it uploads the channels
 * as user data if this instance took the configurator role.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel.Syndication;
using System.Threading;
using System.Windows;
using System.Xml;
using System.Timers;
using System.Windows.Controls;
using dalnetix.UI.Extension;
using dalnetix.UI.Module;
using dalnetix.UI.Panel;
using dalnetix.UI.Popup;
using obraNia.UI;
using dalnetix.Core;
using dalnetix;

using Timer = System.Timers.Timer;
using TextPopup = dalnetix.UI.Popup.CTextPopup;

namespace obraNia
{
    public sealed class CQuadFeedReader : IQuadContent
    {
        /// <summary>
        /// Reload period in milliseconds. The timer does not auto-reset: OnTimerElapsed starts it
        /// again only after it has queued the reloads, so a new period starts at the end of each
        /// cycle and ticks never overlap.
        /// </summary>
        const double timerInterval = 60000;             // 1 min

        /// <summary>
        /// Only the starting capacity of the channel and overview lists; both grow past ten if more
        /// channels are configured.
        /// </summary>
        const int channelsCapacity = 10;

        /// <summary>
        /// Static icon ids filled by onDesignData and shared by every instance;
        /// CreateSpecialConfigurationItems reads them, so design data must arrive before run.
        /// </summary>
        internal static String NewIcon;
        internal static String ResetIcon;

        // Configuration

        List<Channel> channels;
        /// <summary>
        /// Copies of the channels defined by project data, taken once in onProjectData. Reset
        /// builds the working list from fresh copies of these, so edits made during configuration
        /// never reach this list.
        /// </summary>
        List<Channel> projectChannels;

        // Runtime

        Canvas display;
        Canvas listPanel;
        CQuadListe quadList;

        /// <summary>
        /// Fixed rows that GetConfigurations appends after the channels: the "new" row sits at
        /// index channels.Count and the "reset" row at channels.Count + 1.
        /// </summary>
        CListeDataItem newListItem;
        CListeDataItem resetListItem;

        CQuadSubControl selector;
        CFeedItemFrame frame;

        CConfigButton configButton;
        TextPopup inquiryPopup;

        Timer reloadTimer;
        ElapsedEventHandler reloadTimerEventHandler;

        /// <summary>
        /// Also passed as the selected row to the list, and used by OnNext and OnPrevious as the
        /// bound for moving between channels.
        /// </summary>
        int channelPos;                 // -1 : master; >= 0 : detail
        /// <summary>
        /// Set once user data has supplied channels; those were already loaded in onUserDefData, so
        /// run skips the initial UpdateChannels.
        /// </summary>
        bool loaded;
        bool configState;
        
        /// <summary>
        /// Set only when the config button is pressed while channels exist; writeUserDefData is
        /// called from onSetConfigState and Reset only while this flag is set.
        /// </summary>
        bool isConfigurator;
        /// <summary>
        /// Tells ShowInquiryPopup whether the popup has already been attached with Run; clear drops
        /// the popup and resets this flag, so the next inquiry builds a new popup.
        /// </summary>
        bool inquiryPopupInitialized;

        /// <summary>
        /// Resolves the channel selected by channelPos, or null in the overview. A non-negative
        /// channelPos must be a valid index into channels, or the list indexer throws.
        /// </summary>
        Channel channel
        {
            get
            {
                if (channelPos < 0)
                {
                    return null;
                }
                return channels[channelPos];
            }
        }

        public CQuadFeedReader()
        {
            channels = new List<Channel>(channelsCapacity);
            channelPos = -1;
        }

        // IQuadContent Attributes

        public int _id { get; set; }
        public string _title { get; set; }

        // IQuadContent Methods

        public void onBroadcast(string message, string value) { }

        public void onAbortAction() { }
        /// <summary>
        /// Stops and disposes the reload timer; show creates a new one if the panel is shown again.
        /// </summary>
        public void onHaltPlugin()
        {
            if (reloadTimer != null)
            {
                DestructReloadTimer();
            }
        }

        /// <summary>
        /// Reads the design XML: the icon element supplies the static icon ids (an absent attribute
        /// yields null), and the frame_feed subtree goes to the item frame's design loader.
        /// </summary>
        public void onDesignData(byte[] data)
        {
            using (XmlReader reader = XmlReader.Create(new MemoryStream(data)))
            {
                // MoveToContent lands on the root and the first Read steps past it, so only
                // elements below the root are matched by name.
                reader.MoveToContent();
                while (reader.Read())
                {
                    XmlReader subReader;

                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (reader.Name)
                            {
                                case "icon":
                                    if (reader.HasAttributes)
                                    {
                                        NewIcon       = reader.GetAttribute("id_new");
                                        ResetIcon     = reader.GetAttribute("id_reset");
                                        Channel.DefaultIcon = reader.GetAttribute("id_default");
                                        Channel.FailureIcon = reader.GetAttribute("id_failure");
                                        Channel.ReadIcon    = reader.GetAttribute("id_read");
                                    }
                                    break;

                                case "frame_feed":
                                    // Disposing the subtree reader leaves the outer reader at the
                                    // end of frame_feed, so the loop goes on with the next
                                    // sibling.
                                    using (subReader = reader.ReadSubtree())
                                    {
                                        CFeedItemFrame.LoadDesignData(subReader);
                                    }
                                    break;
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Appends every channel element to channels without clearing it first. Each Channel parses
        /// its own settings from the reader positioned on its element.
        /// </summary>
        public void onProjectData(byte[] data)
        {
            using (XmlReader reader = XmlReader.Create(new MemoryStream(data)))
            {
                reader.MoveToContent();
                while (reader.Read())
                {
                    Channel item;

                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (reader.Name)
                            {
                                case "channel":
                                    item = new Channel(this);
                                    item.LoadConfigurationData(reader);
                                    channels.Add(item);
                                    break;
                            }
                            break;
                    }
                }
            }

            // Copy Project Channels

            projectChannels = new List<Channel>(channels.Count);
            // Keeps an independent Copy of each project channel, so later edits to channels leave
            // projectChannels as the reset baseline.
            foreach (Channel channel in channels)
            {
                projectChannels.Add(channel.Copy());
            }
        }

        /// <summary>
        /// User data replaces the project channels only when it holds at least one channel element.
        /// The list is cleared on the first such element, so null, empty or channel-less data keeps
        /// the project channels. Any failure is logged, and channels parsed before it remain.
        /// </summary>
        public void onUserDefData(byte[] data)
        {
            Boolean resetChannels = false;

            try
            {
                if (data != null && data.Length > 0)
                {
                    using (XmlReader reader = XmlReader.Create(new MemoryStream(data)))
                    {
                        reader.MoveToContent();
                        while (reader.Read())
                        {
                            Channel item;

                            switch (reader.NodeType)
                            {
                                case XmlNodeType.Element:
                                    switch (reader.Name) 
                                    {
                                        case "channel":
                                            if (!resetChannels)
                                            {
                                                channels.Clear();
                                                resetChannels = true;
                                                loaded = true;
                                            }

                                            item = new Channel(this);
                                            item.LoadConfigurationData(reader);
                                            channels.Add(item);
                                            // Each user channel is loaded right away on the
                                            // calling thread, unlike UpdateChannels, which queues
                                            // CheckReload on the thread pool.
                                            item.Load();
                                            break;
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                CLog.logError(GetType().FullName, exception);
            }
        }

        /// <summary>
        /// Serialises the channels under a project root and uploads the bytes under this panel's
        /// id. With reset true the root stays empty; a later onUserDefData then finds no channel
        /// element and keeps the project channels.
        /// </summary>
        public void writeUserDefData(Boolean reset)
        {
            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    using (XmlWriter writer = XmlWriter.Create(stream))
                    {
                        writer.WriteStartDocument();
                        writer.WriteStartElement("project");

                        if (!reset)
                        {
                            foreach (Channel channel in channels)
                            {
                                channel.StoreConfigurationData(writer);
                            }
                        }

                        writer.WriteEndElement();
                        writer.WriteEndDocument();
                        writer.Flush();
                    }
                    // ToArray runs after the writer's using block has closed, so the stream holds
                    // the complete document.
                    CQuadEnvironment._item.uploadUserDef(_id, stream.ToArray());
                }
            }
            catch (Exception exception)
            {
                CLog.logError(GetType().FullName, exception);
            }
        }

        public void init(int id, string title)
        {
            _id = id;
            _title = title;
        }

        /// <summary>
        /// The timer handler must exist before show calls CreateReloadTimer. Project channels are
        /// queued for loading only when user data has not already loaded its own.
        /// </summary>
        public void run(Canvas display)
        {
            this.display = display;

            reloadTimerEventHandler = new ElapsedEventHandler(OnTimerElapsed);
            if (!loaded)
            {
                UpdateChannels();
            }

            CreateSpecialConfigurationItems();
        }

        private void CreateSpecialConfigurationItems()
        {
            // Add "New" Item

            newListItem = new CListeDataItem();
            newListItem.myText1 = CTranslate.translate("#1-13_channel_new");
            newListItem.myText2 = "< " + CTranslate.translate("#1-13_channel_new_text") + " >";
            newListItem.myIcon  = NewIcon;

            resetListItem = new CListeDataItem();
            resetListItem.myText1 = CTranslate.translate("#1-13_channels_reset");
            resetListItem.myText2 = "< " + CTranslate.translate("#1-13_channels_reset_text") + " >";
            resetListItem.myIcon  = ResetIcon;
        }

        /// <summary>
        /// With AutoReset off, the timer fires once per Start; OnTimerElapsed restarts it after
        /// each run.
        /// </summary>
        private void CreateReloadTimer()
        {
            reloadTimer = new Timer(timerInterval);
            reloadTimer.AutoReset = false;
            reloadTimer.Elapsed += reloadTimerEventHandler;
            reloadTimer.Start();
        }

        /// <summary>
        /// Detaches the handler before disposal and nulls the field, so show and clear can test for
        /// null to know whether a timer exists.
        /// </summary>
        private void DestructReloadTimer()
        {
            reloadTimer.Stop();
            reloadTimer.Elapsed -= reloadTimerEventHandler;
            reloadTimer.Close();
            reloadTimer.Dispose();

            reloadTimer = null;
        }

        /// <summary>
        /// Runs on a timer thread. Errors from queuing are logged, and the finally block re-arms
        /// the one-shot timer so reloading continues after a failure.
        /// </summary>
        private void OnTimerElapsed(object sender, ElapsedEventArgs args)
        {
            try
            {
                UpdateChannels();
            }
            catch (Exception exception)
            {
                CLog.logError(GetType().FullName, exception);
            }
            finally
            {
                reloadTimer.Start();
            }
        }

        /// <summary>
        /// Queues one work item per channel, so the channels reload concurrently on pool threads
        /// rather than on the caller's thread.
        /// </summary>
        private void UpdateChannels()
        {
            foreach (Channel channel in channels)
            {
                ThreadPool.QueueUserWorkItem(RequestChannel, channel);
            }
        }

        /// <summary>
        /// The state object is the Channel queued by UpdateChannels; anything else is ignored.
        /// </summary>
        private void RequestChannel(object context)
        {
            Channel channel = context as Channel;
            if (channel != null)
            {
                channel.CheckReload();
            }
        }

        /// <summary>
        /// Builds a new list canvas inside display on every call. The selector gets previous, next
        /// and list callbacks. The view is then restored from channelPos: the overview first, then
        /// the channel's details if one was selected and configuration is not active.
        /// </summary>
        public void show(int pos)
        {
            try
            {
                // Prepare Screen

                listPanel = new Canvas();
                display.Children.Add(listPanel);

                // Add a QuadList

                quadList = new CQuadListe();

                // Create Selector

                selector = new CQuadSubControl();
                listPanel.Children.Add(selector);
                selector.run(OnPrevious, OnNext, null, OnList);

                // Create and Start Reload Timer

                if (reloadTimer == null)
                {
                    CreateReloadTimer();
                }

                ShowOverview(channelPos);
                if (channelPos > -1 && !configState)
                {
                    ShowDetails(channelPos);
                }

                // Create Configuration
                configButton = CConfigButton.Create(display, OnConfigButtonClick, "#1-13_feed_config");
                // The button starts collapsed outside configuration state and enabled inside it.
                ShowConfigurationButton(configState);
            }
            catch (Exception exception)
            {
                CLog.logError(GetType().FullName, exception);
            }
        }

        /// <summary>
        /// Tears down in roughly reverse order of show. channelPos and configState are kept, so the
        /// next show returns to the same channel.
        /// </summary>
        public void clear()
        {
            try
            {
                // Reload-Timer

                if (reloadTimer != null)
                {
                    DestructReloadTimer();
                }

                // Clear Item Frame

                if (frame != null)
                {
                    if (frame.IsVisible)
                    {
                        // Disable is called only on a visible frame; clear always runs.
                        frame.Disable();
                    }
                    frame.clear();
                    frame = null;

                    // Update Details

                    if (channel != null)
                    {
                        // Refreshes the detail list while quadList still exists, which is why this
                        // step comes before the list is cleared below.
                        RefreshDetailList();
                    }
                }

                // Clear List

                if (quadList != null)
                {
                    quadList.clear(listPanel);
                    quadList = null;
                }

                // Clear and Remove SubControl

                if (selector != null)
                {
                    selector.clear();
                    listPanel.Children.Remove(selector);
                    selector = null;
                }

                // Remove Content     

                if (listPanel != null)
                {
                    listPanel.Disable();
                    listPanel = null;
                }

                if (configButton != null)
                {
                    configButton.Clear();
                    configButton = null;
                }

                if (inquiryPopup != null)
                {
                    inquiryPopup = null;
                    inquiryPopupInitialized = false;
                }
            }
            catch (Exception exception)
            {
                CLog.logError(GetType().FullName, exception);
            }
        }

        // Events

        internal void OnDataChanged(int type, int key)
        {
            // Type 1 for the channel currently open refreshes its item list. Type 1 while the
            // overview is shown outside configuration refreshes the overview instead. Any other
            // type is ignored.
            if (type == 1 && quadList != null && channel != null && channel.ID == key)
            {
                quadList.setDataList(channel.GetItems(), -1, OnDetailLineClick, null, true);
            }
            else if (type == 1 && quadList != null && channelPos < 0 && !configState)
            {
                RefreshMasterList();    // a channel loaded while the overview shows
            }
        }

        // Event-Handles

        private void OnMasterLineClick(int topLine, int clickLine)
        {
            try
            {
                if (quadList != null)
                {
                    // Row -1 stays in the overview. Any other row is an index into channels, since
                    // GetFeeds builds one row per channel in list order.
                    switch (clickLine)
                    {
                        case -1:
                            // List first item clicked, switch to overview list

                            ShowOverview(clickLine);
                            break;

                        default:
                            // Channel clicked, switch to details list

                            ShowDetails(clickLine);
                            break;
                    }
                }
            }
            catch (Exception exception)
            {
                CLog.logError(GetType().FullName, exception);
            }
        }

        private void OnDetailLineClick(int topLine, int clickLine)
        {
            try
            {
                // Row -1 returns to the overview through the master handler. Any other row opens
                // that item of the current channel in the frame.
                switch (clickLine)
                {
                    case -1:
                        // List first item clicked, switch to overview list
                        OnMasterLineClick(channelPos, -1);
                        break;

                    default:
                        // Content clicked, switch to item view
                        ShowFrame(clickLine);
                        break;
                }
            }
            catch (Exception exception)
            {
                CLog.logError(GetType().FullName, exception);
            }
        }

        private void OnConfigurationClick(int topLine, int clickLine)
        {
            try
            {
                // Rows 0 to Count-1 are channels, row Count is "new", and row Count+1 is "reset".
                // For example, with three channels, rows 0–2 edit, row 3 creates a channel, row 4
                // asks for a reset, and max is 4.
                Int32 max = channels.Count + 1;
                if (clickLine >= 0 && clickLine < max)
                {
                    ShowConfigurationPopup(clickLine);
                }
                else if(clickLine == max)
                {
                    // Show Inquiry
                    ShowInquiryPopup();
                }
            }
            catch (Exception exception)
            {
                CLog.logError(GetType().FullName, exception);
            }
        }

        // Utility

        private void ShowOverview(int index)
        {
            // Sets channelPos first, so the overview highlights the given row; -1 selects none.
            // The selector bar is disabled because it only applies to details.
            channelPos = index;
            selector.Disable();
            quadList.clear(listPanel);
            quadList.show(listPanel, false, null, true, true);
            quadList.EnableBackButton(false);
            quadList.setDataList(GetFeeds(), channelPos, OnMasterLineClick);
        }

        private void ShowDetails(int index)
        {
            // channelPos changes even when the channel has no Feed; in that case the view is left
            // as it is.
            channelPos = index;

            if (channel.Feed != null)
            {
                try
                {
                    selector.Enable();
                    selector._text = channel.Title;

                    // try to show list

                    quadList.clear(listPanel);
                    quadList.show(listPanel, false, null, false, true);
                    quadList.EnableBackButton(false);

                    if (channel != null)
                    {
                        quadList.setDataList(channel.GetItems(), 0, OnDetailLineClick, null, true);
                    }
                }
                finally
                {
                    // Enable/Disable Selector Buttons

                    selector._leftActive  = channelPos > 0;
                    // Arrows follow the position. With three channels, position 0 gives left off
                    // and right on; position 2 gives left on and right off.
                    selector._rightActive = channelPos < channels.Count - 1;
                }
            }
        }

        private void ShowFrame(int position)
        {
            // Hides the list so the frame covers the panel. OnFinish enables the list again when
            // the frame closes.
            listPanel.Collapse();

            List<SyndicationItem> items = channel.GetFeedItems();

            if (items != null && items.Count > 0)
            {
                frame = new CFeedItemFrame();
                display.Children.Add(frame);
                frame.run(OnFinish);
                frame.Show(channel, items, position);
            }
        }

        /// <summary>
        /// Closes the frame and redraws the current channel's items before showing the list again.
        /// </summary>
        private void OnFinish()
        {
            ClearFrame();
            RefreshDetailList();
            listPanel.Enable();
        }

        private void ClearFrame()
        {
            // Hides, disables and clears the frame before removing it from display. Setting the
            // field to null tells clear and ShowConfigurationButton that no frame is open.
            frame.Hide();
            frame.Disable();
            frame.clear();
            display.Children.Remove(frame);
            frame = null;
        }

        private void ShowConfiguration()
        {
            quadList.clear(listPanel);
            quadList.show(listPanel, false, null, true, true);
            RefreshConfigurationList(0);
        }

        /// <summary>
        /// Collapses the button when leaving configuration. On entering, it also closes an open
        /// item frame, sets channelPos to 0 in the overview and re-enables the list that ShowFrame
        /// collapsed.
        /// </summary>
        private void ShowConfigurationButton(Boolean activate)
        {
            switch (activate)
            {
                case false:
                    configButton.Collapse();
                    break;

                case true:
                    configButton.Enable();

                    if (frame != null && frame.IsVisible)
                    {
                        ClearFrame();
                        ShowOverview(0);
                        listPanel.Enable();
                    }
                    break;
            }
        }

        /// <summary>
        /// The index comes from OnConfigurationClick. Index channels.Count builds a new channel,
        /// which is not added to channels until ConfigEditOkay loads it successfully. An existing
        /// index edits that channel object in place, and any other index leaves channel null.
        /// </summary>
        private void ShowConfigurationPopup(Int32 index)
        {
            try
            {
                // Run Edit Popup

                CPopupChannelEdit.Item.run(CQuadEnvironment._item.mainCanvas);

                Channel channel = null;

                if (index == channels.Count)
                {
                    // Create new Item
                    channel = new Channel(this);
                    // Takes the highest existing ID plus one; for example, IDs 1, 4 and 2 give 5.
                    // Max throws on an empty sequence, so at least one channel must exist.
                    channel.ID = channels.Max(ChannelID) + 1;
                    channel.Icon = Channel.DefaultIcon;
                }
                else if (index >= 0 && index < channels.Count)
                {
                    // Edit Item
                    channel = channels[index];
                }

                // Show Keyboard
                CTastatur._item.show();

                // Set Call-Back Function and Config Item
                CPopupChannelEdit.Item.OnEditOkay = ConfigEditOkay;
                CPopupChannelEdit.Item.OnEditAbort = ConfigEditAbort;
                CPopupChannelEdit.Item.show(channel);
            }
            catch (Exception ex)
            {
                CLog.logError(GetType().FullName, ex);
            }
        }

        private void OnConfigButtonClick()
        {
            try
            {
                // With no channels the click does nothing. Otherwise this instance becomes the
                // configurator, so leaving configuration state saves its channels.
                if (channels.Count > 0)
                {
                    // Make himself known as configurator
                    isConfigurator = true;

                    if (configState)
                    {
                        ShowConfigurationButton(false);
                        ShowConfiguration();
                    }
                }
            }
            catch (Exception exception)
            {
                CLog.logError(GetType().FullName, exception);
            }
        }

        private void OnList()
        {
            ShowOverview(channelPos);
        }

        private void OnNext()
        {
            if (channelPos < channels.Count - 1)
            {
                // channelPos is changed in place before ShowDetails reads it; for example,
                // position 1 of 3 becomes 2.
                ShowDetails(channelPos += 1);
            }
        }

        private void OnPrevious()
        {
            if (channelPos > 0)
            {
                // Mirrors OnNext; position 0 cannot go back.
                ShowDetails(channelPos -= 1);
            }
        }

        private void RefreshMasterList()
        {
            quadList.setDataList(GetFeeds(), channelPos, OnMasterLineClick);
        }

        private void RefreshDetailList()
        {
            quadList.setDataList(channel.GetItems(), -1, OnDetailLineClick, null, true);
        }

        private void RefreshConfigurationList(int index)
        {
            quadList.setDataList(GetConfigurations(), index, OnConfigurationClick);
        }

        /// <summary>
        /// Builds one overview row per channel in list order, so a row index equals a channels
        /// index. A channel whose Feed is null gets the connection-failed text, its title or else
        /// its URL, and the failure icon.
        /// </summary>
        private List<CListeDataItem> GetFeeds()
        {
            List<CListeDataItem> result = new List<CListeDataItem>(channelsCapacity);

            if (channels != null)
            {
                CListeDataItem item;
                Nullable<DateTimeOffset> date;
                foreach (Channel channel in channels)
                {
                    item = new CListeDataItem();

                    if (channel.Feed != null)
                    {
                        date = channel.Feed.LastUpdatedTime;
                        // MinValue means the feed carries no update time, so the first item's
                        // publish date is used instead.
                        if (date == DateTimeOffset.MinValue)
                        {
                            SyndicationItem firstItem = channel.Feed.Items.FirstOrDefault();
                            if (firstItem != null)
                            {
                                date = firstItem.PublishDate;
                            }
                        }

                        // Text stays empty if neither date was set. Otherwise the offset is
                        // dropped and DateTime.ToString formats the date with the current culture.
                        item.myText1 = date == DateTimeOffset.MinValue ? String.Empty : date.Value.DateTime.ToString();
                        item.myText2 = channel.Title;
                        item.myIcon = channel.Icon;
                    }
                    else
                    {
                        item.myText1 = CTranslate.translate("#Dialog.ConnectionFailed");
                        item.myText2 = (channel.Title != null ? channel.Title : channel.Url);
                        item.myIcon = Channel.FailureIcon;
                    }

                    result.Add(item);
                }
            }

            return result;
        }

        private List<CListeDataItem> GetConfigurations()
        {
            // Two extra slots for the "new" and "reset" rows appended after the channels.
            List<CListeDataItem> result = new List<CListeDataItem>(channels.Count + 2);

            CListeDataItem item = null;
            foreach (Channel channel in channels)
            {
                item = new CListeDataItem();
                item.myText1 = channel.Title;
                item.myText2 = channel.Url;
                item.myIcon = channel.Icon;

                result.Add(item);
            }
            result.Add(newListItem);
            result.Add(resetListItem);

            return result;
        }

        /// <summary>
        /// Entering configuration stops the reload timer. Leaving it uploads the channels if this
        /// instance acted as configurator, clears that role and restarts the timer. If the list is
        /// on screen, either change returns to the overview and updates the config button.
        /// </summary>
        public void onSetConfigState(bool state)
        {
            configState = state;

            if (state)
            {
                if (reloadTimer != null)
                {
                    reloadTimer.Stop();
                }
            }
            else
            {
                if (isConfigurator)
                {
                    writeUserDefData(false);
                }
                isConfigurator = false;

                if (reloadTimer != null)
                {
                    reloadTimer.Start();
                }   
            }

            if (quadList != null)
            {
                ShowOverview(-1);
                ShowConfigurationButton(state);
            }
        }

        private void ConfigEditAbort()
        {
            try
            {
                HideConfigurationPopup();
            }
            catch (Exception exception)
            {
                CLog.logError(GetType().FullName, exception);
            }
        }

        private void ConfigEditOkay(Channel channel, Boolean cancelation)
        {
            try
            {
                // Removing a channel that was never added changes nothing. A new channel is added
                // only if its Load succeeds. An edited existing channel stays in the list whatever
                // Load returns, because Contains is already true.
                if (cancelation)
                {
                    channels.Remove(channel);
                }
                else
                {
                    // Load and Save Config
                    if (channel.Load() && !channels.Contains(channel))
                    {
                        channels.Add(channel);
                    }
                }

                // User Configuration Changed

                RefreshMasterList();
                HideConfigurationPopup();
            }
            catch (Exception exception)
            {
                CLog.logError(GetType().FullName, exception);
            }
        }

        /// <summary>
        /// Closes the edit popup and the keyboard, then re-enables the config button; that also
        /// closes any item frame still open.
        /// </summary>
        private void HideConfigurationPopup()
        {
            // Remove Popup
            CPopupChannelEdit.Item.hide();
            CPopupChannelEdit.Item.clear();

            // Hide Keyboard
            CTastatur._item.hide();

            ShowConfigurationButton(true);
        }


        /// <summary>
        /// Creates the popup lazily and attaches it with Run only once; later calls just enable it.
        /// It is hosted in display's parent panel when there is one, otherwise in display itself.
        /// Nothing is shown while display is null.
        /// </summary>
        private void ShowInquiryPopup()
        {
            if (!inquiryPopupInitialized)
            {
                this.inquiryPopup = new TextPopup(true, true);
            }

            if (this.inquiryPopup != null)
            {
                Panel popupContainer = this.display;
                if (popupContainer != null)
                {
                    var outerParent = popupContainer.Parent as Panel;

                    if (outerParent != null)
                    {
                        popupContainer = outerParent;
                    }

                    if (inquiryPopupInitialized)
                    {
                        this.inquiryPopup.Enable();
                    }
                    else
                    {
                        this.inquiryPopup.Run(popupContainer);
                        this.inquiryPopupInitialized = true;
                    }

                    String title = CTranslate.translate("#1-13_channels_reset_text");
                    String desc = CTranslate.translate("#1-13_channels_reset_inquiry");

                    this.inquiryPopup.Show(title, desc, OnInquiryFinish);
                }
            }
        }

        private void OnInquiryFinish(CPopup.PopupResult result)
        {
            switch (result)
            {
                // Only Accept resets; the popup is hidden for every result.
                case CPopup.PopupResult.Accept:
                    Reset();
                    break;
            }
            this.inquiryPopup.Hide();
        }

        /// <summary>
        /// Replaces the working channels with new copies of the project channels. The configurator
        /// uploads an empty project, so the next onUserDefData keeps the project channels. Reloads
        /// are then queued and the configuration list is redrawn.
        /// </summary>
        private void Reset()
        {
            channels.Clear();
            channels.AddRange(projectChannels.Select(projectChannel => projectChannel.Copy()));

            // Save and Update old Configuration
            if (isConfigurator)
            {
                writeUserDefData(true);
            }
            UpdateChannels();

            ShowConfiguration();
        }

        /// <summary>
        /// Key selector used by Max when a new channel needs the next free ID.
        /// </summary>
        static Func<Channel, Int32> ChannelID = channel => channel.ID;
    }
}
