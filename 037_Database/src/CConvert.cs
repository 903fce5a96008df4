/*
 * Builds a 64-bit usergroup mask for each KO, scene, sequence and timer id, and loads several
 * lookup tables from '|'-separated list files. getKOs first loads the KO table and recreates the
 * mask dictionaries. It then walks the floor tree through calcFloor, and afterwards folds in
 * function devices, header KOs, plugin instances, menus and button groups taken from CReader.
 * Within calcFloor, masks are narrowed with AND along the floor, room and device chain. Masks from
 * different places are merged with OR, so an id reached from several places gets the union of
 * their groups.
 */
using System;
using System.Collections.Generic;
using Quadconverter.Datatypes;

namespace Quadconverter
{
    class CConvert
    {
        /// <summary>
        /// Keyed by the translated KO id from internalToExternalKOs. Each value is the OR of the
        /// usergroup bits of every place where that KO was found. getKOs rebuilds it on every call.
        /// </summary>
        public static Dictionary<long, UInt64> KOsToUsergroups;
        /// <summary>
        /// Keyed by the raw slot id of scene slots, without translation; filled by getKOs and
        /// calcFloor.
        /// </summary>
        public static Dictionary<long, UInt64> ScenesToUsergroups;
        /// <summary>
        /// Same as ScenesToUsergroups, but for sequence slots.
        /// </summary>
        public static Dictionary<long, UInt64> SequencesToUsergroups;
        public static Dictionary<long, long> internalToExternalKOs;
        /// <summary>
        /// Filled by translateInternalToExternalArchives: the key is the second column of the
        /// archive list and the value is the first.
        /// </summary>
        public static Dictionary<long, long> internalToExternalArchives;
        /// <summary>
        /// Holds the third column of the same archive list row, under the same key as
        /// internalToExternalArchives.
        /// </summary>
        public static Dictionary<long, long> internalArchivesToSpalten;
        public static Dictionary<long, long> internalToExternalMsgs;
        public static Dictionary<long, long> internalToExternalCamArchs;
        public static Dictionary<long, long> internalToExternalScenes;
        public static Dictionary<long, long> internalToExternalSequences;
        /// <summary>
        /// Keyed by device timer_id, holding the OR of the masks of every device that shares that
        /// timer.
        /// </summary>
        public static Dictionary<long, UInt64> timerToUsergroups;
        /// <summary>
        /// These paths are relative to CConfig.ProjectPath; readFromFile prepends that root and
        /// turns the backslashes into the system separator.
        /// </summary>
        public static string koList_filename = "\\transfer\\co.lst";
        public static string archList_filename = "\\transfer\\archive.lst";
		public static string msgList_filename = "\\transfer\\msg.lst";
		public static string camArchList_filename = "\\transfer\\ca.lst";
        public static string scene_filename = "\\transfer\\scene.lst";
        public static string sequence_filename = "\\transfer\\seq.lst";

