/*
 * A function with its devices. Its id is a string, so callers holding numeric IDs look it up by
 * their decimal text.
 */
using System;
using System.Collections.Generic;

namespace Quadconverter.Datatypes {
    public class CFunction {
        public string id = "";
        public string caption = "";
        public string path = "";
        public string bgimg = "";
        public List<CFunctionDevice> functiondevices;
        public bool useroomtext;

        #region Constructors (1) 

        public CFunction() {
            functiondevices = new List<CFunctionDevice>();
        }

        #endregion Constructors 

        #region Methods (1) 

        // Public Methods (1) 

        public static CFunction getFunctionByID(String _id, List<CFunction> _tpls) {
            if (_tpls != null) {
                foreach (CFunction tpl in _tpls) {
                    if (tpl.id.Equals(_id))
                        return tpl;
                }
            }
            return null;
        }

        #endregion Methods 
    }
}
