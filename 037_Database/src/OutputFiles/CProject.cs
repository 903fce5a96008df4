/*
 * Writes globalStatus and every entry of CLog.experteList as a small XML document into a temporary
 * transfer_.log. It then passes that file to CFileIO.copyFile under the name transfer.log and
 * removes the temporary file. Any existing transfer.log is deleted first, and failed deletions are
 * silently ignored.
 */
using System.Text;
using Quadconverter.Datatypes;
using System.IO;
using System.Xml;

namespace Quadconverter.OutputFiles
{
    class CProject
    {
        public static int globalStatus;

        public static void writeStatus()
        {
            // garantiert, dass die transfer.log von C# geschrieben wird. Andernfalls Zugriffsproblem 62.
            try
            {
                if (File.Exists(CFileIO.local(CConfig.OutputPath + "\\quadconfig\\transfer\\transfer.log")))
                    File.Delete(CFileIO.local(CConfig.OutputPath + "\\quadconfig\\transfer\\transfer.log"));
            }
            catch
            { }
            XmlWriterSettings xmlset = new XmlWriterSettings();
            xmlset.Encoding = Encoding.GetEncoding(28591);
            XmlWriter xml = XmlWriter.Create(CFileIO.local(CConfig.OutputPath + "\\quadconfig\\transfer\\transfer_.log"), xmlset);
            xml.WriteStartElement("transfer");
            xml.WriteStartElement("state");
            xml.WriteString(globalStatus.ToString());
            xml.WriteEndElement();
            xml.WriteStartElement("msgs");
            // Each entry must hold at least six strings, or indexing throws. Index 2 is not
            // written, and an empty string at index 5 drops the opt attribute.
            foreach (string[] sa in CLog.experteList)
            {
                xml.WriteStartElement("msg");
                xml.WriteAttributeString("type", sa[0]);
                xml.WriteAttributeString("key", sa[1]);
                xml.WriteAttributeString("itemtype", sa[3]);
                xml.WriteAttributeString("id", sa[4]);
                if (sa[5] != "")
                {
                    xml.WriteAttributeString("opt", sa[5]);
                }
                xml.WriteEndElement();
            }
            xml.WriteEndElement();
            xml.WriteEndElement();
            xml.Flush();
            // Close must run before the copy so the written content is complete and the file is
            // released.
            xml.Close();
            CFileIO.copyFile("\\quadconfig\\transfer\\transfer_.log", "\\quadconfig\\transfer\\transfer.log");
            try
            {
                File.Delete(CFileIO.local(CConfig.OutputPath + "\\quadconfig\\transfer\\transfer_.log"));
            }
            catch
            { }
        }
    }
}