        /// <summary>
        /// The KO table is loaded first because calcFloor and every step below translate through
        /// it, and the mask dictionaries must exist before calcFloor writes into them.
        /// </summary>
        public static void getKOs(List<CFloor> _rootFloors)
        {
            internalToExternalKOs = translateInternalToExternalKOs();
            

            // The dictionaries are recreated rather than cleared, so a second call starts again
            // from empty masks.
            timerToUsergroups= new Dictionary<long, UInt64>();
            KOsToUsergroups = new Dictionary<long, UInt64>();
            ScenesToUsergroups = new Dictionary<long, UInt64>();
            SequencesToUsergroups = new Dictionary<long, UInt64>();

            // Each root floor passes its own mask as the inherited one, so for a root floor the
            // combined floor mask is just f.usergroup.
            foreach (CFloor f in _rootFloors)
            {
                calcFloor(f, f.usergroup);
            }

            // Function devices add fd.usergrps with no floor or room narrowing. For example, a KO
            // already at 0b0101 from a room that meets 0b0011 here ends at 0b0111.
            foreach (CFunction myFunction in CReader.functiones)
            {
                foreach (CFunctionDevice fd in myFunction.functiondevices)
                {
                    if (fd.device != null)
                    {
                        foreach (CSlot s in fd.device.tplToslotIDs.Keys)
                        {
                            if (s.type == CSlot.Slottype.st_ko_num
                                || s.type == CSlot.Slottype.st_ko_text)
                            {
                                // Slot ids of 0 or below are skipped. A positive id with no row in
                                // the list is logged as fatal, which sets the project status to 2,
                                // and its mask is left untouched.
                                if (fd.device.tplToslotIDs[s] > 0)
                                {
                                    if (internalToExternalKOs.ContainsKey(fd.device.tplToslotIDs[s]))
                                    {
                                        long ext = internalToExternalKOs[fd.device.tplToslotIDs[s]];
                                        if (KOsToUsergroups.ContainsKey(ext))
                                        {
                                            KOsToUsergroups[ext] = KOsToUsergroups[ext] | fd.usergrps;
                                        }
                                        else
                                        {
                                            KOsToUsergroups[ext] = fd.usergrps;
                                        }
                                    }
                                    else
                                    {
                                        CLog.logError("(1) Konnte internes KO '" + fd.device.tplToslotIDs[s].ToString() + "' nicht in ein externes übersetzen", CLog.Errortype.fatal, "kfkotrans", CLog.Itemtype.functiondevice, fd.id);
                                    }
                                }
                            }
                            // Scene and sequence slot ids are used as keys directly, with no
                            // translation and no check for positive values.
                            if (s.type == CSlot.Slottype.st_scene)
                            {
                                if (ScenesToUsergroups.ContainsKey(fd.device.tplToslotIDs[s]))
                                {
                                    ScenesToUsergroups[fd.device.tplToslotIDs[s]] = ScenesToUsergroups[fd.device.tplToslotIDs[s]] | fd.usergrps;
                                }
                                else
                                {
                                    ScenesToUsergroups[fd.device.tplToslotIDs[s]] = fd.usergrps;
                                }
                            }
                            if (s.type == CSlot.Slottype.st_sequence)
                            {
                                if (SequencesToUsergroups.ContainsKey(fd.device.tplToslotIDs[s]))
                                {
                                    SequencesToUsergroups[fd.device.tplToslotIDs[s]] = SequencesToUsergroups[fd.device.tplToslotIDs[s]] | fd.usergrps;
                                }
                                else
                                {
                                    SequencesToUsergroups[fd.device.tplToslotIDs[s]] = fd.usergrps;
                                }
                            }
                            // This check sits inside the slot loop, so it runs once per slot.
                            // ORing the same mask again leaves the value unchanged, and a device
                            // with no slots adds no timer entry here.
                            if (fd.device.has_timer)
                            {
                                if (timerToUsergroups.ContainsKey(fd.device.timer_id))
                                {
                                    timerToUsergroups[fd.device.timer_id] = timerToUsergroups[fd.device.timer_id] | fd.usergrps;
                                }
                                else
                                {
                                    timerToUsergroups[fd.device.timer_id] = fd.usergrps;
                                }
                            }
                        }
                    }
                }
            }
            // The two header KOs get 0x0fffffffffffffff, the low 60 bits set, by plain assignment.
            // Any mask gathered for them above is therefore replaced, not extended. A header KO
            // with no translation is skipped without a log entry.
            if (internalToExternalKOs.ContainsKey(CReader.qcheader_co1))
            {
                long ext = internalToExternalKOs[CReader.qcheader_co1];
                KOsToUsergroups[ext] = 0x0fffffffffffffff;
            }
            if (internalToExternalKOs.ContainsKey(CReader.qcheader_co2))
            {
                long ext = internalToExternalKOs[CReader.qcheader_co2];
                KOsToUsergroups[ext] = 0x0fffffffffffffff;
            }

            // Plugin call KOs take the plugin instance's usergrps; an id that cannot be translated
            // is logged as fatal with tag (2).
            foreach (CPluginInstance myPlugin in CReader.pluginInstances)
            {
                if (myPlugin.coCallPlugIn > 0)
                {
                    if (internalToExternalKOs.ContainsKey(myPlugin.coCallPlugIn))
                    {
                        long ext = internalToExternalKOs[myPlugin.coCallPlugIn];
                        if (KOsToUsergroups.ContainsKey(ext))
                        {
                            KOsToUsergroups[ext] = KOsToUsergroups[ext] | myPlugin.usergrps;
                        }
                        else
                        {
                            KOsToUsergroups[ext] = myPlugin.usergrps;
                        }
                    }
                    else
                    {
                        CLog.logError("(2) Konnte internes KO '" + myPlugin.coCallPlugIn.ToString() + "' nicht in ein externes übersetzen", CLog.Errortype.fatal, "kfkotrans", CLog.Itemtype.pluginInstance, myPlugin.id);
                    }
                }
            }
            // Both the menu's ko and its ko_state receive the same menu usergrps, and each one
            // that cannot be translated logs its own fatal entry.
            foreach (CMenu myMenu in CReader.menues)
            {
                if (myMenu.ko > 0)
                {
                    if (internalToExternalKOs.ContainsKey(myMenu.ko))
                    {
                        long ext = internalToExternalKOs[myMenu.ko];
                        if (KOsToUsergroups.ContainsKey(ext))
                        {
                            KOsToUsergroups[ext] = KOsToUsergroups[ext] | myMenu.usergrps;
                        }
                        else
                        {
                            KOsToUsergroups[ext] = myMenu.usergrps;
                        }
                    }
                    else
                    {
                        CLog.logError("(3) Konnte internes KO '" + myMenu.ko.ToString() + "' nicht in ein externes übersetzen", CLog.Errortype.fatal, "kfkotrans", CLog.Itemtype.menu, myMenu.id);
                    }
                }
                if (myMenu.ko_state > 0)
                {
                    if (internalToExternalKOs.ContainsKey(myMenu.ko_state))
                    {
                        long ext = internalToExternalKOs[myMenu.ko_state];
                        if (KOsToUsergroups.ContainsKey(ext))
                        {
                            KOsToUsergroups[ext] = KOsToUsergroups[ext] | myMenu.usergrps;
                        }
                        else
                        {
                            KOsToUsergroups[ext] = myMenu.usergrps;
                        }
                    }
                    else
                    {
                        CLog.logError("(3) Konnte internes KO '" + myMenu.ko_state.ToString() + "' nicht in ein externes übersetzen", CLog.Errortype.fatal, "kfkotrans", CLog.Itemtype.menu, myMenu.id);
                    }
                }
            }

            // Each button's KO takes the mask of its enclosing group mtb, not a mask of the button
            // itself, while a failed translation is logged under the button's id.
            foreach (CMyTouchButtons mtb in CReader.myTouchButtons)
            {
                foreach (CMyTouchButton myButton in mtb.buttons)
                {
                    if (myButton.ko > 0)
                    {
                        if (internalToExternalKOs.ContainsKey(myButton.ko))
                        {
                            long ext = internalToExternalKOs[myButton.ko];
                            if (KOsToUsergroups.ContainsKey(ext))
                            {
                                KOsToUsergroups[ext] = KOsToUsergroups[ext] | mtb.usergrps;
                            }
                            else
                            {
                                KOsToUsergroups[ext] = mtb.usergrps;
                            }
                        }
                        else
                        {
                            CLog.logError("(4) Konnte internes KO '" + myButton.ko.ToString() + "' nicht in ein externes übersetzen", CLog.Errortype.fatal, "kfkotrans", CLog.Itemtype.myTouchButtons, myButton.id);
                        }
                    }
                }
            }
		    // Writes the final table to the info log, one line per translated KO.
		    foreach (long k in KOsToUsergroups.Keys)
            {
                CLog.logInfo("KO id:" + k.ToString() + " usergrp:" + KOsToUsergroups[k]);
            }
        }

