using System;
using System.Collections.Generic;
using Quadconverter.Datatypes;
using System.Xml;
using Quadconverter.Manage;

namespace Quadconverter {
    class CValidator {
        /// <summary>
        /// Holds floors whose pidNo is 0 and matches no floor id. It is cleared at the start of
        /// every validate call, so it reflects only the latest run.
        /// </summary>
        public static List<CFloor> rootFloors;

        /// <summary>
        /// Floors are handled before rooms because rooms are attached to the finished floor objects
        /// and the second tree check needs them. Null or empty users, templates, floors, rooms,
        /// devices or menus log a warning and make the result false. Missing functions, plugins,
        /// MyTouch sets or browsers are skipped without a message. Functions, menus, plugins,
        /// MyTouch sets and browsers are read from CReader's static lists, not from the parameters.
        /// </summary>
        public static bool validate(List<CDevice> _devices, List<CFloor> _floors,
            List<CRoom> _rooms, List<CTemplate> _templates, List<CUser> _users) {
            rootFloors = new List<CFloor>();

            // Starts true and is only ever set to false, so one failed check decides the result
            // while every later section still runs and logs.
            Boolean back = true;

            //------------------------------- DESIGNS ----------------------
            CLog.logInfo("START validate designs");
            // At least one of the seven design flags in CReader must be set.
            if (!CReader.useDesign0 && !CReader.useDesign1 && !CReader.useDesign2 && 
                !CReader.useDesign3 && !CReader.useDesign4 && !CReader.useDesign5 &&
                !CReader.useDesign6
                ) {
                CLog.logError("Keine Designs ausgewählt.", CLog.Errortype.fatal, "kfnodesign", CLog.Itemtype.none, 0);
                back = false;
            }

            //-------------------------------- USERS -----------------------
            CLog.logInfo("START validate users");
            if (_users != null && _users.Count > 0) {
                foreach (CUser user in _users) {
                    // Valid groups are 1 to 60, the same range that the 61-entry group counters
                    // below use from index 1.
                    if (user.usergrp <= 0 || user.usergrp > 60) {
                        CLog.logError("Benutzergruppe '" + user.usergrp + "' liegt außerhalb des Gültigkeitsbereichs bei Benutzer '" + user.ToString() + "'.", CLog.Errortype.fatal, "kfusergoor", CLog.Itemtype.user, user.id);
                        back = false;
                    }
                }
            } else {
                CLog.logError("Keine Benutzer vorhanden.", CLog.Errortype.warning, "kwnousers", CLog.Itemtype.none, 0);
                back = false;
            }

            //-------------------------------- TEMPLATES -----------------------
            CLog.logInfo("START validate templates");
            if (_templates == null || _templates.Count == 0) {
                CLog.logError("Keine Templates vorhanden.", CLog.Errortype.warning, "kwnotempl", CLog.Itemtype.none, 0);
                back = false;
            }

            //--------------------------------- FLOORS ------------------------
            CLog.logInfo("START validate floors");
            if (_floors != null && _floors.Count > 0) {
                // Ids seen so far. A repeated id is logged each time it recurs, so three floors
                // with id 7 give two errors.
                List<long> floorIds = new List<long>();
                foreach (CFloor floor in _floors) {
                    if (floorIds.Contains(floor.id)) {
                        CLog.logError("FloorID (" + floor.id + ") ist doppelt.", CLog.Errortype.fatal, "kfdoubfloo", CLog.Itemtype.floor, floor.id);
                        back = false;
                    }
                    floorIds.Add(floor.id);

                    // A failed parent lookup marks a root only when pidNo is 0. If some floor has
                    // id 0, floors with pidNo 0 attach to it instead. getFloorByID returns the
                    // first floor with a given id, so with duplicate ids all children attach to
                    // the first one.
                    if (CFloor.getFloorByID(floor.pidNo, _floors) == null) {
                        if (floor.pidNo == 0) {
                            rootFloors.Add(floor);
                        } else {
                            CLog.logError("Floor " + floor + ": Elternfloor nicht gefunden", CLog.Errortype.fatal, "kffloopar", CLog.Itemtype.floor, floor.id);
                            back = false;
                        }
                    } else {
                        CFloor parentFloor = CFloor.getFloorByID(floor.pidNo, _floors);
                        // If the parent can already be reached from this floor through attached
                        // children, linking would close a loop, so the link is skipped. Example: A
                        // (id 1, pid 2) is attached under B first; then for B (id 2, pid 1),
                        // reachesFloor(B, A) finds A among B's children, so the error is logged
                        // and B stays unattached.
                        if (reachesFloor(floor, parentFloor)) {
                            // A floor that is its own parent also reaches itself. This guard
                            // leaves that case to the check below, so it is logged only once.
                            if (floor.id != floor.pidNo) {
                                CLog.logError("Floor " + floor + ": darf kein eigener Elternfloor sein", CLog.Errortype.fatal, "kfflooown", CLog.Itemtype.floor, floor.id);
                                back = false;
                            }
                        } else {
                            // Children are appended in list order, so sibling order follows the
                            // input order.
                            parentFloor.childFloors.Add(floor);
                            floor.isChild = true;
                        }
                    }

                    // Catches id == pidNo, for example floor 5 with pidNo 5, which the branch
                    // above intentionally does not log.
                    if (floor.id == floor.pidNo) {
                        CLog.logError("Floor " + floor + ": darf kein eigener Elternfloor sein", CLog.Errortype.fatal, "kfflooown", CLog.Itemtype.floor, floor.id);
                        back = false;
                    }
                }

                // Rooms from this run are not attached yet, so this pass can only see mixed floors
                // through rooms that were already present; the pass after the room section sees
                // the rest.
                foreach (CFloor floor in _floors) {
                    checkFloorsRec(floor);
                }
            } else {
                CLog.logError("Keine Floors vorhanden.", CLog.Errortype.warning, "kwnofloo", CLog.Itemtype.none, 0);
                back = false;
            }

            //--------------------------------- ROOMS ------------------------
            CLog.logInfo("START validate rooms");
            if (_rooms != null && _rooms.Count > 0) {
                // Rooms use the same duplicate-id rule as floors.
                List<long> roomIds = new List<long>();
                foreach (CRoom room in _rooms) {
                    if (roomIds.Contains(room.id)) {
                        CLog.logError("RaumID (" + room.id + ") ist doppelt.", CLog.Errortype.fatal, "kfdoubroom", CLog.Itemtype.room, room.id);
                        back = false;
                    }
                    roomIds.Add(room.id);

                    // A room whose floorID matches no floor is logged. Otherwise it is added to
                    // the first floor with that id.
                    if (CFloor.getFloorByID(room.floorID, _floors) == null) {
                        CLog.logError("Raum " + room + ": Elternraum nicht gefunden.", CLog.Errortype.fatal, "kfroompar", CLog.Itemtype.room, room.id);
                        back = false;
                    } else {
                        CFloor.getFloorByID(room.floorID, _floors).childRooms.Add(room);
                    }

                    // Rebuilds the ID-keyed per-device settings as device-keyed maps. Every
                    // deviceIDsTo... map must hold each key of deviceIDsToUsergroup, otherwise its
                    // indexer throws KeyNotFoundException. Settings for an unknown device ID are
                    // logged and not copied.
                    if (room.deviceIDsToUsergroup.Keys.Count > 0) {
                        foreach (long devID in room.deviceIDsToUsergroup.Keys) {
                            if (CDevice.getDeviceByID(devID, _devices) == null) {
                                CLog.logError("GeräteID " + devID + " für den Raum " + room.ToString() + " wurde nicht gefunden.", CLog.Errortype.fatal, "kfroomdev", CLog.Itemtype.room, room.id);
                                back = false;
                            } else {
                                room.devicesToUsergroup[CDevice.getDeviceByID(devID, _devices)] = room.deviceIDsToUsergroup[devID];
                                room.devicesToCaption[CDevice.getDeviceByID(devID, _devices)] = room.deviceIDsToCaption[devID];
                                room.devicesToQCVisibility[CDevice.getDeviceByID(devID, _devices)] = room.deviceIDsToQCVisibility[devID];
                                room.devicesToIphoneVisibility[CDevice.getDeviceByID(devID, _devices)] = room.deviceIDsToIphoneVisibility[devID];
                                room.devicesToAndroidVisibility[CDevice.getDeviceByID(devID, _devices)] = room.deviceIDsToAndroidVisibility[devID];
                                room.devicesToVisibility[CDevice.getDeviceByID(devID, _devices)] = room.deviceIDsToVisibility[devID];
                            }
                        }
                    }
                }

                // Second tree pass, now with this run's rooms attached to their floors.
                foreach (CFloor floor in _floors) {
                    checkFloorsRec(floor);
                }
            } else {
                CLog.logError("Keine Räume vorhanden.", CLog.Errortype.warning, "kwnoroom", CLog.Itemtype.none, 0);
                back = false;
            }


            //------------------------------- DEVICES -------------------------

            CLog.logInfo("START validate devices");
            if (_devices != null && _devices.Count > 0) {
                foreach (CDevice device in _devices) {
                    // A slot ID of 0 means the slot is unconnected; this is an error only for
                    // required slots.
                    foreach (CSlot slot in device.tplToslotIDs.Keys) {
                        if (device.tplToslotIDs[slot] == 0 && slot.required) {
                            CLog.logError("Slot " + slot.ToString() + " im Gerät " + device.ToString() + " ist nicht verbunden.", CLog.Errortype.fatal, "kwslotcon", CLog.Itemtype.device, device.id);
                            back = false;
                        }
                    }

                    foreach (CParameter param in device.tpl2Params.Keys) {
                        // Only integer and float parameters are range-checked. Values that do not
                        // parse as a double in the current culture are skipped. Example: min 0,
                        // max 100 and value "150" log a warning.
                        if (param.type == CParameter.ParameterType.pt_float || param.type == CParameter.ParameterType.pt_integer) {
                            double _d = 0;
                            if (double.TryParse(device.tpl2Params[param], out _d)) {
                                if (_d < param.minValue || _d > param.maxValue) {
                                    CLog.logError("Wert " + param.id + " im Gerät " + device.ToString() + " nicht in den Min/Max Grenzen.( " + param.minValue + " <= " + _d + " <= " + param.maxValue + " )", CLog.Errortype.warning, "kwparamvalueminmax", CLog.Itemtype.device, device.id);
                                }
                            }
                        }
                    }

                    // A device flagged as having a timer needs a nonzero timer_id.
                    if (device.has_timer && device.timer_id == 0) {
                        CLog.logError("TimerID=0 in Gerät: " + device.ToString(), CLog.Errortype.fatal, "kfdevtim", CLog.Itemtype.device, device.id);
                        back = false;
                    }

                }
            } else {
                CLog.logError("Keine Geräte vorhanden.", CLog.Errortype.warning, "kwnodev", CLog.Itemtype.none, 0);
                back = false;
            }


            CLog.logInfo("START validate functions");
            // Stores the resolved device object in each function device, which
            // CFunctionDevice.WriteToXML dereferences. Lookups go against CReader.devices.
            if (CReader.functiones != null) {
                foreach (CFunction function in CReader.functiones) {
                    if (function.functiondevices != null) {
                        foreach (CFunctionDevice device in function.functiondevices) {
                            CDevice dev = CDevice.getDeviceByID(device.deviceid, CReader.devices);
                            if (dev != null) {
                                device.device = dev;
                            } else {
                                CLog.logError("Konnte Gerät '" + device.id + "' für Funktion '" + function.caption + "' nicht finden.",CLog.Errortype.fatal, "kffundevnf", CLog.Itemtype.floor, function.id);
                            }
                        }
                    }
                }
            }


            //--------------------------------- MENUES ------------------
            CLog.logInfo("START validate menues");
            if (CReader.menues != null && CReader.menues.Count > 0) {
                foreach (CMenu menu in CReader.menues) {
                    // menu.list decides which reference must exist: 2 requires the room, 4 the
                    // floor and 3 the function. For other list values a missing reference is
                    // ignored, but any reference that is found is still linked.
                    if (CRoom.getRoomByID(menu.roomID, _rooms) == null) {
                        if (menu.list == 2) {
                            CLog.logError("Menue " + menu.ToString() + ": Raum nicht gefunden.", CLog.Errortype.fatal, "kfmenuroom", CLog.Itemtype.menu, menu.id);
                            back = false;
                        }
                    } else {
                        menu.room = CRoom.getRoomByID(menu.roomID, _rooms);
                    }

                    if (CFloor.getFloorByID(menu.floorID, _floors) == null) {
                        if (menu.list == 4) {
                            CLog.logError("Menue " + menu.ToString() + ": Gebäudeteil nicht gefunden.", CLog.Errortype.fatal, "kfmenufloor", CLog.Itemtype.menu, menu.id);
                            back = false;
                        }
                    } else {
                        menu.floor = CFloor.getFloorByID(menu.floorID, _floors);
                    }

                    // functionID is a long while CFunction.id is a string, so the lookup compares
                    // decimal text, for example 42 becomes "42".
                    if (CFunction.getFunctionByID(menu.functionID.ToString(), CReader.functiones) == null) {
                        if (menu.list == 3) {
                            CLog.logError("Menue " + menu.ToString() + ": Funktion nicht gefunden.", CLog.Errortype.fatal, "kfmenufunc", CLog.Itemtype.menu, menu.id);
                            back = false;
                        }
                    } else {
                        menu.function = CFunction.getFunctionByID(menu.functionID.ToString(), CReader.functiones);
                    }

                    if (menu.img == null || menu.img == "") {
                        CLog.logError("Menue " + menu.ToString() + ": Symbol fehlt.", CLog.Errortype.fatal, "kfmenusymnf", CLog.Itemtype.menu, menu.id);
                        back = false;
                    }

                    if (menu.urlmode == 1) {
                        if (menu.url0 == null || menu.url0 == "") {
                            CLog.logError("URL des Browser ist ungültig", CLog.Errortype.fatal, "kfbrowsempty", CLog.Itemtype.menu, menu.id);
                            back = false;
                        }
                        if (menu.url0 != null && !menu.url0.StartsWith("http://") && !menu.url0.StartsWith("https://"))
                            menu.url0 = "http://" + menu.url0;
                    }
                    // urlmode 2 prefixes each non-empty url1 to url5 the same way; empty ones stay
                    // empty.
                    if (menu.urlmode == 2) {
                        if (!string.IsNullOrEmpty(menu.url1) && !menu.url1.StartsWith("http://") && !menu.url1.StartsWith("https://")) menu.url1 = "http://" + menu.url1;
                        if (!string.IsNullOrEmpty(menu.url2) && !menu.url2.StartsWith("http://") && !menu.url2.StartsWith("https://")) menu.url2 = "http://" + menu.url2;
                        if (!string.IsNullOrEmpty(menu.url3) && !menu.url3.StartsWith("http://") && !menu.url3.StartsWith("https://")) menu.url3 = "http://" + menu.url3;
                        if (!string.IsNullOrEmpty(menu.url4) && !menu.url4.StartsWith("http://") && !menu.url4.StartsWith("https://")) menu.url4 = "http://" + menu.url4;
                        if (!string.IsNullOrEmpty(menu.url5) && !menu.url5.StartsWith("http://") && !menu.url5.StartsWith("https://")) menu.url5 = "http://" + menu.url5;
                    }
                }
            } else {
                CLog.logError("Kein Menü vorhanden.", CLog.Errortype.warning, "kwnomenu", CLog.Itemtype.none, 0);
                back = false;
            }

            //--------------------------------- PLUGINS -----------------------

            CLog.logInfo("START validate plugins");

            if (CReader.plugins != null && CReader.plugins.Count > 0) {
                foreach (CPlugin p in CReader.plugins) {
                    // A plugin with instanceCount 0 has no limit. Otherwise the code counts, per
                    // user group, how many of this plugin's instances include that group.
                    if (p.instanceCount > 0) {
                        int[] instancesPerGroup = new int[61];
                        int instanceMax = 0;
                        for (int i = 0; i < instancesPerGroup.Length; i++)
                            instancesPerGroup[i] = 0;

                        foreach (CPluginInstance inst in CReader.pluginInstances) {
                            if (inst.parentPlugin == p) {
                                for (int i = 0; i < instancesPerGroup.Length; i++)
                                    instancesPerGroup[i] += ((inst.usergrps & ((ulong)2 << i - 1) / 2) <= 0) ? 0 : 1;
                            }
                        }
                        string exceededInstances = "";
                        // Tracks the largest group count and collects every group over the limit
                        // as a list such as "3, 5, ".
                        for (int i = 1; i < instancesPerGroup.Length; i++) {
                            if (instanceMax < instancesPerGroup[i])
                                instanceMax = instancesPerGroup[i];

                            if (instancesPerGroup[i] > p.instanceCount)
                                exceededInstances += i.ToString() + ", ";
                        }

                        // If the maximum exceeds the limit, at least one group was appended, so
                        // the string ends in ", " and the Substring strips it: "3, 5, " becomes
                        // "3, 5". Every instance of the plugin is logged, not only those in the
                        // exceeded groups.
                        if (instanceMax > p.instanceCount) {
                            foreach (CPluginInstance inst in CReader.pluginInstances) {
                                if (inst.parentPlugin == p) {
                                    CLog.logError("Maximale Anzahl bei Instanzen eines Plugins überschritten", CLog.Errortype.fatal, "kfmaxplug", CLog.Itemtype.plugin, inst.id, exceededInstances.Substring(0, exceededInstances.Length - 2));
                                }
                            }
                        }
                    }
                }
            }

            //--------------------------------- MYTOUCHBUTTONS ----------------
            CLog.logInfo("START validate MyTouchButtons");
            if (CReader.myTouchButtons != null && CReader.myTouchButtons.Count > 0) {
                // Each user group may appear in at most one MyTouch set. The counters use the same
                // bit mapping as the plugin section.
                int[] mttGroupChecker = new int[61];
                ulong dupgrps = 0;

                for (int i = 0; i < mttGroupChecker.Length; i++)
                    mttGroupChecker[i] = 0;

                foreach (CMyTouchButtons mtbs in CReader.myTouchButtons) {
                    for (int i = 0; i < mttGroupChecker.Length; i++)
                        mttGroupChecker[i] += ((mtbs.usergrps & ((ulong)2 << i-1) / 2) <= 0) ? 0 : 1;

                    // Buttons follow the same symbol and URL rules as menus.
                    foreach (CMyTouchButton button in mtbs.buttons) {
                        if (button.img == null || button.img == "") {
                            CLog.logError("MyTouchbutton " + button.ToString() + ": Symbol fehlt.", CLog.Errortype.fatal, "kfmytosymnf", CLog.Itemtype.myTouchButton, button.id);
                            back = false;
                        }
                        if (button.urlmode == 1) {
                            if (button.url0 == null || button.url0 == "") {
                                CLog.logError("URL des Browser ist ungültig", CLog.Errortype.fatal, "kfbrowsempty", CLog.Itemtype.myTouchButton, button.id);
                            }
                            if (button.url0 != null && !button.url0.StartsWith("http://") && !button.url0.StartsWith("https://"))
                                button.url0 = "http://" + button.url0;
                        }
                        if (button.urlmode == 2) {
                            if (!string.IsNullOrEmpty(button.url1) && !button.url1.StartsWith("http://") && !button.url1.StartsWith("https://")) button.url1 = "http://" + button.url1;
                            if (!string.IsNullOrEmpty(button.url2) && !button.url2.StartsWith("http://") && !button.url2.StartsWith("https://")) button.url2 = "http://" + button.url2;
                            if (!string.IsNullOrEmpty(button.url3) && !button.url3.StartsWith("http://") && !button.url3.StartsWith("https://")) button.url3 = "http://" + button.url3;
                            if (!string.IsNullOrEmpty(button.url4) && !button.url4.StartsWith("http://") && !button.url4.StartsWith("https://")) button.url4 = "http://" + button.url4;
                            if (!string.IsNullOrEmpty(button.url5) && !button.url5.StartsWith("http://") && !button.url5.StartsWith("https://")) button.url5 = "http://" + button.url5;
                        }
                    }
                }

                // Builds a mask of the groups counted more than once, with group i at bit i-1.
                for (int i = 1; i < mttGroupChecker.Length; i++) {
                    if (1 < mttGroupChecker[i])
                        dupgrps |= ((ulong)2 << i-1)/2;
                }

                // Every set sharing a group with that mask is logged, so two sets both assigned
                // group 4 produce two errors.
                if (dupgrps >= 1) {
                    foreach (CMyTouchButtons mtbs in CReader.myTouchButtons) {
                        if ((mtbs.usergrps & dupgrps) != 0) {
                            CLog.logError("Mehr als ein MyTouch pro Benutzer definiert", CLog.Errortype.fatal, "kfmaxmyto", CLog.Itemtype.myTouchButton, mtbs.id);
                        }
                    }
                }
            }

            //--------------------------------- BROWSERS ----------------
            CLog.logInfo("START validate Browsers");
            // Browsers get the same one-per-group check and the same URL rules as MyTouch sets.
            if (CReader.browsers != null && CReader.browsers.Count > 0) {
                int[] browsersPerGroup = new int[61];
                ulong dupgrps = 0;

                for (int i = 0; i < browsersPerGroup.Length; i++)
                    browsersPerGroup[i] = 0;

                foreach (CBrowser browser in CReader.browsers) {
                    for (int i = 0; i < browsersPerGroup.Length; i++)
                        browsersPerGroup[i] += ((browser.usergrps & ((ulong)2 << i - 1) / 2) <= 0) ? 0 : 1;

                    if (browser.urlmode == 1) {
                        if (browser.url0 == null || browser.url0 == "") {
                            CLog.logError("URL des Browser ist ungültig", CLog.Errortype.fatal, "kfbrowsempty", CLog.Itemtype.browser, browser.id);
                        }
                        if (browser.url0 != null && !browser.url0.StartsWith("http://") && !browser.url0.StartsWith("https://"))
                            browser.url0 = "http://" + browser.url0;
                    }
                    if (browser.urlmode == 2) {
                        if (!string.IsNullOrEmpty(browser.url1) && !browser.url1.StartsWith("http://") && !browser.url1.StartsWith("https://")) browser.url1 = "http://" + browser.url1;
                        if (!string.IsNullOrEmpty(browser.url2) && !browser.url2.StartsWith("http://") && !browser.url2.StartsWith("https://")) browser.url2 = "http://" + browser.url2;
                        if (!string.IsNullOrEmpty(browser.url3) && !browser.url3.StartsWith("http://") && !browser.url3.StartsWith("https://")) browser.url3 = "http://" + browser.url3;
                        if (!string.IsNullOrEmpty(browser.url4) && !browser.url4.StartsWith("http://") && !browser.url4.StartsWith("https://")) browser.url4 = "http://" + browser.url4;
                        if (!string.IsNullOrEmpty(browser.url5) && !browser.url5.StartsWith("http://") && !browser.url5.StartsWith("https://")) browser.url5 = "http://" + browser.url5;
                    }

                }

                for (int i = 1; i < browsersPerGroup.Length; i++) {
                    if (1 < browsersPerGroup[i])
                        dupgrps |= ((ulong)2 << i - 1) / 2;
                }

                if (dupgrps >= 1) {
                    foreach (CBrowser browser in CReader.browsers) {
                        if ((browser. usergrps& dupgrps) != 0) {
                            CLog.logError("Mehr als ein Browser pro Benutzer definiert", CLog.Errortype.fatal, "kfmaxbrow", CLog.Itemtype.browser, browser.id);
                        }
                    }
                }
            }

            return back;
        }

