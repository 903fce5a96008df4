/*
 * Describes one plugin package by id, name, namespace, folder and icon source, and finds a plugin
 * in a list by id.
 */
using System;
using System.Collections.Generic;

namespace Quadconverter.Datatypes
{
    public class CPlugin
    {
		public enum GraphicsSource : byte { None, Design, Mixed, Common };

        public string version = "";
		public string id = "";
		public string name = "";
		public string namespc = "";
		public string masterID = "";
		public string path = "";  // package folder
		public GraphicsSource IconSource { get; internal set; }
		public bool remanent;
		public bool UseComponents { get; internal set; }

		public int instanceCount;
		public bool hasIcons_zip;

		/// <summary>
		/// Searches the list in order and returns the first plugin whose id equals _id, or null
		/// when the list is null or has no match.
		/// </summary>
		public static CPlugin getpluginByID(string _id, List<CPlugin> _tpls)
		{
			if (_tpls != null)
			{
				foreach (CPlugin _tpl in _tpls)
				{
					if (_tpl.id.Equals(_id))
						return _tpl;
				}
			}
			return null;
		}

		internal void SetIconSource(string iconSource)
		{
			if (!String.IsNullOrEmpty(iconSource))
			{
				try
				{
					// The name match is case-sensitive. An unknown name throws ArgumentException,
					// which is caught below, so IconSource keeps its previous value.
					IconSource = (GraphicsSource)Enum.Parse(typeof(GraphicsSource), iconSource);
				}
				catch (ArgumentException) { }
			}
		}
	}
}
