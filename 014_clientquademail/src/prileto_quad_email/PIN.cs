/*
 * Modal PIN-entry popup, kept as one lazily created shared instance. onDesignData reads the panel
 * size, background icon, click areas, static texts, display and title from XML. run then builds
 * the panel, wires the click areas and attaches the popup to the main canvas. show resets the
 * typed digits, stores the expected PIN and the close callback, and makes the popup visible. Key
 * codes from the click areas go to onKeyDown, which edits the digits held by CPIN. Closing reports
 * to the callback whether the typed PIN matched. run must come before show, because show clears
 * myPIN, which only run creates.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Xml;
using dalnetix;

namespace prileto_quad_email
{
	//==============================================================================================
	internal class CPopupPIN : Canvas, IPopupBase
	{
		/// <summary>
		/// Created on first access to _item, so every caller shares one popup and its state.
		/// </summary>
		private static CPopupPIN myItem;
		public static CPopupPIN _item {
			get {
				if( myItem == null ) {
					myItem = new CPopupPIN();
				}
				return ( myItem );
			}
		}

		/// <summary>
		/// Holds the digits typed so far; stays null until run creates it with onCheckPIN as its
		/// callback.
		/// </summary>
		private CPIN myPIN ;
		public int myWidth ;
		public int myHeight ;
		public List<CPopupClickArea> listClick;
		public List<CPopupClickAreaData> listClickData;
		public List<CTextData> myStack;
		/// <summary>
		/// The PIN the typed value is compared with; replaced on each call to show.
		/// </summary>
		private string myMasterPIN = "";

		private Canvas baseCanvas;
		private CIconVector bgIcon ;
		public string myBgIcon = "" ;
		/// <summary>
		/// Receives true only when the typed PIN equals myMasterPIN, and false on a mismatch or on
		/// abort.
		/// </summary>
		private DelegateOnClose myOnClosePopup ;
		public delegate void DelegateOnClose(bool _valid) ;
		//---------------------------------------------------------------------
		// Dynamic Property
		private Canvas displayCanvas;
		private CTextData myTitleData;
		private CText myTitle;
		private CTextData myDisplayData ;
		private CText myDisplay;
		private CPopupClickArea myOkClick;

		//---------------------------------------------------------------------
		public CPopupPIN()
		{
			this.listClick = new List<CPopupClickArea>();
			this.listClickData = new List<CPopupClickAreaData>();
			this.myStack = new List<CTextData>();

			this.Visibility = Visibility.Hidden;
		}

		//---------------------------------------------------------------------
		public void show( string _pin, DelegateOnClose onClosePopup )
		{
			try {
				// Clears digits left over from the previous request, because the shared instance
				// is reused.
				this.myPIN.Clear();
				this.myMasterPIN = _pin;
				this.myOnClosePopup = onClosePopup;
				// If run has not yet set a display canvas, the popup stays hidden, yet the PIN and
				// callback are still stored.
				if( this.displayCanvas != null ) {
					if( this.myTitle != null ) {
						this.myTitle._text = CTranslate.translate( "#pin_request" );
					}
					this.displayValue();
					this.Visibility = Visibility.Visible;
				}
			} catch( Exception _e ) {
				CLog.logError( _e.ToString() );
			}
		}
		public void hide()
		{
			try {
				this.Visibility = Visibility.Hidden;
				if( this.displayCanvas != null ) {
					if( this.displayCanvas.Children.Contains( this ) ) {
						this.displayCanvas.Children.Remove( this ) ;
					}
				}
			} catch( Exception _e ) {
				CLog.logError( _e.ToString() );
			}
		}

		//---------------------------------------------------------------------
		public void onDesignData( XmlReader _xml )
		{
			// A missing width or height attribute makes int.Parse throw, because GetAttribute
			// returns null.
			this.myWidth = int.Parse( _xml.GetAttribute( "width" ) );
			this.myHeight = int.Parse( _xml.GetAttribute( "height" ) );
			this.myBgIcon = _xml.GetAttribute( "ico" );

			if( !_xml.IsEmptyElement ) {
		       	String _end = _xml.Name;
				while( _xml.Read() ) {
	       			// Stops at the closing tag of the element that started this section, so nested
	       			// elements are read and later siblings are not.
	       			if( _xml.NodeType == XmlNodeType.EndElement && _xml.Name == _end ) break;
					if( _xml.NodeType == XmlNodeType.Element ) {
						switch( _xml.Name ) {
						case "click":
							CPopupClickAreaData clickData = new CPopupClickAreaData( _xml );
							this.listClickData.Add( clickData );
							break;
						case "text":
							CTextData _text = new CTextData( _xml );
							this.myStack.Add( _text );
							break;
						case "display":
							this.myDisplayData = new CTextData( _xml );
							break;
						case "title":
							this.myTitleData = new CTextData( _xml );
							break;
						}
					}
				}
			}
		}

		//---------------------------------------------------------------------
		private void clearDigit()
		{
			this.myPIN.Delete() ;
			this.displayValue() ;
		}
		//---------------------------------------------------------------------
		private void clearAll()
		{
			this.myPIN.Clear() ;
			this.displayValue() ;
		}
		//---------------------------------------------------------------------
		private void onHasAllDigits()
		{
			this.endOk();
		}

		//---------------------------------------------------------------------
		private void addDigit( string _digit )
		{
			this.myPIN.AddDigit( _digit ) ;
			this.displayValue() ;
		}
		//---------------------------------------------------------------------
		private void displayValue()
		{
			this.myDisplay._text = this.myPIN.ToString() ;
			if( this.myOkClick != null ) {
				// The OK area shows its secondary state while the PIN is incomplete, so its look
				// changes once enough digits are typed.
				this.myOkClick._secState = !this.myPIN.IsComplete() ;
			}
		}

		//---------------------------------------------------------------------
		public void onKeyDown( int _key, bool _isPrimary )
		{
			// Only primary presses are handled. Codes 1 to 9 add that digit, 11 adds "0", 13
			// clears everything, 14 deletes one digit, 15 aborts and 16 confirms. Codes 10 and 12
			// do nothing here.
			if( _isPrimary == true ) {
				switch( _key ) {
				case 1:
					this.addDigit( "1" );
					break;
				case 2:
					this.addDigit( "2" );
					break;
				case 3:
					this.addDigit( "3" );
					break;
				case 4:
					this.addDigit( "4" );
					break;
				case 5:
					this.addDigit( "5" );
					break;
				case 6:
					this.addDigit( "6" );
					break;
				case 7:
					this.addDigit( "7" );
					break;
				case 8:
					this.addDigit( "8" );
					break;
				case 9:
					this.addDigit( "9" );
					break;
				case 11:
					this.addDigit( "0" );
					break;
				case 13:
					this.clearAll();
					break;
				case 14:
					this.clearDigit();
					break;
				case 15:	// Abort
					this.endAbort();
					break;
				case 16:	// Ok
					this.endOk();
					break;
				}
			}
		}

		//---------------------------------------------------------------------
		private void endAbort()
		{
			// With no callback stored, nothing happens and the popup stays open.
			if( this.myOnClosePopup != null ) {
				this.myOnClosePopup( false );
				this.hide();
			}
		}

		//---------------------------------------------------------------------
		private void endOk()
		{
			if( this.myOnClosePopup != null ) {
				// Reports success only on an exact string match. The popup closes even when the
				// PIN is wrong, so the caller decides what to do next.
				this.myOnClosePopup( this.myPIN.pin == this.myMasterPIN );
				this.hide();
			}
		}

		//---------------------------------------------------------------------
		private void onCheckPIN( string _pin )
		{
			// Ignores its argument and checks the held digits. If they do not match yet, nothing
			// happens and entry goes on.
			if( this.myPIN.pin == this.myMasterPIN ) {
				this.endOk();
			}
		}

		//---------------------------------------------------------------------
		public void onKeyUp( int _key, bool _isPrimary )
		{
		}

		//---------------------------------------------------------------------
		public void run( Canvas _displayCanvas )
		{
			try {
				this.displayCanvas = _displayCanvas;
				// The popup covers the whole main canvas, so its transparent background catches
				// clicks outside the visible panel.
				this.Width = CQuadEnvironment._item.mainCanvas.Width ;
				this.Height = CQuadEnvironment._item.mainCanvas.Height ;
				this.SetValue( Canvas.TopProperty, (double)0 );
				this.SetValue( Canvas.LeftProperty, (double)0 );
				// A zero-alpha brush keeps the full-screen canvas hit-testable, which a null
				// background would not.
				this.Background = new SolidColorBrush( Color.FromArgb( 0, 0, 0, 0 ) );

				#region Panel
				// Centres the panel over the display canvas. For example, a parent at left 100,
				// display width 800 and panel width 400 give x = 100 + (800 - 400) / 2 = 300.
				double x = (double)Canvas.GetLeft( (Canvas)displayCanvas.Parent ) + (displayCanvas.Width - this.myWidth)/2 ;
				double y = (double)Canvas.GetTop( (Canvas)displayCanvas.Parent ) + (displayCanvas.Height - this.myHeight)/2 ;
				//...............................................................................
				// Panel item...
				this.baseCanvas = new Canvas();
				this.baseCanvas.Width = myWidth;
				this.baseCanvas.Height = myHeight;
				this.baseCanvas.SetValue( Canvas.TopProperty, y);
				this.baseCanvas.SetValue( Canvas.LeftProperty, x);
				//.............................................................
				this.bgIcon = CIconVector.create( this.myBgIcon, this.myWidth, this.myHeight, this.baseCanvas ) ;

				// Background Click
				this.MouseLeftButtonDown += this_MouseLeftButtonDown;
				this.MouseLeftButtonUp += this_MouseLeftButtonUp;
				this.MouseLeave += this_MouseLeave;

				foreach( CTextData _txt in this.myStack ) {
					CText.create( _txt, this.baseCanvas );
				}

				this.myDisplay = CText.create( this.myDisplayData, this.baseCanvas ) ;

				this.myTitle = CText.create( this.myTitleData, this.baseCanvas ) ;
				#endregion

				#region Action Part
				CPopupClickArea item;
				foreach( CPopupClickAreaData _item in this.listClickData ) {
					item = new CPopupClickArea( this, _item );
					this.listClick.Add( item );
					item.run( this.baseCanvas );
					// Areas with codes 10 and 12 start in their secondary state, matching the fact
					// that onKeyDown gives them no action.
					if( item._key == 10 ) item._secState = true;
					if( item._key == 12 ) item._secState = true;
					// Keeps the OK area so displayValue can switch its state as digits are typed.
					if( item._key == 16 ) this.myOkClick = item;
				}
				this.myPIN = new CPIN( this.onCheckPIN );
				#endregion

				#region Publishing
				this.Children.Add( this.baseCanvas );
				// The popup is added to the main canvas, not to the display canvas it is centred
				// over.
				CQuadEnvironment._item.mainCanvas.Children.Add( this ) ;
				#endregion

			} catch( Exception _e ) {
				CLog.logError( _e.ToString() );
			}
		}
		//---------------------------------------------------------------------
		public void this_MouseLeftButtonDown( object sender, MouseEventArgs e )
		{
		}
		//---------------------------------------------------------------------
		public void this_MouseLeftButtonUp( object sender, MouseEventArgs e )
		{
		}
		//---------------------------------------------------------------------
		public void this_MouseLeave( object sender, EventArgs e )
		{
		}
	}

}
