/*
 * Node of the floor tree. The validator fills childFloors, childRooms and isChild from pidNo, and
 * getFloorByID finds floors by id.
 */
using System;
using System.Collections.Generic;

namespace Quadconverter.Datatypes {
    public class CFloor {
        public long id;
        public ulong usergroup;
        public List<CFloor> childFloors;
        public List<CRoom> childRooms;
        public string text = "";
        public bool isVisible = true;
        public bool isVisibleInQC = true;
        public bool isVisibleInIPhone = true;
        public bool isVisibleInAndroid = true;
        public long pidNo;

        //Child?
        public bool isChild = false;

        #region Constructors (1) 

        public CFloor() {
            this.childFloors = new List<CFloor>();
            this.childRooms = new List<CRoom>();
        }

        #endregion Constructors 

        #region Methods (2) 

        // Public Methods (1) 

        public static CFloor getFloorByID(long _id, List<CFloor> _tpls) {
            if (_tpls != null) {
                foreach (CFloor tpl in _tpls) {
                    if (tpl.id.Equals(_id))
                        return tpl;
                }
            }
            return null;
        }

        /// <summary>
        /// For example, text "Cellar" and id 4 give "Cellar [4]".
        /// </summary>
        public override string ToString() {
            return this.text + " [" + this.id + "]";
        }

        #endregion Methods 
    }
}
