/*
 * Set of MyTouch buttons for the groups in usergrps, with group n at bit n-1. The validator allows
 * each group in at most one set.
 */
using System.Collections.Generic;

namespace Quadconverter.Datatypes {
    public class CMyTouchButtons {
        public long id;
        public int mode;
        public string bg = "";
        public ulong usergrps;
        public List<CMyTouchButton> buttons;

        #region Constructors (1) 

        public CMyTouchButtons() {
            this.buttons = new List<CMyTouchButton>();
        }

        #endregion Constructors 
    }
}
