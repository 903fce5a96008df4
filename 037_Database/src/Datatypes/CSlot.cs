/*
 * Describes one input slot of a CTemplate by id, text, type, connector and data type, and maps a
 * type name given as text onto Slottype.
 */
using System;

namespace Quadconverter.Datatypes
{
	public class CSlot
	{
		public enum Slottype { st_ko_num, st_ko_text, st_scene, st_sequence, st_navigation, st_plugin, st_app };

        public string id = "";
        public string text = "";
        public Slottype type;
        public bool required = true;
        public bool generated = false;
        public string connector = "";
        public string dType = "";

        public CTemplate template;

		public void SetSlottype(string _str)
		{
			// Matching ignores case, so "SEQ" gives st_sequence. An unrecognised name leaves type
			// unchanged, which for a new slot is st_ko_num, and a null string throws.
			switch(_str.ToLower())
			{
                case "ko_num":
					type = Slottype.st_ko_num;
					break;
                case "ko_alpha":
					type = Slottype.st_ko_text;
					break;
				case "scene":
					type = Slottype.st_scene;
					break;
                case "seq":
					type = Slottype.st_sequence;
					break;
                case "navigation":
					type = Slottype.st_navigation;
					break;
                case "plugin":
					type = Slottype.st_plugin;
					break;
				case "app":
					type = Slottype.st_app;
					break;
			}
		}

		public override string ToString()
		{
			return text + " [" + id + "]";
		}
	}
}
