/*
 * One button of a MyTouch set, with the same reference and URL fields as a menu entry. The
 * validator requires img and applies the menu URL rules for urlmode 1 and 2.
 */
namespace Quadconverter.Datatypes {
    public class CMyTouchButton {
        public string id = "";
        public string caption = "";
        public string img = "";
        public string val = "";
        /// <summary>
        /// The one-set-per-group check reads the owning CMyTouchButtons set's usergrps, not this
        /// field.
        /// </summary>
        public ulong usergrps = 0;
        public long roomID = 0;
        public long floorID = 0;
        public CRoom room = null;
        public long functionID = 0;
        public long plugin1ID = 0;
        public long plugin1Pos = 0;
        public long plugin2ID = 0;
        public long plugin2Pos = 0;
        public long plugin3ID = 0;
        public long plugin3Pos = 0;
        public CFunction function = null;

        public long op = 00;
        public long ko = 0;
        public int list = 1;
        public bool close = false; 
        /// <summary>
        /// The default 0 falls under neither URL rule in the validator.
        /// </summary>
        public int urlmode = 0;
        public string url0 = "";
        public string url1 = "";
        public string url2 = "";
        public string url3 = "";
        public string url4 = "";
        public string url5 = "";

        public bool sb = false;

        #region Constructors (1) 

        public CMyTouchButton() {
        }

        #endregion Constructors 
    }
}
