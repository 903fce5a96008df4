/*
 * Stores one room of a floor with its caption, background image, user group and per-client
 * visibility flags. It also holds per-device overrides of user group, caption and visibility. Each
 * override exists twice: once keyed by the device's numeric id and once keyed by the CDevice
 * object.
 */
using System.Collections.Generic;

namespace Quadconverter.Datatypes
{
	public class CRoom
	{
        public long id;
        public string text = "";
        public string ftext = "";
        public ulong usergroup = 0;
        public bool isVisible = true; //Ansicht in Designer QC
        public bool isVisibleInQC = true; //Ansicht in Designer QC
        public bool isVisibleInIPhone = true;
        public bool isVisibleInAndroid = true;
        public string bgimg = "";
        public CFloor floor;
        public long floorID;
        /// <summary>
        /// The id-keyed and object-keyed dictionaries are separate tables, and this class does
        /// nothing to keep them in step.
        /// </summary>
        public Dictionary<long, ulong> deviceIDsToUsergroup;
        public Dictionary<CDevice, ulong> devicesToUsergroup;
        public Dictionary<long, string> deviceIDsToCaption;
        public Dictionary<CDevice, string> devicesToCaption;
        public Dictionary<long, bool> deviceIDsToQCVisibility;
        public Dictionary<CDevice, bool> devicesToQCVisibility;
        public Dictionary<long, bool> deviceIDsToIphoneVisibility;
        public Dictionary<CDevice, bool> devicesToIphoneVisibility;
        public Dictionary<long, bool> deviceIDsToAndroidVisibility;
        public Dictionary<CDevice, bool> devicesToAndroidVisibility;
        public Dictionary<long, long> deviceIDsToVisibility;
        public Dictionary<CDevice, long> devicesToVisibility;

        /// <summary>
        /// Creates every per-device dictionary empty, so callers can add entries to a new room
        /// without null checks.
        /// </summary>
        public CRoom()
        {
            deviceIDsToUsergroup = new Dictionary<long, ulong>();
            devicesToUsergroup = new Dictionary<CDevice, ulong>();
            deviceIDsToCaption = new Dictionary<long, string>();
            devicesToCaption = new Dictionary<CDevice, string>();
            deviceIDsToQCVisibility = new Dictionary<long, bool>();
            devicesToQCVisibility = new Dictionary<CDevice, bool>();
            deviceIDsToIphoneVisibility = new Dictionary<long, bool>();
            devicesToIphoneVisibility = new Dictionary<CDevice, bool>();
            deviceIDsToAndroidVisibility = new Dictionary<long, bool>();
            devicesToAndroidVisibility = new Dictionary<CDevice, bool>();
            deviceIDsToVisibility = new Dictionary<long, long>();
            devicesToVisibility = new Dictionary<CDevice, long>();
        }

		/// <summary>
		/// Searches the list in order and returns the first room with the given id, or null for a
		/// null list or no match.
		/// </summary>
		public static CRoom getRoomByID(long _id, List<CRoom> _tpls)
		{
			if (_tpls != null)
			{
				foreach (CRoom _tpl in _tpls)
				{
					if (_tpl.id.Equals(_id))
						return _tpl;
				}
			}
			return null;
		}

		public override string ToString()
		{
			// For example, text "Kitchen" with id 12 gives "Kitchen [12]".
			return text + " [" + id + "]";
		}
	}
}	
