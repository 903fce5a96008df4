/*
 * Provides the base for popups drawn as a WPF Canvas inside a display panel. Layout comes from XML
 * design data that LoadDesignData loads once into a static Data. Run sizes and centers the popup
 * and creates its background, title and either design buttons or click areas. Show puts it on the
 * display, disables surrounding controls according to the modality, marks the owner and fades in.
 * Hide fades out, and OnHide then reverses each of those steps. The expected call order is
 * LoadDesignData, then Run, then Show and Hide.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml;

using dalnetix.Category.Device;
using dalnetix.Category.Link;
using dalnetix.Category.System;
using dalnetix.Category.Time;
using dalnetix.Category.Utility;
using dalnetix.Category.Weather;
using dalnetix.UI.Components;
using dalnetix.UI.Extension;

namespace dalnetix.UI.Popup
{
	using Panel = System.Windows.Controls.Panel; // dalnetix.UI.Panel is a namespace
	public abstract class CPopup : Canvas, IPopupBase
	{
		/// <summary>
		/// Save and Accept share OK's value and Abort shares Cancel's, so they are equal in
		/// comparisons and switches. Values 1 and 2 are also the key codes that onKeyUp maps to
		/// OnOk and OnCancel.
		/// </summary>
		public enum PopupResult : byte
		{
			None = 0x00,
			OK = 0x01,
			Cancel = 0x02,
			Update = 0x03,
			Save = OK,
			Accept = OK,
			Abort = Cancel,
		}

		/// <summary>
		/// Cast to byte and passed to DisableParentChildrenAndSiblings in Show and
		/// EnableParentChildrenAndSiblings in OnHide. The value therefore needs to stay the same
		/// between Show and Hide so the same controls are restored.
		/// </summary>
		public enum AncestryModality : byte
		{
			None = 0x00, // Using the popup window is free.
			Parent = 0x01, // Using the popup window direct parent and their direct
			// Children are forbidden.
			GrandParent = 0x02, // No. 2, but the byte is the amount of grandparents to look up
			GreatGrandParent = 0x03,
			GreatGreatGrandParent = 0x04,
		}

		protected class Data
		{
			private int left;

			public int Left
			{
				get { return left; }
			}
			private int top;

			public int Top
			{
				get { return top; }
			}
			private int width;

			public int Width
			{
				get { return width; }
			}
			private int height;

			public int Height
			{
				get { return height; }
			}
            public CTextData TitleData { get; private set; }
            public CPopupClickAreaData ClickOkayData { get; private set; }
            public CPopupClickAreaData ClickCancelData { get; private set; }
            public CPopupDesignButtonData ButtonOkayData { get; private set; }
            public CPopupDesignButtonData ButtonCancelData { get; private set; }
			public string BackgroundIconName { get; private set; }
            
			public Data(System.Xml.XmlReader xml)
			{
				LoadData(xml);
			}

			/// <summary>
			/// Defaults of top 50, left 50, width 250 and height 200 apply per attribute only when
			/// it is missing or does not parse. An element with no attributes at all leaves all
			/// four at 0 and the icon name null. Disposing each subtree reader leaves the outer
			/// reader at that element's end, so the loop continues with the next sibling.
			/// </summary>
			protected void LoadData(System.Xml.XmlReader xml)
			{
				xml.MoveToContent();
				if (xml.HasAttributes)
				{
					if (!int.TryParse(xml.GetAttribute("top"), out top))
						top = 50;
					if (!int.TryParse(xml.GetAttribute("left"), out left))
						left = 50;
					if (!int.TryParse(xml.GetAttribute("width"), out width))
						width = 250;
					if (!int.TryParse(xml.GetAttribute("height"), out height))
						height = 200;

					this.BackgroundIconName = xml.GetAttribute("ico");
				}

				while (xml.Read()) // the children of the popup element, each handed whole to LoadDataAdditions when not known here
				{
					if (xml.NodeType == XmlNodeType.Element)
					{
						switch (xml.Name)
						{
							case "title": TitleData = new CTextData(xml); break;
							case "click_okay": ClickOkayData = new CPopupClickAreaData(xml); break;
							case "click_cancel": ClickCancelData = new CPopupClickAreaData(xml); break;
							case "btn_okay": ButtonOkayData = new CPopupDesignButtonData(xml); break;
							case "btn_cancel": ButtonCancelData = new CPopupDesignButtonData(xml); break;
							// User defined CPopup overloads.
							default:
								using (XmlReader sub = xml.ReadSubtree())
								{
									LoadDataAdditions(sub);
								}
							break;
						}
					}
				}
			}

			protected virtual void LoadDataAdditions(System.Xml.XmlReader xml)
			{
				// Here for overload.
			}
		}

		protected static CPopup.Data data;
        /// <summary>
        /// Only the first call reads the XML, and it always builds a plain CPopup.Data; later calls
        /// return without touching the reader.
        /// </summary>
        public static void LoadDesignData(XmlReader xml)
        {
            if (data == null)
            {
                data = new Data(xml);
            }
        }

		/// <summary>
		/// Parent modality and a 250 fade duration are the defaults; the one storyboard is reused
		/// for every fade in and fade out.
		/// </summary>
		public CPopup()
		{
			// Initialize all members
			this.modality = AncestryModality.Parent;
			this.fadingDuration = 250;
			this.storyboard = new Storyboard();
		}

		protected Panel display; // set by Run, or by a popup that lays itself out (CAlphaPopupBase.run)
		private Storyboard storyboard;

        protected double Left
		{
			get { return (double)this.GetValue(Canvas.LeftProperty); }
			set { this.SetValue(Canvas.LeftProperty, value); }
		}
		protected double Top
		{
			get { return (double)this.GetValue(Canvas.TopProperty); }
			set { this.SetValue(Canvas.TopProperty, value); }
		}
		/// <summary>
		/// Example: display height 480, design height 200 and topOffset 40 give +40, so Run sets
		/// Top to (480 + 40 - 200) / 2 = 160. A display shorter than the design height uses -40
		/// instead.
		/// </summary>
		protected virtual double Offset
		{
			get
			{
				if (display == null)
					return 0;
				return display.Height < data.Height ? -this.topOffset : +this.topOffset;
			}
		}

		private CIconVector backgroundIcon;
		protected CIconVector BackgroundIcon
		{
			get { return backgroundIcon; }
			set { backgroundIcon = value; }
		}
		private CText title;
		protected CText Title
		{
			get { return title; }
			private set { title = value; }
		}
		private CPopupClickArea clickOkay;
		protected CPopupClickArea ClickOkay
		{
			get { return clickOkay; }
			private set { clickOkay = value; }
		}
		private CPopupClickArea clickCancel;
		protected CPopupClickArea ClickCancel
		{
			get { return clickCancel; }
			private set { clickCancel = value; }
		}
		private Action<PopupResult> onFinish;
		protected Action<PopupResult> OnFinish
		{
			get { return onFinish; }
			private set { onFinish = value; }
		}

        private AncestryModality modality;
		public AncestryModality Modality
		{
			get { return modality; }
			set { this.modality = value; }
		}
		
        private IMarkableCanvas owner;
		protected IMarkableCanvas Owner
		{
			get { return owner; }
			set { owner = value; }
		}

        private double topOffset;
        
		private short fadingDuration;
		public short FadingDuration
		{
			get { return fadingDuration; }
			set { fadingDuration = value; }
		}

		private bool hasDesignButton = false;
		public bool HasDesignButton
		{
			get { return hasDesignButton; }
			set { hasDesignButton = value; }
		}
		private bool okayButton = true;
		public bool OkayButton
		{
			get { return okayButton; }
			set { SetOkayButton(value); }
		}
        private bool secondButton = false;
        public bool SecondButton
        {
            get { return secondButton; }
            set { SetSecondButton(value); }
        }
        protected CPopupDesignButton btnOkay;
        protected CPopupDesignButton btnCancel;

        /// <summary>
        /// Acts only on a change. Whether a design button or a click area is created or cleared
        /// depends on hasDesignButton at the time of the call. Id 1 ties the new control to the OK
        /// key code.
        /// </summary>
        private void SetOkayButton(bool value)
        {
            if (okayButton != value)
            {
                okayButton = value;
                if (hasDesignButton)
                {
                    if (okayButton)
                    {
                        btnOkay = CPopupDesignButton.create(this, data.ButtonOkayData, this, 1);
                    }
                    else if (btnOkay != null)
                    {
                        btnOkay.clear();
                        btnOkay = null;
                    }
                }
                else
                {
                    if (okayButton)
                    {
                        clickOkay = CPopupClickArea.create(this, data.ClickOkayData, this, 1);
                    }
                    else if (clickOkay != null)
                    {
                        clickOkay.clear();
                        clickOkay = null;
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as SetOkayButton for the second control, using id 2, the Cancel key code.
        /// </summary>
        private void SetSecondButton(bool value)
        {
            if (secondButton != value)
            {
                secondButton = value;
                if (hasDesignButton)
                {
                    if (secondButton)
                    {
                        btnCancel = CPopupDesignButton.create(this, data.ButtonCancelData, this, 2);
                    }
                    else if (btnCancel != null)
                    {
                        btnCancel.clear();
                        btnCancel = null;
                    }
                }
                else
                {
                    if (secondButton)
                    {
                        clickCancel = CPopupClickArea.create(this, data.ClickCancelData, this, 2);
                    }
                    else if (clickCancel != null)
                    {
                        clickCancel.clear();
                        clickCancel = null;
                    }
                }
            }
        }

		/// <summary>
		/// Example: display width 800 and design width 250 give Left (800 - 250) / 2 = 275. This
		/// needs LoadDesignData to have run; any exception is logged and not rethrown.
		/// </summary>
		public virtual void Run(Panel display)
		{
			try
			{
				this.display = display;
				IPopupVisualParent p = display as IPopupVisualParent;
                if (p != null)
                    topOffset = p.TopOffset;
                Left = (this.display.Width - data.Width) / 2;
                Top = (this.display.Height + Offset - data.Height) / 2;
                this.Width = data.Width;
                this.Height = data.Height;

                // A transparent but non-null brush lets the canvas receive hit tests over its
                // whole area while staying invisible.
                this.Background = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));

                backgroundIcon = CIconVector.create(data.BackgroundIconName, data.Width, data.Height, this);
                title = CText.create(data.TitleData, this);
                if (hasDesignButton)
                {
                    if (OkayButton)
                    {
                        btnOkay = CPopupDesignButton.create(this, data.ButtonOkayData, this, 1);
                    }
                    if (SecondButton)
                    {
                        btnCancel = CPopupDesignButton.create(this, data.ButtonCancelData, this, 2);
                    }
                }
                else
                {
                    if (OkayButton)
                    {
                        clickOkay = CPopupClickArea.create(this, data.ClickOkayData, this, 1);
                    }
                    if (SecondButton)
                    {
                        clickCancel = CPopupClickArea.create(this, data.ClickCancelData, this, 2);
                    }
                }
			}
			catch (Exception e)
			{
				CLog.logError(this.GetType().FullName, e);
			}
		}
		/// <summary>
		/// Does nothing visible until Run has set display; the callback is still stored for OnOk
		/// and OnCancel. Adding the popup is guarded so showing it again does not add it to the
		/// display twice.
		/// </summary>
		public virtual void Show(string title, Action<PopupResult> onFinish)
		{
			try
			{
				if (this.title != null) this.title._text = title;
				this.onFinish = onFinish;
				if (display != null)
				{
					highlight(true);
					if (!display.Children.Contains(this))
					{
						display.Children.Add(this);
					}
					// Disable all <Button>s in display, because they cannot be in use.
					this.DisableParentChildrenAndSiblings((byte)this.modality);
					// Fill & Enable this item, because it can be used.
					this.Enable();
					// Run fading animation.
					this.FadeIn(storyboard, this.fadingDuration);
				}
			}
			catch (Exception e)
			{
				CLog.logError(this.GetType().FullName, e);
			}
		}
		public virtual void Show(string title, Action<PopupResult> onFinish, IMarkableCanvas owner)
		{
			this.owner = owner;
			this.Show(title, onFinish);
		}
		public virtual void Hide()
		{
			// OnHide unsubscribes itself in its finally block, so each completed fade-out runs the
			// cleanup once.
			storyboard.Completed += OnHide; // Panel can be hidden when animation has finished.
			this.FadeOut(storyboard, this.fadingDuration);
		}
        /// <summary>
        /// highlight(false) runs before owner is cleared, because it needs the owner to unmark it.
        /// onFinish is cleared first, so keys arriving afterwards call no callback.
        /// </summary>
        private void OnHide(object sender, EventArgs args)
        {
            try
            {
	            this.onFinish = null;
	            // Disable this item because it can not be used anymore.
	            this.Disable();
	            // Remove recursive access shadows from <Button>s in display
	            // Those controls can be used again, because they are allowed to be used.
	            this.EnableParentChildrenAndSiblings((byte)this.modality);
	            // Remove item from display.
	            if (display != null)
	            {
		            highlight(false);
					if (display.Children.Contains(this))
						display.Children.Remove(this);
				}
				// Unlink owner, because it does not wait for this popup anymore.
	            this.owner = null;
            }
            catch (Exception e)
            {
                CLog.logError(this.GetType().FullName, e);
            }
            finally
            {
                storyboard.Completed -= OnHide;
            }
		}
		
		public virtual void onKeyDown(int key, bool isPrimary)
		{
		}
		/// <summary>
		/// Keys act only for the primary source or when design buttons are in use; codes other than
		/// 1 and 2 are ignored.
		/// </summary>
		public virtual void onKeyUp(int key, bool isPrimary)
		{
			if (isPrimary || hasDesignButton)
			{
				switch (key)
				{
					case 0x01: this.OnOk(); break;
					case 0x02: this.OnCancel(); break;
				}
			}
		}

		protected virtual void OnOk()
		{
			if (onFinish != null)
				onFinish(PopupResult.OK);
		}
		protected virtual void OnCancel()
		{
			if (onFinish != null)
				onFinish(PopupResult.Cancel);
		}
		protected virtual void OnUpdate()
		{
			if (onFinish != null)
				onFinish(PopupResult.Update);
		}

		/// <summary>
		/// Without an owner this does nothing; otherwise true marks the owner and false unmarks it.
		/// </summary>
		private void highlight(bool enable)
		{
			if (owner != null)
			{
				switch (enable)
				{
					case false: owner.Unmark(); break;
					case true: owner.Mark(); break;
				}
			}
		}
	}
}
