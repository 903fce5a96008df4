/*
 * Loads plugin ("quad") definitions from XML, links them to .NET assemblies and places the created
 * content objects into up to four panels. The expected order is: init wires the shared dalnetix
 * environment to this application's tag store, home server and main window, and creates the
 * registries. onDesignData builds panels through createPanel, and readQuadData fills the class and
 * instance registries. preparePlugins links used classes to shared assembly records, createPlugins
 * loads assemblies and registers content with panels, and run starts the panels. All state is
 * static, so every caller shares the same registries and panel array. Most other methods pass a
 * call to each non-null panel or forward it to the dalnetix environment.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;
using System.Xml;
using System.IO;
using prileto_net.Quad;

namespace prileto_net
{
    class CQuads
    {
        /// <summary>
        /// Plugin classes keyed by their myId; a later class with the same id replaces the earlier
        /// one.
        /// </summary>
        public static Dictionary<string, CQuadClass> quadClassDict;
		/// <summary>
		/// Every accepted instance in read order; createPlugins walks this list, and
		/// SortInstanceList may reorder it.
		/// </summary>
		public static List<CQuadInstance> quadInstanceList;
		/// <summary>
		/// The same instances keyed by myId, used by uploadUserDef; with duplicate ids the list
		/// keeps both but the dictionary keeps the last.
		/// </summary>
		public static Dictionary<int, CQuadInstance> quadInstanceDict;
		/// <summary>
		/// One record per assembly name, so several classes from one assembly share a single loaded
		/// Assembly.
		/// </summary>
		public static Dictionary<string, CQuadAssembly> quadAssemblyDict;
		/// <summary>
		/// Four panel slots, index = panel id minus 1; unused slots stay null and every loop below
		/// skips them.
		/// </summary>
		public static CPanelQuad[]
			aPanel = new CPanelQuad[4];
        public static int maxQuad = 0;

        #region BroadcastMessage

        public static event DlgBroadcastMessage BroadcastMessageEvent;

        #endregion

        /// <summary>
        /// Must run before any XML reading, because the four registries are only created here. The
        /// callbacks set on the environment route plugin requests back into this application: tag
        /// reads and writes, archive downloads, scene and sequence commands, popups and user-def
        /// upload.
        /// </summary>
        public static void init(Canvas _canvas,
                                Window _mainWindow,
                                double _scaleWidth,
                                double _scaleHeight)
		{
            dalnetix.CQuadEnvironment._item.mainCanvas = _canvas;
            dalnetix.CQuadEnvironment._item.mainWindow = _mainWindow;
            dalnetix.CQuadEnvironment._item.cbResetMyTouchTimeout = resetMyTouchTimeout;
            dalnetix.CQuadEnvironment._item.cbSendBroadcast = sendBroadcast;
            dalnetix.CQuadEnvironment._item.cbUploadUserDef = uploadUserDef;
            dalnetix.CQuadEnvironment._item.cbRegisterTag = CTags._item.registerChangeEvents;
            dalnetix.CQuadEnvironment._item.cbReleaseTag = CTags._item.releaseChangeEvent;
            dalnetix.CQuadEnvironment._item.cbWriteTagNum = CTags._item.writeTagNum;
            dalnetix.CQuadEnvironment._item.cbWriteTagText = CTags._item.writeTagString;
            dalnetix.CQuadEnvironment._item.cbToggleTagNum = CTags._item.toggleTagNum;
            dalnetix.CQuadEnvironment._item.cbGetArchiv = CHomeServer._item.downloadArchiv;
            dalnetix.CQuadEnvironment._item.cbGetMsgArchiv = CHomeServer._item.downloadMsgArchiv;
            dalnetix.CQuadEnvironment._item.cbGetCamArchiv = CHomeServer._item.downloadCamArchiv;
            dalnetix.CQuadEnvironment._item.cbBuildCamArchivPicUrl = CHomeServer._item.buildCamArchPicUrl;
            dalnetix.CQuadEnvironment._item.cbCallSequenceCmd = CHomeServer._item.cmdSequenz;
            dalnetix.CQuadEnvironment._item.cbCallSceneCmd = CHomeServer._item.cmdSzene;
            dalnetix.CQuadEnvironment._item.scaleWidth = _scaleWidth;
            dalnetix.CQuadEnvironment._item.scaleHeight = _scaleHeight;
            dalnetix.CQuadEnvironment._item.scaleImage = CConfig.scaleImage;
            dalnetix.CQuadEnvironment._item.scaleCamera = CConfig.scaleCamera;
            dalnetix.CQuadEnvironment._item.cbOnTopAndClearPopups = CMain._item.onTopAndClearPopups;
            dalnetix.CQuadEnvironment._item.cbOnTopEnqueue = CMain._item.onTopEnqueue;
            dalnetix.CQuadEnvironment._item.cbOnTopDequeue = CMain._item.onTopDequeue;
            
            // Calling init again discards all classes, instances and assemblies read so far, while
            // aPanel keeps its panels.
            quadClassDict = new Dictionary<string, CQuadClass>();
            quadInstanceList = new List<CQuadInstance>();
            quadAssemblyDict = new Dictionary<string, CQuadAssembly>();
            quadInstanceDict = new Dictionary<int, CQuadInstance>();
        }

        /// <summary>
        /// Ids outside 1..4 are dropped without notice; a second panel with the same id replaces
        /// the first in its slot.
        /// </summary>
        public static void createPanel(CPanelQuadData _data)
        {
            CPanelQuad panel = new CPanelQuad(_data);
            if (panel.myId >= 1 && panel.myId <= 4)
            {
                aPanel[panel.myId - 1] = panel;
            }
        }

        public static void run(Canvas _canvas)
        {
            // The system id is copied when run is called, not in init.
            dalnetix.CQuadEnvironment._item.systemId = CHomeServer._item._systemId;

			// Panels are added in slot order 1 to 4, so where they overlap a later slot is drawn
			// above an earlier one.
			for (int i = 0; i < aPanel.Length; i++)
			{
				if (aPanel[i] != null)
				{
					_canvas.Children.Add(aPanel[i]);
					aPanel[i].run();
				}
			}
		}

		public static void selectTab(int _id,
									 int _pos)
		{
			for (int i = 0; i < aPanel.Length; i++)
			{
				if (aPanel[i] != null)
				{
					aPanel[i].selectTab(_id, _pos);
				}
			}
		}

        /// <summary>
        /// Scans the whole document, at any depth, for "classes" and "instances" elements; other
        /// elements are read past without effect. init must have run first, otherwise the
        /// registries are null.
        /// </summary>
        public static void readQuadData(Stream _xmlStream)
        {
            using (XmlReader reader = XmlReader.Create(_xmlStream))
            {
                reader.MoveToContent();

                if (!reader.IsEmptyElement)
                {
                    while (reader.Read())
                    {
                        XmlNodeType elementType = reader.NodeType;

                        if (elementType == XmlNodeType.Element)
                        {
                            switch (reader.Name)
                            {
                                case "classes" :
                                    // The handlers read through ReadSubtree, which leaves this
                                    // reader on the element's end tag, so the outer loop resumes
                                    // after it.
                                    onQuadClassesData(reader);
                                    break;

                                case "instances":
                                    onQuadInstancesData(reader);
                                    break;
                            }
                        }
                    }
                }
            }
        }

		public static void resetMyTouchTimeout()
		{
			CMain._item.resetMyTouchTimeout();
		}

        /// <summary>
        /// Installed in init as the environment's broadcast callback; the message and value go
        /// unchanged to each existing panel.
        /// </summary>
        public static void sendBroadcast(String _msg, String _value)
        {
            for (int i = 0; i < aPanel.Length; i++)
            {
                if (aPanel[i] != null)
                {
                    aPanel[i].sendBroadcast(_msg, _value);
                }
            }
        }

        public static void bringToBack()
        {
            // Only the environment is told about the foreground change; the panels are not touched
            // here.
            dalnetix.CQuadEnvironment._item.forgroundChanged(false);
        }

        public static void bringToFront()
        {
            dalnetix.CQuadEnvironment._item.forgroundChanged(true);
        }

        public static void sendAbortAction()
        {
            for (int i = 0; i < aPanel.Length; i++)
            {
                if (aPanel[i] != null)
                {
                    aPanel[i].sendAbortAction();
                }
            }
        }

        public static void sendHaltPlugin()
        {
            for (int i = 0; i < aPanel.Length; i++)
            {
                if (aPanel[i] != null)
                {
                    aPanel[i].sendHaltPlugin();
                }
            }
        }

        public static void setConfigState(bool _state)
        {
            for (int i = 0; i < aPanel.Length; i++)
            {
                if (aPanel[i] != null)
                {
                    aPanel[i].setConfigState(_state);
                }
            }
        }

        public static void setSelectedRoom(int _deviceGroupID, string _name)
        {
            dalnetix.CQuadEnvironment._item.selectedRoomChanged(_deviceGroupID, _name);
        }

        #region private members

        /// <summary>
        /// Each "plugin_class" child parses itself in CQuadClass and is stored under its myId,
        /// replacing any earlier entry with that id.
        /// </summary>
        public static void onQuadClassesData(XmlReader reader)
        {
            using (XmlReader subReader = reader.ReadSubtree())
            {
                if (!subReader.IsEmptyElement)
                {
                    while (subReader.Read())
                    {
                        // read element
                        XmlNodeType nodeType = subReader.NodeType;

                        // Element
                        if (nodeType == XmlNodeType.Element)
                        {
                            switch (subReader.Name)
                            {
                                case "plugin_class":
                                    CQuadClass kQuadClass = new CQuadClass();
                                    kQuadClass.onQuadClassData(subReader);
                                    quadClassDict[kQuadClass.myId] = kQuadClass;
                                    break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An instance is kept only when onQuadInstanceData returns true; the others are discarded.
        /// </summary>
        public static void onQuadInstancesData(XmlReader reader)
        {
            using (XmlReader subReader = reader.ReadSubtree())
            {
                if (!subReader.IsEmptyElement)
                {
                    while (subReader.Read())
                    {
                        // read element
                        XmlNodeType nodeType = subReader.NodeType;

                        // Element
                        if (nodeType == XmlNodeType.Element)
                        {
                            switch (subReader.Name)
                            {
                                case "plugin_instance":
                                    CQuadInstance instance = new CQuadInstance();
                                    if (instance.onQuadInstanceData(subReader))
                                    {
										quadInstanceList.Add(instance);
										quadInstanceDict[instance.myId] = instance;
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Called by plugins through the environment; an unknown id does nothing. The target is the
		/// instance's myUserDef name under "plugins/userdef/", e.g. "a.xml" gives
		/// "plugins/userdef/a.xml". Exceptions are logged, not rethrown.
		/// </summary>
		public static void uploadUserDef(int _id,
		                                 byte[] _data)
		{
			try
			{
                if (quadInstanceDict.ContainsKey(_id))
				{
					CQuadInstance instance = quadInstanceDict[_id];
					string file = "plugins/userdef/" + instance.myUserDef;
					CHomeServer._item.sendUpload(file, _data);
				}
			}
			catch (Exception e)
			{
                dalnetix.CLog.logError(typeof(CQuads).GetType().FullName, e);
			}
		}

		/// <summary>
		/// Must run after readQuadData and before createPlugins, which skips any class whose
		/// myAssemblyItem is still null.
		/// </summary>
		public static void preparePlugins()
		{
			try
			{
				// First pass: a class counts as used only if at least one instance names it;
				// instances naming an unknown class are ignored.
				foreach (CQuadInstance instance in quadInstanceList)
				{
					 if (quadClassDict.ContainsKey(instance.myClass))
					{
						 CQuadClass quadClass = quadClassDict[instance.myClass];
						quadClass.isUsed = true;
					}
				}

				// Second pass: the first used class with a given assembly name creates the record,
				// and later classes with that name reuse it, so createPlugins loads each assembly
				// once.
				foreach (CQuadClass quadClass in quadClassDict.Values)
				{
					if (quadClass.isUsed)
					{
						if (quadAssemblyDict.ContainsKey(quadClass.myAssemblyName))
						{
							quadClass.myAssemblyItem = quadAssemblyDict[quadClass.myAssemblyName];
						}
						else
						{
							CQuadAssembly quadAssembly = new CQuadAssembly();
							quadAssembly.myAssemblyName = quadClass.myAssemblyName;
							quadAssemblyDict[quadAssembly.myAssemblyName] = quadAssembly;
							quadClass.myAssemblyItem = quadAssembly;
						}
					}
				}
			}
			catch (Exception e)
			{
                dalnetix.CLog.logError(typeof(CQuads).GetType().FullName, e);
			}
		}

		/// <summary>
		/// Rebuilds quadInstanceList so each master (empty myMasterID) is followed directly by its
		/// slaves, where a slave belongs to a master whose myClass equals its myMasterID. Masters
		/// M1, M2 with slaves S2 (of M2) and S1 (of M1) end up as M1, S1, M2, S2. A slave matching
		/// no master is not re-added, and one matching two masters appears twice.
		/// </summary>
		private static void SortInstanceList()
		{
			List<CQuadInstance> lstSort = new List<CQuadInstance>();
			List<CQuadInstance> lstSlave = new List<CQuadInstance>();
			
			foreach(CQuadInstance instance in quadInstanceList)
			{
				if (String.IsNullOrEmpty(instance.myMasterID))
				{
					lstSort.Add(instance);
				}
				else
				{
					lstSlave.Add(instance);
				}
			}
			
			quadInstanceList.Clear();
			
			foreach(CQuadInstance master in lstSort)
			{
				String id = master.myClass;
				
				quadInstanceList.Add(master);
				
				foreach(CQuadInstance instance in lstSlave)
				{
					if (instance.myMasterID == id)
					{	
						quadInstanceList.Add(instance);
					}
				}
			}
		}
		
		/// <summary>
		/// For each instance this looks up its class, requires a prepared assembly record and a
		/// panel, and loads the assembly once. It then creates the content object by class name and
		/// feeds it translations, design, components, icons, project and user-def data before
		/// registering it with the panel. The nested try blocks log a failure and continue with the
		/// next instance.
		/// </summary>
		public static void createPlugins()
		{
			try
			{
				// Design keys 2 and 3 put every plugin into the first panel slot (aPanel[0]),
				// ordered masters first and slaves after them.
				if (CConfig.designKey == 2 || CConfig.designKey == 3)
				{
					SortInstanceList();
				}
				
				CPanelQuad panel = null;
                foreach (CQuadInstance instance in quadInstanceList)
                {
					try
					{
						if (quadClassDict.ContainsKey(instance.myClass))
						{
							CQuadClass quadClass = quadClassDict[instance.myClass];
							if (!(quadClass.myAssemblyItem == null))
							{
								// Even when all content goes to the first slot, myQuadId must
								// still be in 1..4 or the instance is skipped.
								if (instance.myQuadId >= 1 && instance.myQuadId <= 4)
								{
								    if ((aPanel[instance.myQuadId - 1] != null ) 
								            || ((CConfig.designKey == 2 || CConfig.designKey == 3) && (aPanel[0] != null)))
								    {
										
										try
										{
											if (CConfig.designKey == 2 || CConfig.designKey == 3)
											{
												panel = aPanel[0];
											}
											else
											{
												panel = aPanel[instance.myQuadId - 1];
											}
											
											
											// The Assembly is cached on the shared record, so only
											// the first class of that assembly triggers a load.
											if (quadClass.myAssemblyItem.myAssembly == null)
											{
												// assemblyPath is joined by plain concatenation, so
												// it must carry its own trailing separator, e.g.
												// "plugins/" + "x.dll".
												if (CConfig.assemblyPath != null && CConfig.assemblyPath.Length > 0)
												{
													quadClass.myAssemblyItem.myAssembly = Assembly.LoadFrom(CConfig.assemblyPath + quadClass.myAssemblyItem.myAssemblyName);
												}
												else
												{
													// Without a path, the assembly is loaded from the
													// raw bytes held in myAssemblyData.
													quadClass.myAssemblyItem.myAssembly = Assembly.Load(quadClass.myAssemblyItem.myAssemblyData);
												}
											}
											// If the class name is not found, CreateInstance
											// returns null and the init call below throws. A type
											// that does not implement IQuadContent fails the cast.
											// Both cases end in the catch below.
											dalnetix.IQuadContent quadContent = (dalnetix.IQuadContent) quadClass.myAssemblyItem.myAssembly.CreateInstance(quadClass.myClass);
											instance.myQuadContent = quadContent;

                                            // Translations go into the shared dalnetix.CTranslate
                                            // and are read again for every instance of the class.
                                            if (quadClass.myLanguageData != null)
                                            {
                                                dalnetix.CTranslate.readTransData(new MemoryStream(quadClass.myLanguageData));
                                            }

                                            quadContent.init(instance.myId, instance.myTitle);
											
											if (quadClass.myDesignData != null)
											{
												quadContent.onDesignData(quadClass.myDesignData);
											}

                                            // Components are loaded once per class. The flag is
                                            // set only after LoadContent succeeds, so a failed
                                            // load is tried again for the class's next instance.
                                            if (quadClass.myComponentsData != null && quadClass.ComponentsLoaded == false)
                                            {
                                                MemoryStream tempStream = new MemoryStream(quadClass.myComponentsData);
                                                try
                                                {
                                                    dalnetix.ComponentsLoader.LoadContent(tempStream);
                                                    quadClass.ComponentsLoaded = true;
                                                }
                                                finally
                                                {
                                                    if (tempStream != null) ((IDisposable)tempStream).Dispose();
                                                }

                                            }

											// Icon archives, unlike components, are added again
											// for every instance of the class.
											if (quadClass.myCommonIconsData != null)
											{
												dalnetix.CIconVector.addArchiv(new MemoryStream(quadClass.myCommonIconsData));
											}
											
											if (quadClass.myIconsData != null)
											{
                                                dalnetix.CIconVector.addArchiv(new MemoryStream(quadClass.myIconsData));
											}
											
											if (instance.myProjectData != null)
											{
												quadContent.onProjectData(instance.myProjectData);
											}
											
											if (instance.myUserDefData != null)
											{
												quadContent.onUserDefData(instance.myUserDefData);
											}
											
											// Registration comes last, so the panel only receives
											// content that passed every loading step. If a step
											// above throws, myQuadContent is already set but the
											// content is never registered.
											panel.registerContent(quadContent);
                                            dalnetix.CLog.logInfo(quadContent.GetType().FullName, String.Format("Init: PlugIn [{0}], ID [{1}], Name [{2}]", quadClass.myId, quadContent._id, quadContent._title));
										}
										catch (Exception e)
										{
                                            dalnetix.CLog.logError(typeof(CQuads).GetType().FullName, e);
										}
									}
								}
							}
						}
					}
					catch (Exception e)
					{
                        dalnetix.CLog.logError(typeof(CQuads).GetType().FullName, e);
					}
				}
			}
			catch (Exception e)
			{
                dalnetix.CLog.logError(typeof(CQuads).GetType().FullName, e);
			}
		}

		/// <summary>
		/// Passes each design section to its loader; unknown element names are skipped. "quad"
		/// elements create the panels, so this must run before createPlugins, which needs aPanel
		/// filled.
		/// </summary>
		public static void onDesignData(XmlReader reader)
		{
			using (XmlReader subReader = reader.ReadSubtree())
			{
				if (!subReader.IsEmptyElement)
				{
					while (subReader.Read())
					{
						// read element
						XmlNodeType nodeType = subReader.NodeType;
						
						// Element
						if (nodeType == XmlNodeType.Element)
						{
							switch (subReader.Name)
							{
								case "quad_control":
									// The nested subtree keeps CQuadControlData from reading past
									// the end of its element.
									using (XmlReader subSubReader = subReader.ReadSubtree())
									{
										CQuadControlData data = new CQuadControlData(subSubReader);
										CQuadControl.init(data);
									}
									break;

								case "quad_sub_control":
									dalnetix.CQuadSubControl.loadDefaultData(subReader);
									break;

								case "quad":
									CPanelQuadData panelData = new CPanelQuadData(subReader);
									createPanel(panelData);
                                    break;

                                case "quad_liste_full":
                                    dalnetix.CQuadListe.loadListeDataDefault(subReader);
                                    break;

								case "layouts":
									dalnetix.CDesignLayouts._item.loadDesignData(subReader);
									break;

								case "popup_alpha":
									dalnetix.CAlphaPopupBase.loadXmlData(subReader);
									break;

								case "keyboard":
									dalnetix.CTastatur.loadXmlData(subReader);
									break;

								case "panels":
                                    prileto_net.Quad.CQuadPanels.LoadDesignData(subReader);
									break;

                                case "frames":
                                    Quad.CQuadFrames.LoadDesignData(subReader);
                                    break;

                                case "popups":
                                    Quad.CQuadPopups.LoadDesignData(subReader);
                                    break;
							}
						}
					}
				}
			}
		}

        /// <summary>
        /// Shows or hides all existing panels; empty slots are skipped.
        /// </summary>
        public static void doShow()
        {
            foreach (CPanelQuad panelQuad in aPanel)
            {
                if (panelQuad != null)
                {
                    panelQuad.doShow();
                }
            }
        }

        public static void doHide()
        {
            foreach (CPanelQuad panelQuad in aPanel)
            {
                if (panelQuad != null)
                {
                    panelQuad.doHide();
                }
            }
        }
        #endregion
    }
}
