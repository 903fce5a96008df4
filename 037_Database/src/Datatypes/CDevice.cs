using System.Collections.Generic;
using Quadconverter.OutputFiles;

namespace Quadconverter.Datatypes
{
	// one device of the project: an instance of a template, its slots connected to internal objects
	public class CDevice
	{
        public long id;
        public string caption = "";
        public bool has_timer;
        public long timer_id;
        public long ko_activate;
        public ulong subtplID;
        public CTemplate tpl;
        /// <summary>
        /// Maps each slot to its connected object id; 0 means the slot is not connected.
        /// </summary>
        public Dictionary<CSlot, long> tplToslotIDs;
        public Dictionary<CParameter, string> tpl2Params;
        public HSLogicDeviceData hs_logic;

        public CDevice()
        {
            tplToslotIDs = new Dictionary<CSlot, long>();
            tpl2Params = new Dictionary<CParameter, string>();
        }

		/// <summary>
		/// Linear search where the first device with a matching id wins. A null list or no match
		/// gives null.
		/// </summary>
		public static CDevice getDeviceByID(long _id, List<CDevice> _tpls)
		{
			if (_tpls != null)
			{
				foreach (CDevice _tpl in _tpls)
				{
					if (_tpl.id.Equals(_id))
						return _tpl;
				}
			}
			return null;
		}

		public override string ToString()
		{
			return caption + " [" + id + "]";
		}
	}
}
