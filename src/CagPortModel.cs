/*
 * Holds the state of one analyzer source: its handle, module and port numbers, source file, module
 * type, protocol, capture times and record counts, channel names, trigger sequence and OS filter
 * setting. HostInitialize sets MakeHostCOMCalls and then runs the Obtain methods, which fill these
 * fields through the host COM interfaces. Every Obtain method except ObtainOSFilter does nothing
 * while MakeHostCOMCalls is false, and each one ignores a COMException and keeps the previous
 * values. When SlaveFilePort is set, the time, record and packet getters, DataSourceHandle and
 * HasData read from that port, while the setters still write this instance's own fields. The
 * OSFilterEnable setter and SetChannelName also send changes to the host, but the NHC variants
 * change only the local copy.
 */
using System;
using System.Collections;

//vendor supplied dlls (and associated source)
using AgtAnalyzerLib;
using AgtSession;
using Agilent.BRARENIA.SPT.Tools;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
	#region CagPortModel
	/// <summary>
	/// class CagPortModel stores the information associated with a port in the application model
	/// </summary>
	public class CagPortModel : CagModelBase
	{
		/// <summary>
		/// The three times stay at Int64.MinValue until ObtainSourceTimes succeeds or a setter
		/// assigns them.
		/// </summary>
		private long	m_FirstSourceTime = Int64.MinValue;	// initial time
		private long	m_EndSourceTime   = Int64.MinValue;	// ending time
		private long	m_TriggerSourceTime = Int64.MinValue;	// trigger time
		/// <summary>
		/// Starts at Int32.MinValue; EndRecord is derived from this value and m_NumPackets rather
		/// than stored.
		/// </summary>
		private int		m_StartRecord	 = Int32.MinValue;	// starting record number
		private int		m_NumPackets	 = 0;				// # valid packets
		private int		m_TriggerPacket = Int32.MinValue;	// packet index with the trigger
		private int		m_NumOctets		 = 0;				// # octets recorded
		/// <summary>
		/// Handle passed to every host call made by the Obtain methods; SetComplimentPort also uses
		/// it to tell this port apart from its siblings.
		/// </summary>
		private int		m_SourceHandle;											// SPT application-wide handle used by Gen2 Advisor for source type
		/// <summary>
		/// Only the value 1 is tested: it selects module/port strings and the hardware statistics
		/// check, and any other value makes the source strings come from m_fileName.
		/// </summary>
		private int		m_isPort;												// Based on AgtSourceType enum.. not directly using Inverse Mux despite the name (Gen2/Fusion)
		private string	m_fileName;												// file the port data is sourced from
		private EAgtModuleType	m_moduleType;									// module type
		private int		m_ModuleNum;											// port is comprised of module and port number within that module (i.e. 002/1)
		private int		m_PortNum;
		/// <summary>
		/// When non-null, the getters for times, records, packets and octets forward to this port
		/// instead of using the local fields.
		/// </summary>
		private CagPortModel m_SlaveFilePort = null;							// if the port data is sourced from a file, this is the pseudoport port that gets replayed
		public string 	m_ProtocolName;											// Related to this port (i.e. USB2)
		/// <summary>
		/// Keys are boxed ints (0 and 1 from ObtainChannelNames); SetChannelName and
		/// SetChannelNameNHC only replace keys already present here.
		/// </summary>
		private Hashtable	m_ChannelNames;										// 0 and 1
		private int m_CorrelationGroup;
		private int m_OSFilterEnable;
		private bool m_MakeHostCOMCalls;
		private bool m_IsRunPort;
		private string m_GuiTriggerSequence;	// for replaying port data, keeps track of the user's last decode format (or current in the Gui for this application process only)
		private string m_TriggerSequence;		// this is what it was recorded with
		private string m_TriggerSequenceName;
		private string m_PortSpeedString;
		
		/// <summary>
		/// default constructor is for CagPortModel skeleton objects depicting invalid source (meant to be later fleshed out later)
		/// </summary>
		private CagPortModel()
		{
			// Same defaults as the public constructor, except the handle is Int32.MinValue and the
			// base part comes from its parameterless constructor.
			m_SourceHandle 				= Int32.MinValue;

			m_isPort 					= Int32.MinValue;
			m_fileName        			= "";
			m_moduleType				= EAgtModuleType.MODULE_TYPE_INVALID;
			m_ModuleNum    	  			= Int32.MinValue;
			m_PortNum          			= Int32.MinValue;
			m_ProtocolName 				= "";
			// Stays -1 until ObtainCorrelationGroup succeeds with host calls enabled.
			m_CorrelationGroup = -1;
	
			m_MakeHostCOMCalls 			= false;
			// The table must exist, because Copy clones it and the channel lookups call Contains
			// on it.
			m_ChannelNames 				= new Hashtable();
		}
		
		/// <summary>
		/// CagPortModel constructor
		/// </summary>
		/// <param name="strInternalModelName">not used and passed directly to base class</param>
		/// <param name="SourceHandle">the source of data as perceived by this program's Gen2 Advisor</param>
		public CagPortModel(string strInternalModelName, int SourceHandle) : 
								base(strInternalModelName)
		{
			m_SourceHandle 				= SourceHandle;
			m_isPort 					= Int32.MinValue;
			m_fileName        			= "";
			m_moduleType				= EAgtModuleType.MODULE_TYPE_INVALID;
			m_ModuleNum    	  			= Int32.MinValue;
			m_PortNum          			= Int32.MinValue;
			m_ProtocolName 				= "";
			m_CorrelationGroup = -1;
			
			m_MakeHostCOMCalls 			= false;
			m_ChannelNames 				= new Hashtable();
		}
		/// <summary>
		/// copy constructor
		/// </summary>
		public CagPortModel(CagPortModel rhs)
		{
			// Only this class's fields are copied; the base part comes from its parameterless
			// constructor, whereas ShallowAssignment also runs the base copy.
			Copy(rhs);			// deep copy
		}
		/// <summary>
		/// deep member copy (not value types)
		/// </summary>
		public void Copy(CagPortModel rhs)
		{
			// m_SlaveFilePort and m_MakeHostCOMCalls are not copied, so the target keeps its own
			// values for both.
			m_SourceHandle = rhs.m_SourceHandle;
			
			m_isPort = rhs.m_isPort;
			m_fileName = rhs.m_fileName;
			m_moduleType = rhs.m_moduleType;
			m_ModuleNum = rhs.m_ModuleNum;
			m_ProtocolName = rhs.m_ProtocolName;
			m_PortNum = rhs.m_PortNum;
			m_ProtocolName = rhs.m_ProtocolName;
			m_CorrelationGroup = rhs.m_CorrelationGroup;
			
			m_OSFilterEnable = rhs.m_OSFilterEnable;
			m_IsRunPort = rhs.m_IsRunPort;
			m_GuiTriggerSequence = rhs.m_GuiTriggerSequence;
			m_TriggerSequence = rhs.m_TriggerSequence;
			m_TriggerSequenceName = rhs.m_TriggerSequenceName;
			m_FirstSourceTime = rhs.m_FirstSourceTime;
			m_EndSourceTime = rhs.m_EndSourceTime;
			m_TriggerSourceTime = rhs.m_TriggerSourceTime;
			m_PortSpeedString = rhs.m_PortSpeedString;

			m_StartRecord = rhs.m_StartRecord;
			m_NumPackets = rhs.m_NumPackets;
			m_TriggerPacket =  rhs.m_TriggerPacket;
			m_NumOctets = rhs.m_NumOctets;
			// Hashtable.Clone creates a new table that holds the same keys and values; the values
			// are strings, so renaming a channel in one model leaves the other unchanged.
			m_ChannelNames = (Hashtable) rhs.m_ChannelNames.Clone();	// deep copy
		}
		/// <summary>
		/// deep member copy
		/// </summary>
		public void ShallowAssignment(CagPortModel lhs, CagPortModel rhs)
		{
			// Skips self-assignment, then copies this class's fields before the base state.
			if (!object.ReferenceEquals(lhs, rhs))
			{
				lhs.Copy(rhs);
				base.ShallowAssignment(lhs, rhs);
			}
		}
		/// <summary>
		/// deep member copy polymorphically handled
		/// </summary>
		public override void ShallowAssignment(CagModelBase lhs, CagModelBase rhs)
		{
			// Either cast throws InvalidCastException if an argument is not a CagPortModel.
			CagPortModel leftHandSide = (CagPortModel)lhs;
			CagPortModel rightHandSide = (CagPortModel)rhs;
			
			if (!object.ReferenceEquals(leftHandSide, rightHandSide))
			{
				leftHandSide.Copy(rightHandSide);
				base.ShallowAssignment(leftHandSide, rightHandSide);
			}
		}
		/// <summary>
		/// polymorphic way to clone/copy CagPortModel instances without explicit knowledge of model type
		/// </summary>
		public override CagModelBase PolymorphicClone(bool bCopyModelData)
		{
			// true yields a full copy; false yields a fresh port with the same name and handle but
			// all other state at constructor defaults.
			if (bCopyModelData)
				return new CagPortModel(this);
			else
				return new CagPortModel(m_strInternalModelName, m_SourceHandle);
		}

		public int SourceHandle 
		{
			get
			{
				return m_SourceHandle;
			}
		}

		/// <summary>
		/// CancelAnalysis and ClearFilter use this handle, so with a slave set they act on the
		/// replayed port rather than on this one.
		/// </summary>
		public int DataSourceHandle 
		{
			get
			{
				if (m_SlaveFilePort == null)
					return m_SourceHandle;
				else
					return m_SlaveFilePort.SourceHandle;
			}
		}

		public int CorrelationGroup
		{
			get
			{
				return m_CorrelationGroup;
			}
			set
			{
				m_CorrelationGroup = value;
			}
		}

		public bool IsRunPort
		{
			get
			{
				return m_IsRunPort;
			}
			set
			{
				m_IsRunPort = value;
			}
		}

		public int IsPort
		{
			get
			{
				return m_isPort;
			}
		}
		
		/// <summary>
		/// Only a source with m_isPort == 1 can report true; the plugin is looked up by the module
		/// type's name, and a missing feature value counts as false.
		/// </summary>
		public bool IsPortHWStatisticsCapable
		{
			get
			{
				if (m_isPort == 1)
				{
					IAnalyzerHardware idev = CagPluginMgr.GetInstance().GetPlugin(ModuleType.ToString());
					object featureValue = idev.GetFeature("Realtime Statistics Visible");
					if (featureValue != null)
					{
						if ((bool)featureValue)
							return true;
					}
				}
				return false;
			}
		}

		public string FileName
		{
			get
			{
				return m_fileName;
			}
		}

		public EAgtModuleType ModuleType
		{
			get
			{
				return m_moduleType;
			}
		}

		public int ModuleNum
		{
			get
			{
				return m_ModuleNum;
			}
		}

		public int PortNum
		{
			get
			{
				return m_PortNum;
			}
		}

		/// <summary>
		/// Example: module 2, port 1 gives "2/1" (integers, no padding); file sources give the
		/// padded form from the file name, such as "002/1".
		/// </summary>
		public string SourceString
		{
			get
			{
				if (m_isPort == 1)
					return m_ModuleNum + "/" + m_PortNum;
				else
					return SlaveFileSourceString;
			}
		}

		/// <summary>
		/// Channel 0 appends "A" and any other channel appends "B", so module 2 port 1 channel 1
		/// gives "2/1B".
		/// </summary>
		public string GetDefaultChannelString(int channel)
		{
			if (m_isPort == 1)
				return m_ModuleNum + "/" + m_PortNum + (channel == 0 ? "A" : "B");
			else
				return SlaveFileSourceString + (channel == 0 ? "A" : "B");
		}

		public string SlaveFileSourceString
		{
			get
			{
				return GetPadPortString(m_fileName);
			}
		}

		/// <summary>
		/// Trace: "x_002_1.dat" becomes "x_002_1", its last five characters are "002_1", and the
		/// underscore replacement gives "002/1". Any name that does not end in three digits, a
		/// separator and a digit falls back to "101/1".
		/// </summary>
		private string GetPadPortString(string fileName)
		{
			string strPortName = "";
			try
			{
				strPortName = System.IO.Path.GetFileNameWithoutExtension(fileName);
				// A null or empty file name, or a name shorter than five characters, makes this
				// throw; the catch then returns "101/1".
				strPortName = strPortName.Substring(strPortName.Length - 5);
				strPortName = strPortName.Replace('_', '/');
				// Requires the exact shape digit-digit-digit '/' digit; for example "ab_12"
				// becomes "ab/12", which fails because index 3 is '1'.
				if (strPortName[3] != '/' ||
					!Char.IsDigit(strPortName[0]) || !Char.IsDigit(strPortName[1]) || !Char.IsDigit(strPortName[2]) || !Char.IsDigit(strPortName[4]))
					strPortName = "101/1";
			}
			catch(Exception)
			{
				strPortName = "101/1";
			}
			return strPortName;
		}

		/// <summary>
		/// Parses the first three characters, so "002/1" gives 2; GetPadPortString always returns
		/// this shape, so the parse succeeds.
		/// </summary>
		public int SlaveModuleNum
		{
			get
			{
				string strPortName = GetPadPortString(m_fileName);
				return Int32.Parse(strPortName.Substring(0,3));
			}
		}

		/// <summary>
		/// Parses the single digit after the slash, so "002/1" gives 1; port numbers above 9 cannot
		/// be represented this way.
		/// </summary>
		public int SlavePortNum
		{
			get
			{
				string strPortName = GetPadPortString(m_fileName);
				return Int32.Parse(strPortName.Substring(4,1));
			}
		}

		public string ProtocolName
		{
			get
			{			
				return m_ProtocolName;
			}
		}

		public Hashtable ChannelNames
		{
			get
			{
				return m_ChannelNames;
			}
		}

		/// <summary>
		/// Returns "" for a channel that ObtainChannelNames never stored.
		/// </summary>
		public string GetChannelName(int index)
		{
			if (m_ChannelNames.Contains(index))
			{
				return (string)m_ChannelNames[index];
			}
			else
				return "";
		}

		public bool ChannelIndexValid(int index)
		{
			if (m_ChannelNames.Contains(index))
			{
				return true;
			}
			else
				return false;
		}

		public string GuiTriggerSequence // (this is so that we can remap port file data with the right trigger sequence for the replay and possibly auto decode GUI updates
										 // m_TriggerSequence holds the one that the file data was recorded with.
		{
			get
			{
				return m_GuiTriggerSequence;
			}
			set
			{
				m_GuiTriggerSequence = value;
			}
		}

		public string TriggerSequence			// this is the one the data was recorded with
		{
			get
			{
				return m_TriggerSequence;
			}
			set
			{
				m_TriggerSequence = value;
			}
		}

		public string TriggerSequenceName
		{
			get
			{
				return m_TriggerSequenceName;
			}
			set
			{
				m_TriggerSequenceName = value;
			}
		}

		public void CancelAnalysis()
		{
			((IAgtAnalyzerSource2)CreateCOMObjects.GetAnalyzerSource()).CancelAnalysis(DataSourceHandle);
		}

		/// <summary>
		/// Reads the current filter for the data handle and clears that same filter; COM exceptions
		/// are not caught here, unlike in the Obtain methods.
		/// </summary>
		public void ClearFilter()
		{
			int filter = 0;
			int dataHandle = DataSourceHandle;
			((IAgtAnalyzerSource2)CreateCOMObjects.GetAnalyzerSource()).GetFilter(dataHandle, ref filter);
			((IAgtAnalyzerSource2)CreateCOMObjects.GetAnalyzerSource()).ClearFilter(dataHandle, filter);
		}

		/// <summary>
		/// Times and statistics are fetched in separate try blocks, so a failure in the first call
		/// still lets the packet statistics update.
		/// </summary>
		public void ObtainSourceTimes()
		{
			if (m_MakeHostCOMCalls)
			{
				int timestamp1 = 0;
				int timestamp0 = 0;
				int endTimestamp1 = 0;
				int endTimestamp0 = 0;
				int triggerTimestamp1 = 0;
				int triggerTimestamp0 = 0;
				try
				{
					((IAgtAnalyzerSource2)CreateCOMObjects.GetAnalyzerSource()).GetSourceTimes(m_SourceHandle, ref timestamp1, ref timestamp0, ref endTimestamp1, ref endTimestamp0, ref triggerTimestamp1, ref triggerTimestamp0);
					// The low word is cast to UInt32 so it does not sign-extend. For example,
					// timestamp1 = 1 and timestamp0 = -1 give 0x1FFFFFFFF = 8589934591; without
					// the cast the OR would give -1.
					m_FirstSourceTime = ((Int64)timestamp1 << 32) | (UInt32)timestamp0;
					m_EndSourceTime   = ((Int64)endTimestamp1 << 32) | (UInt32)endTimestamp0;
					m_TriggerSourceTime = ((Int64)triggerTimestamp1 << 32) | (UInt32)triggerTimestamp0;
				}
				catch(System.Runtime.InteropServices.COMException)
				{}
			
				try	
				{
					int startPacket = 0;
					int noPackets = 0;
					int numOctets = 0;
					int triggerPacket = 0;
	
					((IAgtAnalyzerSource2)CreateCOMObjects.GetAnalyzerSource()).GetSourceStats(m_SourceHandle, ref startPacket, ref noPackets, ref numOctets, ref triggerPacket); 
					// With start 100 and 10 packets, EndRecord later reports 109.
					m_StartRecord = startPacket;
					m_NumPackets = noPackets;
					m_TriggerPacket = triggerPacket;
					m_NumOctets = numOctets;
				}
				catch(System.Runtime.InteropServices.COMException)
				{}
			}
		}

		/// <summary>
		/// Each channel has its own try block, and existing entries are not overwritten, so names
		/// already stored locally survive a repeated call.
		/// </summary>
		public void ObtainChannelNames()
		{
			if (m_MakeHostCOMCalls)
			{
				try
				{
					string channelName = "";
					int channel = 0;
					((IAgtAnalyzerModule2)CreateCOMObjects.GetAnalyzerModule()).GetChannelName(m_SourceHandle, channel, ref channelName);
					// store the channel names so that the port can be displayed with the friendly channel names
					if (!m_ChannelNames.Contains(channel))
						m_ChannelNames.Add(channel, channelName);
				}
				catch(System.Runtime.InteropServices.COMException)
				{}
				try
				{
					string channelName = "";
					int channel = 1;
					((IAgtAnalyzerModule2)CreateCOMObjects.GetAnalyzerModule()).GetChannelName(m_SourceHandle, channel, ref channelName);
					// store the channel names so that the port can be displayed with the friendly channel names
					if (!m_ChannelNames.Contains(channel))
						m_ChannelNames.Add(channel, channelName);
				}
				catch(System.Runtime.InteropServices.COMException)
				{}	
			}
		}

		/// <summary>
		/// Fills the type, the file name, the module/port (from the file name when one is given)
		/// and the protocol; ObtainPortSpeed depends on the module type set here.
		/// </summary>
		public void ObtainSourceType()
		{
			if (m_MakeHostCOMCalls)
			{
				try 
				{
					int isPort = 0;
					string fileName = "";
					EAgtModuleType moduleType = EAgtModuleType.MODULE_TYPE_INVALID;

					((IAgtAnalyzerSource2)CreateCOMObjects.GetAnalyzerSource()).GetSourceType(m_SourceHandle, ref isPort, ref fileName, ref moduleType);
					m_isPort = isPort;
					m_fileName = fileName;
					// A non-empty file name means module and port numbers come from its last five
					// characters through SlaveModuleNum and SlavePortNum.
					if (fileName != null && fileName.Length > 0)
					{
						m_ModuleNum = SlaveModuleNum;
						m_PortNum = SlavePortNum;
					}
					m_moduleType = moduleType;

					// Protocol is related through the advisor's moduletype
					m_ProtocolName = CagPluginMgr.GetInstance().GetProtocolName(moduleType.ToString());
				}
				catch (System.Runtime.InteropServices.COMException)
				{}
			}
		}

		/// <summary>
		/// Runs after ObtainSourceType in HostInitialize, so a successful call here replaces
		/// module/port numbers derived from a file name.
		/// </summary>
		public void ObtainPortDetails()
		{
			if (m_MakeHostCOMCalls)
			{
				try 
				{
					int moduleNum;
					int portNum;		

					((IAgtPortSelector)CreateCOMObjects.GetPortSelector()).GetPortDetails(SourceHandle, out moduleNum, out portNum);
					m_ModuleNum = moduleNum;
					m_PortNum = portNum;
				}
				catch (System.Runtime.InteropServices.COMException)
				{}
			}
		}

		/// <summary>
		/// The clock and port list returned by the host are discarded; on a COMException the stored
		/// group keeps its previous value.
		/// </summary>
		public void ObtainCorrelationGroup()
		{
			int group, clock = 0;
			Array ports = null;
			if (m_MakeHostCOMCalls)
			{
				group = -1;
				try 
				{
					((IAgtAnalyzerControl2)CreateCOMObjects.GetAnalyzerControl()).GetCorrelationGroup(m_SourceHandle, ref group, ref clock, ref ports);
					m_CorrelationGroup = group;
				}
				catch (System.Runtime.InteropServices.COMException)
				{}
			}
		}

		/// <summary>
		/// Before ObtainSourceType succeeds, the lookup uses the name of MODULE_TYPE_INVALID.
		/// </summary>
		public IAnalyzerHardware GetAnalyzerHardware()
		{
			return CagPluginMgr.GetInstance().GetPlugin(ModuleType.ToString());
		}

		/// <summary>
		/// Relies on ModuleType, which is why HostInitialize calls ObtainSourceType first.
		/// </summary>
		public void ObtainPortSpeed()
		{												
			if (m_MakeHostCOMCalls)
			{
				try
				{
					IAnalyzerHardware idev = CagPluginMgr.GetInstance().GetPlugin(ModuleType.ToString());
					m_PortSpeedString = idev.GetPortSpeed(m_SourceHandle);
				}
				catch(System.Runtime.InteropServices.COMException)
				{}
			}
		}

		/// <summary>
		/// The host's sequence index selects both the name and the sequence; if a later call
		/// throws, the fields assigned before it keep their new values.
		/// </summary>
		public void ObtainTriggerSequenceInfo()
		{
			int index = 0;
			if (m_MakeHostCOMCalls)
			{
				try
				{
					((IAgtAnalyzerModule2)CreateCOMObjects.GetAnalyzerModule()).GetSequence(m_SourceHandle, ref index);
					m_TriggerSequenceName = ((IAgtSequenceList)CreateCOMObjects.GetSequenceList()).GetName(index);
					m_TriggerSequence = ((IAgtSequence)CreateCOMObjects.GetSequence()).GetSequence(index);
				}
				catch (System.Runtime.InteropServices.COMException)
				{}	
			}
		}
		
		/// <summary>
		/// Unlike the other Obtain methods, this one calls the host whatever the value of
		/// MakeHostCOMCalls.
		/// </summary>
		public void ObtainOSFilter()
		{
			int enable = 0;
			try
			{
				((IAgtAnalyzerSource2)CreateCOMObjects.GetAnalyzerSource()).GetOSFilter(m_SourceHandle, ref enable);
				m_OSFilterEnable = enable;
			}
			catch(System.Runtime.InteropServices.COMException)
			{}
		}

		/// <summary>
		/// ParentModel must be a CagPortCollectionModel whose children are all CagPortModel, or the
		/// casts throw. The first other Gen2x16 sibling is paired with this port, and the loop
		/// stops there; COM errors propagate.
		/// </summary>
		public void SetComplimentPort()
		{
			CagPortCollectionModel pm = (CagPortCollectionModel)ParentModel;
			bool port1IsGen2x16 = pm.IsGen2x16PortType(this.SourceHandle);

			foreach (CagPortModel model in pm.ChildrenModels)
			{
				if (model.SourceHandle != this.SourceHandle)	// the model should not be self-referencing, but that way we don't tell the Advisor our intent
				{
					if (port1IsGen2x16 && pm.IsGen2x16PortType(model.SourceHandle))	// for now we only concern ourselves with complimentary Gen2x16 ports
					{
						((IAgtAnalyzerModule2)CreateCOMObjects.GetAnalyzerModule()).SetComplementPorts(model.SourceHandle, this.SourceHandle);
						break;
					}
				}
			}
		}

		/// <summary>
		/// If this port is not Gen2x16, the handle stays Int32.MinValue and the result is whatever
		/// GetPortModel returns for that handle; any exception from the host call yields false.
		/// </summary>
		public bool DoesComplimentPortExist()
		{
			CagPortCollectionModel pm = (CagPortCollectionModel)ParentModel;
			bool port1IsGen2x16 = pm.IsGen2x16PortType(this.SourceHandle);

			int complimentPortHandle = Int32.MinValue;

			if (port1IsGen2x16)
			{
				try
				{
					((IAgtAnalyzerModule2)CreateCOMObjects.GetAnalyzerModule()).GetComplementPort(this.SourceHandle, ref complimentPortHandle);	
				}
				catch
				{
					return false;
				}
			}

			return (pm.GetPortModel(complimentPortHandle) != null);
		}
		
		public void HostInitialize()
		{
			// Must come first, because every Obtain call below except ObtainOSFilter returns
			// immediately while the flag is false.
			MakeHostCOMCalls = true;
			ObtainSourceType();
			// Runs after ObtainSourceType so that host port details, when available, take
			// precedence over numbers parsed from a file name.
			ObtainPortDetails();
			ObtainChannelNames();
			ObtainCorrelationGroup();
			ObtainSourceTimes();
			ObtainPortSpeed();

			ObtainOSFilter();


  			ObtainTriggerSequenceInfo();
			
		}
		
		/// <summary>
		/// While a slave is set, a value written through this setter is stored locally but is not
		/// what the getter returns.
		/// </summary>
		public long FirstSourceTime
		{
			get
			{
				if (m_SlaveFilePort == null)
					return m_FirstSourceTime;
				else
					return m_SlaveFilePort.FirstSourceTime;
			}
			set
			{
				m_FirstSourceTime = value;
			}
		}

		public long EndSourceTime
		{
			get
			{
				if (m_SlaveFilePort == null)
					return m_EndSourceTime;
				else
					return m_SlaveFilePort.EndSourceTime;
			}
			set
			{
				m_EndSourceTime = value;
			}
		}

		public long TriggerSourceTime
		{
			get
			{
				if (m_SlaveFilePort == null)
					return m_TriggerSourceTime;
				else
					return m_SlaveFilePort.TriggerSourceTime;
			}
			set
			{
				m_TriggerSourceTime = value;
			}
		}

		public int StartRecord
		{
			get
			{
				if (m_SlaveFilePort == null)
					return m_StartRecord;
				else
					return m_SlaveFilePort.StartRecord;
			}
			set
			{
				m_StartRecord = value;
			}
		}

		/// <summary>
		/// Example: start 100 with 10 packets gives 109; with 0 packets it gives start − 1.
		/// </summary>
		public int EndRecord
		{
			get
			{
				if (m_SlaveFilePort == null)
					return m_StartRecord + m_NumPackets - 1;
				else
					return m_SlaveFilePort.StartRecord + m_SlaveFilePort.NumPackets - 1;
			}
		}


		public int NumPackets
		{
			get
			{
				if (m_SlaveFilePort == null)
					return m_NumPackets;
				else
					return m_SlaveFilePort.NumPackets;
			}
			set
			{
				m_NumPackets = value;
			}
		}


		public int TriggerPacket
		{
			get
			{
				if (m_SlaveFilePort == null)
					return m_TriggerPacket;
				else
					return m_SlaveFilePort.TriggerPacket;
			}
			set
			{
				m_TriggerPacket = value;
			}
		}

		public int NumOctets
		{
			get
			{
				if (m_SlaveFilePort == null)
					return m_NumOctets;
				else
					return m_SlaveFilePort.NumOctets;
			}
			set
			{
				m_NumOctets = value;
			}
		}

		public int OSFilterEnable
		{
			get
			{
				return m_OSFilterEnable;
			}
			set
			{
				// The host is called only when the value actually changes and MakeHostCOMCalls is
				// true; COM errors from that call are not caught.
				if (m_OSFilterEnable != value)
				{
					m_OSFilterEnable = value;
					if (m_MakeHostCOMCalls)
						((IAgtAnalyzerSource2)CreateCOMObjects.GetAnalyzerSource()).SetOSFilter(m_SourceHandle, value);
				}
			}
		}

		public int OSFilterEnableNHC // no host calls
		{
			get
			{
				return m_OSFilterEnable;
			}
			set
			{
				if (m_OSFilterEnable != value)
				{
					m_OSFilterEnable = value;
				}
			}
		}

		/// <summary>
		/// Follows the chain of slave ports until it reaches one without a slave, then tests its
		/// packet count.
		/// </summary>
		public bool HasData()
		{
			if (m_SlaveFilePort == null)
			{
				return (m_NumPackets > 0);
			}
			else
				return m_SlaveFilePort.HasData();
		}

		public void SetChannelName(int chan, string name)
		{
			// Names for channels not already in the table are ignored, both locally and on the
			// host.
			if (m_ChannelNames.Contains(chan))
			{
				if ((string)m_ChannelNames[chan] != name)
				{
					m_ChannelNames[chan] = name;
					if (m_MakeHostCOMCalls)
						((IAgtAnalyzerModule2)CreateCOMObjects.GetAnalyzerModule()).SetChannelName(m_SourceHandle, chan, name);
				}
			}
		}

		public void SetChannelNameNHC(int chan, string name)	// no host calls
		{
			if (m_ChannelNames.Contains(chan))
			{
				if ((string)m_ChannelNames[chan] != name)
				{
					m_ChannelNames[chan] = name;
				}
			}
		}

		public string PortSpeedString
		{
			get
			{
				return m_PortSpeedString;
			}
			set
			{
				m_PortSpeedString = value;
			}
		}

		public override void DisplayInformation()
		{
			base.DisplayInformation();
		}

		public bool MakeHostCOMCalls
		{
			get
			{
				return m_MakeHostCOMCalls;
			}
			set
			{
				m_MakeHostCOMCalls = value;
			}
		}

		public CagPortModel SlaveFilePort
		{
			get
			{
				return m_SlaveFilePort;
			}
			set
			{
				m_SlaveFilePort = value;
			}
		}

		/// <summary>
		/// The range check uses the forwarding StartRecord, EndRecord and NumPackets, but the
		/// request goes to the SourceHandle argument. Int64.MinValue is returned when the record is
		/// out of range, when the reply is too short, or when a COMException occurs.
		/// </summary>
		public Int64 GetTimestamp(int SourceHandle, int RecordNumber)
		{
			Int64 retVal = Int64.MinValue;
			if (RecordNumber >= StartRecord && RecordNumber <= EndRecord && NumPackets != 0)
			{
				try
				{
					AgtAnalyzerSource sourceObj = null;
					AgtRecordSetList recordSetListObj = null;
					AgtRecordSet recordSetObj = null;
					sourceObj = CreateCOMObjects.GetAnalyzerSource();
					recordSetObj = CreateCOMObjects.GetRecordSet();
					recordSetListObj = CreateCOMObjects.GetRecordSetList();
			
					int hasPayloadData = 0;
					int hasMessageData = 0;
					int noPayloadBytes = 0;
					int noFlags = 0;
					int noMessageBytes = 0;
					int hasFlagData = 0;
					Array noTS = null;
					Array messageBytes = null;
					Array flagData = null;
			
					int requestCount = 1;
					// Clears the filter on DataSourceHandle before the single-record request is
					// made.
					ClearFilter();
					// Asks for one record starting at RecordNumber, then blocks on
					// WaitForRecordSets until that request ID is ready.
					int requestID = ((IAgtAnalyzerSource2)sourceObj).RequestRecordsByRange(SourceHandle, RecordNumber, 0, requestCount, -1, 0);
					int[] requestIDs = {requestID};
			
					Array Values = requestIDs;
					((IAgtRecordSetList)recordSetListObj).WaitForRecordSets(1, ref Values);
					int handleID = 0;
					try
					{
						((IAgtRecordSetList)recordSetListObj).GetHandleByRequestID(requestID, ref handleID);
						((IAgtRecordSet)recordSetObj).GetRecordSetDataEx(handleID, ref hasPayloadData, ref hasMessageData, ref noPayloadBytes, ref noMessageBytes, ref messageBytes, ref hasFlagData, ref noTS, ref noFlags, ref flagData);
						((IAgtRecordSetList)recordSetListObj).Remove(handleID);
						// At least 40 bytes per requested record are required; only the first 24
						// are read, as six 4-byte fields in BitConverter's platform byte order.
						if (noMessageBytes >= requestCount * 40)
						{
							int startOffset = 0;

							Int32 recordOffset = BitConverter.ToInt32(messageBytes as byte[], startOffset);
							startOffset += 4;
							Int32 sequenceNumber = BitConverter.ToInt32(messageBytes as byte[], startOffset);
							startOffset += 4;
							Int32 ts1 = BitConverter.ToInt32(messageBytes as byte[], startOffset);
							startOffset += 4;
							UInt32 ts0 = BitConverter.ToUInt32(messageBytes as byte[], startOffset);
							startOffset += 4;
							// Same high/low combination as ObtainSourceTimes; ts0 is already
							// unsigned, so it does not sign-extend.
							Int64 tstamp = ((Int64)ts1 << 32) | ts0;
							Int32 tsd1 = BitConverter.ToInt32(messageBytes as byte[], startOffset);
							startOffset += 4;
							UInt32 tsd0 = BitConverter.ToUInt32(messageBytes as byte[], startOffset);
							startOffset += 4;
							Int64 tdelta = ((Int64)tsd1 << 32) | tsd0;
							// Only the absolute timestamp is returned; the record offset, sequence
							// number and delta that were parsed are not used.
							retVal = tstamp;
						}
					}
					catch(System.Runtime.InteropServices.COMException)
					{
						retVal = Int64.MinValue;
					}
				}
				catch(System.Runtime.InteropServices.COMException)
				{
					retVal = Int64.MinValue;
				}
			}
			return retVal;
		}

		public override int CompareTo(object obj)
		{
			// Both objects must have exactly the same runtime type, otherwise ArgumentException is
			// thrown; a null obj fails at GetType.
			if (obj.GetType() != GetType())
				throw new System.ArgumentException("object of different types not supported to be compared.");
			// Uses culture-sensitive string comparison, so for example "10/1" sorts before "2/1".
			return this.SourceString.CompareTo(((CagPortModel)obj).SourceString);
		}
	}
	#endregion
}
