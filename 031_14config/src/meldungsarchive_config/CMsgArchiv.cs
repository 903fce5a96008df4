/*
 * Describes one message-archive entry with an id, a title, an icon and a link to an archive,
 * stored as a msgarchiv element and shown as one grid field after the base fields. The link is
 * registered in the base Links under the same field ID that its grid field uses. IDs come from a
 * static counter shared by all instances.
 */
using de.welvavia.config_framework;
using de.welvavia.config_framework.Core.Util;
using de.welvavia.config_net.data.type;
using System.Xml;

namespace meldungsarchive_config
{
    public sealed class CMsgArchiv : CSymbolItem
    {
        /// <summary>
        /// Holds the next ID the constructor hands out, and is also passed by reference to
        /// GetCommonID when loading.
        /// </summary>
        private static int Sequence = 1;
        internal static int InstanceID = 0;
        private CGridFieldMsgArchive archiveField;

        public CMsgArchiv(CPluginImageManager imageManager, bool createID = true)
            : base(4, ++InstanceID, imageManager)
        {
            if (createID)
                base.ID = Sequence++;

            Archive = new CPluginLinkMsgArchive();
            int ri;
            // ri keeps the computed field ID, so the grid field below is built with the same ID as
            // the link entry.
            base.Links[ri = base.CalculateFieldID(++LinkID)] = Archive;
            archiveField = new CGridFieldMsgArchive(ri, CQConfig.FW.Translate("#0-4_arch_msgarchiv"), CQConfig.FW.Translate("#0-4_arch_msgarchiv_comment"), this, "Archive");
        }

        public CPluginLinkMsgArchive Archive { get; set; }

        public override void AppendFields(CGridFields fields)
        {
            base.AppendFields(fields);

            fields.Fields.Add(archiveField);
        }

        public override void GetLinks(ref System.Collections.Generic.List<CPluginLink> links)
        {
            base.GetLinks(ref links);
            if (Archive != null)
                links.Add(Archive);
        }

        public override void LoadData(XmlReader xml)
        {
            base.LoadData(xml);

            ID = ItemUtils.GetCommonID(xml.GetAttribute("id"), ref Sequence);

            Name = xml.GetAttribute("title");
            LoadLink(Archive, xml, "archid");
        }

        public override void WriteData(XmlWriter xml)
        {
            xml.WriteStartElement("msgarchiv");
            xml.WriteAttributeString("id", ID.ToString());
            xml.WriteAttributeString("title", Name);
            // An entry without an icon writes an empty icon attribute.
            xml.WriteAttributeString("icon", Icon != null ? Icon.GetFile() : string.Empty);
            xml.WriteAttributeString("archid", Archive.ID.ToString());
            xml.WriteEndElement();
        }
    }
}
