/*
 * Holds the data that links logic templates to generated devices. HSLogicCPInterfaceData.ReadXml
 * fills an interface from XML: the element's own attributes give id and the co_min/co_max range,
 * and each node inside connections becomes a ConfiguredSlot. Each transform_in or transform_out
 * element becomes four HSCPTransformation entries, one per color, which GetFormulaIn and
 * GetFormulaOut later fetch by id. HSLogicDeviceData takes the generated slots of a CTemplate,
 * gives them consecutive IDs through GenerateSlotIDs, and lets single IDs be set or looked up by
 * slot name.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Quadconverter.OutputFiles
{
    public class HSLogicConnection
    {
        public string ID;
        public string Element;
        public string Attribute;
        public string Value;

        /// <summary>
        /// Splits id at dots: "lamp.color" gives Element "lamp" and Attribute "color". Without a
        /// dot, indexing [1] throws and is swallowed, so Element is set but Attribute stays null. A
        /// null id leaves both null, and parts after a second dot are ignored.
        /// </summary>
        public HSLogicConnection(string id)
        {
            ID = id;
            try
            {
                Element = id.Split('.')[0];
                Attribute = id.Split('.')[1];
            }
            catch (Exception)
            { }
        }
    }

    public class GeneratedSlot
    {
        public long id;
        public string name;

        public GeneratedSlot(long id, string name)
        {
            this.id = id;
            this.name = name;
        }
    }

    public class ConfiguredSlot
    {
        public string logic_node;
        public string slot_id;

        public ConfiguredSlot(string logic, string slot)
        {
            logic_node = logic;
            slot_id = slot;
        }
    }

    

    public abstract class HSLogicInterfaceData
    {
        public string id="";
        //Matrix of devices
        public List<ConfiguredSlot> configured_slots;
        public List<HSLogicConnection> ConnectionList;
        //KO-Range
        public long ko_min;
        public long ko_max;

        public HSLogicInterfaceData()
        {
            ConnectionList = new List<HSLogicConnection>();
            configured_slots = new List<ConfiguredSlot>();
        }

        /// <summary>
        /// Returns the Attribute of every connection whose Element matches, in list order, keeping
        /// duplicates and any null Attribute. An unmatched element gives an empty list.
        /// </summary>
        public List<string> GetAttributeList(string element)
        {
            List<string> attribList = new List<string>();
            foreach (HSLogicConnection conn in ConnectionList)
            {
                if (conn.Element == element)
                    attribList.Add(conn.Attribute);
            }
            return attribList;
        }

        public abstract void ReadXml(XmlReader xml);

    }

    public sealed class HSLogicCPInterfaceData : HSLogicInterfaceData
    {

        private List<HSCPTransformation> transformList_in;
        private List<HSCPTransformation> transformList_out;

        #region Template
        public string TemplateID;
        public string ID;
        #endregion

        //HSLogic Parameters required for Template
        public string knx_red;
        public string knx_red_rmo;
        public string par_transform_selection;
	

        public HSLogicCPInterfaceData()
        {
            transformList_in = new List<HSCPTransformation>();
            transformList_out = new List<HSCPTransformation>();
        }

        public override void ReadXml(XmlReader xml)
        {
            string buf = "";

            // MoveToContent skips to the first content node, whose attributes are read as the
            // interface's own. A missing or non-numeric co_min or co_max makes TryParse store 0,
            // and without attributes id stays empty.
            xml.MoveToContent();

            if (xml.HasAttributes)
            {
                id = xml.GetAttribute("id");
                buf = xml.GetAttribute("co_min");
                long.TryParse(buf, out ko_min);
                buf = xml.GetAttribute("co_max");
                long.TryParse(buf, out ko_max);

            }
            while (xml.Read())
            {
                switch (xml.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (xml.Name)
                        {
                            case "connections":
                                // Disposing the subtree reader leaves the outer reader on the end
                                // of that element, so the outer loop continues after it instead of
                                // re-reading its children.
                                using (XmlReader subtree = xml.ReadSubtree())
                                {
                                    readConnections(subtree);
                                }
                                break;
                            case "transform":
                                using (XmlReader subtree = xml.ReadSubtree())
                                {
                                    readTransformations(subtree);
                                }
                                break;
                        }
                        break;
                }

            }
        }

        private void readTransformations(XmlReader xml)
        {
            int buf = 0;
            xml.MoveToContent();

            if (xml.HasAttributes)
            {
                par_transform_selection = xml.GetAttribute("selection");
            }
            while (xml.Read())
            {
                switch (xml.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (xml.Name)
                        {
                            // Each transform_in adds four entries sharing one id, for red, green,
                            // blue and white. A missing color attribute gives a null formula, and
                            // an unparsable id gives 0. Example: id="1" yields four entries with
                            // id 1, which GetFormulaIn(1) later returns together.
                            case "transform_in":
                                int.TryParse(xml.GetAttribute("id"), out buf);
                                transformList_in.Add(new HSCPTransformation(buf, "red", xml.GetAttribute("red")));
                                transformList_in.Add(new HSCPTransformation(buf, "green", xml.GetAttribute("green")));
                                transformList_in.Add(new HSCPTransformation(buf, "blue", xml.GetAttribute("blue")));
                                transformList_in.Add(new HSCPTransformation(buf, "white", xml.GetAttribute("white")));
                                break;
                            // Same as transform_in, but fills the outgoing list read by
                            // GetFormulaOut.
                            case "transform_out":
                                int.TryParse(xml.GetAttribute("id"), out buf);
                                transformList_out.Add(new HSCPTransformation(buf, "red", xml.GetAttribute("red")));
                                transformList_out.Add(new HSCPTransformation(buf, "green", xml.GetAttribute("green")));
                                transformList_out.Add(new HSCPTransformation(buf, "blue", xml.GetAttribute("blue")));
                                transformList_out.Add(new HSCPTransformation(buf, "white", xml.GetAttribute("white")));
                                break;
                        }
                        break;
                }
            }
        }

        private void readConnections(XmlReader xml)
        {
            xml.MoveToContent();

            while (xml.Read())
            {
                switch (xml.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (xml.Name)
                        {
                            case "node":
                                // Each node element becomes one ConfiguredSlot, and a missing
                                // logic or slot attribute is stored as null. Other element names
                                // are skipped.
                                configured_slots.Add(new ConfiguredSlot(xml.GetAttribute("logic"), xml.GetAttribute("slot")));
                                break;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Collects every incoming transformation with this id in read order. That is four per
        /// matching transform_in element, more if the id repeats, and an empty list if none match.
        /// </summary>
        public List<HSCPTransformation> GetFormulaIn(int id)
        {
            List<HSCPTransformation> lst = new List<HSCPTransformation>();
            foreach (HSCPTransformation tr in transformList_in)
            {
                if (tr.id == id)
                {
                    lst.Add(tr);
                }
            }
            return lst;
        }

        public List<HSCPTransformation> GetFormulaOut(int id)
        {
            List<HSCPTransformation> lst = new List<HSCPTransformation>();
            foreach (HSCPTransformation tr in transformList_out)
            {
                if (tr.id == id)
                {
                    lst.Add(tr);
                }
            }
            return lst;
        }
    }

    public class HSCPTransformation
    {
        //1
        public int id;
        //red
        public string color;
        //red/255*(100-lumi))*lumi/100
        public string formula;
        public HSCPTransformation(int _id, string _col, string _formula)
        {
            id = _id;
            color = _col;
            formula = _formula;
        }
    }

    public abstract class HSLogicDeviceData
    {
        public List<GeneratedSlot> slotList;

        public HSLogicDeviceData(Datatypes.CTemplate tpl)
        {
            // Adds one slot per template slot flagged generated, named by its connector, with id 0
            // until GenerateSlotIDs or SetIDOfSlot assigns one.
            slotList = new List<GeneratedSlot>();
            foreach (Datatypes.CSlot slot in tpl.slots)
            {
                if (slot.generated)
                    slotList.Add(new GeneratedSlot(0, slot.connector));
            }
        }
        /// <summary>
        /// Generates IDs for the list provided and returns the next free ID
        /// </summary>
        public virtual long GenerateSlotIDs(long start)
        {
            // start++ only changes the local parameter, so the first slot still gets start.
            // Example: start 100 with three slots assigns 100, 101, 102 and returns 103. An empty
            // list returns start.
            long id = start++;
            foreach (GeneratedSlot item in this.slotList)
            {
                item.id = id++;
            }
            return id;
        }

        /// <summary>
        /// Only the first slot with a matching name is updated, and the method returns false when
        /// no slot has that name.
        /// </summary>
        public bool SetIDOfSlot(string name, long id)
        {
            foreach (GeneratedSlot slot in this.slotList)
            {
                if (name == slot.name)
                {
                    slot.id = id;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns 0 when the name is not found, the same value an unassigned slot holds, so
        /// callers cannot tell the two apart by the result.
        /// </summary>
        public long GetSlotID(string name)
        {
            foreach (GeneratedSlot slot in this.slotList)
            {
                if (name == slot.name)
                {
                    return slot.id;
                }
            }
            return 0;
        }
    }



    public sealed class HSLogicCPDeviceData : HSLogicDeviceData
    {

        #region Template
        public string TemplateID;
        public string ID;
        #endregion

        /// <summary>
        /// CO-Range
        /// </summary>
        public long ko_min;
        public long ko_max;
        public long colorFromKNX;
        public long colorToKNX;
        public long storageInput;
        public long storageOutput;

        //Transformations
        public long transformFromKNX_Red;
        public long transformToKNX_Red;
        public long transformFromKNX_Green;
        public long transformToKNX_Green;
        public long transformFromKNX_Blue;
        public long transformToKNX_Blue;
        public long transformFromKNX_White;
        public long transformToKNX_White;
        public string slot_color_in;
        public string slot_color_out;

        #region COS
        public int coRed;
        public int coGreen;
        public int coBlue;
        public int coWhite;
        public int coRedRM;
        public int coGreenRM;
        public int coBlueRM;
        public int coWhiteRM;
        public int coKnx;
        public int coKnxRM;
        public int coTrigger;
        public int coSave;
        #endregion

        /// <summary>
        /// Copies the ko range from the template's hslogic, which must be non-null here.
        /// </summary>
        public HSLogicCPDeviceData(Datatypes.CTemplate tpl)
            : base(tpl)
        {
            this.ko_min = tpl.hslogic.ko_min;
            this.ko_max = tpl.hslogic.ko_max;
        }

        /// <summary>
        /// Adds no behavior, so numbering is exactly that of the base class.
        /// </summary>
        public override long GenerateSlotIDs(long start)
        {
            return base.GenerateSlotIDs(start);
        }
    }
}
