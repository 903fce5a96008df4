/*
 * Groups a list of action commands with a text; the constructor creates the list, so actions
 * starts empty rather than null.
 */
using System.Collections.Generic;

namespace Quadconverter.Datatypes {
    public class CAction {
        public List<CActionCmd> actions;
        public string text = "";

        #region Constructors (1) 

        public CAction() {
            this.actions = new List<CActionCmd>();
        }

        #endregion Constructors 
    }
}
