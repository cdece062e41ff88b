using System;
using System.Collections;
using System.Diagnostics;
using System.Xml;



using Agilent.BRARENIA.SPT.Tools;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
	#region Structures used by viewer collection model
	public struct SagViewerAdded
	{
		public string ViewerName;
		public SagViewerAdded(string ViewerName_p)
		{
			ViewerName = ViewerName_p;
		}
	}
	
	public struct SagViewerRemoved
	{
		public string ViewerName;
		public SagViewerRemoved(string ViewerName_p)
		{
			ViewerName = ViewerName_p;
		}
	}
	public struct SagViewerBeingRemoved
	{
		public string ViewerName;
		public SagViewerBeingRemoved(string ViewerName_p)
		{
			ViewerName = ViewerName_p;
		}
	}
	
	public struct SagActiveViewerChanged
	{
		public string ViewerName;
		public SagActiveViewerChanged(string ViewerName_p)
		{
			ViewerName = ViewerName_p;
		}
	}
	
	public struct SagViewerNameChanged
	{
		public string OldViewerName;
		public string NewViewerName;
		public SagViewerNameChanged(string OldViewerName_p, string NewViewerName_p)
		{
			OldViewerName = OldViewerName_p;
			NewViewerName = NewViewerName_p;
		}
	}
	
	public struct SagViewerAnalysisStarted
	{
		public string StatusString;
		public SagViewerAnalysisStarted(string StatusString_p)
		{
			StatusString = StatusString_p;
		}
	}
	
	public struct SagViewerAnalysisComplete
	{
		public string StatusString;
		public SagViewerAnalysisComplete(string StatusString_p)
		{
			StatusString = StatusString_p;
		}
	}
	
	/* Used when user double-clicks file in protocol Listing window or files explorer*/
	public struct SagViewerFileLoadNeeded
	{
		public string FileName;
		public SagViewerFileLoadNeeded(string FileName_p)
		{
			FileName = FileName_p;
		}
	}

	public struct SagViewerClosed
	{
		public string ViewerName;
		public SagViewerClosed(string ViewerName_p)
		{
			ViewerName = ViewerName_p;
		}
	}


	#endregion

	// ==============================================================
	/// <summary>
	/// The model representing the collection of Listing objects.
	/// </summary>
	// ==============================================================
	public class CagViewerCollectionModel : CagPersistableModelBase, IagObserver
	{
		/// <summary>
		/// Fallback base name, used until AddViewer or DuplicateViewer sets a mode-specific one.
		/// </summary>
		protected const string DEFAULT_BASE_NAME = "Listing-";

		private CagPortCollectionModel m_PortCollectionModel = null;

		private CagUniqStrList	m_UniqStrList = null;


		private CagViewerModel m_ActiveViewer = null;

		//
		// Externally settable state, used for passing
		// through EventMessages when asked to by Controller
		//
		private string m_StatusString = "";
		
		#region CagViewerCollectionModel Lifecycle
		// ==========================================================================
		/// <summary>
		/// Private constructor to prevent clients from calling the default constructor.
		/// </summary>
		// ==========================================================================
		private CagViewerCollectionModel() {}

		// ==========================================================================
		/// <summary>
		/// This is for the creation of a new model class.
		/// It is used by the Clone method. 
		/// </summary>
		/// <param name="strInternalModelName"></param> 
		// ==========================================================================
		public CagViewerCollectionModel(string strInternalModelName) : base(strInternalModelName) { }

		// ==========================================================================
		/// <summary>
		/// The copy constructor.
		/// </summary>
		/// <param name="rhs"></param> 
		// ==========================================================================
		public CagViewerCollectionModel(CagViewerCollectionModel rhs) : base(rhs) 
		{
			Copy(rhs);
		}

		public void Copy(CagViewerCollectionModel rhs)
		{

		}

		// ================================================================================
		/// <summary>
		/// This method simply copies the values of one object's data members 
		/// in to the other, and then calls the ShallowAssignment method of 
		/// its superclass
		/// </summary>
		/// <param name="lhs">The object being assigned to</param>
		/// <param name="rhs">The right hand side of the copy</param>
		// ================================================================================
		public void ShallowAssignment(CagViewerCollectionModel lhs, CagViewerCollectionModel rhs)
		{
			Debug.Assert(lhs != null && rhs != null);
			if(lhs != rhs)
			{
				lhs.Copy(rhs);
				base.ShallowAssignment(lhs, rhs);
			}
		}
		public override void ShallowAssignment(CagModelBase lhs, CagModelBase rhs)
		{
			CagViewerCollectionModel left = (CagViewerCollectionModel)lhs;
			CagViewerCollectionModel right = (CagViewerCollectionModel)rhs;

			Debug.Assert(left != null && right != null);
			if(left != right)
			{
				left.Copy(right);
				base.ShallowAssignment(left, right);
			}
		}

		// ================================================================================
		/// <summary>
		/// The dynamic/legacy clone method.
		/// This method is what creates the actual clone.
		/// </summary>
		/// <param name="bCopyModelData">
		/// copy model data?
		/// false = Create new instance
		/// true = Create copy instance
		/// </param> 
		// ================================================================================
		public override CagModelBase PolymorphicClone(bool bCopyModelData)
		{
			if(bCopyModelData)
				return new CagViewerCollectionModel(this);
			return new CagViewerCollectionModel(m_strInternalModelName);
		}

		public void InitializeDefaultViewers()
		{
			InitializeDefaultViewers(false, -1, null);
		}

		/// <summary>
		/// Keeps one viewer per distinct protocol on the ports: drops viewers whose protocol is
		/// gone and adds any that are missing. Existing viewers keep their level and name.
		/// </summary>
		public void InitializeDefaultViewers(bool useSelectedValues, int selectedTransLevel, string selectedViewerName)
		{
			// Collect all of the different protocolNames in the port collection, store in set
			int numProtocols = 0;
			// Key is the protocol name, value is the module type used to find the hardware plugin;
			// the first port seen for a protocol wins.
			Hashtable protocols = new Hashtable();
			foreach (CagPortModel portModel in m_PortCollectionModel.ChildrenModels)
			{
				if (!protocols.Contains(portModel.ProtocolName))
				{
					protocols.Add(portModel.ProtocolName, portModel.ModuleType);
					++numProtocols;
				}
			}
			// Iterate over all viewers, removing any that don't match the set
			  for (int i = (base.ChildrenModels.Count - 1); i >= 0; i--)
			 {
				  // remove if not in set
				  CagViewerModel viewerModel = (CagViewerModel)base.ChildrenModels[i];
				   if (!protocols.ContainsKey(viewerModel.ProtocolName))
					{
						this.RemoveViewer(viewerModel.ViewerName);
					}
	 			}

				// Iterate of the set, adding a viewer for each string
			foreach(string protoKey in protocols.Keys)
			{
				IAnalyzerHardware protoHardware = 
					CagPluginMgr.GetInstance().GetPlugin(protocols[protoKey].ToString());
				// With selected values and a level above the hardware maximum, the viewer is
				// created with int.MinValue and an empty mode name.
				int level = int.MinValue;
				string viewerName = "";
				if (useSelectedValues == true)
				{
					// Use levels stored in preferences
					if (selectedTransLevel <= protoHardware.MaxLevel)
					{
						level = selectedTransLevel;
						viewerName = selectedViewerName;
					}
				}
				else
				{
					// Use protocol default levels and names
					protoHardware.DefaultViewerProperties(out viewerName, out level);
				}

				if (this.GetViewerModelByProtocolName(protoKey) == null)
				{
					// Not previously created, so create it.
					this.AddViewer(protoKey, level, viewerName);
				}
			}

		}

		public void AddViewer(string ProtocolName, int viewerModeLevel, string viewerModeName)
		{
			// The base name is changed per call, so unique names are numbered per mode name, not
			// per collection.
			m_UniqStrList.BaseName = viewerModeName + "-";
			CagViewerModel viewerModel = new CagViewerModel( "ViewerModel", ProtocolName, m_PortCollectionModel, m_UniqStrList.CreateUniqName(), viewerModeLevel );
			viewerModel.ViewerModeName = viewerModeName;
			
			// Connections and observation are set up before Add, so the viewer is fully wired when
			// observers learn of it.
			viewerModel.Wrapper.MakeConnections();
			
			StartObserving(viewerModel);
			StartObserving(viewerModel.ChannelSelectionModel);
			
			this.Add(viewerModel);
			
			UpdateObservers(this, new SagViewerAdded(viewerModel.ViewerName));		

		}
		
		/// <summary>
		/// Restores a saved viewer under its stored name; missing level or mode-name elements fall
		/// back to 0 and empty. No SagViewerAdded is sent here.
		/// </summary>
		public void AddViewer(XmlNode ViewerModelNode)
		{
			
			string viewerName = ViewerModelNode.SelectSingleNode("ViewerName").InnerText;
			string protocolName = ViewerModelNode.SelectSingleNode("ProtocolName").InnerText;
			int viewerModeLevel = 0;
			string viewerModeName = "";
			XmlNode levelNode = ViewerModelNode.SelectSingleNode("ViewerTransactionLevel");
			if (levelNode != null)
			{
				viewerModeLevel = Convert.ToInt32 (levelNode.InnerText);
			}
			levelNode = ViewerModelNode.SelectSingleNode("ViewerModeName");
			if (levelNode != null)
			{
				viewerModeName = levelNode.InnerText;
			}

			// Registers the saved name so later generated names cannot collide with it.
			m_UniqStrList.Insert(viewerName);
			CagViewerModel viewerModel = new CagViewerModel( "ViewerModel", protocolName, m_PortCollectionModel, viewerName, ViewerModelNode, viewerModeLevel );
			viewerModel.ViewerModeName = viewerModeName;
			viewerModel.Wrapper.MakeConnections();
			StartObserving(viewerModel);
			StartObserving(viewerModel.ChannelSelectionModel);
			
			this.Add(viewerModel);
		}

		public void DuplicateViewer(CagViewerModel vm)
		{
			m_UniqStrList.BaseName = vm.ViewerModeName + "-";
			string newName = m_UniqStrList.CreateUniqName();
			// The clone keeps the source's protocol, so two viewers can share a protocol; lookups
			// by protocol return the first.
			CagViewerModel duplicateViewerModel = vm.CloneModelTree() as CagViewerModel;
			duplicateViewerModel.ViewerName = newName;
			duplicateViewerModel.Wrapper.MakeConnections();
			StartObserving(duplicateViewerModel);
			StartObserving(duplicateViewerModel.ChannelSelectionModel);
			this.Add(duplicateViewerModel);
			UpdateObservers(this, new SagViewerAdded(duplicateViewerModel.ViewerName));		

		}

		public void RemoveViewer(string ViewerName)
		{
			CagViewerModel vmodel = this.GetViewerModel(ViewerName);
			if (vmodel != null)
				RemoveViewer(vmodel);
		}

		/// <summary>
		/// Observers get SagViewerBeingRemoved while the viewer is still in the collection and
		/// SagViewerRemoved after it is disposed.
		/// </summary>
		public void RemoveViewer(CagViewerModel viewerModel)
		{
			if (viewerModel != null)
			{
				string viewerName = viewerModel.ViewerName;
				UpdateObservers(this, new SagViewerBeingRemoved(viewerName));
				m_UniqStrList.Remove(viewerModel.ViewerName);
				StopObserving(viewerModel.ChannelSelectionModel);
				StopObserving(viewerModel);
				this.RemoveModelTree(viewerModel);
				// The active viewer is cleared only when none remain; removing the active one
				// while others exist leaves the reference set.
				if (this.NumChildrenModels == 0) m_ActiveViewer = null;
				viewerModel.Dispose();
				UpdateObservers(this, new SagViewerRemoved(viewerName));
			}
		}
		
		/// <summary>
		/// Sends one SagAllViewersRemoved at the end instead of a SagViewerRemoved per viewer.
		/// </summary>
		public void RemoveAllViewers()
		{
			m_ActiveViewer = null;
			for (int i = base.ChildrenModels.Count - 1; i >= 0 ; i--)
			{
				CagViewerModel viewerModel = base.ChildrenModels[i] as CagViewerModel;
				if (viewerModel != null)
				{
					string viewerName = viewerModel.ViewerName;
					UpdateObservers(this, new SagViewerBeingRemoved(viewerName));
					m_UniqStrList.Remove(viewerModel.ViewerName);
					StopObserving(viewerModel.ChannelSelectionModel);
					StopObserving(viewerModel);
					this.RemoveModelTree(viewerModel);
					viewerModel.Dispose();
				}
			}
			UpdateObservers(this, new SagAllViewersRemoved());
		}		
		
		#endregion

		#region Public Methods

	
		//------------------------------------------------------------
		// GetViewerModel
		//------------------------------------------------------------
		public CagViewerModel GetViewerModel(string ViewerName)
		{
			foreach(CagViewerModel viewerModel in this.ChildrenModels)
			{
				if(viewerModel.ViewerName == ViewerName)
					return viewerModel;
			}
			return null;
		}

		//------------------------------------------------------------
		// GetViewerModelByProtocolName
		//------------------------------------------------------------
		public CagViewerModel GetViewerModelByProtocolName(string ProtocolName)
		{
			foreach(CagViewerModel viewerModel in this.ChildrenModels)
			{
				if(viewerModel.ProtocolName == ProtocolName)
					return viewerModel;
			}
			return null;
		}
		
		/// <summary>
		/// Returns true when viewers were restored from the session and false when defaults were
		/// built instead. Either way existing viewers are removed first.
		/// </summary>
		public bool CreateViewersFromXml(string Parameters)
		{
			XmlDocument Xmldoc = new XmlDocument();
			// Null resolver keeps external entities and DTDs in the session text from being
			// fetched.
			Xmldoc.XmlResolver = null;
			Xmldoc.LoadXml(Parameters);
			XmlNode CollectionNode = Xmldoc.SelectSingleNode("ApplicationParameters/ApplicationModel/ViewerCollectionModel");
			
			XmlNodeList ViewerNodeList = CollectionNode.SelectNodes("ViewerModel");
			if (ViewerNodeList.Count > 0)
			{
				// if there are viewers stored xml created then remove existing
				// ones and load them from the xml.
				RemoveAllViewers();
				foreach (XmlNode ViewerNode in ViewerNodeList)
				{
					this.AddViewer(ViewerNode);
				}
				return true;
			}
			else
			{
				// if no viewers are being stored, use default to create:
				RemoveAllViewers();
				this.InitializeDefaultViewers();
				return false;
			}
		}

		#endregion
		
		#region MVC Update Methods
		
		// ================================================================================
		/// <summary>
		/// Called when the observable sends an update.
		/// This method analyzes the args passed to it and determines what has changed.
		/// </summary>
		/// <param name="sender"></param>
		/// The object doing the updating.
		/// <param name="message"></param>
		/// The additional args passed by the observable.
		// ================================================================================
		public void UpdateMVC(object sender,object message)
		{
			if (message is SagGlobalUpdate)
			{
				InitializeDefaultViewers();
				return;
			}
			if (message is SagViewerFilterStateChanged)
			{
				UpdateObservers(sender,message);
				return;
			}
			// File-originated port changes restore viewers from session parameters, or build
			// defaults when those parameters are empty; interactive changes always rebuild
			// defaults.
			if (message is SagPortChangesCompleted)
			{
				if (((SagPortChangesCompleted)message).FileOriginatedChanges)
				{
					string appParameters = CagApplicationMgr.GetInstance().ApplicationModel.ApplicationParameters;
					if (appParameters != "")
					{
						// We are opening an existing file
						// Viewers are restored from the session parameters
						if (this.CreateViewersFromXml(CagApplicationMgr.GetInstance().ApplicationModel.ApplicationParameters))
						{
							UpdateObservers(this, new SagViewerCreationCompleted());
						}
					}
					else
					{
						// We are starting a new session
						this.InitializeDefaultViewers();
					}
				}
				else
				{
					// PortChanges were interactive, so build defaults
					this.InitializeDefaultViewers();
				}
				return;
			}
			if (message is SagChannelSelectionChanged)
			{
				UpdateObservers(sender,message);
				return;
			}

			if (message is SagAnalyzerAcqDataChanged)
			{
				// Special case: viewers get created without a port change
				// when none exist yet.
				if (this.NumChildrenModels == 0)
				{
					this.InitializeDefaultViewers();
				}
			}
		}
		#endregion
		
		#region CagModelBase Overrides
		
		// ================================================================================
		/// <summary>
		/// Called during the Activation step of application startup.
		/// Creates the objects this model depends on.
		/// </summary>
		// ================================================================================
		public override void CreateDependentModelData()
		{
			CagApplicationModel appModel = base.ParentModel as CagApplicationModel;
			m_PortCollectionModel = appModel.PortCollectionModel;

			m_UniqStrList = new CagUniqStrList();
			m_UniqStrList.BaseName = DEFAULT_BASE_NAME;
		}

		// ================================================================================
		/// <summary>
		/// Called during the Activation step of application startup.
		/// Starts observing the application model and the port collection model.
		/// </summary>
		// ================================================================================
		public override void LinkModelObservers()
		{
			this.StartObserving(CagApplicationMgr.GetInstance().ApplicationModel);
			this.StartObserving(m_PortCollectionModel);
		}


		#endregion
		
		#region CagPersistableModelBase Methods
		// ================================================================================
		/// <summary>
		/// Write myself to xml.  
		/// </summary>
		// ================================================================================
		public override void PersistWithXML(XmlTextWriter writer)
		{
			// Only the count is written; each viewer persists itself as a child model.
			writer.WriteElementString("NumViewers", this.NumChildrenModels.ToString());
		}
		
		#endregion	
	
	
		
		/// <summary>
		/// Displays information about its state to the console; 
		/// useful for debugging.
		/// </summary>
		public override void DisplayInformation()
		{
			base.DisplayInformation();
		}		

		/// <summary>
		/// Gets/Sets the ActiveViewer. Setting a viewer reopens it and notifies the observers.
		/// </summary>
		public CagViewerModel ActiveViewer	
		{
			get { return m_ActiveViewer;	}
			set { 
				m_ActiveViewer = value;
				if (m_ActiveViewer != null)
				{
					m_ActiveViewer.IsClosed = false;
					this.UpdateObservers(this,new SagActiveViewerChanged(m_ActiveViewer.ViewerName));
				}
			}
		}

		/// <summary>
		/// This function is called from the Controller to initiate sending
		/// the observers SagViewerAnalysisStarted message.
		/// Ths messages is how we pass messages on to the controller without the controller
		/// knowing about Analysis models, etc.
		/// </summary>
		/// <param name="StatusString">The string to pass along in the message</param>
		public void StartAnalysis(string StatusString)
		{
			m_StatusString = StatusString;
			UpdateObservers(this,new SagViewerAnalysisStarted(StatusString));			
		}

		/// <summary>
		/// This function is called from the Controller to initiate sending
		/// the observers SagViewerAnalysisComplete message.
		/// Ths messages is how we pass messages on to the controller without the controller
		/// knowing about Analysis models, etc.
		/// </summary>
		/// <param name="StatusString">The string to pass along in the message</param>
		public void StopAnalysis(string StatusString)
		{
			m_StatusString = StatusString;
			UpdateObservers(this,new SagViewerAnalysisComplete(StatusString));			
		}

		/// <summary>
		/// This function is called from the Controller to initiate sending
		/// the GUI SagViewerNameChanged message.
		/// This function is mainly here to keep tab names and viewer model names in sync.
		/// </summary>
		/// <param name="OldName"></param>
		/// <param name="NewName"></param>
		public void RenameViewer(string OldName, string NewName)
		{
			if (NewName != OldName)
			{
				CagViewerModel vm = GetViewerModel(OldName);
				m_UniqStrList.Insert(NewName);
				m_UniqStrList.Remove(OldName);

				vm.ViewerName = NewName;
				UpdateObservers(this, new SagViewerNameChanged(OldName,NewName));	
			}
		}

		/// <summary>
		/// Tell the display a file is opening for employing a ListingView
		/// </summary>
		public void LoadFile(string FileName)
		{
			UpdateObservers(this,new SagViewerFileLoadNeeded(FileName));
		}

		/// <summary>
		/// Observers are notified even when no viewer has that name.
		/// </summary>
		public void CloseViewer(string ViewerName)
		{
			CagViewerModel vm = GetViewerModel(ViewerName);
			if (vm != null) vm.IsClosed = true;
			UpdateObservers(this,new SagViewerClosed(ViewerName));
		}
	}
}
