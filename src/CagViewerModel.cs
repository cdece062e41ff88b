namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
	using System;
	using System.Collections;
	using System.IO;
	using System.IO.IsolatedStorage;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;
	using System.Xml;
	using Agilent.BRARENIA.SPT.Tools;
	using Agilent.BRARENIA.SPT.SerialProtocolSuite.ProtocolClasses;

	/// <summary>
	/// CagViewerModel inherits from CagPersistableModelBase.
	/// </summary>
	///
	public class CagViewerModel : CagPersistableModelBase, IDisposable
	{
		public CagPacketColorCollectionModel PacketColorCollectionModel
		{
			get
			{
				return (CagPacketColorCollectionModel)AccessChild(typeof(CagPacketColorCollectionModel), true);
			}
		}

		public CagChannelColorModel ChannelColorModel
		{
			get
			{
				return (CagChannelColorModel)AccessChild(typeof(CagChannelColorModel), true);
			}
		}

		public CagChannelColorModelFG ChannelColorModelFG
		{
			get
			{
				return (CagChannelColorModelFG)AccessChild(typeof(CagChannelColorModelFG), true);
			}
		}

		public CagGlobalViewerPreferencesModel GlobalViewerPreferencesModel
		{
			get
			{
				return (CagGlobalViewerPreferencesModel)AccessChild(typeof(CagGlobalViewerPreferencesModel), true);
			}
		}

		public CagViewerDecodeModel ViewerDecodeModel
		{
			get
			{
				return (CagViewerDecodeModel)AccessChild(typeof(CagViewerDecodeModel), true);
			}
		}

		public CagMetricsFieldModel MetricsFieldModel
		{
			get
			{
				return (CagMetricsFieldModel)AccessChild(typeof(CagMetricsFieldModel), true);
			}
		}

		public CagPayloadViewSettingsModel PayloadViewSettingsModel
		{
			get
			{
				return (CagPayloadViewSettingsModel)AccessChild(typeof(CagPayloadViewSettingsModel), true);
			}
		}

		/// <summary>
		/// return the transaction level of the current/active viewer for other viewers to access it
		/// </summary>
		public int ViewerTransactionLevel
		{
			get { return m_viewerTransactionLevel; }
			set { m_viewerTransactionLevel = value; }
		}

		public int ViewerRowLevel
		{
			// One level below the viewer's transaction level, for example 2 gives 3.
			get { return m_viewerTransactionLevel + 1; }
		}

		public string ViewerModeName
		{
			get { return m_viewerModeName; }
			set { m_viewerModeName = value; }
		}

		private string m_ProtocolName;
		private int m_viewerTransactionLevel;
		private string m_viewerModeName;

		private Hashtable transFieldsUpperMap;
		private Hashtable transFieldsLowerMap;

		private ProtocolWrapper m_ProtocolWrapper = null;
		private CagPortCollectionModel m_PortCollectionModel = null;
		private string m_ViewerName = "";
		private bool m_FilterOn = false;
		private bool m_HasNotFiltering = false;
		private bool m_SkpUpdateFilterApplied = false;
		private bool m_HasNotSearching = false;
		private TreeRow m_topRow = null;
		public bool m_Deleted = false;
		private bool m_Closed = false;
		private string m_CurrentFilterString = "";
		private Hashtable m_FilterIcon = null;

		private string defaultViewerTypeName;
		private int defaultViewerTransactionLevel;

		#region Auto-Generated Members

		public ProtocolWrapper Wrapper
		{
			get { return m_ProtocolWrapper; }
		}

		#endregion

		public CagChannelSelectionModel ChannelSelectionModel
		{
			get
			{
				return (CagChannelSelectionModel)AccessChild(typeof(CagChannelSelectionModel), true);
			}
		}

		public CagPacketColumnModel PacketColumnModel
		{
			get
			{
				return (CagPacketColumnModel)AccessChild(typeof(CagPacketColumnModel), true);
			}
		}

		public CagSubPacketColumnModel SubPacketColumnModel
		{
			get
			{
				return (CagSubPacketColumnModel)AccessChild(typeof(CagSubPacketColumnModel), true);
			}
		}

		public string ProtocolName
		{
			get { return m_ProtocolName; }
		}

		public int CurrentFilterHandle
		{
			get { return m_ProtocolWrapper.CurrentFilterHandle; }
			set
			{
				// The filter string is looked up only for a new, positive handle. Setting 0 or a
				// negative handle keeps the previous string.
				if (m_ProtocolWrapper.CurrentFilterHandle != value && value > 0)
				{
					m_CurrentFilterString = CagApplicationMgr.GetInstance().ApplicationModel.GetSequence(value);
				}
				m_ProtocolWrapper.CurrentFilterHandle = value;
			}
		}

		public bool HasNotFiltering
		{
			get { return m_HasNotFiltering; }
			set { m_HasNotFiltering = value; }
		}

		public bool HasNotSearching
		{
			get { return m_HasNotSearching; }
			set { m_HasNotSearching = value; }
		}

		public bool SkpUpdateFilterApplied
		{
			get { return m_SkpUpdateFilterApplied; }
			set { m_SkpUpdateFilterApplied = value; }
		}

		public string CurrentFilterString
		{
			get { return m_CurrentFilterString; }
		}

		public string ViewerName
		{
			get { return m_ViewerName; }
			set
			{
				if (m_ViewerName != value)
				{
					m_ViewerName = value;
				}
			}
		}

		public bool FilterOn
		{
			get { return m_FilterOn; }
			set
			{
				// Observers are notified even when the value did not change.
				if (m_FilterOn != value)
				{
					m_FilterOn = value;
				}
				// Wrapper filter events are off while observers are told of the state, so their
				// reactions are not handled as filter events. It is set back to true, not to the
				// earlier value. If an observer throws, it stays false.
				m_ProtocolWrapper.HandleFilterEvents = false;
				UpdateObservers(this, new SagViewerFilterStateChanged(m_FilterOn));
				m_ProtocolWrapper.HandleFilterEvents = true;
			}
		}

		public bool FilterCancelled
		{
			get { return m_ProtocolWrapper.FilterCancelled; }
			set { m_ProtocolWrapper.FilterCancelled = value; }
		}

		public bool HandleFilterEvents
		{
			get { return m_ProtocolWrapper.HandleFilterEvents; }
			set { m_ProtocolWrapper.HandleFilterEvents = value; }
		}

		public TreeRow TopRow
		{
			get { return m_topRow; }
			// The data is copied into the existing row instead of replacing it, so anyone holding
			// TopRow sees the change. This needs Initialize to have run.
			set { m_topRow.Copy(value); }
		}

		public bool Deleted
		{
			get { return m_Deleted; }
			set { m_Deleted = value; }
		}

		public bool IsClosed
		{
			get { return m_Closed; }
			set { m_Closed = value; }
		}

		public bool IsDefaultViewer
		{
			// Without a hardware plugin the default level stays 0, so only level-0 viewers count
			// as default.
			get { return defaultViewerTransactionLevel == ViewerTransactionLevel; }
		}

		public int DefaultViewerTransactionLevel
		{
			get { return defaultViewerTransactionLevel; }
		}

		/// <summary>
		/// Default Constructor
		/// </summary>
		///
		private CagViewerModel()
		{
			// Only the level maps are created. There is no wrapper, top row or icon table.
			transFieldsUpperMap = new Hashtable();
			transFieldsLowerMap = new Hashtable();
		}

		/// <summary>
		/// This constructor creates the sub-models from the given xml node.
		/// </summary>
		/// <param name="strInternalModelName"> internal model name </param>
		/// <param name="protocolName"> protocol name </param>
		/// <param name="pcm"> port collection model </param>
		/// <param name="name"> viewer name </param>
		/// <param name="ViewerModelNode"> xml node holding the sub-model data </param>
		/// <param name="viewerTransactionLevel"> viewer transaction level </param>
		///
		public CagViewerModel(string strInternalModelName, string protocolName, CagPortCollectionModel pcm, string name, XmlNode ViewerModelNode, int viewerTransactionLevel)
		: base(strInternalModelName)
		{
			m_PortCollectionModel = pcm;
			m_ViewerName = name;
			m_ProtocolName = protocolName;
			m_viewerTransactionLevel = viewerTransactionLevel;
			transFieldsUpperMap = new Hashtable();
			transFieldsLowerMap = new Hashtable();
			CreateSubModels(ViewerModelNode);
			Initialize();
		}

		//
		// This constructor always creates the sub-models.
		//
		public CagViewerModel(string strInternalModelName, string protocolName, CagPortCollectionModel pcm, string name, int viewerTransactionLevel)
			: this(strInternalModelName, protocolName, pcm, name, true, viewerTransactionLevel)
		{
		}

		/// <summary>
		/// General Constructor
		/// </summary>
		/// <param name="name"> model name </param>
		/// <param name="createSubModels"> if true, all sub-models will be created;
		/// otherwise, users need to create each substructure by themselves </param>
		///
		public CagViewerModel(string strInternalModelName, string protocolName, CagPortCollectionModel pcm, string name, bool createSubModels, int viewerTransactionLevel)
			: base(strInternalModelName)
		{
			m_PortCollectionModel = pcm;
			m_ViewerName = name;
			m_ProtocolName = protocolName;
			m_viewerTransactionLevel = viewerTransactionLevel;
			transFieldsUpperMap = new Hashtable();
			transFieldsLowerMap = new Hashtable();
			if (createSubModels)
			{
				CreateSubModels();
			}
			Initialize();
		}

		/// <summary>
		/// Core Copy Constructor
		/// </summary>
		/// <param name="rhs"> from another object </param>
		///
		public CagViewerModel(CagViewerModel rhs)
		: base(rhs)
		{
			transFieldsUpperMap = new Hashtable();
			transFieldsLowerMap = new Hashtable();
			// Initialize reads the port collection and protocol and builds the protocol wrapper
			// that Copy sets the filter handle on.
			m_PortCollectionModel = rhs.m_PortCollectionModel;
			m_ProtocolName = rhs.m_ProtocolName;
			Initialize();
			Copy(rhs);
		}

		/// <summary>
		/// public implementation of Dispose pattern callable by consumers.
		/// </summary>
		///
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Virtual dispose method.
		/// </summary>
		/// <param name="disposing">boolean indicating whether to dispose managed objects.</param>
		///
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Dispose managed objects.
				if (m_ProtocolWrapper != null)
				{
					m_ProtocolWrapper.Dispose();
					m_ProtocolWrapper = null;
				}

				if (m_FilterIcon != null)
				{
					m_FilterIcon.Clear();
					m_FilterIcon = null;
				}
			}

			// Call Dispose on the base class.
			base.Dispose(disposing);
		}

		/// <summary>
		/// Create all the submodels;
		/// derived classes call this if they do not want to call CreateSubModels for base class
		/// </summary>
		///
		protected void CreateSubModels()
		{
			Add(new CagChannelSelectionModel("ChannelSelectionModel", m_ProtocolName, m_PortCollectionModel));
			Add(new CagPacketColumnModel("PacketColumnModel", m_ProtocolName, m_PortCollectionModel));
			Add(new CagSubPacketColumnModel("SubPacketColumnModel", m_ProtocolName));
			Add(new CagGlobalViewerPreferencesModel("GlobalViewerPreferencesModel", m_ProtocolName));
			Add(new CagViewerDecodeModel("ViewerDecodeModel", m_ProtocolName));
			Add(new CagPacketColorCollectionModel("PacketColorCollectionModel"));
			Add(new CagChannelColorModel("ChannelColorModel", m_ProtocolName));
			Add(new CagChannelColorModelFG("ChannelColorModelFG", m_ProtocolName));
			Add(new CagMetricsFieldModel("MetricsFieldModel", m_ProtocolName, m_PortCollectionModel));
			Add(new CagPayloadViewSettingsModel("PayloadViewSettingsModel", m_ProtocolName, this));
			// Runs after every Add, since the instance load overload reads all sub-models through
			// their properties. It uses m_ProtocolName, so that must be set first.
			LoadPropertiesFromFile(null);
		}

		protected void CreateSubModels(XmlNode ViewerModelNode)
		{
			// Sub-models are built only from this node, and no layout file is loaded. Every Add
			// relies on m_ProtocolName and m_PortCollectionModel already being set.
			XmlNode ModelNode = ViewerModelNode.SelectSingleNode("ChannelSelectionModel");
			Add(new CagChannelSelectionModel("ChannelSelectionModel", m_ProtocolName, m_PortCollectionModel, ModelNode));
			ModelNode = ViewerModelNode.SelectSingleNode("PacketColumnModel");
			Add(new CagPacketColumnModel("PacketColumnModel", m_ProtocolName, m_PortCollectionModel, ModelNode));
			ModelNode = ViewerModelNode.SelectSingleNode("SubPacketColumnModel");
			Add(new CagSubPacketColumnModel("SubPacketColumnModel", m_ProtocolName, ModelNode));
			ModelNode = ViewerModelNode.SelectSingleNode("GlobalViewerPreferencesModel");
			Add(new CagGlobalViewerPreferencesModel("GlobalViewerPreferencesModel", m_ProtocolName, ModelNode));
			ModelNode = ViewerModelNode.SelectSingleNode("ViewerDecodeModel");
			Add(new CagViewerDecodeModel("ViewerDecodeModel", m_ProtocolName, ModelNode));
			ModelNode = ViewerModelNode.SelectSingleNode("PacketColorCollectionModel");
			Add(new CagPacketColorCollectionModel("PacketColorCollectionModel", m_ProtocolName, ModelNode));
			ModelNode = ViewerModelNode.SelectSingleNode("ChannelColorModel");
			Add(new CagChannelColorModel("ChannelColorModel", m_ProtocolName, ModelNode));
			ModelNode = ViewerModelNode.SelectSingleNode("ChannelColorModelFG");
			Add(new CagChannelColorModelFG("ChannelColorModelFG", m_ProtocolName, ModelNode));
			ModelNode = ViewerModelNode.SelectSingleNode("MetricsFieldModel");
			Add(new CagMetricsFieldModel("MetricsFieldModel", m_ProtocolName, m_PortCollectionModel, ModelNode));
			ModelNode = ViewerModelNode.SelectSingleNode("PayloadViewSettingsModel");
			Add(new CagPayloadViewSettingsModel("PayloadViewSettingsModel", m_ProtocolName, this, ModelNode));
		}

		/// <summary>
		/// Initializes the class members.
		/// </summary>
		///
		protected void Initialize()
		{
			CagApplicationModel appModel = CagApplicationMgr.GetInstance().ApplicationModel;

			m_ProtocolWrapper = new ProtocolWrapper(this);
			m_topRow = new TreeRow();
			m_FilterIcon = new Hashtable();

			// With no plugin, the default type name stays null and the default level stays 0.
			IAnalyzerHardware hardwarePlugin = HelperFunctions.GetHardwarePlugin(m_PortCollectionModel, m_ProtocolName);
			if (hardwarePlugin != null)
				hardwarePlugin.DefaultViewerProperties(out defaultViewerTypeName, out defaultViewerTransactionLevel);
		}

		/// <summary>
		/// Copy all internal member variables from one object to another.
		/// </summary>
		/// <param name="rhs"> the right hand side object </param>
		///
		public void Copy(CagViewerModel rhs)
		{
			m_ViewerName = rhs.m_ViewerName;
			m_ProtocolName = rhs.m_ProtocolName;
			m_PortCollectionModel = rhs.m_PortCollectionModel;

			m_FilterOn = rhs.m_FilterOn;

			// The search and filter flags are taken from rhs only when its filter is on. Otherwise
			// this model keeps its own values.
			if (m_FilterOn)
			{
				m_HasNotSearching = rhs.m_HasNotSearching;
				m_HasNotFiltering = rhs.m_HasNotFiltering;
			}

			m_SkpUpdateFilterApplied = rhs.m_SkpUpdateFilterApplied;

			// The handle goes through the setter, which may look up a string. The next line must
			// stay after it so that rhs's string wins.
			CurrentFilterHandle = rhs.CurrentFilterHandle;
			m_CurrentFilterString = rhs.m_CurrentFilterString;

			if (m_FilterIcon == null)
			{
				m_FilterIcon = new Hashtable();
			}
			// Icons are rebuilt through SetFilterIconState into a cleared table, so each entry is
			// a new CagFilterIcon and not shared with rhs. rhs.m_FilterIcon must not be null.
			m_FilterIcon.Clear();
			foreach (string strIcon in rhs.m_FilterIcon.Keys)
			{
				CagFilterIcon icon = rhs.m_FilterIcon[strIcon] as CagFilterIcon;
				SetFilterIconState(strIcon, icon.bIconPushed, icon.bIconEnabled);
			}
			m_viewerModeName = rhs.ViewerModeName;
			m_viewerTransactionLevel = rhs.ViewerTransactionLevel;
		}

		/// <summary>
		/// Polymorphic assignment operator.
		/// It assigns one object to another object of either the derived class,
		/// or can be a base CagModelBase type. It also checks for self-assignment.
		/// </summary>
		/// <param name="rhs"> the right hand side object being copied </param>
		///
		public void ShallowAssignment(CagViewerModel lhs, CagViewerModel rhs)
		{
			// check for self-assignment
			if (lhs != rhs)
			{
				// The fields are copied before the base class assigns its part.
				lhs.Copy(rhs);
				base.ShallowAssignment(lhs, rhs);
			}
		}

		/// <summary>
		/// Polymorphic assignment operator.
		/// It assigns one object to another object of either the derived class,
		/// or can be a base CagModelBase type. It also checks for self-assignment.
		/// </summary>
		/// <param name="lhs"> the left hand side object object being changed </param>
		/// <param name="rhs"> the right hand side object being copied </param>
		///
		public override void ShallowAssignment(CagModelBase lhs, CagModelBase rhs)
		{
			CagViewerModel left = (CagViewerModel)lhs;
			CagViewerModel right = (CagViewerModel)rhs;

			// check for self-assignment
			if (left != right)
			{
				left.Copy(right);
				base.ShallowAssignment(left, right);
			}
		}

		/// <summary>
		/// Polymorphic clone method.
		/// It creates an instance of the derived class into a base class pointer and returns it.
		/// </summary>
		/// <param name="bCopyModelData">
		///		Optionally, copy all internal member variables down all the way to this model's
		///		base class instance. Be aware that specific implementations of this function
		///		must satisfy this constraint.
		/// </param>
		/// <returns>
		///		Base type CagModelBase pointer to cloned instance of the derived class that overrides
		///		this function.
		/// </returns>
		///
		public override CagModelBase PolymorphicClone(bool bCopyModelData)
		{
			if (bCopyModelData)
			{
				// invokes copy constructor with this instance as the right hand side
				return new CagViewerModel(this);
			}
			// invokes the other constructor which will create new objects, not copy the internal ones
			return new CagViewerModel(m_strInternalModelName, m_ProtocolName, m_PortCollectionModel, m_ViewerName, false, m_viewerTransactionLevel);
		}

		public static string FactoryViewerDefaultPath(string ProtocolName)
		{
			string resourcePath = @"\Applications\ProtocolAnalyzer";
			// Spaces in the protocol name become underscores. For example, directory C:\Cfg and
			// protocol "My Bus" give C:\Cfg\My_Bus. Null is returned if that directory does not
			// exist.
			string viewerPath = CagHKLMRegistryMgr.GetInstance().ReadFromRegistry(resourcePath, "ViewerConfigurationDirectory", "") + @"\" + ProtocolName.Replace(" ", "_");
			if (viewerPath != null)
			{
				if (Directory.Exists(viewerPath))
					return viewerPath;
			}
			return null;
		}

		public static string ViewerDefaultPath(string ProtocolName)
		{
			string resourcePath = @"\Applications\ProtocolAnalyzer";
			// Same path rule as FactoryViewerDefaultPath.
			string viewerPath = CagHKLMRegistryMgr.GetInstance().ReadFromRegistry(resourcePath, "ViewerConfigurationDirectory", "") + @"\" + ProtocolName.Replace(" ", "_");
			if (viewerPath != null)
			{
				if (Directory.Exists(viewerPath))
					return viewerPath;
			}
			return null;
		}

		public static string FactoryDefaultViewerLayoutFile(string ProtocolName)
		{
			string viewerPath = FactoryViewerDefaultPath(ProtocolName);
			string defaultViewerFile = null;
			// For example C:\Cfg\My_Bus\Factory_Default.vly. The file itself is not checked. A
			// missing file makes the load fail, and the error is swallowed there.
			if (viewerPath != null)
				defaultViewerFile = string.Concat(viewerPath, Path.DirectorySeparatorChar, @"Factory_Default.vly");
			return defaultViewerFile;
		}

		/// <summary>
		/// Translate row level into ESW level
		/// </summary>
		/// <param name="rowLevel"></param>
		/// <returns></returns>
		public int TranslateIntoESWLevel(int rowLevel)
		{
			// Row levels count down from the viewer's transaction level. With level 3, row 1 gives
			// 3 and row 5 gives -1, which is clamped to 0.
			int eswRowLevel = m_viewerTransactionLevel - rowLevel + 1;
			return Math.Max(eswRowLevel, 0);
		}

		public int TranslateIntoRowLevel(int transactionLevel)
		{
			// The same formula as above but without the clamp. It is its own inverse: with level
			// 3, transaction level 3 gives row 1, and row 1 gives 3.
			return m_viewerTransactionLevel - transactionLevel + 1;
		}

		/// <summary>
		/// Creates the dependent model's internal data members.
		/// Dependent models are those whose internal data is dependent
		/// on the internal data of another models.
		/// </summary>
		///
		public override void CreateDependentModelData()
		{
		}

		/// <summary>
		/// Registers observers with models for model->view connections.
		/// </summary>
		///
		public override void LinkModelObservers()
		{
		}

		public object GetFeature(string featureName)
		{
			object resultFromHW = null;
			IAnalyzerHardware analyzerLib = HelperFunctions.GetHardwarePlugin(m_PortCollectionModel, m_ProtocolName);
			if (analyzerLib != null)
			{
				resultFromHW = analyzerLib.GetFeature(featureName);
			}
			return resultFromHW;
		}

		public int ActiveSourceHandle()
		{
			// Returns the source handle of the first port for this protocol, or -1 when the
			// protocol has none.
			ArrayList srcHandleList = m_PortCollectionModel.GetProtocolSourceHandles(m_ProtocolName);
			if (srcHandleList.Count > 0)
			{
				foreach (int handle in srcHandleList)
				{
					CagPortModel portModel = m_PortCollectionModel.GetPortModel(handle);
					return portModel.SourceHandle;
				}
			}

			return -1;
		}

		/// <summary>
		/// Print out internal data for debugging purposes.
		/// </summary>
		///
		public override void DisplayInformation()
		{
			base.DisplayInformation();
		}

		public void CancelAnalysis()
		{
			// Cancel current analysis operation
			Array arrSrc = ChannelSelectionModel.GetActiveSourceArray();
			// Only sources that are active in the channel selection are cancelled.
			foreach (int handle in arrSrc)
			{
				CagPortModel srcModel = m_PortCollectionModel.GetPortModel(handle);
				srcModel.CancelAnalysis();
			}
		}

		public void ClearFilter()
		{
			// Clear filter on all sources
			Array arrSrc = ChannelSelectionModel.GetActiveSourceArray();
			foreach (int handle in arrSrc)
			{
				CagPortModel srcModel = m_PortCollectionModel.GetPortModel(handle);
				srcModel.ClearFilter();
			}
			// The wrapper handle is set directly, bypassing the CurrentFilterHandle setter, so
			// CurrentFilterString keeps the last filter text.
			m_ProtocolWrapper.CurrentFilterHandle = 0;
		}

		//Count number of records
		public int CountRecords(int SearchHandle)
		{
			// Each active data source is searched on its own, and the counts are summed. When a
			// port model is missing, the time stamp, start source and start record from the
			// previous source are reused. For the first source these start as 0, the wrapper's
			// StartSourceHandle and 0.
			Int64 TimeStamp = 0;
			int StartSrc = m_ProtocolWrapper.StartSourceHandle;
			int StartSrcRecord = 0;
			int backwards = 0;
			Array srcArray = ChannelSelectionModel.GetActiveDataSourceArray();
			// Channels are taken by the same index as sources, so both arrays must be the same
			// length and in the same order.
			Array srcChanlArray = ChannelSelectionModel.GetActiveChannelsArray();
			int grandResultCount = 0;
			// Need to loop over all of the sources still.
			for (int i = 0, upperBoundary = srcArray.Length; i < upperBoundary; i++)
			{
				Array oneSrcArray = new int[1];
				oneSrcArray.SetValue(srcArray.GetValue(i), 0);
				Array oneChnlArray = new int[1];
				oneChnlArray.SetValue(srcChanlArray.GetValue(i), 0);
				CagPortModel portModel = m_PortCollectionModel.GetPortModel(Convert.ToInt32(srcArray.GetValue(i)));
				if (portModel != null)
				{
					TimeStamp = portModel.FirstSourceTime;
					StartSrcRecord = portModel.StartRecord;
					StartSrc = portModel.SourceHandle;
					// When the port holds exactly one packet, the search starts one record
					// earlier.
					if (portModel.NumPackets == 1)
						StartSrcRecord--;
				}
				ArrayList DecodedPacketList = new ArrayList();
				// A COMException only drops this source's count. The list stays empty and the loop
				// goes on with the next source.
				try
				{
					m_ProtocolWrapper.SearchRecords(oneSrcArray, oneChnlArray, TimeStamp, StartSrc, StartSrcRecord, backwards, SearchHandle, ref DecodedPacketList);
				}
				catch (COMException)
				{
				}

				// The count is carried in the first 32 bits of the first returned packet. The
				// bytes are read at bit offsets 0, 8, 16 and 24, then joined into one value. A
				// source that returns no packet adds 0.
				if (DecodedPacketList.Count > 0)
				{
					DecodedPacket packet = (DecodedPacket)DecodedPacketList[0];
					byte[] packageBits = packet.BitStream;
					byte[] byteArray = new byte[4];
					int idx = 0;
					for (int bitOffset = 0; bitOffset < 32; bitOffset += 8)
					{
						byteArray[idx++] = GlobalFunctions.BitArrayToByte(packageBits, bitOffset);
					}
					grandResultCount += (int)GlobalFunctions.ByteArrayToDWord(byteArray, 0, true);
				}
			}

			return grandResultCount;
		}

		/// <summary>
		/// Search and build resulting packets
		/// </summary>
		public void SearchRecords(Array srchSrcArray, long timestamp, int StartSrc,
								  int StartSrcRecord, int Backwards, int SearchHandle, ref ArrayList List)
		{
			Array srcArray = ChannelSelectionModel.GetActiveDataSourceArray(srchSrcArray);
			Array srcChlArray = ChannelSelectionModel.GetActiveChannelsArray(srchSrcArray);

			// When none of the requested sources is active, List is left as it was.
			if (srcArray.Length > 0)
				m_ProtocolWrapper.SearchRecords(srcArray, srcChlArray, timestamp, StartSrc, StartSrcRecord, Backwards, SearchHandle, ref List);
		}

		/// <summary>
		/// Write viewer data using XmlTextWriter.
		/// </summary>
		/// <param name="writer"> the xml text writer to write to </param>
		///
		public override void PersistWithXML(XmlTextWriter writer)
		{
			// Only these four values are written here. Sub-models persist themselves.
			writer.WriteElementString("ViewerName", m_ViewerName);
			writer.WriteElementString("ProtocolName", m_ProtocolName);
			writer.WriteElementString("ViewerModeName", m_viewerModeName);
			writer.WriteElementString("ViewerTransactionLevel", m_viewerTransactionLevel.ToString());
		}

		/// <summary>
		/// Set filter state.
		/// </summary>
		/// <param name="strIcon"> the icon name </param>
		/// <param name="bPushed"> push state </param>
		/// <param name="bEnabled"> enable state </param>
		/// <returns> none </returns>
		///
		public void SetFilterIconState(string strIcon, bool bPushed, bool bEnabled)
		{
			// A new name is added and a known name is updated in place.
			if (!m_FilterIcon.Contains(strIcon))
			{
				m_FilterIcon.Add(strIcon, new CagFilterIcon(bPushed, bEnabled));
			}
			else
			{
				((CagFilterIcon)m_FilterIcon[strIcon]).bIconPushed = bPushed;
				((CagFilterIcon)m_FilterIcon[strIcon]).bIconEnabled = bEnabled;
			}
		}

		/// <summary>
		/// Get filter state.
		/// </summary>
		/// <param name="strIcon"> the icon name </param>
		/// <param name="bPushed"> push state </param>
		/// <param name="bEnabled"> enable state </param>
		/// <returns> true if the icon is known; otherwise false </returns>
		///
		public bool GetFilterIconState(string strIcon, ref bool bPushed, ref bool bEnabled)
		{
			// bPushed and bEnabled are left unchanged when the icon is unknown.
			if (m_FilterIcon.Contains(strIcon))
			{
				bPushed = ((CagFilterIcon)m_FilterIcon[strIcon]).bIconPushed;
				bEnabled = ((CagFilterIcon)m_FilterIcon[strIcon]).bIconEnabled;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Check filter against all packets.
		/// </summary>
		/// <param name="filterHandle"> the filter index </param>
		/// <returns> none </returns>
		///
		public void CheckFilter(int filterHandle)
		{
			m_ProtocolWrapper.CheckFilter(filterHandle);
		}

		public void SavePropertiesToFile(string fileName,
										 bool saveGeneral,
										 bool saveColumns,
										 bool saveColors,
										 bool saveDecode,
										 bool savePayloadViewSettings,
										 CagGlobalViewerPreferencesModel gvpm,
										 CagViewerDecodeModel vdm,
										 CagPacketColorCollectionModel pccm,
										 CagChannelColorModel ccm,
										 CagChannelColorModelFG ccmFG,
										 CagPacketColumnModel pcm,
										 CagSubPacketColumnModel spcm,
										 CagPayloadViewSettingsModel payloadViewModel)
		{
			StreamWriter CopyFile = null;

			#region Open Copy File
			// A null name writes the protocol's layout file in isolated storage, replacing any
			// earlier one. The load overload with a null name reads this file.
			if (fileName == null)
			{
				// No file location. Put it in isolated storage. This case should not happen as there is always a file location
				IsolatedStorageFile Store = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null);

				string sFileName = ProtocolName + ".vly";

				IsolatedStorageFileStream FileStream = new IsolatedStorageFileStream(sFileName, FileMode.Create, Store);
				CopyFile = new StreamWriter(FileStream);
			}
			else
			{
				if (File.Exists(fileName))
				{
					// A read-only target is reported and nothing is written.
					if ((File.GetAttributes(fileName) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
					{
						const string title = "Save As";
						string msg = fileName + " is set to ReadOnly.\n\nPlease change the attribute before overwriting the file and try again.";
						MessageBox.Show(Form.ActiveForm, msg, title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
						return;
					}
					else
					{
						FileStream fstream = null;
						StreamReader reader = null;
						bool bFactoryDefault = false;

						try
						{
							fstream = File.OpenRead(fileName);
							reader = new StreamReader(fstream);

							XmlDocument xmlDoc = new XmlDocument();
							xmlDoc.XmlResolver = null;
							xmlDoc.Load(reader);

							// A file with a FactoryDefault element is reported and left unchanged.
							// If the existing file cannot be parsed, the error is ignored and the
							// file is overwritten.
							XmlNode unique_node = xmlDoc.SelectSingleNode("ApplicationProperties");
							XmlNode FactoryDefault_node = unique_node.SelectSingleNode("FactoryDefault");

							if (FactoryDefault_node != null)
							{
								bFactoryDefault = true;

								const string title = "Save As";
								string msg = fileName + " is a default layout file.\n\nIt cannot be modified.";
								MessageBox.Show(Form.ActiveForm, msg, title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
							}
						}
						catch (Exception)
						{
						}

						finally
						{
							if (reader != null)     // Close original XML File
								reader.Close();

							if (fstream != null)
								fstream.Close();
						}

						if (bFactoryDefault)
							return;
					}
				}

				CopyFile = new StreamWriter(fileName);
			}
			#endregion

			XmlTextWriter writer = new XmlTextWriter(CopyFile);

			writer.WriteStartElement("ApplicationProperties");

			writer.WriteElementString("Version", "1.0");

			CagApplicationModel m = CagApplicationMgr.GetInstance().ApplicationModel;
			// Port remapping is always written, whatever sections are chosen, because loading
			// reads colors and columns through it.
			CagPortRemappingCollectionModel pm = new CagPortRemappingCollectionModel("PortRemappingCollectionModel",
																					 m.PortCollectionModel);
			pm.BroadcastPersistWithXML(writer);

			if (saveGeneral)
			{
				gvpm.BroadcastPersistWithXML(writer);
			}

			if (saveColors)
			{
				pccm.BroadcastPersistWithXML(writer);
				ccm.BroadcastPersistWithXML(writer);
				ccmFG.BroadcastPersistWithXML(writer);
			}

			if (saveColumns)
			{
				// Columns are wrapped with the protocol name. Loading checks that name before
				// applying them.
				writer.WriteStartElement("ViewerPreferences");

				writer.WriteElementString("ProtocolName", m_ProtocolName);

				pcm.BroadcastPersistWithXML(writer);
				spcm.BroadcastPersistWithXML(writer);

				writer.WriteEndElement();
			}

			if (saveDecode)
			{
				vdm.BroadcastPersistWithXML(writer);
			}

			if (savePayloadViewSettings)
			{
				payloadViewModel.BroadcastPersistWithXML(writer);
			}

			writer.WriteEndElement();

			CopyFile.Flush();
			CopyFile.Close();
		}

		public void SavePropertiesToFile(string fileName,
										 bool saveGeneral,
										 bool saveColumns,
										 bool saveColors,
										 bool saveDecode,
										 bool savePayloadViewSettings)
		{
			SavePropertiesToFile(fileName, saveGeneral, saveColumns, saveColors, saveDecode, savePayloadViewSettings,
								 this.GlobalViewerPreferencesModel,
								 this.ViewerDecodeModel,
								 this.PacketColorCollectionModel,
								 this.ChannelColorModel,
								 this.ChannelColorModelFG,
								 this.PacketColumnModel,
								 this.SubPacketColumnModel,
								 this.PayloadViewSettingsModel);
		}

		public static void LoadPropertiesFromFile(string fileName,
												  string ProtocolName_p,
												  bool loadGeneral,
												  bool loadColumns,
												  bool loadColors,
												  bool loadDecode,
												  bool loadPayloadViewSettings,
												  CagGlobalViewerPreferencesModel gvpm,
												  CagViewerDecodeModel vdm,
												  CagPacketColorCollectionModel pccm,
												  CagChannelColorModel ccm,
												  CagChannelColorModelFG ccmFG,
												  CagPacketColumnModel pcm,
												  CagSubPacketColumnModel spcm,
												  CagPayloadViewSettingsModel payloadViewModel)
		{
			FileStream fstream = null;
			StreamReader reader = null;

			try
			{
				// A null name means the per-user, per-assembly isolated store. If the protocol's
				// file is not there yet, the factory default layout is used. If there is no
				// factory directory, nothing is loaded.
				if (fileName == null)
				{
					// Load the layout file from isolated storage
					IsolatedStorageFile Store = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null);
					string sFileName = ProtocolName_p + ".vly";

					if (Store.GetFileNames(sFileName).Length == 0)
					{
						// This is the first time we're loading the viewer for this protocol.
						// load the default layout file.
						fileName = FactoryDefaultViewerLayoutFile(ProtocolName_p);
						if (fileName == null)
							return;

						fstream = File.OpenRead(fileName);
						reader = new StreamReader(fstream);
					}
					else
					{
						IsolatedStorageFileStream FileStream = new IsolatedStorageFileStream(sFileName,
							FileMode.Open, FileAccess.Read, FileShare.Read, Store);
						reader = new StreamReader(FileStream);
					}
				}
				else
				{
					// A named file that does not exist is ignored without any message.
					if (File.Exists(fileName))
					{
						fstream = File.OpenRead(fileName);
						reader = new StreamReader(fstream);
					}
					else
					{
						return;
					}
				}

				XmlDocument xmlDoc = new XmlDocument();
				// With no resolver, external references in the layout file are not fetched.
				xmlDoc.XmlResolver = null;
				xmlDoc.Load(reader);

				XmlNode unique_node = xmlDoc.SelectSingleNode("ApplicationProperties");
				XmlNode sub_node = null;

				// gvpm and vdm are used without a null check. Any exception stops loading
				// silently, and sections already read stay applied.
				if (loadGeneral)
				{
					sub_node = unique_node.SelectSingleNode("GlobalViewerPreferencesModel");
					if (sub_node != null)
						gvpm.ReadFromXML(sub_node);
				}

				if (loadDecode)
				{
					sub_node = unique_node.SelectSingleNode("ViewerDecodeModel");
					if (sub_node != null)
						vdm.ReadFromXML(sub_node);
				}

				// read port remapping
				sub_node = unique_node.SelectSingleNode("PortRemappingCollectionModel");
				// for file < 1.2, there is no such node, so don't abort.
				CagPortRemappingCollectionModel pm = new CagPortRemappingCollectionModel(
					"PortRemappingCollectionModel", sub_node);

				if (loadColors)
				{
					if (pccm != null)
					{
						sub_node = unique_node.SelectSingleNode("PacketColorCollectionModel");
						if (sub_node != null)
						{
							pccm.GetPacketColorModel(ProtocolName_p);
							pccm.ReadFromXML(sub_node);
						}
					}

					if (ccm != null)
					{
						sub_node = unique_node.SelectSingleNode("ChannelColorModel");
						if (sub_node != null)
							ccm.ReadFromXML(sub_node, pm);
					}

					if (ccmFG != null)
					{
						sub_node = unique_node.SelectSingleNode("ChannelColorModelFG");
						if (sub_node != null)
							ccmFG.ReadFromXML(sub_node, pm);
					}
				}

				if (loadColumns)
				{
					sub_node = unique_node.SelectSingleNode("ViewerPreferences");
					if (sub_node != null)
					{
						XmlNode prot_node = sub_node.SelectSingleNode("ProtocolName");
						// Columns are applied only when the saved ProtocolName matches this
						// protocol. Layouts saved for another protocol leave the columns
						// unchanged.
						if (prot_node != null && prot_node.InnerText == ProtocolName_p)
						{
							if (pcm != null)
							{
								XmlNode node = sub_node.SelectSingleNode("PacketColumnModel");
								if (node != null)
									pcm.ReadFromXML(node, pm);
							}

							if (spcm != null)
							{
								XmlNode node = sub_node.SelectSingleNode("SubPacketColumnModel");
								if (node != null)
									spcm.ReadFromXML(node);
							}
						}
					}
				}
				if (loadPayloadViewSettings && payloadViewModel != null)
				{
					sub_node = unique_node.SelectSingleNode("PayloadViewSettingsModel");
					if (sub_node != null)
						payloadViewModel.FromXml(sub_node);
				}
			}
			catch (Exception)
			{
			}

			finally
			{
				if (reader != null)     // Close original XML File
					reader.Close();

				if (fstream != null)
					fstream.Close();
			}
		}

		public static void LoadPropertiesFromFile(string fileName,
												  string ProtocolName_p,
												  CagGlobalViewerPreferencesModel gvpm,
												  CagViewerDecodeModel vdm,
												  CagPacketColorCollectionModel pccm,
												  CagChannelColorModel ccm,
												  CagChannelColorModelFG ccmFG,
												  CagPacketColumnModel pcm,
												  CagSubPacketColumnModel spcm,
												  CagPayloadViewSettingsModel payloadViewModel)
		{
			LoadPropertiesFromFile(fileName, ProtocolName_p, true, true, true, true, true, gvpm, vdm, pccm, ccm, ccmFG, pcm, spcm, payloadViewModel);
		}

		public void LoadPropertiesFromFile(string fileName,
										   bool loadGeneral,
										   bool loadColumns,
										   bool loadColors,
										   bool loadDecode,
										   bool loadPayloadViewSettings)
		{
			CagApplicationModel m = CagApplicationMgr.GetInstance().ApplicationModel;

			LoadPropertiesFromFile(fileName, m_ProtocolName, loadGeneral, loadColumns, loadColors, loadDecode, loadPayloadViewSettings,
								   this.GlobalViewerPreferencesModel,
								   this.ViewerDecodeModel,
								   this.PacketColorCollectionModel,
								   this.ChannelColorModel,
								   this.ChannelColorModelFG,
								   this.PacketColumnModel,
								   this.SubPacketColumnModel,
								   this.PayloadViewSettingsModel);
		}

		public void LoadPropertiesFromFile(string fileName)
		{
			LoadPropertiesFromFile(fileName, true, true, true, true, true);
		}

		public int GetTransFieldsUpper(int transLevel)
		{
			// Levels not yet computed by UpdateTransactionFields return 0.
			if (transFieldsUpperMap.ContainsKey(transLevel))
				return (int)transFieldsUpperMap[transLevel];
			return 0;
		}

		public int GetTransFieldsLower(int transLevel)
		{
			if (transFieldsLowerMap.ContainsKey(transLevel))
				return (int)transFieldsLowerMap[transLevel];
			return 0;
		}

		// assemble the upper/lower bits of all the visible channels for each transaction level
		// and call protocolWrapper's SetTransactionFields.
		public void UpdateTransactionFields(bool raiseUpdateEvent)
		{
			CagApplicationModel appModel = CagApplicationMgr.GetInstance().ApplicationModel;
			// Sources come from the application's port collection, not the one passed to this
			// viewer.
			ArrayList srcHList = appModel.PortCollectionModel.GetProtocolSourceHandles(this.ProtocolName);
			IAnalyzerHardware hwPlugin = CagPluginMgr.GetInstance().GetPlugin((m_ProtocolWrapper.ModuleType).ToString());
			// Levels run from ViewerTransactionLevel down to 1, so level 0 never gets fields. Each
			// source's masks are ORed together, and the same combined value is sent to every
			// source.
			for (int i = this.ViewerTransactionLevel; i > 0; i--)
			{
				int auValue = 0;
				int alValue = 0;
				foreach (int srcH in srcHList)
				{
					int uValue = 0;
					int lValue = 0;
					HelperFunctions.GetCombinedTransField(srcH, i, this.PacketColumnModel, hwPlugin, ref uValue, ref lValue);
					auValue |= uValue;
					alValue |= lValue;
				}
				// The values are kept for GetTransFieldsUpper and GetTransFieldsLower.
				transFieldsUpperMap[i] = auValue;
				transFieldsLowerMap[i] = alValue;
				foreach (int srcH in srcHList)
				{
					m_ProtocolWrapper.SetTransactionFields(srcH, i, auValue, alValue, raiseUpdateEvent);
				}
			}
		}
	}
}
