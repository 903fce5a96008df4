namespace Quadconverter.Datatypes
{
	public class CUser
	{
        public long id;
        public string caption = "";
        public string name = "";
        public string pw = "";
        public ulong usergrp = 0;
        public bool su;     // Visu Superuser
        public bool rsy;    // Visu retrieve System
        public bool rsu;    // Visu retrieve Superuser
        public bool rno;    // No retrieve

		public CUser() {}

		/// <summary>
		/// Shows caption then id in brackets, e.g. "Admin" with id 3 gives "Admin [3]".
		/// </summary>
		public override string ToString()
		{
			return caption + " [" + id + "]";
		}
	}
}
