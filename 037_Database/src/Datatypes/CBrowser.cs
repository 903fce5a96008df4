/*
 * Browser entry for user groups. usergrps is a bit mask with group n at bit n-1. urlmode 1 uses
 * url0, and urlmode 2 uses url1 to url5.
 */
namespace Quadconverter.Datatypes {
    public class CBrowser {
        public long id;
        public ulong usergrps;
        public bool sb;

        public string caption = "";

        public int urlmode = 1;

        public string url0 = "";
        public string url1 = "";
        public string url2 = "";
        public string url3 = "";
        public string url4 = "";
        public string url5 = "";

        #region Constructors (1) 

        public CBrowser() {
        }

        #endregion Constructors 
    }
}
