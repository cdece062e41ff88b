using System;
using System.Collections;
using System.Windows.Forms;
using Agilent.BRARENIA.SPT.Tools;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
	#region Port Selection
	/// <summary>
	/// Class to abstract a port's selection state
	/// </summary>
	[Serializable]
	public class CagPortSelectionState
	{
		public int SourceHandle;
		public bool Channel_A_Active, Channel_B_Active;

		/// <summary>
		/// These are characters, so Direction returns their code values, not the digits 0, 1 and 2.
		/// </summary>
		public char CHAN_A_DIR_STR = '0';
		public char CHAN_B_DIR_STR = '1';
		public char CHAN_AB_DIR_STR = '2';

		public CagPortSelectionState(int SourceHandle_p, bool chanA_p, bool chanB_p)
		{
			SourceHandle = SourceHandle_p;
			Channel_A_Active = chanA_p;
			Channel_B_Active = chanB_p;
		}

		/// <param name="chan"></param>
		/// <returns>returns true if active, otherwise false</returns>
		public bool ActiveChannel(int chan)
		{
			if (chan == 0 && Channel_A_Active)
				return true;
			else if (chan == 1 && Channel_B_Active)
				return true;
			else
				return false;
		}

		/// <returns>returns true if both channels are active, otherwise false</returns>
		public bool AllChannelsActive()
		{
			bool all_channels_active = false;
			if (ActiveChannel(0) && ActiveChannel(1))
				all_channels_active = true;
			return all_channels_active;
		}

		public void SetSelectionState(bool Channel_A, bool Channel_B)
		{
			Channel_A_Active = Channel_A;
			Channel_B_Active = Channel_B;
		}

		/// <summary>
		/// Return the direction in trigger port/channel string form
		/// </summary>
		public int Direction()
		{
			// The later checks override the earlier ones, so both channels active yields
			// CHAN_AB_DIR_STR and no channel active yields -1.
			int direction = -1;
			if (Channel_A_Active)
				direction = CHAN_A_DIR_STR;
			if (Channel_B_Active)
				direction = CHAN_B_DIR_STR;
			if (Channel_A_Active && Channel_B_Active)
				direction = CHAN_AB_DIR_STR;
			return direction;
		}

	}



	/// <summary>
	/// Defines a list of ports that are selected by the
	/// user for a specific protocol.
	/// </summary>
	[Serializable]
	public class CagPortSelectionList
	{
		/// <summary>
		/// Order matters: it follows the order of the protocol's ports in the port collection when
		/// built from XML.
		/// </summary>
		public ArrayList m_PortSelectionList = new ArrayList();
		private	bool				m_AllPortsFlag = true;

		public CagPortSelectionList()
			:base()
		{
		}
		
		public CagPortSelectionList(string ProtocolName_p, System.Xml.XmlNode CagPortSelectionListNode, CagPortRemappingCollectionModel prcm)
		:base()
		{

			Hashtable PortHashTable = new Hashtable();

			if (CagPortSelectionListNode != null)
			{

				CagApplicationModel appModel = CagApplicationMgr.GetInstance().ApplicationModel;
				
				System.Xml.XmlNode TmpNode = CagPortSelectionListNode.SelectSingleNode("AllPortsFlag");
				if (TmpNode != null)
				{
					m_AllPortsFlag = bool.Parse(TmpNode.InnerText); 
				}
				else
				{
					m_AllPortsFlag = true;
				}
				System.Xml.XmlNodeList tmpNodeList = CagPortSelectionListNode.SelectNodes("CagPortSelection");

				if (tmpNodeList != null)
				{
					foreach (System.Xml.XmlNode tmpNode in tmpNodeList)
					{
						string SourceString = tmpNode.SelectSingleNode("SourceString").InnerText; 
						bool chanAActive = bool.Parse(tmpNode.SelectSingleNode("Chan_A_Active").InnerText);
						bool chanBActive = bool.Parse(tmpNode.SelectSingleNode("Chan_B_Active").InnerText);
						// Get port model for this port selection.

						// The ports may have been remapped, so map the selections to
						// the new ports.  Old selections are guaranteed to be
						// chanA.
						CagPortModel portModel = null;
						// A remapped source takes priority; the saved source string is used only
						// when no remapping exists for it.
						string newSource = prcm.CorrespondingPort2(SourceString);
						if (newSource != null)
							portModel =	appModel.PortCollectionModel.GetPortModel(newSource);
						else
							portModel = appModel.PortCollectionModel.GetPortModel(SourceString);

						// Do not add selection to the ports arraylist if all channels are not selected.
						// CR786 was erroneously enabling channel B search.
						if ((false == chanAActive) || (true == chanBActive) || (null == portModel) || (true == portModel.ChannelIndexValid(0)))
						{
							// An extra saved port can fall back onto a current port that a remapped one
							// already took; the remapped one keeps it.
							if (null != PortHashTable && null != portModel && !PortHashTable.ContainsKey(portModel.SourceHandle))
								PortHashTable.Add(portModel.SourceHandle, new CagPortSelectionState(portModel.SourceHandle, chanAActive, chanBActive));
						}
					}
				}
			}

			//
			// Use the port selection list that we read in above to figure out
			// which ports are selected. Place get all ports for the specified protocol.
			// For each it is not found in the XML configuration then it must added
			// since the user would have added it to the protocol.
			//
			if (PortHashTable.Count > 0) // Not sure why we need this but it seems to work.
			{
				CagPortCollectionModel portCollectionModel = CagApplicationMgr.GetInstance().ApplicationModel.PortCollectionModel;
				foreach(CagPortModel portModel in portCollectionModel.GetPortModelsByProtocol(ProtocolName_p))
				{
					if (PortHashTable.ContainsKey(portModel.SourceHandle))
					{
						PortArrayList.Add(PortHashTable[portModel.SourceHandle]);
					}
					else
					{
						//
						// The length of the list contains all ports for a protocol so new 
						// ports added will be unselected. This is needed for the user interface.
						//
						// Yes this will add ports each time we read the file, but this is
						// beacuse the hashtable does not remove ports that no longer exist.
						// We need to do it this way so that the selected ports list will be
						// the same length as the port collection model.
						//

						PortArrayList.Add(new CagPortSelectionState(portModel.SourceHandle, false, false));
					}
				}
			}
		}

		public CagPortSelectionList(string ProtocolName_p, System.Xml.XmlNode CagPortSelectionListNode)
			:base()
		{
			//
			// Store the port selection values in a hashtable. We do this
			// to prevent wholesale changes to the collection's objects.
			// When the protocols change, ports could be added, deleted
			// or changed.

			Hashtable PortHashTable = new Hashtable();

			if (CagPortSelectionListNode != null)
			{

				CagApplicationModel appModel = CagApplicationMgr.GetInstance().ApplicationModel;
				
				System.Xml.XmlNode TmpNode = CagPortSelectionListNode.SelectSingleNode("AllPortsFlag");
				if (TmpNode != null)
				{
					m_AllPortsFlag = bool.Parse(TmpNode.InnerText); 
				}
				else
				{
					m_AllPortsFlag = true;
				}
				System.Xml.XmlNodeList tmpNodeList = CagPortSelectionListNode.SelectNodes("CagPortSelection");

				if (tmpNodeList != null)
				{
					foreach (System.Xml.XmlNode tmpNode in tmpNodeList)
					{
						string SourceString = tmpNode.SelectSingleNode("SourceString").InnerText; 
						bool chanAActive = bool.Parse(tmpNode.SelectSingleNode("Chan_A_Active").InnerText);
						bool chanBActive = bool.Parse(tmpNode.SelectSingleNode("Chan_B_Active").InnerText);
						// Get port model for this port selection.
						CagPortModel portModel = appModel.PortCollectionModel.GetPortModel(SourceString);
					
						// Do not add selection to the ports arraylist if all channels are not selected.
						// CR786 was erroneously enabling channel B search.
						if ((false == chanAActive) || (true == chanBActive) || (null == portModel) || (true == portModel.ChannelIndexValid(0)))
						{
							if (null != PortHashTable && null != portModel)
								PortHashTable.Add(portModel.SourceHandle, new CagPortSelectionState(portModel.SourceHandle, chanAActive, chanBActive));
						}
					}
				}
			}

			//
			// Use the port selection list that we read in above to figure out
			// which ports are selected. Place get all ports for the specified protocol.
			// For each it is not found in the XML configuration then it must added
			// since the user would have added it to the protocol.
			//
			CagPortCollectionModel portCollectionModel = CagApplicationMgr.GetInstance().ApplicationModel.PortCollectionModel;
			// The list ends up with one entry per port of the protocol, in port collection order,
			// with unsaved ports unselected.
			foreach(CagPortModel portModel in portCollectionModel.GetPortModelsByProtocol(ProtocolName_p))
			{
				if (PortHashTable.ContainsKey(portModel.SourceHandle))
				{
					PortArrayList.Add(PortHashTable[portModel.SourceHandle]);
				}
				else
				{
					//
					// The length of the list contains all ports for a protocol so new 
					// ports added will be unselected. This is needed for the user interface.
					//
					// Yes this will add ports each time we read the file, but this is
					// beacuse the hashtable does not remove ports that no longer exist.
					// We need to do it this way so that the selected ports list will be
					// the same length as the port collection model.
					//

					PortArrayList.Add(new CagPortSelectionState(portModel.SourceHandle, false, false));
				}
			}
		}

		public CagPortSelectionList Clone( bool doDeepCopy)
		{
			if (doDeepCopy)
			{
				// Copy the list itself and each of its selection states.
				CagPortSelectionList copy = (CagPortSelectionList)base.MemberwiseClone();
				copy.m_PortSelectionList = new ArrayList();
				foreach (CagPortSelectionState state in m_PortSelectionList)
				{
					if (state == null)
					{
						copy.m_PortSelectionList.Add(null);
						continue;
					}
					CagPortSelectionState stateCopy = new CagPortSelectionState(state.SourceHandle, state.Channel_A_Active, state.Channel_B_Active);
					stateCopy.CHAN_A_DIR_STR = state.CHAN_A_DIR_STR;
					stateCopy.CHAN_B_DIR_STR = state.CHAN_B_DIR_STR;
					stateCopy.CHAN_AB_DIR_STR = state.CHAN_AB_DIR_STR;
					copy.m_PortSelectionList.Add(stateCopy);
				}
				return copy;
			}
			else
			{
				// The shallow clone shares the same ArrayList, so changes to either list or its
				// states show in both.
				return (CagPortSelectionList)base.MemberwiseClone();
			}
		}

		public CagPortSelectionList Clone() 
		{
			return Clone(false);
		}

		// Added for create_trigger_expression
		public int FirstActiveSourceHandle
		{
			get
			{
				foreach (CagPortSelectionState T in m_PortSelectionList)
				{
					// The first entry in list order with either channel active wins.
					if (T.Channel_A_Active || T.Channel_B_Active)
						return T.SourceHandle;
				}
				// int.MinValue signals that no port has an active channel.
				return int.MinValue;
			}
		}

		public CagPortSelectionState GetPortSelectionState(int SourceHandle)
		{
			foreach (CagPortSelectionState port in m_PortSelectionList)
			{
				// Returns the first match; later entries with the same handle are never reached.
				if (port.SourceHandle == SourceHandle)
					return port;
			}
			return null;
		}

		public void SetPortSelectionState(int SourceHandle, bool Channel_A, bool Channel_B)
		{
			foreach (CagPortSelectionState port in m_PortSelectionList)
			{
				if (port.SourceHandle == SourceHandle)
				{
					port.SetSelectionState(Channel_A, Channel_B);
					break;
				}
			}
		}

		/// <summary>
		/// Returns port selections in an ArrayList
		/// </summary>
		public ArrayList PortArrayList
		{
			get {return m_PortSelectionList;}
		}

		/// <summary>
		/// Considers entire the entire port selection array
		/// </summary>
		/// <param name="chan"></param>
		/// <returns></returns>
		public bool ActiveChannel(int sourceHandle, int chan)
		{
			CagPortSelectionState tPortSelectionState = GetPortSelectionState(sourceHandle);
			if (tPortSelectionState == null)
				return false;
			else
				return tPortSelectionState.ActiveChannel(chan);
		}

		/// <returns>true if any port is selected for one channel only.</returns>
		public bool IndividualChannelsSelected()
		{
			bool individual_channels_selected = false;
			// Check if individual channels are selected
			foreach (CagPortSelectionState sel_state in m_PortSelectionList)
				if (sel_state.Channel_A_Active != sel_state.Channel_B_Active)
					individual_channels_selected = true;
			return individual_channels_selected;
		}

		public int[] GetActiveChannelsArray()
		{
			ArrayList selChanArray = new ArrayList();
			foreach (CagPortSelectionState sel_state in m_PortSelectionList)
			{
				if (sel_state.Channel_A_Active || sel_state.Channel_B_Active)
				{
					// Each value is a character code from Direction, one per active port, in list
					// order.
					selChanArray.Add(sel_state.Direction());
				}
			}

			if (selChanArray.Count > 0)
			{
				return (int[])selChanArray.ToArray(typeof(Int32));
			}
			// Null, not an empty array, when no port is active; ValidateSources relies on this.
			return null;

		
		}

		/// <param name="srcArray">arrayList of all the port sources that are to be considered.</param>
		public int[] GetActiveChannelsArray(System.Array srcArray)
		{
			ArrayList selChanArray = new ArrayList();

			foreach (CagPortSelectionState sel_state in m_PortSelectionList)
			{
				// Array.IndexOf compares with Equals, so srcArray must hold boxed ints for handles
				// to match.
				if (Array.IndexOf(srcArray, sel_state.SourceHandle) >= 0)
				{
					if ((sel_state.Channel_A_Active || sel_state.Channel_B_Active))
					{
						selChanArray.Add(sel_state.Direction());
					}
				}
			}
			
			if (selChanArray.Count > 0)
			{
				return (int[])selChanArray.ToArray(typeof(Int32));
			}
			return null;

		}

		// Added for create_trigger_expression
		public int[] GetActiveSourceArray()
		{
			ArrayList activeSourceArrayList = GetActiveSourceArrayList();
			// Unlike GetActiveChannelsArray, this returns an empty array rather than null when
			// nothing is active.
			return (int[])activeSourceArrayList.ToArray(typeof(Int32));
		}

		public ArrayList GetActiveSourceArrayList()
		{
			ArrayList selChanArray = new ArrayList();

			foreach (CagPortSelectionState sel_state in m_PortSelectionList)
			{
				if ((sel_state.Channel_A_Active || sel_state.Channel_B_Active))
				{
					selChanArray.Add(sel_state.SourceHandle);
				}
			}

			return selChanArray;
		}

		public void PersistWithXML(System.Xml.XmlTextWriter writer)
		{
			writer.WriteStartElement("CagPortSelectionList");
			writer.WriteElementString("AllPortsFlag", m_AllPortsFlag.ToString());
			CagApplicationModel appModel = CagApplicationMgr.GetInstance().ApplicationModel;
			foreach (CagPortSelectionState sel_state in m_PortSelectionList)
			{
				// Unselected ports are not written; on reload they are rebuilt as unselected from
				// the protocol's ports.
				if (sel_state.Channel_A_Active || sel_state.Channel_B_Active)
				{
					// The source handle must still resolve to a port model, or reading
					// SourceString throws.
					CagPortModel  appPortModel = appModel.PortCollectionModel.GetPortModel(sel_state.SourceHandle);
					writer.WriteStartElement("CagPortSelection");
					writer.WriteElementString("SourceString", appPortModel.SourceString);
					writer.WriteElementString("Chan_A_Active", sel_state.Channel_A_Active.ToString());
					writer.WriteElementString("Chan_B_Active", sel_state.Channel_B_Active.ToString());
					writer.WriteEndElement();
				}
			}
			writer.WriteEndElement(); //CagPortSelectionList
		}

		/// <summary>
		/// Set the channel selections based on the treeview node text string.
		/// </summary>
		/// <param name="allPortsFlag">true - All ports for each module, false - Custom port selection</param>
		/// <param name="selectedChannels">This is the TreeView selected channel node collection.</param>
		public void SetChannelSelection(string protocolName, bool allPortsFlag, ArrayList selectedChannels)
		{
			m_AllPortsFlag = allPortsFlag;

			if (m_AllPortsFlag)
			{
				// All ports mode selects both channels of every port and ignores the tree
				// selection.
				CreateAllChannels(protocolName, true);
				return;
			}
			
			CreateAllChannels(protocolName, false);

			//
			// Now step through the nodes and create the port selection list
			// from the currently select nodes.
			//
			int selectedChannelCount = 0;
			CagPortCollectionModel cagPortCollectionModel = CagApplicationMgr.GetInstance().ApplicationModel.PortCollectionModel;
			foreach (TreeNode channelNode in selectedChannels)
			{
				foreach (CagPortSelectionState entry in PortArrayList)
				{
					CagPortModel portModel = cagPortCollectionModel.GetPortModel(entry.SourceHandle);
					// A tree node matching channel A never also sets channel B on the same port,
					// because of the else.
					if (portModel.ChannelIndexValid(0) && portModel.GetChannelName(0) == channelNode.Text)
					{
						selectedChannelCount++;
						entry.Channel_A_Active = true;
					}
					else if (portModel.ChannelIndexValid(1) && portModel.GetChannelName(1) == channelNode.Text)
					{
						selectedChannelCount++;
						entry.Channel_B_Active = true;
					}
				}
			}
		}

		/// <summary>
		/// Real simple, it clears out the list and creates
		/// selection entries for all ports and sets the all flag.
		/// </summary>
		/// <param name="onOffFlag"></param>
		public void CreateAllChannels(string ProtocolName_p, bool onOffFlag)
		{
			//
			// Clear the list and then add entries for all ports.
			//
			PortArrayList.Clear();
			CagPortCollectionModel cagPortModelCollection = CagApplicationMgr.GetInstance().ApplicationModel.PortCollectionModel;
			foreach (CagPortModel portModel in cagPortModelCollection.ChildrenModels)
			{
				// Only ports of this protocol are added, in the order of the collection's
				// children.
				if (portModel.ProtocolName == ProtocolName_p)
					PortArrayList.Add(new CagPortSelectionState(portModel.SourceHandle, onOffFlag, onOffFlag));
			}
			m_AllPortsFlag = onOffFlag;
		}

		public void UpdateAllChannels(string ProtocolName_p, bool onOffFlag)
		{
			CagPortCollectionModel cagPortModelCollection = CagApplicationMgr.GetInstance().ApplicationModel.PortCollectionModel;
			ArrayList newSettings = new ArrayList();
			bool ignore = false;
			foreach (CagPortModel portModel in cagPortModelCollection.ChildrenModels)
			{
				// Existing entries keep their selection; only ports missing from the list are
				// added with the given state.
				if (portModel.ProtocolName == ProtocolName_p)
				{
					ignore = false;
					foreach (CagPortSelectionState port in m_PortSelectionList)
					{
						if (portModel.SourceHandle == port.SourceHandle)
						{
							ignore = true;
							break;
						}
					}

					if (!ignore)
					{
						newSettings.Add(new CagPortSelectionState(portModel.SourceHandle, onOffFlag, onOffFlag));
					}
				}
			}

			if (newSettings.Count > 0)
			{
				PortArrayList.AddRange(newSettings);
			}
			// The flag is set even when no new entries were added.
			m_AllPortsFlag = onOffFlag;
		}

		/// <summary>
		/// Just a convenience function, same as calling CreateAllChannels(true).
		/// </summary>
		public void CreateAllChannels(string ProtocolName_p)
		{
			CreateAllChannels(ProtocolName_p, true);
		}


		/// <summary>
		/// This function will remove all ports that can't be found
		/// in the collection and will return False if after
		/// removing bad port sources there are no port/channel
		/// configurations remaining.  This simply checks to see
		/// if there are any channels selected.  This should be
		/// called after the error checking has occurred on the
		/// port collection.
		/// </summary>
		public bool ValidateSources()
		{
			CagPortCollectionModel portModelCollection = CagApplicationMgr.GetInstance().ApplicationModel.PortCollectionModel;

			//
			// First remove bad port entries.
			//
			for (int itemIndex = m_PortSelectionList.Count - 1; itemIndex > -1; --itemIndex)
			{
				CagPortSelectionState entry = m_PortSelectionList[itemIndex] as CagPortSelectionState;
				if (portModelCollection.GetPortModel(entry.SourceHandle) == null)
				{
					m_PortSelectionList.RemoveAt(itemIndex);
				}
			}


			//
			// Now check to make sure that at least one channel is selected.
			//
			if (GetActiveChannelsArray() == null)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Flag indicating if all ports are selected.
		/// </summary>
		public bool AllPortsFlag
		{
			get{return m_AllPortsFlag;}
			set{m_AllPortsFlag = value;}
		}
		#endregion Port Selection
	}
}