        /// <summary>
        /// Recursive. _usergroup is the AND of the masks of the floors above _f and of _f itself,
        /// and a device-derived mask is device &amp; room &amp; floor &amp; inherited. It reads
        /// internalToExternalKOs and writes into the dictionaries that getKOs creates, so those
        /// must be set before it is called.
        /// </summary>
        public static void calcFloor(CFloor _f, UInt64 _usergroup)
        {
            foreach (CFloor f in _f.childFloors)
            {
                // The child receives the inherited mask ANDed with its own: inherited 0b0110 and
                // child 0b0011 pass 0b0010. The child's stored usergroup is narrowed only after
                // its whole subtree has been processed.
                calcFloor(f, _usergroup & f.usergroup);
                // Repeating f.usergroup in the AND changes nothing, so the stored value becomes
                // f.usergroup & _usergroup.
                f.usergroup = f.usergroup & _usergroup & f.usergroup;
            }
            foreach (CRoom r in _f.childRooms)
            {
                // Visibility KOs take only the room's own mask, as it stands before the room is
                // narrowed at the end of this loop. Ids that are unknown or not positive are
                // skipped without logging.
                foreach (long id in r.devicesToVisibility.Values)
                {
                    if (id > 0 && internalToExternalKOs.ContainsKey(id))
                    {
                        long ext = internalToExternalKOs[id];
                        if (KOsToUsergroups.ContainsKey(ext))
                        {
                            KOsToUsergroups[ext] = KOsToUsergroups[ext] | r.usergroup;
                        }
                        else
                        {
                            KOsToUsergroups[ext] = r.usergroup;
                        }
                    }
                }
                foreach (CDevice d in r.devicesToUsergroup.Keys)
                {
                    if (d.has_timer)
                    {
                        if (timerToUsergroups.ContainsKey(d.timer_id))
                        {
                            // & binds tighter than |, so this is old | (device & room & floor &
                            // inherited). For example, 0b1111 & 0b0111 & 0b0011 & 0b0110 gives
                            // 0b0010.
                            timerToUsergroups[d.timer_id] = timerToUsergroups[d.timer_id] | r.devicesToUsergroup[d] & r.usergroup & _f.usergroup & _usergroup;
                        }
                        else
                        {
                            timerToUsergroups[d.timer_id] = r.devicesToUsergroup[d] & r.usergroup & _f.usergroup & _usergroup;
                        }
                        // ko_activate is read only for devices with a timer, and like visibility
                        // KOs it uses the room mask alone.
                        if (d.ko_activate > 0)
                        {
                            if (internalToExternalKOs.ContainsKey(d.ko_activate))
                            {
                                long ext = internalToExternalKOs[d.ko_activate];
                                if (KOsToUsergroups.ContainsKey(ext))
                                {
                                    KOsToUsergroups[ext] = KOsToUsergroups[ext] | r.usergroup;
                                }
                                else
                                {
                                    KOsToUsergroups[ext] = r.usergroup;
                                }
                            }
                            else
                            {
                                CLog.logError("(3) Konnte internes KO '" + d.ko_activate.ToString() + "' nicht in ein externes übersetzen", CLog.Errortype.fatal, "kfkotrans", CLog.Itemtype.device, d.id);
                            }
                        }
                    }
                    // Slot handling mirrors getKOs, except that the mask is narrowed through the
                    // room and the floors; scene and sequence ids again go in untranslated.
                    foreach (CSlot s in d.tplToslotIDs.Keys)
                    {
                        if (s.type == CSlot.Slottype.st_ko_num
                                || s.type == CSlot.Slottype.st_ko_text)
                        {
                            if (d.tplToslotIDs[s] > 0)
                            {
                                if (internalToExternalKOs.ContainsKey(d.tplToslotIDs[s]))
                                {
                                    long ext = internalToExternalKOs[d.tplToslotIDs[s]];
                                    if (KOsToUsergroups.ContainsKey(ext))
                                    {
                                        KOsToUsergroups[ext] = KOsToUsergroups[ext] | r.devicesToUsergroup[d] & r.usergroup & _f.usergroup & _usergroup;
                                    }
                                    else
                                    {
                                        KOsToUsergroups[ext] = r.devicesToUsergroup[d] & r.usergroup & _f.usergroup & _usergroup;
                                    }
                                }
                                else
                                {
                                    CLog.logError("(5) Konnte internes KO '" + d.tplToslotIDs[s].ToString() + "' nicht in ein externes übersetzen", CLog.Errortype.fatal, "kfkotrans", CLog.Itemtype.device, d.id);
                                }
                            }
                        }
                        if (s.type == CSlot.Slottype.st_scene)
                        {
                            if (ScenesToUsergroups.ContainsKey(d.tplToslotIDs[s]))
                            {
                                ScenesToUsergroups[d.tplToslotIDs[s]] = ScenesToUsergroups[d.tplToslotIDs[s]] | r.devicesToUsergroup[d] & r.usergroup & _f.usergroup & _usergroup;
                            }
                            else
                            {
                                ScenesToUsergroups[d.tplToslotIDs[s]] = r.devicesToUsergroup[d] & r.usergroup & _f.usergroup & _usergroup;
                            }
                        }
                        if (s.type == CSlot.Slottype.st_sequence)
                        {
                            if (SequencesToUsergroups.ContainsKey(d.tplToslotIDs[s]))
                            {
                                SequencesToUsergroups[d.tplToslotIDs[s]] = SequencesToUsergroups[d.tplToslotIDs[s]] | r.devicesToUsergroup[d] & r.usergroup & _f.usergroup & _usergroup;
                            }
                            else
                            {
                                SequencesToUsergroups[d.tplToslotIDs[s]] = r.devicesToUsergroup[d] & r.usergroup & _f.usergroup & _usergroup;
                            }
                        }
                    }
                }
                // After all of the room's entries have been computed, the room keeps its mask
                // narrowed by its floor and everything above it.
                r.usergroup = r.usergroup & _f.usergroup & _usergroup;
            }
        }
        /// <summary>
        /// Each line 'a|b|...' becomes key b with value a. Lines with fewer than two fields are
        /// skipped, a field that fails to parse becomes 0, and a later line with the same key
        /// overwrites the earlier one. A missing file yields an empty table, so every positive KO
        /// id in getKOs then logs a fatal error. Unlike its siblings, this method returns the table
        /// instead of storing it.
        /// </summary>
        public static Dictionary<long, long> translateInternalToExternalKOs()
        {
            Dictionary<long, long> _internalToExternalKOs = new Dictionary<long, long>();

            foreach (string s in CFileIO.readFromFile(koList_filename))
            {
                string[] kos = s.Split('|');
                if (kos.Length > 1)
                {
                    long ext = 0;
                    long intern = 0;
                    long.TryParse(kos[1], out ext);
                    long.TryParse(kos[0], out intern);
                    _internalToExternalKOs[ext] = intern;
                }
            }
            return _internalToExternalKOs;
        }
        /// <summary>
        /// Each line needs at least three fields, and field b keys both tables. For example,
        /// '7|12|3' stores 12→7 in internalToExternalArchives and 12→3 in
        /// internalArchivesToSpalten.
        /// </summary>
        public static void translateInternalToExternalArchives()
        {
            Dictionary<long, long> _internalToExternalArchives = new Dictionary<long, long>();
            // This table is replaced at the start, while the other one is built locally and
            // assigned only after the whole file has been read.
            internalArchivesToSpalten = new Dictionary<long, long>();


            foreach (string s in CFileIO.readFromFile(archList_filename))
            {
                string[] kos = s.Split('|');
                if (kos.Length > 2)
                {
                    long ext = 0;
                    long intern = 0;
                    long spalten = 0;
                    long.TryParse(kos[1], out ext);
                    long.TryParse(kos[0], out intern);
                    long.TryParse(kos[2], out spalten);
                    _internalToExternalArchives[ext] = intern;
                    internalArchivesToSpalten[ext] = spalten;
                }
            }
            internalToExternalArchives = _internalToExternalArchives;
        }
        /// <summary>
        /// Uses the same line format and rules as translateInternalToExternalKOs, and the finished
        /// table replaces the static one in a single assignment.
        /// </summary>
        public static void translateInternalToExternalMsgs()
        {
            Dictionary<long, long> _internalToExternalMsgs = new Dictionary<long, long>();
            foreach (string s in CFileIO.readFromFile(msgList_filename))
            {
                string[] kos = s.Split('|');
                if (kos.Length > 1)
                {
                    long ext = 0;
                    long intern = 0;
                    long.TryParse(kos[1], out ext);
                    long.TryParse(kos[0], out intern);
                    _internalToExternalMsgs[ext] = intern;
                }
            }
            internalToExternalMsgs = _internalToExternalMsgs;
        }
        /// <summary>
        /// Same as translateInternalToExternalMsgs, applied to the ca.lst list.
        /// </summary>
        public static void translateInternalToExternalCamArchs()
        {
            Dictionary<long, long> _internalToExternalCamArchs = new Dictionary<long, long>();
            foreach (string s in CFileIO.readFromFile(camArchList_filename))
            {
                string[] kos = s.Split('|');
                if (kos.Length > 1)
                {
                    long ext = 0;
                    long intern = 0;
                    long.TryParse(kos[1], out ext);
                    long.TryParse(kos[0], out intern);
                    _internalToExternalCamArchs[ext] = intern;
                }
            }
            internalToExternalCamArchs = _internalToExternalCamArchs;
        }
        /// <summary>
        /// Same as translateInternalToExternalMsgs, applied to the scene list.
        /// </summary>
        public static void translateInternalToExternalScenes()
        {
            Dictionary<long, long> _internalToExternalScenes = new Dictionary<long, long>();

            foreach (string s in CFileIO.readFromFile(scene_filename))
            {
                string[] kos = s.Split('|');
                if (kos.Length > 1)
                {
                    long ext = 0;
                    long intern = 0;
                    long.TryParse(kos[1], out ext);
                    long.TryParse(kos[0], out intern);
                    _internalToExternalScenes[ext] = intern;
                }
            }
            internalToExternalScenes = _internalToExternalScenes;
        }
        /// <summary>
        /// Same as translateInternalToExternalMsgs, applied to the sequence list.
        /// </summary>
        public static void translateInternalToExternalSequences()
        {
            Dictionary<long, long> _internalToExternalSequences = new Dictionary<long, long>();
            foreach (string s in CFileIO.readFromFile(sequence_filename))
            {
                string[] kos = s.Split('|');
                if (kos.Length > 1)
                {
                    long ext = 0;
                    long intern = 0;
                    long.TryParse(kos[1], out ext);
                    long.TryParse(kos[0], out intern);
                    _internalToExternalSequences[ext] = intern;
                }
            }
            internalToExternalSequences = _internalToExternalSequences;
        }

        public static void getTimer(List<CFloor> _rootFloors)
        {
            foreach (CFloor f in _rootFloors)
            {
            }
        }
    }
}
