using System.Collections.Generic;
using System.Xml;
using Quadconverter.Datatypes;

namespace Quadconverter.OutputFiles
{
	// the home server's timer list and HS logic (hsupload\system)
	static class CTemp
	{
		private static long external(long _internal)
		{
			// A KO without an external id gives 0.
			return CConvert.internalToExternalKOs.ContainsKey(_internal) ? CConvert.internalToExternalKOs[_internal] : 0;
		}

		// <timer id>|<device id>|<external KO that enables the timer, 0 = none>|<device caption>
		public static void write_timer_txt()
		{
			List<string> lines = new List<string>();
			foreach (CDevice d in CReader.devices)
			{
				if (d.has_timer)
					lines.Add(d.timer_id + "|" + d.id + "|" + external(d.ko_activate) + "|" + d.caption);
			}
			CSystem.write(lines, CSystem.system + "timer.txt", CSystem.latin1);
		}

		// <logic><cp device template co_min co_max transform><node logic slot co/>…<slot name id/>…<in|out color formula/>…</cp></logic>
		public static void write_logic_xml()
		{
			using (XmlWriter xml = CClient.create(CSystem.system + "logic.xml"))
			{
				xml.WriteStartElement("logic");
				foreach (CDevice d in CReader.devices)
				{
					// Only devices whose logic is HSLogicCPDeviceData are written. The template
					// cast then throws if its logic has another type.
					HSLogicCPDeviceData cp = d.hs_logic as HSLogicCPDeviceData;
					if (cp == null) continue;
					HSLogicCPInterfaceData tplCp = (HSLogicCPInterfaceData)d.tpl.hslogic;
					xml.WriteStartElement("cp");
					xml.WriteAttributeString("device", d.id.ToString());
					xml.WriteAttributeString("template", d.tpl.id);
					xml.WriteAttributeString("co_min", cp.ko_min.ToString());
					xml.WriteAttributeString("co_max", cp.ko_max.ToString());
					xml.WriteAttributeString("transform", tplCp.par_transform_selection ?? "");
					foreach (ConfiguredSlot cs in tplCp.configured_slots)
					{
						long ko = 0;
						// If several slots match, the last one wins. With no match, co stays 0.
						foreach (CSlot s in d.tplToslotIDs.Keys)
						{
							if (s.id == cs.slot_id) ko = external(d.tplToslotIDs[s]);
						}
						xml.WriteStartElement("node");
						xml.WriteAttributeString("logic", cs.logic_node);
						xml.WriteAttributeString("slot", cs.slot_id);
						xml.WriteAttributeString("co", ko.ToString());
						xml.WriteEndElement();
					}
					foreach (GeneratedSlot gs in cp.slotList)
					{
						xml.WriteStartElement("slot");
						xml.WriteAttributeString("name", gs.name);
						xml.WriteAttributeString("id", gs.id.ToString());
						xml.WriteEndElement();
					}
					int sel;
					// An unparsable or null selection leaves sel at 0.
					int.TryParse(tplCp.par_transform_selection, out sel);
					foreach (HSCPTransformation t in tplCp.GetFormulaIn(sel)) formula(xml, "in", t);
					foreach (HSCPTransformation t in tplCp.GetFormulaOut(sel)) formula(xml, "out", t);
					xml.WriteEndElement();
				}
				xml.WriteEndElement();
			}
		}

		private static void formula(XmlWriter _xml, string _name, HSCPTransformation _t)
		{
			_xml.WriteStartElement(_name);
			_xml.WriteAttributeString("color", _t.color);
			_xml.WriteAttributeString("formula", _t.formula ?? "");
			_xml.WriteEndElement();
		}
	}
}
