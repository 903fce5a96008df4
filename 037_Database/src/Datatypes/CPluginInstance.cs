/*
 * Holds one placed instance of a plugin: numeric id, caption, owning CPlugin, user group value,
 * two positions and per-client visibility flags.
 */
using System.Collections.Generic;

namespace Quadconverter.Datatypes
{
	public class CPluginInstance
	{
        public long id;
        public string parent = "";
        public string caption = "";
        public CPlugin parentPlugin;
        public ulong usergrps = 0;
        public long quad_3_pos = 0;
        public long quad_2_pos = 0;
        public bool visibleInIPhone;
        public bool visibleInQC;
        public bool visibleInAndroid;
        public long coCallPlugIn = 0;

		/// <summary>
		/// Searches the list in order and returns the first instance with a matching id, or null
		/// when the list is null or has none.
		/// </summary>
		public static CPluginInstance getplugininstByID(long _id, List<CPluginInstance> _tpls)
		{
			if (_tpls != null)
			{
				foreach (CPluginInstance _tpl in _tpls)
				{
					if (_tpl.id.Equals(_id))
						return _tpl;
				}
			}
			return null;
		}
	}
}
