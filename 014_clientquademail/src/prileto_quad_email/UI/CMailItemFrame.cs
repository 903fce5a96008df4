/*
 * Shows one email from a list, with its subject as the header and its body as the text. A delete
 * handler and a link handler are given to the base frame. The link handler opens the HTML body in
 * the browser panel, and that action bar slot is active only on the native client. Viewing an item
 * marks it as read. Deleting flags and removes it, then shows a neighbour, or an empty frame when
 * none is left. Layout data is held in one static Data object, so LoadDesignData must run before
 * run or CreateDocument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using dalnetix;
using dalnetix.UI.Panel;
using System.Windows;
using System.Xml;
using dalnetix.UI.Frame;

namespace prileto_quad_email.UI {
    sealed class CMailItemFrame : CTextListFrame<CEmailItem> {
        private static Data data;

        public CMailItemFrame() { }

        public override string Header {
            get {
                return ( ( Item == null || Item.Subject == null ) ? null : Item.Subject );
            }
        }

        public override string Content {
            get {
                return ( ( Item == null || Item.Body == null ) ? null : Item.Body );
            }
        }

        private bool IsNative { get { return CQuadEnvironment._item.ClientType == clientType.NATIVE_TYPE; } }

        private bool HasHtmlContent { get { return ( Item == null ? false : Item.HtmlBody != null ); } }

        public static void LoadDesignData( XmlReader xml ) {
            // Only the first call parses XML; later calls keep the existing data.
            if ( data == null ) data = new Data( xml );

            // Also seeds the shared text-frame data if no other frame has set it.
            if ( CTextFrame.data == null ) CTextFrame.data = data;
        }

        public void run( CQuadSubControl.DelegateOnClick onList ) {
            base.run( onList, OnDelete, OnLink );

            ActionBar[1].Text = String.Empty;
            ActionBar[2].Icon = data.ActionBarData[2].IconData._icon;
            ActionBar[2].Text = data.ActionBarData[2].TextData._text;
            ActionBar[3].Icon = data.ActionBarData[3].IconData._icon;
            ActionBar[3].Text = data.ActionBarData[3].TextData._text;

            if ( !IsNative ) {
                // Off the native client, slot 3 is disabled and unlabeled, because links only open
                // there.
                ActionBar[3].Active = false; 
                ActionBar[3].Text = null;
            }
        }

        public override void Show( List<CEmailItem> items, int position ) {
            base.Show( items, position );

            this.View();
        }

        protected override void CreateDocument() {
            // Falls back to the shared text-frame document layout when this frame's XML has no
            // document element.
            Document = new CFlowDocumentView( data.DocumentData != null ? data.DocumentData : CTextFrame.data.DocumentData, this );
        }

        protected override void View() {
            base.View();

            Item = Items[Position];
            Selector._text = Item.Subject;

            base.PrepareText( Item.Body );

            PrepareLink();
            PrepareDeletion();
            MarkAsRead();
        }

        private void Void() {
            AdjustNavigation();

            ActionBar[2].Active = false;
            ActionBar[3].Active = false;
            Selector._text = String.Empty;

            base.PrepareText( string.Empty );

            Item = null;
        }

        private void MarkAsRead() {
            this.Item.IsNewEmail = false;
        }

        private void PrepareLink() { if ( IsNative )ActionBar[3].Active = HasHtmlContent; }

        private void PrepareDeletion() { }

        private void OnDelete( Point point ) {
            Item.DeleteFlag = true;

            Items.Remove( Item );
            // Keeps Position in range after a removal. With 3 items and Position 2, removing one
            // leaves Count 2, so Position becomes 1.
            if ( Position == Items.Count ) Position--;

            // With no items left there is nothing to view, so the frame is blanked instead.
            if ( Items.Count == 0 ) { this.Void(); return; }

            this.View();
        }

        private void OnLink( Point point ) { if ( HasHtmlContent ) CPanelBrowser._item.showBrowser( Item.HtmlBody, true ); }

        private void ToggleButtonState( bool state ) {
            Selector.Action2Active = state;
            Selector._rightActive = state;
            Selector._leftActive = state;
        }

        private class Data : CTextFrame.Data {

            public Data( XmlReader xml ) : base( xml ) { }

            protected override void LoadDataAdditions( XmlReader xml ) {
                while ( xml.Read() ) {
                    if ( xml.NodeType == XmlNodeType.Element ) {
                        switch ( xml.Name ) {
                        case "document":
                            // ReadSubtree limits each nested parser to the current element, so no
                            // parser can read past it into sibling elements.
                            using ( XmlReader data = xml.ReadSubtree() )
                                DocumentData = new CFlowDocumentView.Data( data );
                            break;
                        case "bar":
                            using ( XmlReader data = xml.ReadSubtree() )
                                ActionBarData = new CActionBar<CCustomClickArea, CCustomClickArea.Data>.Data( data );
                            break;
                        default:
                            using ( XmlReader data = xml.ReadSubtree() )
                                base.LoadDataAdditions( data );
                            break;
                        }
                    }
                }
            }
        }
    }
}
