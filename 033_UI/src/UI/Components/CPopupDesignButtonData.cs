/*
 * Extends the click-area data with button attributes read from XML: caption text, symbol icon,
 * button type, stamping and alternative background. Layout details come from the CDesignLayouts
 * table, keyed by the part of layoutName after '+' plus a suffix.
 */
using System;
using System.Xml;
using dalnetix;
using dalnetix.UI.Components;

using ICSharpCode.SharpZipLib.Zip;

namespace dalnetix.UI.Components
{
    public sealed class CPopupDesignButtonData : CPopupClickAreaData
    {
        public string Text
        {
            get
            {
                return this.text;
            }
        }

        public string SelectedIconName
        {
            get
            {
                return this.selectedIconName;
            }
        }

        public string SymbolName
        {
            get { return this.symbolName; }
            set { this.symbolName = value; }
        }

        public int ButtonType
        {
            get
            {
                return buttonType;
            }
            set
            {
                buttonType = value;
            }
        }

        private string selectedIconName;
        private string text;
        
        public CTextData textData;
        public CTextData textStampingData;
        public CIconVectorData iconData;
        public string stamping;
        public string alternativeBG;

        private string symbolName = null;
        private int buttonType = 0;

        public CPopupDesignButtonData(XmlReader reader) :
            base(reader)
        {
        }

        protected override void LoadAttributeAdditions(XmlReader xml)
        {
            base.LoadAttributeAdditions(xml);
            this.text = xml.GetAttribute("text");
            this.symbolName = xml.GetAttribute("icon");            

            // For layoutName "grid+btn" the key base is "btn", giving "btn.selected", "btn.icon2"
            // and so on; without a '+' after the first character the base stays empty and keys
            // start with the dot, as ".selected".
            String tmpLayoutName = "";
            if(this.layoutName.IndexOf('+') > 0)
            {
                tmpLayoutName = this.layoutName.Split('+')[1];
            }

            CDesignCell cell = CDesignLayouts._item.getLayoutCell(tmpLayoutName + ".selected");
            this.selectedIconName = cell.Icon;

            int type = 0;
            // A missing or non-numeric type attribute leaves 0, since TryParse sets its out value
            // to 0 on failure.
            Int32.TryParse(xml.GetAttribute("type"), out type);
            this.buttonType = type;
            
            if (type >= 2)
            {
                // Type 2 looks up ".icon2" and type 3 ".icon3"; the symbol name from the icon
                // attribute is then written into that data.
                this.iconData = CDesignLayouts._item.getLayoutIconVectorData(tmpLayoutName + ".icon" + type.ToString());
                this.iconData._icon = symbolName;
            } 

            if(type == 1 || type == 3)
            {
                this.textData = CDesignLayouts._item.getLayoutTextData(tmpLayoutName + ".text" + type.ToString());
                this.textData.myText = this.text;
            }

            this.stamping = xml.GetAttribute("stamping");

            // Stamping layout is fetched only for a non-empty attribute; the button creates its
            // stamping text only when this data is set.
            if (!string.IsNullOrEmpty(stamping))
            {
                this.textStampingData = CDesignLayouts._item.getLayoutTextData(tmpLayoutName + ".stamping");
            }

            this.alternativeBG = xml.GetAttribute("alternative_bg");            
        }
    }
}