        /// <summary>
        /// Loads the whole file into an XmlDocument only to see whether it parses. Any exception,
        /// such as a missing file or malformed XML, is logged with its full text and the method
        /// returns false.
        /// </summary>
        public static bool validateXML(string _filename) {
            try {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(_filename);
            } catch (Exception e) {
                CLog.logError("XML- Datei '" + _filename + "' ist ungültig (" + e.ToString() + ")", CLog.Errortype.fatal, "kfxmlval", CLog.Itemtype.none, 0);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Logs a floor that holds both child floors and rooms, then recurses into its children.
        /// validate calls it for every floor, so a nested floor is visited once per ancestor plus
        /// once for itself, and can be logged more than once.
        /// </summary>
        public static void checkFloorsRec(CFloor _floor) {
            if (_floor.childFloors.Count > 0 && _floor.childRooms.Count > 0) {
                CLog.logError("Ebene enthält Ebenen und Räume", CLog.Errortype.fatal, "kfflooroom", CLog.Itemtype.floor, _floor.id);
            }
            foreach (CFloor floor in _floor.childFloors) {
                checkFloorsRec(floor);
            }
        }

        /// <summary>
        /// Depth-first search down childFloors that compares references. It returns true when
        /// _target is _from or any of its descendants, and follows only links already attached.
        /// </summary>
        private static bool reachesFloor(CFloor _from, CFloor _target) {
            if (_from == _target) return true;
            foreach (CFloor child in _from.childFloors) {
                if (reachesFloor(child, _target)) return true;
            }
            return false;
        }

    }
}
