/*
 * Shows a text popup whose body is a flow document that scrolls line by line through next and
 * previous click areas or keys. LoadDesignData parses the layout once, Run creates the click areas
 * and the document, and the document's Loaded handler finds the ScrollViewer inside it. Scroll and
 * layout events then keep the secondary state of each button in step with whether the view is at
 * its top or bottom.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

using dalnetix.UI.Components;
using dalnetix.UI.Extension;
using dalnetix.UI.Panel;

namespace dalnetix.UI.Popup
{
	public class CTextPopup
		: CPopup
	{
		protected static new Data data;

		private CPopupClickArea clickNext;
		private CPopupClickArea clickPrevious;
		private CFlowDocumentView document;
		private ScrollViewer scroller;

		private double verticalPosition;

		/// <summary>
		/// By default there is no second button, and scroll button visibility is worked out from
		/// the content.
		/// </summary>
		public CTextPopup()
			: this(false, true) { }

		public CTextPopup(bool secondButton, bool calculateScrollButtonsVisibility)
		{
			SecondButton = secondButton;
			CalculateScrollButtonsVisibility = calculateScrollButtonsVisibility;
		}

		protected CPopupClickArea ClickNext
		{
			get { return clickNext; }
			private set { clickNext = value; }
		}
		protected CPopupClickArea ClickPrevious 
		{
			get { return clickPrevious; } 
			private set { clickPrevious = value; }
		}
		protected virtual CFlowDocumentView Document
		{
			get { return document; }
			set { document = value; }
		}
		protected bool CalculateScrollButtonsVisibility 
		{ 
			get; 
			set; 
		}
		protected ScrollViewer Scroller
		{
			get { return scroller; }
			set { scroller = value; }
		}
		protected double VerticalPosition
		{
			get { return verticalPosition; }
			set { verticalPosition = value; }
		}

		#region - override methods - 

		public static void LoadDesignData(XmlReader xml)
		{
			if (data == null)
			{
				data = new CTextPopup.Data(xml);
			}
			// The base popup data is set to the same instance only when nothing has filled it
			// before.
			if (CPopup.data == null)
			{
				CPopup.data = CTextPopup.data;
			}
		}

		public override void Run(System.Windows.Controls.Panel display)
		{
			base.Run(display);

			this.clickNext = CPopupClickArea.create(this, data.ClickNextData, this, PopupButton.NEXT);
			this.clickPrevious = CPopupClickArea.create(this, data.ClickPreviousData , this, PopupButton.PREVIOUS);

			// The buttons start disabled and are enabled in OnDocumentLoaded only when the content
			// can scroll.
			if (CalculateScrollButtonsVisibility)
			{
				this.clickNext.Disable();
				this.clickPrevious.Disable();
			}

            // The document must exist before its events are hooked, so any override of
            // CreateDocument must set Document.
            this.CreateDocument();
            this.Document.Loaded += this.OnDocumentLoaded;
            this.Document.LayoutUpdated += this.OnLayoutUpated;
		}

		public void Show(string title, string text, Action<PopupResult> onFinish)
		{
			// Errors from setting the text are logged, not thrown, after the base has shown the
			// popup.
			base.Show(title, onFinish);
            try
			{
                this.PrepareText(text);
			}
            catch (Exception e)
			{
				CLog.logError(this.GetType().FullName, e);
			}
		}

		public void Show(string title, string text, Action<PopupResult> onFinish, IMarkableCanvas owner)
		{
			this.Owner = owner;
			this.Show(title, text, onFinish);
		}

		#endregion

		protected virtual void CreateDocument()
		{
			this.Document = new CFlowDocumentView(data.DocumentData, this);
		}

		protected void PrepareText(string text)
		{
			this.Document.Body.Text = text;
		}

		// Replaces the text of the popup while it is shown (e.g. after a language change).
		public void SetText(string text)
		{
			this.PrepareText(text);
		}

		public override void onKeyUp(int key, bool isPrimary)
		{
			Key _key = (Key)key;
			// NEXT and PREVIOUS act only for the primary press. Keys other than OK, EXIT, NEXT and
			// PREVIOUS are ignored.
			switch(_key)
			{
				case Key.OK:
				case Key.EXIT:
					base.onKeyUp(key, isPrimary);
					break;

				case Key.NEXT:
					if(isPrimary)
                        this.onNext();
					break;

				case Key.PREVIOUS:
					if(isPrimary)
                        this.onPrevious();
					break;
			}
		}

		private void onNext()
		{
			// Scrolls by one line height and clamps at the bottom. Starting from 0 with LineHeight
			// 20 and ScrollableHeight 50, successive presses give 20, 40, 50, 50. Each step builds
			// on the stored position, not on the scroller's offset.
			this.scroller.ScrollToVerticalOffset(this.verticalPosition = Math.Min(this.verticalPosition + this.Document.Document.LineHeight, this.scroller.ScrollableHeight));
		}

		private void onPrevious()
		{
			// Steps back one line height, never below 0.
			this.scroller.ScrollToVerticalOffset(this.verticalPosition = Math.Max(this.verticalPosition - this.Document.Document.LineHeight, 0));
		}

		private void OnDocumentLoaded(object sender, RoutedEventArgs args)
		{
			if(this.CalculateScrollButtonsVisibility)
			{
                this.clickNext.Disable();
                this.clickPrevious.Disable();
			}

            this.scroller = this.Document.GetVisualChild<ScrollViewer>();
			if (this.scroller != null)
			{
                // The stored position starts at the page's top padding.
                this.verticalPosition = this.Document.Document.PagePadding.Top;
                this.scroller.ScrollChanged += this.OnScrollChanged;

				// !HACK! : Because the framework only triggers the ScrollChanged event if we change the scroll position (which we don't) we need to check here
				if(this.CalculateScrollButtonsVisibility && this.scroller.VerticalOffset < this.scroller.ScrollableHeight)
				{
                    this.clickNext.Enable();
                    this.clickPrevious.Enable();
				}
			}
		}

        private void OnLayoutUpated(object sender, EventArgs args)
        {
            this.AdjustScrollButtons();
        }

		private void OnScrollChanged(object sender, ScrollChangedEventArgs args)
		{
            this.AdjustScrollButtons();
		}

		/// <summary>
		/// Does nothing until the ScrollViewer is found. When the content fits, ScrollableHeight
		/// and the offset are both 0, so both buttons get their secondary state.
		/// </summary>
		private void AdjustScrollButtons()
		{
			if(this.scroller != null)
			{
                this.clickNext._secState = this.scroller.VerticalOffset >= this.scroller.ScrollableHeight;
                this.clickPrevious._secState = this.scroller.VerticalOffset <= 0;
			}
		}

		protected new class Data : CPopup.Data
		{
			public Data(XmlReader xml)
				: base(xml) { }

			public CFlowDocumentView.Data DocumentData { get; protected set; }
			public CPopupClickAreaData ClickNextData { get; private set; }
			public CPopupClickAreaData ClickPreviousData { get; private set; }

			protected override void LoadDataAdditions(XmlReader xml)
			{
				while (xml.Read())
				{
					if (xml.NodeType == XmlNodeType.Element)
					{
						switch (xml.Name)
						{
							case "document":
								// Only the first document element becomes DocumentData. It is read
								// through a subtree, so its loader stops at that element's end.
								if(this.DocumentData == null)
								{
									using(XmlReader subTree = xml.ReadSubtree())
										this.DocumentData = new CFlowDocumentView.Data(subTree);
								}
								break;
							case "click_next":
								this.ClickNextData = new CPopupClickAreaData(xml);
								break;
							case "click_prev":
								this.ClickPreviousData = new CPopupClickAreaData(xml);
								break;
							// Other elements go to the base loader as a subtree.
							default:
								using (XmlReader subTree = xml.ReadSubtree())
									base.LoadDataAdditions(subTree);
								break;
						}
					}
				}
			}
		}
	}
}
