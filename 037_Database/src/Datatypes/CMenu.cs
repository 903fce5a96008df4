/*
 * Menu entry as read from configuration. The validator resolves roomID, floorID and functionID
 * into room, floor and function, list decides which of these must exist, and urlmode chooses
 * between url0 and url1 to url5.
 */
using System;

namespace Quadconverter.Datatypes {
    public class CMenu {
        public string id = "";
        public string caption = "";
        public string line1 = "";
        public string line2 = "";
        public string img = "";
        public string val = "";
        public ulong usergrps = 0;
        public long roomID = 0;
        public long floorID = 0;
        /// <summary>
        /// Stays null until the validator finds roomID, and remains null when the room is missing.
        /// </summary>
        public CRoom room = null;
        public CFloor floor = null;
        public Boolean hierarchic = false;
        public long functionID = 0;
        public long plugin1ID = 0;
        public long plugin1Pos = 0;
        public long plugin2ID = 0;
        public long plugin2Pos = 0;
        public long plugin3ID = 0;
        public long plugin3Pos = 0;
        public CFunction function = null;
        /// <summary>
        /// The literal 00 is plain decimal zero.
        /// </summary>
        public long op = 00;
        public long ko = 0;
        /// <summary>
        /// The validator treats 2 as a room entry, 3 as a function entry and 4 as a floor entry,
        /// and requires that reference. The default 1 requires none.
        /// </summary>
        public int list = 1;
        /// <summary>
        /// The default 0 falls under neither URL rule in the validator. Mode 1 checks and prefixes
        /// url0, and mode 2 prefixes non-empty url1 to url5.
        /// </summary>
        public int urlmode = 0;
        public string url0 = "";
        public string url1 = "";
        public string url2 = "";
        public string url3 = "";
        public string url4 = "";
        public string url5 = "";
        public bool sb = false;
        public bool visibleInIPhone = false;
        public bool visibleInAndroid = false;
        public bool visibleInQC = true;
        public string appURL_iPhone = "";
        public string downloadURL_iPhone = "";
        public string appURL_iPad = "";
        public string downloadURL_iPad = "";
        public string appURL_Android = "";
        public string downloadURL_Android = "";
        public int state_type = 0;
        public long ko_state = 0;
        public int color_on = 0;
        public int color_off = 0;
        public int value_red = 0;
        public int value_green = 0;
        public int value_blue = 0;
        public int value_yellow = 0;
        public int value_white = 0;
        public int value_orange = 0;
        public int counter_type = 0;


        #region Constructors (1) 

        public CMenu() {
        }


        #endregion Constructors 

        public override string ToString() {
            return this.caption + " [" + this.id + "]";
        }
    }

}
