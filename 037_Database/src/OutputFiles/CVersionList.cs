/*
 * Collects CVersionInfo entries without duplicates and sorts them, putting plugins first and then
 * ordering by developer and item id. Items exposes the list itself rather than a copy.
 */
using System.Collections.Generic;
using System.IO.Compression;
using ICSharpCode.SharpZipLib.Zip;
using System;


namespace Quadconverter.OutputFiles
{
    // ----------------------------------------------------------------
    class CVersionList
    {
        private List<CVersionInfo> myVersionList;

        internal List<CVersionInfo> Items
        {
            get { return myVersionList; }
        }

        public CVersionList()
        {
            this.myVersionList = new List<CVersionInfo>();
        }

        public void Add(VersionType _type, string _id, string _name, string _version)
        {
            CVersionInfo _newVersionInfo = new CVersionInfo(_type, _id, _name, _version);
            
            // An entry with the same type, developer id and item id wins over the new one, whose
            // name and version are dropped. Adding "12-5" twice keeps the first entry.
            foreach (CVersionInfo _vi in this.myVersionList)
            {
                if (_vi.VersionInfoType == _newVersionInfo.VersionInfoType &&
                    _vi.DeveloperID == _newVersionInfo.DeveloperID &&
                    _vi.ID == _newVersionInfo.ID)
                {
                    return;
                }
            }
            this.myVersionList.Add(_newVersionInfo);
        }

        private int CompareByID(CVersionInfo _vi1, CVersionInfo _vi2)
        {
            // When the types differ, the result is -1 if the first entry is a PlugIn and 1
            // otherwise.
            if (_vi1.VersionInfoType != _vi2.VersionInfoType)
            {
                if (_vi1.VersionInfoType == VersionType.PlugIn)
                    return -1;
                else
                    return 1;
            }

            // Packs both ids into one number: developer 3 with item 42 gives 30042, so the
            // developer id ranks first as long as item ids stay below 10000.
            int _id1 = _vi1.DeveloperID * 10000 + _vi1.ID;
            int _id2 = _vi2.DeveloperID * 10000 + _vi2.ID;

            if (_id1 == _id2)
                return 0;
            else if (_id1 > _id2)
                return 1;
            else
                return -1;
        }

        public void Sort()
        {
            this.myVersionList.Sort(CompareByID);
        }
    }
}
