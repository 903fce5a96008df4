/*
 * Holds the type, name and version of one item, with its id parsed from a "developer-item" string
 * into two integers that GetIDString joins again.
 */
using System.IO.Compression;
using ICSharpCode.SharpZipLib.Zip;
using System;

namespace Quadconverter.OutputFiles
{	
    // ----------------------------------------------------------------
    class CVersionInfo
    {
        private int myDeveloperID;
        private int myID;

        public int DeveloperID
        {
            get { return myDeveloperID; }
        }
        public int ID
        {
            get { return myID; }
        }
        public VersionType VersionInfoType;
        public string Name = "";
        public string Version = "";

        public CVersionInfo(
            VersionType _type, 
            string _id, 
            string _name,
            string _version)
        {
            this.VersionInfoType = _type;
            this.SetIDString(_id);
            this.Name = _name;
            this.Version = _version;
        }

        /// <summary>
        /// For example, "12-345" gives developer 12 and ID 345. A non-numeric part becomes 0
        /// through TryParse, and parts after a second '-' are ignored. A string without '-', or a
        /// null one, throws, and both ids fall back to 0.
        /// </summary>
        public void SetIDString(string _id)
        {
            string _strID = "";
            string _strItemID = "";

            try
            {
                _strID = _id.Split('-')[0];
                _strItemID = _id.Split('-')[1];
                int.TryParse(_strID, out myDeveloperID);
                int.TryParse(_strItemID, out myID);
            }
            catch
            {
                myDeveloperID = 0;
                myID = 0;
            }
            return;
        }
        public string GetIDString()
        {
            // The result is normalised, so "007-5" comes back as "7-5".
            return this.myDeveloperID.ToString() + "-" + this.myID.ToString();
        }
    }
}
