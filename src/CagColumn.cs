/*
 * Holds the description of one display column: per-level lists of decode fields, a header string,
 * a pixel width, an optional port/channel selection list and distribution metadata. A column is
 * built empty, from a protocol and one first field, by copying another column, or from a saved
 * CagColumn XML node, optionally remapping its ports through a CagPortRemappingCollectionModel;
 * PersistWithXML writes the same elements back. Every constructor except the copy constructor
 * fetches the port collection model from the CagApplicationMgr instance, and Copy takes the source
 * column's reference instead; the selection-string and AllSources getters query that model for the
 * protocol's ports. The header shown to users is derived on each read: when the selection does not
 * cover every port and channel, DisplayString prefixes the compacted channel names to the stored
 * text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Agilent.BRARENIA.SPT.SerialProtocolSuite.ProtocolClasses;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
	public class CagColumn
	{
		#region Enums

		/// <summary>
		/// Tells how a distributed column group is spread: by port gives one column per port, by
		/// channel gives two per port (see NumColumnsInDistribution).
		/// </summary>
		public enum DistributionTypes
		{
			DistributionNone,
			DistributionByChannel,
			DistributionByPort
		}
		#endregion Enums

		#region Public Methods

		/// <summary>
		/// Constructor for a working collection.
		/// </summary>
		public CagColumn(string protocolName, int level, string fieldName, DisplayTypes displayFormat)
		{
			m_ProtocolName = protocolName;
			m_PortCollectionModel = CagApplicationMgr.GetInstance().ApplicationModel.PortCollectionModel;

			// Uses the two-argument GetList, as AddField does; read paths use the one-argument
			// form and treat a null list as no fields at that level.
			decodeFieldMap.GetList(level, true).Add(new CagDecodeField(fieldName, displayFormat));
			m_AllSources = true;
		}


		public CagColumn(string protocolName, int level, string fieldName, DisplayTypes displayFormat, CagPortSelectionList psl)
			: this(protocolName, level, fieldName, displayFormat)
		{
			// Runs the four-argument constructor first, then stores the result of psl.Clone(true)
			// rather than psl itself.
			m_PortSelectionList = psl.Clone(true);
		}

		
		/// <summary>
		/// Default Constructor for a base collection (has no selected fields yet).
		/// </summary>
		public CagColumn()
		{
			m_PortCollectionModel = CagApplicationMgr.GetInstance().ApplicationModel.PortCollectionModel;
			m_AllSources = true;
		}

		
		public CagColumn(string protocolName)
		{
			m_ProtocolName = protocolName;
			m_PortCollectionModel = CagApplicationMgr.GetInstance().ApplicationModel.PortCollectionModel;
			m_AllSources = true;
		}
		
		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="rhs"></param>
		public CagColumn(CagColumn rhs)
		{
			Copy( rhs );
		}
		// Assumes nodes have correct designations
		// Constructor from XML field
		public CagColumn(string ProtocolName, XmlNode CagColumnNode)
		{
			m_ProtocolName = ProtocolName;
			m_PortCollectionModel = CagApplicationMgr.GetInstance().ApplicationModel.PortCollectionModel;

			// The decode field lists are loaded before the display string, because the fallback
			// below builds the default header from those fields.
			decodeFieldMap.FromXml(CagColumnNode);

			XmlNode xn = null;
			
			// DisplayString
			xn = CagColumnNode.SelectSingleNode("DisplayString");
			if (xn != null)
			{
				if ((xn.InnerText != null) && (xn.InnerText.Trim() != ""))
				{
					displayString = xn.InnerText;
				}
			}

			// An absent or blank DisplayString element leaves displayString empty, so the header
			// becomes the first non-blank field string, as chosen by GetDefDisplayString.
			if (displayString.Trim() == "")
				displayString = GetDefDisplayString();

			// Distribution Type
			xn = CagColumnNode.SelectSingleNode("DistributionType");
			if (xn != null)
			{
				// Enum.Parse is case-sensitive here and throws on a name that is not a
				// DistributionTypes member; the index, ID and port count are only read when the
				// type is not DistributionNone, so a None column keeps the -1, -1 and 0 defaults.
				m_DistributionType = (DistributionTypes)Enum.Parse(typeof(DistributionTypes),xn.InnerText);
				if (m_DistributionType != DistributionTypes.DistributionNone)
				{
					// Distribution Index
					xn = CagColumnNode.SelectSingleNode("DistributionIndex");
					if (xn != null)
					{
						m_DistributionIndex = int.Parse(xn.InnerText);
					}

					// Distribution ID
					xn = CagColumnNode.SelectSingleNode("DistributionID");
					if (xn != null)
					{
						m_DistributionID = int.Parse(xn.InnerText);
					}

					// NumColumnsInDistribution
					xn = CagColumnNode.SelectSingleNode("NumPortsInDistribution");
					if (xn != null)
					{
						m_NumPortsInDistribution = int.Parse(xn.InnerText);
					}
				}
			}
			
			// PortSelectionList
			xn = CagColumnNode.SelectSingleNode("CagPortSelectionList");
			if (xn != null)
			{
				// This constructor does not read the AllSources element; any saved
				// CagPortSelectionList is kept as is.
				m_PortSelectionList = new CagPortSelectionList(m_ProtocolName, xn);
			}
			else
			{
				m_PortSelectionList = null;
			}

			// ColumnWidth
			m_ColumnWidth = int.Parse( CagColumnNode.SelectSingleNode( "ColumnWidth" ).InnerText );

			m_AllSources = true;
		}
		
		// Constructor from XML field with remapping
		public CagColumn(String ProtocolName, XmlNode CagColumnNode, CagPortRemappingCollectionModel prcm)
		{
			// Hold each CagPortSelection's source string and channel flags while rebuilding the
			// channel-name prefix below.
			String tempSourceID;
			bool tempChan_A, tempChan_B;

			m_ProtocolName = ProtocolName;
			m_PortCollectionModel = CagApplicationMgr.GetInstance().ApplicationModel.PortCollectionModel;

			decodeFieldMap.FromXml(CagColumnNode);

			XmlNode xn = null;

			// DisplayString
			xn = CagColumnNode.SelectSingleNode("DisplayString");
			if (xn != null)
			{
				if ((xn.InnerText != null) && (xn.InnerText.Trim() != ""))
				{
					displayString = xn.InnerText;
				}
			}

			if (displayString.Trim() == "")
				displayString = GetDefDisplayString();

			// Distribution Type
			xn = CagColumnNode.SelectSingleNode("DistributionType");
			if (xn != null)
			{
				m_DistributionType = (DistributionTypes)Enum.Parse(typeof(DistributionTypes), xn.InnerText);
				if (m_DistributionType != DistributionTypes.DistributionNone)
				{
					// Distribution Index
					xn = CagColumnNode.SelectSingleNode("DistributionIndex");
					if (xn != null)
					{
						m_DistributionIndex = int.Parse(xn.InnerText);
					}

					// Distribution ID
					xn = CagColumnNode.SelectSingleNode("DistributionID");
					if(xn != null)
					{
						m_DistributionID = int.Parse(xn.InnerText);
					}

					// NumColumnsInDistribution
					xn = CagColumnNode.SelectSingleNode("NumPortsInDistribution");
					if (xn != null)
					{
						m_NumPortsInDistribution = int.Parse(xn.InnerText);
					}
				}
			}

			// AllSources
			xn = CagColumnNode.SelectSingleNode( "AllSources" );
			if (xn != null)
			{
				// Unlike the plain XML constructor, the saved AllSources flag decides here whether
				// the saved selection list is used at all; a missing element counts as true.
				m_AllSources = bool.Parse( xn.InnerText );
			}
			else
			{
				m_AllSources = true;
			}

			// PortSelectionList, Remap PortSelectionList (If AllSources = false)
			if (m_AllSources)
			{
				m_PortSelectionList = null;
			}
			else
			{
				xn = CagColumnNode.SelectSingleNode("CagPortSelectionList");

				if (xn != null)
				{
					// The remapping constructor of CagPortSelectionList is given prcm; if it ends
					// up with no ports, ConstructionOk turns false and CagColumnArrayList's
					// remapping constructor leaves the column out.
					m_PortSelectionList = new CagPortSelectionList(m_ProtocolName, xn, prcm);

					if(m_PortSelectionList.PortArrayList.Count == 0)
					{
						m_ConstructionOk = false;
					}
					else
					{
						// Rebuilds the channel-name prefix the saved header may carry, using the
						// remapping model's names for each port that has exactly one channel
						// selected.
						XmlNodeList nl = xn.SelectNodes("CagPortSelection");
						ArrayList arr = new ArrayList();
						String tempstr = "";

						if (nl != null)
						{
							foreach (XmlNode n in nl)
							{
								String channelName = "";

								// Find port names for ports that are not part of "All Ports"
								tempSourceID = n.SelectSingleNode("SourceString").InnerText;
								tempChan_A = bool.Parse(n.SelectSingleNode("Chan_A_Active").InnerText);
								tempChan_B = bool.Parse(n.SelectSingleNode("Chan_B_Active").InnerText);
								
								CagPortRemappingModel pm = prcm.GetPortModel(tempSourceID);

								if (pm != null)
								{
									// Only A active picks ChannelNames[0]; only B active picks
									// ChannelNames[1]; both or neither active leaves channelName
									// empty, so that port adds nothing to the prefix.
									if((tempChan_A == true) && (tempChan_B == false))
									{
										if(pm.ChannelNames[0] != null)
										{
											channelName = pm.ChannelNames[0].ToString();
										}
									}
									else if(tempChan_A == false)
									{
										if(tempChan_A == false && tempChan_B == true)
										{
											if(pm.ChannelNames[1] != null)
											{
												channelName = pm.ChannelNames[1].ToString();
											}
										}
									}
								}

								// Build string of ports not part of "All Ports"
								if(channelName != "")
								{
									arr.Add(channelName);
								}
							}
						}

						if(arr.Count > 0)
						{
							// Joins the names with ", ", e.g. ["A1", "B2"] gives "A1, B2".
							for(int i=0; i<arr.Count; i++)
							{
								tempstr = tempstr + arr[i];
								
								// Add "," append tempstr if not last item in list
								if(i != arr.Count-1)
								{
									tempstr = tempstr + ", ";
								}
							}

							// If selection string and display string match, update field in XML file (code same as import .cag file)
							if ((tempstr != "") && (tempstr + ": " + GetDefDisplayString() == displayString))
							{
								displayString = GetDefDisplayString();
							}
						}
					}
				}
				else
				{
					m_PortSelectionList = null;
				}
			}
			
			// ColumnWidth
			m_ColumnWidth = int.Parse( CagColumnNode.SelectSingleNode( "ColumnWidth" ).InnerText );
		}


		#endregion Public Methods

		#region Public Properties

		/// <summary>
		/// Only the remapping XML constructor can set this to false; Copy leaves it at its default
		/// of true.
		/// </summary>
		public bool ConstructionOk
		{
			get { return m_ConstructionOk; }
		}
		
		/// <summary>
		/// This object is a list of port selections each of which contains
		/// port selection state and port/channel color mapping for a given port.
		/// </summary>
		public CagPortSelectionList PortSelectionList
		{
			get { return m_PortSelectionList; }
			set { m_PortSelectionList = value; }
		}

		/// <summary>
		/// ColumnWidth is the number of pixels wide on the display grid.
		/// </summary>
		public int ColumnWidth
		{
			get { return m_ColumnWidth; }
			set { m_ColumnWidth = value; }
		}

		/// <summary>
		/// This property is a pseudo boolean property similar to Channel_x_Active. 
		/// This property is TRUE if all available sources are selected by this decode column.
		/// </summary>
		public bool AllSources
		{
			// Computed from the selection list and the port model on each read; m_AllSources is
			// not consulted. No list means true; fewer entries than the protocol has ports, or any
			// entry with channel A or B inactive, means false.
			get
			{
				if (m_PortSelectionList != null)
				{
					if (m_PortSelectionList.PortArrayList.Count < m_PortCollectionModel.GetPortModelsByProtocol(m_ProtocolName).Count)
					{
						return false;
					}

					foreach(CagPortSelectionState portState in m_PortSelectionList.PortArrayList)
					{
						if ((portState.Channel_A_Active == false) || (portState.Channel_B_Active == false))
						{
							return false;
						}
					}
				}

				return true;
			}
			set 
			{ m_AllSources = value; }
		}

		/// <summary>
		/// This property holds the names of the channels selected for display. This property is "All Ports" if 
		/// all available channels are selected.
		/// </summary>
		public string ChannelSelectionString
		{
			// For each entry, adds channel 0's name when that index is valid and A is active, then
			// channel 1's likewise; every channel not added, including one whose index is not
			// valid, makes the result a name list instead of "All Ports".
			get
			{
				{
					bool allSources = true;
					string selectedChannels = "";
					
					if(PortSelectionList != null)
					{
						foreach (CagPortSelectionState psl in PortSelectionList.PortArrayList)
						{
							CagPortModel port = m_PortCollectionModel.GetPortModel(psl.SourceHandle);

							if (port != null && port.ChannelIndexValid( 0 ) && psl.Channel_A_Active == true)
							{
								selectedChannels += port.GetChannelName( 0 );
								selectedChannels += ", ";
							}
							else
							{
								allSources = false;
							}
							if (port != null && port.ChannelIndexValid( 1 ) && psl.Channel_B_Active == true)
							{
								selectedChannels += port.GetChannelName( 1 );
								selectedChannels += ", ";
							}
							else
							{
								allSources = false;
							}
						}

						// A list with fewer entries than the protocol's ports never reads as "All
						// Ports", even when every listed channel is active.
						if (PortSelectionList.PortArrayList.Count < m_PortCollectionModel.GetPortModelsByProtocol( m_ProtocolName ).Count)
						{
							allSources = false;
						}
					}
					if (allSources == true)
					{
						return "All Ports";
					}

					// Drops the trailing ", " left by the loop; an empty result stays empty.
					if (selectedChannels.Length >= 2)
					{
						selectedChannels = selectedChannels.Remove( selectedChannels.Length - 2, 2 );
					}
					return selectedChannels;
				}
			}
		}


		/// <summary>
		/// This property holds the compacted names of the ports selected for display. 
		/// If both channels of a port are in the Port Selection List, the SourceString is used,
		/// else the ChannelString is appended to the Port SelectionString
		/// This property is "All Ports" if all available channels are selected.
		/// </summary>
		public string ChannelSelectionStringCompacted
		{
			// Works like ChannelSelectionString, except that a port with both channels active
			// contributes its SourceString once, with no ChannelIndexValid check. Example: P1 with
			// both active and P2 with only A (channel name "P2A") gives "P1, P2A".
			get
			{
				bool allSources = true;
				string selectedChannels = "";

				if (PortSelectionList != null)
				{
					foreach (CagPortSelectionState psl in PortSelectionList.PortArrayList)
					{
						CagPortModel port = m_PortCollectionModel.GetPortModel(psl.SourceHandle);

						if (port != null && psl.Channel_A_Active == true && psl.Channel_B_Active == true)
						{
							selectedChannels += port.SourceString;
							selectedChannels += ", ";
						}
						else
						{
							if (port != null && port.ChannelIndexValid(0) && psl.Channel_A_Active == true)
							{
								selectedChannels += port.GetChannelName(0);
								selectedChannels += ", ";
							}
							else
							{
								allSources = false;
							}
							if (port != null && port.ChannelIndexValid(1) && psl.Channel_B_Active == true)
							{
								selectedChannels += port.GetChannelName(1);
								selectedChannels += ", ";
							}
							else
							{
								allSources = false;
							}
						}
					}

					if (PortSelectionList.PortArrayList.Count < m_PortCollectionModel.GetPortModelsByProtocol(m_ProtocolName).Count)
					{
						allSources = false;
					}
				}

				if (allSources == true)
				{
					return "All Ports";
				}

				if (selectedChannels.Length >= 2)
				{
					selectedChannels = selectedChannels.Remove(selectedChannels.Length - 2, 2);
				}

				return selectedChannels;
			}
		}

		public DistributionTypes DistributionType
		{
			get{ return m_DistributionType; }
			set{ m_DistributionType = value; }
		}

		public bool FirstDistributedColumn 
		{ 
			// The -1 default makes this false for columns that were never distributed;
			// CagColumnArrayList uses it to find where a saved distribution starts.
			get{ return m_DistributionIndex == 0; }
		}
			
		public int DistributionIndex
		{
			get{ return m_DistributionIndex; }
			set{ m_DistributionIndex = value; }
		}

		public int DistributionID
		{
			get{ return m_DistributionID; }
			set{ m_DistributionID = value; }
		}

		public int NumColumnsInDistribution
		{
			// Example: 3 ports distributed by channel give 6 columns; by port, 3.
			get
			{
				// a distribution by channel has two columns per port, otherwise
				// there is one column per port
				return (m_DistributionType == DistributionTypes.DistributionByChannel) ? m_NumPortsInDistribution * 2 : m_NumPortsInDistribution;
			}
		}

		public int NumPortsInDistribution
		{
			get{ return m_NumPortsInDistribution; }
			set{ m_NumPortsInDistribution = value; }
		}
    
		/// <summary>
		/// This property contains the DisplayString for the column header.
		/// </summary>
		public string DisplayString
		{
			get
			{ 
				// Example: compacted selection "P1, P2A" and stored text "Addr" give "P1, P2A:
				// Addr"; with all sources selected only "Addr" is shown.
				if (AllSources == false)
				{
					return ChannelSelectionStringCompacted + ": " + displayString;
				}
				else
				{
					return displayString;
				}
			}
		}

		public string DisplayStringRaw
		{
			// The stored text without the channel prefix; this is what PersistWithXML saves and
			// what the XML constructors compare against.
			get 
			{ 
				return displayString; 
			}
			set
			{ 
				displayString = value; 
			}
		}
				
		public CagDecodeFieldListLevelMap FieldMap
		{
			get 
			{ 
				return decodeFieldMap; 
			}
		}

		public CagDecodeFieldArrayList GetFields(int level)
		{
			return decodeFieldMap.GetList(level);
		}

		public bool HasFields(int level)
		{
			return (decodeFieldMap.GetList(level) != null);
		}

		/// <summary>
		/// This function returns the list of display field strings for the specified field level 
		/// concatenated into a single string.
		/// </summary>
		public string GetFieldString(int level)
		{
			// A level with no list yields an empty string rather than null.
			if (decodeFieldMap.GetList(level) == null)
				return "";

			return decodeFieldMap.GetList(level).ToString();
		}

		public string GetDefDisplayString(int level)
		{
			return GetFieldString(level);
		}

		public string GetDefDisplayString()
		{
			// Walks the levels in the order decodeFieldMap.Levels yields them and returns the
			// first non-blank field string, or "" when every level is blank or there are none.
			foreach (int level in decodeFieldMap.Levels)
			{
				string str = GetFieldString(level);
				if ((str != null) && (str.Trim() != ""))
				{
					return str;
				}
			}

			return "";
		}

		/// <summary>
		/// This function is called from the copy constructor and the Clone methods.
		/// It copies all of the data members from one object to another.
		/// </summary>
		/// <param name="rhs"></param>
		public void Copy(CagColumn rhs)
		{
			this.m_ProtocolName = rhs.m_ProtocolName;
			this.m_PortCollectionModel = rhs.m_PortCollectionModel;
			// The field map goes through CloneMe and the selection list through Clone(true), while
			// the port collection model reference is taken as is; m_ConstructionOk is not copied.
			this.decodeFieldMap = rhs.decodeFieldMap.CloneMe();
			this.displayString = rhs.displayString;
			this.m_ColumnWidth = rhs.m_ColumnWidth;
			
			if (rhs.m_PortSelectionList != null)
			{
				this.m_PortSelectionList = rhs.m_PortSelectionList.Clone(true);
			}
			else
			{
				this.m_PortSelectionList = null;
			}

			this.m_AllSources = rhs.m_AllSources;

			this.m_DistributionType = rhs.m_DistributionType;
			this.m_DistributionID = rhs.m_DistributionID;
			this.m_DistributionIndex = rhs.m_DistributionIndex;
			this.m_NumPortsInDistribution = rhs.m_NumPortsInDistribution;
		}

		/// <summary>
		/// This function is returns true if the specified decode field is in this column's
		/// decode field list.
		/// </summary>
		public bool HasField(int fieldLevel, string fld)
		{
			// Matches on FieldString only, by exact string comparison; the display format is
			// ignored.
			if (decodeFieldMap.GetList(fieldLevel) == null)
				return false;

			foreach (CagDecodeField decodeField in decodeFieldMap.GetList(fieldLevel))
			{
				if (decodeField.FieldString == fld)
				{
					return true;
				}
			}
			return false;
		}

		public void RemoveField(int fieldLevel, int location)
		{
			if (decodeFieldMap.GetList(fieldLevel) != null)
				decodeFieldMap.GetList(fieldLevel).RemoveAt( location );
		}

		public void RepositionField(int fieldLevel, int location, int delta)
		{
			// A zero delta or a missing level leaves the list untouched.
			if (delta == 0)
				return;

			if (decodeFieldMap.GetList(fieldLevel) == null)
				return;

			CagDecodeField field = (CagDecodeField)decodeFieldMap.GetList(fieldLevel)[location];

			// The insert index counts positions after the removal: in [a, b, c], location 0 with
			// delta 1 gives [b, a, c], and location 2 with delta -1 gives [a, c, b].
			decodeFieldMap.GetList(fieldLevel).RemoveAt( location );
			if (delta > 0)
			{
				decodeFieldMap.GetList(fieldLevel).Insert( location + delta, field );
			}
			else
			{
				decodeFieldMap.GetList(fieldLevel).Insert( location + delta, field );
			}
		}

		public CagDecodeField AddField(int fieldLevel, string fieldName, DisplayTypes displayFormat, int location)
		{
			// A location of -1 means append at the end.
			if (location == -1)
				return AddField( fieldLevel, fieldName, displayFormat );

			CagDecodeField newField = new CagDecodeField(fieldName, displayFormat);

			decodeFieldMap.GetList(fieldLevel, true).Insert(location, newField);
			return newField;
		}


		public CagDecodeField AddField(int fieldLevel, string fieldName, DisplayTypes displayFormat)
		{
			CagDecodeField newField = new CagDecodeField(fieldName, displayFormat);
			decodeFieldMap.GetList(fieldLevel, true).Add(newField);
			return newField;
		}
		

		public bool ActiveChannel(int sourceHandle, int chan)
		{
			if (PortSelectionList != null)
			{
				// The handle may be a slave handle; when the port model maps it, the lookup uses
				// that port's SourceHandle, otherwise the handle is passed through unchanged.
				CagPortModel port = m_PortCollectionModel.GetPortModelBySlaveHandle(sourceHandle);
				if (port != null)
				{
					return PortSelectionList.ActiveChannel( port.SourceHandle, chan );
				}

				return PortSelectionList.ActiveChannel( sourceHandle, chan );
			}

			// With no selection list the AllSources getter returns true, so every channel counts
			// as active.
			if (AllSources == true)
				return true;

			return false;
		}


		public void SetChannelSelection(string protocolName, bool allPortsChecked, ArrayList selectedChannels)
		{
			// Creates an empty selection list on first use, so a column that showed all sources
			// gets a list from here on.
			if (m_PortSelectionList == null)
				m_PortSelectionList = new CagPortSelectionList();

			m_PortSelectionList.SetChannelSelection( protocolName, allPortsChecked, selectedChannels );
		}


		public void CreateAllChannels(string ProtocolName_p)
		{
			if (m_PortSelectionList == null)
				m_PortSelectionList = new CagPortSelectionList();

			m_PortSelectionList.CreateAllChannels(ProtocolName_p);
		}

		public bool ValidateSources()
		{
			// A column with no selection list passes validation.
			if (m_PortSelectionList != null)
			{
				return m_PortSelectionList.ValidateSources();
			}

			return true;
		}
		
		public void PersistWithXML(XmlTextWriter writer)
		{
			// Writes the distribution elements whatever the type, though the XML constructors read
			// them back only when the type is not DistributionNone.
			writer.WriteStartElement( "CagColumn" );

			this.decodeFieldMap.ToXml( writer );

			writer.WriteElementString( "DistributionType", DistributionType.ToString() );

			writer.WriteElementString( "DistributionID", m_DistributionID.ToString() );

			writer.WriteElementString( "DistributionIndex", m_DistributionIndex.ToString() );

			writer.WriteElementString( "NumPortsInDistribution", m_NumPortsInDistribution.ToString() );

			writer.WriteElementString( "DisplayString", displayString );

			writer.WriteElementString( "ColumnWidth", ColumnWidth.ToString() );

			// Saves the computed AllSources value, which the remapping constructor reads to decide
			// whether to load the selection list.
			writer.WriteElementString("AllSources", AllSources.ToString());

			if (m_PortSelectionList != null)
				m_PortSelectionList.PersistWithXML( writer );

			// The two selection strings are written as derived values; neither XML constructor
			// reads them back.
			writer.WriteElementString( "ChannelSelectionString", ChannelSelectionString );

			writer.WriteElementString("ChannelSelectionStringCompacted", ChannelSelectionStringCompacted);

			writer.WriteEndElement(); // CagColumn
		}

		#endregion Public Properties

		#region Private Methods
		#endregion Private Methods

		#region Protected Methods

		// Created to get around requirement that this call come from viewer which has parent
		public void SetDistributedChannelSelection(string protocolName, int SourceHandle, bool Channel_A, bool Channel_B)
		{
			// m_PortSelectionList must already exist. CagColumnArrayList calls this on copies of a
			// distribution's last loaded column, giving each new column exactly one port's channel
			// flags.
			m_PortSelectionList.CreateAllChannels(protocolName, false);
			m_PortSelectionList.SetPortSelectionState(SourceHandle, Channel_A, Channel_B);
		}

		#endregion Protected Methods

		private bool m_AllSources = true;
		public CagPortSelectionList m_PortSelectionList = null;
		/// <summary>
		/// Stays int.MinValue until set through ColumnWidth or loaded from XML.
		/// </summary>
		private int m_ColumnWidth = int.MinValue;
		CagPortCollectionModel m_PortCollectionModel = null;
		private string m_ProtocolName = null;

		private DistributionTypes m_DistributionType = DistributionTypes.DistributionNone;
		/// <summary>
		/// The -1 defaults for ID and index mark a column that is not part of a distribution.
		/// </summary>
		private int m_DistributionID = -1;
		private int m_DistributionIndex = -1;
		private int m_NumPortsInDistribution = 0;

		protected CagDecodeFieldListLevelMap decodeFieldMap = new CagDecodeFieldListLevelMap();
		private bool m_ConstructionOk = true;  // only used w/ source remapping
		protected string displayString = "";
	}
}
