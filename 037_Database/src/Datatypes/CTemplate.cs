/*
 * Holds a template definition with its caption, ids, version, timer flag and lists of slots,
 * parameters and actions, and finds a template in a list by id.
 */
using System;
using System.Collections.Generic;
using Quadconverter.OutputFiles;

namespace Quadconverter.Datatypes
{
	public class CTemplate
	{
        public string caption = "";
        public string name = "";
        public string id = "";
        public string version = "";
        public string internalID = "";
        public bool has_timer;
        public List<CSlot> slots;
        public List<CParameter> parameters;
        public List<CAction> actions;
        public int subTemplates;
        public HSLogicInterfaceData hslogic;

        public CTemplate()
        {
            slots = new List<CSlot>();
            parameters = new List<CParameter>();
            actions = new List<CAction>();
        }
			
		public static CTemplate getTemplateByID(string _id, List<CTemplate> _tpls)
		{
			if (_tpls != null)
			{
				foreach (CTemplate _tpl in _tpls)
				{
					if (_tpl.id.Equals(_id))
						return _tpl;
				}
			}
			return null;
		}
			
		/// <summary>
		/// Two templates are equal when their ids match, which decides how List.Contains and Remove
		/// treat template lists. obj must be a CTemplate for the cast to succeed.
		/// </summary>
		public override bool Equals(object obj)
		{
			return id == ((CTemplate) obj).id;
		}

		public override string ToString()
		{
			return caption + " [" + id + "]";
		}
	}
}
