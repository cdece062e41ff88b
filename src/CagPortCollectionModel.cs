using System;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using System.Xml.XPath;

using Agilent.BRARENIA.SPT.Tools;

using AgtAnalyzerLib;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
	/// <summary>
	/// Interface for Port Collection Model class.
	/// </summary>
	public partial class CagPortCollectionModel : 
		CagModelBase,
		IagObserver
	{
		private const string gen1PortType = "AGT_MODULE_ONEPORT_PCIEXPRESS_X8";
		private const string gen1x16PortType = "AGT_MODULE_ONEPORT_PCIEXPRESS_X16";
		private const string gen2PortType = "AGT_MODULE_ONEPORT_PCIEXPRESS_GEN2";
		private const string gen2x16PortType = "AGT_MODULE_ONEPORT_PCIEXPRESS_GEN2_X16";

		//Parent form for this model
		private Form m_parentForm = null;

		/// <summary>
		/// Number of active ports that are configured for the session.
		/// </summary>
		private int m_SessionPortCount = Int32.MinValue;

		/// <summary>
		/// Handles to the active ports that are configured for the session.
		/// </summary>
		private Array m_SessionPortHandles = null;

		/// <summary>
		/// Number of the current set of ports for PG group.
		/// </summary>
		private int m_RunPortCount = Int32.MinValue;

		/// <summary>
		/// Handles to the current set of ports for PG group.
		/// </summary>
		private Array m_RunPortHandles = null;

		/// <summary>
		/// Collection of Handles for sources that we are waiting on data for.
		/// </summary>
		private Hashtable m_HandlesPending = new Hashtable();

		/// <summary>
		/// Collection of Handles for sources that are ready for data.
		/// </summary>
		private Hashtable m_HandlesReceived = new Hashtable();

		/// <summary>
		/// Correlation group that is defined for the session from which ports are subscribed from
		/// </summary>
		private int m_CorrelationGroup = -1;	//-1 means we don't know the correlation group yet.

		/// <summary>
		/// Flag to determine if its slave file port configuration.
		/// </summary>
		private bool m_SlaveFilePorts = false;

		/// <summary>
		/// Use to subscribe only to the historic buffer. Used in DataExport and NewHistoricMessagesTable to avoid new message flooding in the background.
		/// </summary>
		private bool m_DataOnlyMode = false;

		/// <summary>
		/// Cache for port added activity.  Added for TSP3.2 event notification management
		/// </summary>
		ArrayList m_PortAddedCache = new ArrayList();

		/// <summary>
		/// Cache for port removed activity.  Added for TSP3.2 event notification management
		/// </summary>
		ArrayList m_PortRemovedCache = new ArrayList();

		/// <summary>
		/// Flag indicating mode for caching port updates.  Added for TSP3.2 event notification management
		/// </summary>
		private bool m_CachePortUpdates = false;

		/// <summary>
		/// Mapping of multiframe flags.
		/// </summary>
		private EAgtMultiframeFlag[] m_MultiframeFlagMapping = new EAgtMultiframeFlag[4];

		/// <summary>
		/// Constructor for CagPortCollectionModel.
		/// </summary>
		public CagPortCollectionModel() 
			: base()
		{
			m_CorrelationGroup = -1;	//Ininitalize
		}


		public CagPortCollectionModel(string strInternalModelName)
			: base(strInternalModelName)
		{
			m_CorrelationGroup = -1;	//Ininitalize
		}

		public CagPortCollectionModel(CagPortCollectionModel rhs)
			: base(rhs)
		{
			Copy(rhs);
		}

		/// <summary>
		/// Copy routine for CagPortCollectionModel models.
		/// </summary>
		/// <param name="rhs">Right-hand-side CagPortCollectionModel.</param>
		public void Copy(CagPortCollectionModel rhs)
		{
		}

		/// <summary>
		/// ShallowAssignment routine for the CagPortCollectionModel.
		/// </summary>
		/// <param name="lhs">Left-hand-side CagPortCollectionModel.</param>
		/// <param name="rhs">Right-hand-side CagPortCollectionModel.</param>
		public void ShallowAssignment(CagPortCollectionModel lhs, CagPortCollectionModel rhs)
		{
			if (lhs != rhs)
			{				
				lhs.Copy(rhs);
				base.ShallowAssignment(lhs, rhs);
			}		
		}

		/// <summary>
		/// ShallowAssignment routine for CagModelBase.
		/// </summary>
		/// <param name="lhs">Left-hand-side CagModelBase.</param>
		/// <param name="rhs">Right-hand-side CagModelBase.</param>
		public override void ShallowAssignment(CagModelBase lhs, CagModelBase rhs)
		{
			CagPortCollectionModel cagL = (CagPortCollectionModel)lhs;
			CagPortCollectionModel cagR = (CagPortCollectionModel)rhs;
			if (cagL != cagR)
			{
				cagL.Copy(cagR);
				base.ShallowAssignment(cagL, cagR);
			}
		}

		/// <summary>
		/// PolymorphicClone routine for CagPortCollectionModel.
		/// </summary>
		/// <param name="copyModelData">Flag indicating if Model Data should be copied.</param>
		public override CagModelBase PolymorphicClone(bool bCopyModelData)
		{			
			if (bCopyModelData)
			{
				return new CagPortCollectionModel(this);
			}
			return new CagPortCollectionModel(m_strInternalModelName);
		}

		/// <summary>
		/// Method to set the parent form for this model.
		/// </summary>
		/// <param name="parentForm">Form from which port selection may be initiated</param>
		public void SetParentForm(Form parentForm)
		{
			m_parentForm = parentForm;
		}

		/// <summary>
		/// Helper routine to add to the received handle collection.
		/// </summary>
		/// <param name="SourceHandle">Source to add to the received collection.</param>
		private void AddReceivedHandle(int SourceHandle)
		{
			if (!m_HandlesReceived.Contains(SourceHandle))
			{
				m_HandlesReceived.Add(SourceHandle, SourceHandle);
			}
		}

		/// <summary>
		/// This method updates subscriber views post data load.
		/// </summary>
		/// <param name="SourceHandle">Handle to the source for which load has been completed for.</param>
		private void UpdateSynchronousObservers(int SourceHandle)
		{
			// An empty pending set means a new round starts: it is refilled from the run port
			// group, or, when there is no run group or data-only mode is on, from the open capture
			// files.
			if (m_HandlesPending.Count == 0)
			{
				if (m_RunPortHandles != null && !m_DataOnlyMode)
				{
					foreach (int handle in m_RunPortHandles)
					{
						m_HandlesPending.Add(handle, handle);
					}
				}
				else
				{
					int count = 0;
					Array Handles = null;
					((IAgtAnalyzerSource2)CreateCOMObjects.GetAnalyzerSource()).ListOpenCaptureFiles(ref count, ref Handles);
					for(int i=0; i<count; i++)
					{
						int handle = (int) Handles.GetValue(i);
						m_HandlesPending.Add(handle, handle);
					}
				}
			}

			// A handle not pending is still recorded as received, so data from an unexpected
			// source is reported in the next batch rather than dropped.
			if (m_HandlesPending.Contains(SourceHandle))
			{
				m_HandlesPending.Remove(SourceHandle);
				if (!m_HandlesReceived.Contains(SourceHandle))
				{
					m_HandlesReceived.Add(SourceHandle, SourceHandle);
				}
			}
			else
			{
				if (!m_HandlesReceived.Contains(SourceHandle))
				{
					m_HandlesReceived.Add(SourceHandle, SourceHandle);
				}
			}

			// Observers are only told once every pending source has reported. Each handle sent is
			// then put back into pending, so the next round waits for the same set of sources.
			if (m_HandlesPending.Count == 0 && m_HandlesReceived.Count > 0)
			{
				// Worked numbers: with handles 3 and 7 received holding 10 and 0 packets,
				// SrcHandles is {3,7}, Packets is {10,0} and totalPackets is 10.
				int count = m_HandlesReceived.Count;
				Array SrcHandles = new int[count];
				Array Packets = new int[count];
				ICollection handleCollection = m_HandlesReceived.Keys;
				handleCollection.CopyTo(SrcHandles, 0);
				int totalPackets = 0;
				for (int i =0; i < count; i++)
				{
					int handle = (int) SrcHandles.GetValue(i);
					CagPortModel portModel = GetPortModel(handle);
					// GetPortModel also matches slave file handles, so a slave handle reports the
					// packet count of its reference port. A handle with no model would throw here.
					Packets.SetValue(portModel.NumPackets, i);
					totalPackets += portModel.NumPackets;
					m_HandlesPending.Add(handle, handle);
				}

				m_HandlesReceived.Clear();
				// The new-data event is skipped when no packets arrived, but the data-changed
				// event below is always sent after a completed round.
				if (totalPackets > 0)
				{	
					UpdateObservers(this, new SagAnalyzerNewAcqDataReady(SrcHandles, Packets));
				}	
				//If the SagAnalyzerNewAcqDataReady event is omitted thru CagProtocolModel filtering, then the application can hang
				UpdateObservers(this, new SagAnalyzerAcqDataChanged(SrcHandles, Packets));
			}
		}

		/// <summary>
		/// Method to close all file ports.  Call this method if you only want to close file ports.
		/// </summary>
		public void CloseAllFilePorts()
		{
			AgtAnalyzerSource source = CreateCOMObjects.GetAnalyzerSource();
			// Walks backwards because RemovePort takes the model out of ChildrenModels while it is
			// being indexed.
			for (int i=ChildrenModels.Count-1; i>=0; i--)
			{
				CagPortModel model = (CagPortModel)ChildrenModels[i];
				if (model.IsPort==0)
				{
					// Files are closed after RemovePort has taken the port out of the collection
					// and run group. A reference port only loses its attached slave file.
					int Handle = model.SourceHandle;
					RemovePort(Handle);
					((IAgtAnalyzerSource2)source).CloseCaptureFile(Handle);
				}
				else 
				{
					if (model.SlaveFilePort!=null)	//Slave File data
					{
						int slaveHandle = model.SlaveFilePort.SourceHandle;
						model.SlaveFilePort = null;
						((IAgtAnalyzerSource2)source).CloseCaptureFile(slaveHandle);
					}
				}
			}
			// In slave-file mode the hardware ports stay, so their packet counts are zeroed and
			// reported. Otherwise a port-change event is sent instead. The correlation group is
			// reset so it is queried again.
			if (SlaveFilePorts)
			{
				m_CorrelationGroup = -1;
				SlaveFilePorts = false;
				int count = NumChildrenModels;
				Array SourceHandles = new int[count];
				Array PacketCount = new int[count];
				int idx = 0;
				foreach (CagPortModel model in ChildrenModels)
				{
					model.NumPackets = 0;
					SourceHandles.SetValue(model.SourceHandle, idx);
					PacketCount.SetValue(0, idx++);
				}
				UpdateObservers(this, new SagAnalyzerAcqDataChanged(SourceHandles, PacketCount));
			}
			else
			{
				UpdateObservers(this, new SagPortChangesCompleted(false));
			}
		}

		/// <summary>
		/// Method to clear the cache of added ports.  Added for TSP3.2 event notification management
		/// </summary>
		public void ClearPortAddedCache()
		{
			m_PortAddedCache.Clear();
		}

		/// <summary>
		/// Method to clear the cache of removed ports.  Added for TSP3.2 event notification management
		/// </summary>
		public void ClearPortRemovedCache()
		{
			m_PortRemovedCache.Clear();
		}

		/// <summary>
		/// Property to query and set the state of caching port updates.  Added for TSP3.2 event notification management
		/// </summary>
		public bool CachePortUpdates
		{
			get
			{
				return m_CachePortUpdates;
			}
			set
			{
				m_CachePortUpdates = value;
			}
		}

		/// <summary>
		/// Method to execute cached port updates.  Added for TSP3.2 event notification management
		/// </summary>
		/// <param name="FileOriginatedChanges_p">True if port changes are the result of files added or removed, False otherwise</param>
		public void ExecutePortUpdates(bool FileOriginatedChanges_p)
		{
			// Caching is switched off before notifying, so updates from here on are no longer
			// deferred.
			m_CachePortUpdates = false;
			UpdateObservers(this, new SagPortChangesCompleted(FileOriginatedChanges_p));
			if (!FileOriginatedChanges_p)
			{
				// Stored data is only loaded for hardware ports added by port selection, and only
				// while the application is idle. File-originated changes skip it.
				foreach (int handle in m_PortAddedCache)
				{
					CagPortModel pm = GetPortModel(handle);
					if (pm != null)
					{
						IAnalyzerHardware hw = pm.GetAnalyzerHardware();
						if (hw != null &&
							CagApplicationMgr.GetInstance().ApplicationModel.ApplicationRunState== 
								  CagApplicationModel.RUNSTATE.RUNSTATE_IDLE)
						{
							hw.LoadFromStorage(handle);
						};
					}
				}
			}
			m_PortAddedCache.Clear();
			m_PortRemovedCache.Clear();
			// The port group is rebuilt from every hardware port left in the collection, after the
			// caches have been flushed.
			UpdateRunPorts();	
		}

		/// <summary>
		/// Method to update the port collection for file ports based on the result of the file port selection
		/// </summary>
		/// <param name="count">Number of ports in the result of the port selection</param>
		/// <param name="handles">Array of handles to the file ports as a result of the port selection</param>
		public void HandlePortSelectionChanges(int count, Array handles)
		{
			//Remove any existing ports
			m_CachePortUpdates = true;	//Defer updates to the control panel during this processing
			// Walks backwards because PortSelector_PortRemoved may take models out of
			// ChildrenModels during the loop. A null selection removes every port.
			for (int i=ChildrenModels.Count-1; i>=0; i--)
			{
				CagPortModel model = (CagPortModel)ChildrenModels[i];
				if (handles == null || Array.IndexOf(handles, model.SourceHandle) == -1)
				{	
					//Existing port is not in the selection result set
					PortSelector_PortRemoved(model.SourceHandle);
				}
			}
			if (handles != null)
			{
				foreach(int handle in handles)
				{
					if (GetPortModel(handle) == null)
					{
						PortSelector_PortAdded(handle);	//new port
					}
				}
			}
			// The run group is read back before the cached updates run. ExecutePortUpdates then
			// replaces it with all hardware ports.
			AcquireRunPorts();
			ExecutePortUpdates(false);
		}

		/// <summary>
		/// Handler to remove a port from the port collection.  To be used on SagPortSelector_PortRemoved event.
		/// </summary>
		/// <param name="handle">Source Handle of the port to be removed.</param>
		public void RemovePort(int handle)
		{
			CagPortModel portModel = GetPortModel(handle);
			if (portModel != null)
			{
				// The count is only changed when a model exists, so removing an unknown handle
				// does nothing.
				m_SessionPortCount--;
				m_PortRemovedCache.Add(handle);	//Cache for event notification management
				RemoveRunPort(handle);				
				Remove(portModel);
				if (m_HandlesPending.Contains(handle))
				{
					m_HandlesPending.Remove(handle);
				}
			}
		}

		/// <summary>
		/// Handler to add a port to the port collection.  To be used on SagPortSelector_PortAdded event.
		/// </summary>
		/// <param name="SourceHandle">Source Handle of the port to be added.</param>
		public void AddPort(int SourceHandle)
		{
			if (GetPortModel(SourceHandle) == null)
			{
				// A new port makes the pending round out of date. Clearing it makes the next data
				// callback start a fresh round that includes this port.
				m_HandlesPending.Clear();
				m_SessionPortCount++;
				m_PortAddedCache.Add(SourceHandle);	//Cache for event notification management
				CagPortModel model = new CagPortModel("PortModel", SourceHandle);
				model.HostInitialize();
				Add(model);
				// The port must already be in the collection before its compliment port is set and
				// the children are sorted.
				model.SetComplimentPort();
				SortChildrenModels();
				//if a port was added, UpdateDependentModelData of associated protocol model will update wrapper data handles
				//and send out the SagAnalyzerProtocolWrapperNameChanged.  This should be the trigger for subscription/monitoring
				//because otherwise wrapper data port handles would not be available.
			}			
		}

		/// <summary>
		/// Add a slave file.
		/// </summary>
		/// <param name="SourceHandle">Port SourceHandle</param>
		/// <returns>SourceHandle of reference port</returns>
		public int AddSlaveFilePort(int SourceHandle) 
		{
			// The slave model is attached to the first hardware port whose source string equals
			// the slave's SlaveFileSourceString. It is not added as a child. Returns -1 when there
			// is no match.
			CagPortModel portModel = new CagPortModel("PortModel", SourceHandle);
			portModel.HostInitialize();
			foreach (CagPortModel port in ChildrenModels)
			{
				if (port.IsPort == 1 && port.SourceString == portModel.SlaveFileSourceString)
				{
					port.SlaveFilePort = portModel;
					return port.SourceHandle;
				}
			}
			return(-1);
		}

		/// <summary>
		/// Helps in getting the ports configured for the current session.
		/// </summary>
		public void AcquireSessionPorts()
		{
			// Reset before the COM call fills them, so a failed call does not leave earlier
			// values. AddPort below also increments m_SessionPortCount, so the listed count is put back.
			m_SessionPortCount = 0;
			m_SessionPortHandles = null;
			
			((AGTRESOURCEMANAGERLib.IAgtSessionManager)CreateCOMObjects.GetSessionManager()).ListSessionPorts(CreateCOMObjects.SESSIONHANDLE, ref m_SessionPortCount, ref m_SessionPortHandles);
			int listedCount = m_SessionPortCount;
			if (m_SessionPortHandles != null)
			{
				foreach (int handle in m_SessionPortHandles)
				{
					AddPort(handle);
				}
			}
			m_SessionPortCount = listedCount;
	
			// With session ports present, open capture files are attached as slave files of those
			// ports. With none, each file becomes a port of its own. COM errors from the file
			// listing are ignored.
			if (m_SessionPortCount > 0)
			{
				int count = 0;
				Array Handles = null;
				try
				{
					((AgtAnalyzerLib.IAgtAnalyzerSource2)CreateCOMObjects.GetAnalyzerSource()).ListOpenCaptureFiles(ref count, ref Handles);
					if (Handles != null)
					{
						foreach (int handle in Handles)
						{
							AddSlaveFilePort(handle);
						}
					}
				}
				catch (System.Runtime.InteropServices.COMException)
				{
				}
			}
			else
			{
				int count = 0;
				Array Handles = null;
				try
				{
					((AgtAnalyzerLib.IAgtAnalyzerSource2)CreateCOMObjects.GetAnalyzerSource()).ListOpenCaptureFiles(ref count, ref Handles);
					if (Handles != null)
					{
						foreach (int handle in Handles)
						{
							AddPort(handle);
						}
					}
				}
				catch (System.Runtime.InteropServices.COMException)
				{
				}
			}
			ExecutePortUpdates(false);
		}


		/// <summary>
		/// Property to determine the number of session ports.
		/// </summary>
		public int SessionPortCount
		{
			get {return m_SessionPortCount;}
		}

		/// <summary>
		/// Acquire the selected ports for capture.
		/// </summary>
		public void AcquireRunPorts()
		{
			m_RunPortCount = 0;
			m_RunPortHandles = null;
			
			((IAgtAnalyzerControl2)CreateCOMObjects.GetAnalyzerControl()).ListPortGroup(ref m_RunPortCount, ref m_RunPortHandles);

			// Only hardware ports are cleared. File ports keep their run flag.
			foreach (CagPortModel portModel in ChildrenModels)
			{
				if (portModel.IsPort == 1)
					portModel.IsRunPort = false;
			}

			if (m_RunPortHandles != null)
			{
				foreach (int handle in m_RunPortHandles)
				{
					// Assumes every handle in the port group has a model; an unknown handle would
					// throw here.
					CagPortModel portModel = GetPortModel(handle);
					portModel.IsRunPort = true;
				}
			}
		}

		/// <summary>
		/// This method is used by MVC to update HH protocol PG.
		/// </summary>
		public void UpdateRunPorts() 
		{

			//Find how many ports are ready to go
			int numPorts = 0;
			foreach (CagPortModel portModel in ChildrenModels)
			{
				if (portModel.IsPort == 1)
					numPorts++;
			}

			// Two passes: the first sizes the array, the second fills it in collection order.
			int[] Handles = new int[numPorts];
			numPorts = 0;
			//Use the Handles for these ports
			foreach (CagPortModel portModel in ChildrenModels)
			{
				if (portModel.IsPort == 1)
					Handles[numPorts++] = portModel.SourceHandle;
			}
			m_RunPortHandles = Handles;
			m_RunPortCount = Handles.Length;
			try
			{
				((IAgtAnalyzerControl2)CreateCOMObjects.GetAnalyzerControl()).SetPortGroup(m_RunPortHandles.Length, ref m_RunPortHandles);
			}
			catch (System.Runtime.InteropServices.COMException)
			{
			}
			UpdateObservers(this, new SagNumRunPortsChanged(m_RunPortCount, m_RunPortHandles));
		}

		/// <summary>
		/// Method to make a port a run port to be used a run port
		/// </summary>
		/// <param name="handle">port handle to be added to the runport list</param>
		public void MakeRunPort(int handle)
		{
			CagPortModel pm = GetPortModel(handle);
			if (pm != null)
			{
				int[] newPortGroupHandles;
				if (m_RunPortHandles != null)
				{
					// The handle is appended without a duplicate check, so calling this twice puts
					// it in the group twice.
					newPortGroupHandles = new int[m_RunPortHandles.Length + 1];
					m_RunPortHandles.CopyTo(newPortGroupHandles, 0);
				}
				else
				{
					newPortGroupHandles = new int[1];
				}
				newPortGroupHandles[newPortGroupHandles.Length - 1] = handle;
				m_RunPortHandles = newPortGroupHandles;
				m_RunPortCount = m_RunPortHandles.Length;
				try
				{
					((IAgtAnalyzerControl2)CreateCOMObjects.GetAnalyzerControl()).SetPortGroup(m_RunPortHandles.Length, ref m_RunPortHandles);
				}
				catch (System.Runtime.InteropServices.COMException)
				{
				}
			}
		}

		/// <summary>
		/// Remove a port from the run port group handles
		/// </summary>
		/// <param name="handle">Handle of port to be removed</param>
		public void RemoveRunPort(int handle)
		{
			if (m_RunPortHandles != null)
			{
				bool removed=false;
				ArrayList ap = new ArrayList();
				foreach (int h in m_RunPortHandles)
				{
					if (h != handle)
					{
						ap.Add(h);
					}
					else
					{
						removed = true;
					}
				}
				// The cached array is rebuilt even when nothing matched. Observers are only told
				// when the handle was actually present.
				m_RunPortHandles = new int[ap.Count];
				ap.CopyTo(m_RunPortHandles);
				m_RunPortCount = ap.Count;
				if (removed)
				{
					UpdateObservers(this, new SagNumRunPortsChanged(m_RunPortCount, m_RunPortHandles));
				}
			}
		}

		/// <summary>
		/// Remove a port from the run port group handles
		/// </summary>
		/// <param name="handle">Handle of port to be removed</param>
		public void ClearRunPort(int handle)
		{
			CagPortModel pm;
			pm = GetPortModel(handle);
			if(pm == null)
				return;
			ArrayList ap = new ArrayList();
			if (m_RunPortHandles != null)
			{
				foreach (int h in m_RunPortHandles)
				{
					if (h != handle)
					{
						ap.Add(h);
					}
				}
				m_RunPortHandles = new int[ap.Count];
				ap.CopyTo(m_RunPortHandles);
				m_RunPortCount = ap.Count;
				((IAgtAnalyzerControl2)CreateCOMObjects.GetAnalyzerControl()).SetPortGroup(m_RunPortHandles.Length, ref m_RunPortHandles);
			}
		}


		/// <summary>
		/// Property to determine the number of run ports.
		/// </summary>
		public int RunPortCount
		{
			get {return m_RunPortCount;}
		}

		/// <summary>
		/// Property to determine the handles of the run ports.
		/// </summary>
		public Array RunPortHandles
		{
			get {return m_RunPortHandles;}
		}

		/// <summary>
		/// Correlaction group.
		/// </summary>
		public int CorrelationGroup
		{
			get 
			{
				// -1 means unknown. The value is only cached when the analyzer reports exactly one
				// correlation group, otherwise -1 is returned and the next read queries again.
				if (m_CorrelationGroup ==-1)
				{//Correlation group will not change during a run but can when sessions/files are closed to re-open.
					Array CorrelationGroups = null;
					AgtAnalyzerControl control = CreateCOMObjects.GetAnalyzerControl();
					int count = 0;
					((AgtAnalyzerLib.IAgtAnalyzerControl2)control).ListNumCorrelationHandles(ref count, ref CorrelationGroups);
					if (CorrelationGroups!=null && CorrelationGroups.Length == 1)
					{	//A set of parameters on the port models were initialized so that only a single correlation group is present.
						m_CorrelationGroup = (int) CorrelationGroups.GetValue(0);
					}
				}
				return m_CorrelationGroup;
			}
			set {m_CorrelationGroup = value;}
		}

		/// <summary>
		/// Slave Port Configuration.
		/// </summary>
		public bool SlaveFilePorts
		{
			get {return m_SlaveFilePorts;}
			set {m_SlaveFilePorts = value;}
		}

		/// <summary>
		/// Data Only Port Configuration.
		/// </summary>
		public bool DataOnlyMode
		{
			get {return m_DataOnlyMode;}
			set 
			{
				//Added for CR 394
				if (m_DataOnlyMode!=value)
				{
					m_DataOnlyMode = value;
					m_HandlesPending.Clear();
				}
			}
		}

		/// <summary>
		/// Gets the port model based on the port handle.
		/// </summary>
		/// <param name="PortHandle">Handle to the port model.</param>
		/// <returns>CagPortModel - a reference to the instance.</returns>
		public CagPortModel GetPortModel(int PortHandle)
		{
			foreach (CagPortModel portModel in ChildrenModels)		
			{
				if (portModel.SourceHandle == PortHandle)
				{
					return portModel;
				}
				else if (portModel.SlaveFilePort!=null && portModel.SlaveFilePort.SourceHandle == PortHandle)
				{
					return portModel;
				}
			}
			return null;			
		}

		/// <summary>
		/// Gets the port model based on the port source string.
		/// </summary>
		/// <param name="SourceString_p">Source String of port model.</param>
		/// <returns>CagPortModel - a reference to the instance.</returns>
		public CagPortModel GetPortModel(string SourceString_p)
		{
			foreach (CagPortModel portModel in ChildrenModels)		
			{
				if (portModel.SourceString == SourceString_p)
				{
					return portModel;
				}
			}
			return null;		
		}

		/// <summary>
		/// Method to confirm a port model exists by reference
		/// </summary>
		/// <param name="pm_p">CagPortModel of interest</param>
		/// <returns>The model as identified, or null if not existing.</returns>
		public CagPortModel GetPortModel(CagPortModel pm_p)
		{
			foreach (CagPortModel portModel in ChildrenModels)		
			{
				if (portModel == pm_p)
				{
					return portModel;
				}
			}
			return null;			
		}

		/// <summary>
		/// Gets the port model based on the port slave handle.
		/// </summary>
		/// <param name="SlavePortHandle">Handle to the port model.</param>
		/// <returns>CagPortModel - a reference to the instance.</returns>
		public CagPortModel GetPortModelBySlaveHandle(int SlavePortHandle)
		{
			foreach (CagPortModel portModel in ChildrenModels)	
			{
				if (portModel.SlaveFilePort!=null && portModel.SlaveFilePort.SourceHandle == SlavePortHandle)
				{
					return portModel;
				}
			}
			return null;			
		}

		/// <summary>
		/// Method to determine the source handles for a specific protocol.
		/// </summary>
		/// <param name="protocolName">Name of protocol of interest</param>
		/// <returns>List of source handles for that protocol</returns>
		public ArrayList GetProtocolSourceHandles(string protocolName)
		{
			ArrayList handles = new ArrayList();
			foreach (CagPortModel portModel in ChildrenModels)	
			{
				if (portModel.ProtocolName == protocolName)
				{
					handles.Add(portModel.SourceHandle);
				}
			}
			return handles;
		}

		/// <summary>
		/// Method to determine the data source handles for a specific protocol.
		/// </summary>
		/// <param name="protocolName">Name of protocol of interest</param>
		/// <returns>List of data source handles for that protocol</returns>
		public ArrayList GetProtocolDataSourceHandles(string protocolName)
		{
			ArrayList handles = new ArrayList();
			foreach (CagPortModel portModel in ChildrenModels)	
			{
				if (portModel.ProtocolName == protocolName)
				{
					handles.Add(portModel.DataSourceHandle);
				}
			}
			return handles;
		}


		/// <summary>
		/// Get the number of port models having the given protocol
		/// </summary>
		/// <param name="protocolName">Name of the protocol</param>
		/// <returns>Number of port models with the given protocol</returns>
		public int NumPortModelsByProtocol(string protocolName)
		{
			int count = 0;
			foreach (CagPortModel portModel in ChildrenModels)	
			{
				if (portModel.ProtocolName == protocolName)
				{
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// Get references to all PortModels associated with the given protocol
		/// </summary>
		/// <param name="protocolName">Name of the protocol</param>
		/// <returns>list of references to port models with the given protocol name</returns>
		public ArrayList GetPortModelsByProtocol(string protocolName)
		{
			ArrayList pml = new ArrayList();
			foreach (CagPortModel portModel in ChildrenModels)	
			{
				if (portModel.ProtocolName == protocolName)
				{
					pml.Add(portModel);
				}
			}
			return pml;
		}

		/// <summary>
		/// Method to determine if a protocol exists.
		/// </summary>
		/// <param name="protocolName">Name of protocol of interest</param>
		/// <returns>Indicator of protocol presence</returns>
		public bool DoesProtocolExist(string protocolName)
		{
			foreach (CagPortModel portModel in ChildrenModels)	
			{
				if (portModel.ProtocolName == protocolName)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Get the port with the lowest starting timestamp
		/// </summary>
		/// <param name="models">List of port models to search</param>
		/// <returns>PortModel with the started port time</returns>
		public CagPortModel GetStartTimeModel(ArrayList models)
		{
			CagPortModel pModel = null;
			if (models.Count > 0)
			{
				pModel = models[0] as CagPortModel;
				// The first element is compared with itself, which is harmless. Ties keep the
				// earlier model. An empty list returns null.
				foreach (CagPortModel m in models)	
				{
					if (m.FirstSourceTime < pModel.FirstSourceTime)
					{
						pModel = m;
					}
				}
			}
			return pModel;
		}

		/// <summary>
		/// Get the port with the latest ending timestamp
		/// </summary>
		/// <param name="models">List of port models to search</param>
		/// <returns>PortModel with the latest port end time</returns>
		public CagPortModel GetEndTimeModel(ArrayList models)
		{
			CagPortModel pModel = null;
			if (models.Count > 0)
			{
				pModel = models[0] as CagPortModel;
				foreach (CagPortModel m in models)	
				{
					if (m.EndSourceTime > pModel.EndSourceTime)
					{
						pModel = m;
					}
				}
			}
			return pModel;
		}


		/// <summary>
		/// Determine if file data is present
		/// </summary>
		/// <returns>boolean indicator of file data</returns>
		public bool IsFileDataPresent()
		{	
			if (NumChildrenModels > 0)
			{
				foreach (CagPortModel port in ChildrenModels)	
				{
					if (port.IsPort==0)
					{	
						return true;
					}
					else if (port.SlaveFilePort!=null)
					{	
						return true;
					}
				}
			}
			return false;
		}

		public bool DoesFileNameMatchOpenData(string fileToSave)
		{
			// File names are compared without extension, e.g. "C:\d\run.xyz" becomes "C:\d\run".
			fileToSave = Path.Combine(Path.GetDirectoryName(fileToSave), Path.GetFileNameWithoutExtension(fileToSave));
			if (NumChildrenModels > 0)
			{
				foreach (CagPortModel port in ChildrenModels)	
				{
					string expFile = string.Empty;
					if (port.IsPort==0)
					{	
						expFile = port.FileName;
					}
					else if (port.SlaveFilePort != null)
					{	
						expFile = port.SlaveFilePort.FileName;
					}
					if (expFile != string.Empty)
					{
						expFile = Path.Combine(Path.GetDirectoryName(expFile), Path.GetFileNameWithoutExtension(expFile));
						if (fileToSave == expFile)
							return true;
						//If something strange comes in from DataExport_LIVE call back, these directly provide fix
						//DataExport_LIVE fix is correct, but as a redundancy
						else if (expFile.Length > 5)
						{
							expFile = expFile.Remove(expFile.Length - 5, 5);
							if (fileToSave == expFile)
								return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Determine if any port holds packets.
		/// </summary>
		/// <returns>true if at least one port has packets</returns>
		public bool HasData()
		{
			bool HasPackets = false;
			if (NumChildrenModels > 0)
			{
				foreach (CagPortModel port in ChildrenModels)	
				{
					if (port.NumPackets > 0)
					{
						HasPackets = true;
					}
				}
			}
			return HasPackets;
		}

		/// <summary>
		/// Get string for display in the ports pages
		/// </summary>
		/// <param name="portType">string from analyzer control</param>
		/// <returns></returns>
		public string GetPortTypePresentationString(string portType)
		{
			string pType = "";
			// Unlisted port types give an empty string.
			switch (portType)
			{
				case "AGT_PORT_4G_FC":
					pType = "FC 1-4G";
					break;
				case "AGT_PORT_PCIEXPRESS_X8":
					pType = "PCIe 2.5G";
					break;
				case "AGT_PORT_PCIEXPRESS_ASI_X8":
					pType = "ASI 2.5G";
					break;
				case "AGT_PORT_PCIEXPRESS_GHI_X8":
					pType = "GHI 2.5G";
					break;
				case "AGT_PORT_PCIEXPRESS_X16":
					pType = "PCIe x16 2.5G";
					break;
				case "AGT_PORT_PCIEXPRESS_GEN2":
					pType = "PCIe 5G";
					break;
			}
			return pType;
		}

		/// <summary>
		/// MVC update routine
		/// </summary>
		public void UpdateMVC(object sender, object message)
		{
		}
		/// <summary>
		/// Create independent model data.
		/// </summary>
		public override void CreateIndependentModelData()
		{
			MakeHostNofityAttachments();
		}

		/// <summary>
		/// Create dependent model data.
		/// </summary>
		public override void CreateDependentModelData()
		{
		}
		
		/// <summary>
		/// Display xmlInformation
		/// </summary>
		public override void DisplayInformation()
		{
			base.DisplayInformation();
		}

		/// <summary>
		/// Clear the Pending Handles
		/// </summary>
		public void ResetPendingHandles() 
		{
			m_HandlesPending.Clear();
		}

		/// <summary>
		/// This property is used to get the Protocols in the session.
		/// </summary>
		public Hashtable ProtocolNameList
		{
			get
			{
				Hashtable list = new Hashtable();
				foreach (CagPortModel port in ChildrenModels)
				{
					// Only the keys are used. The value 0 is a placeholder, so the table acts as a
					// set of distinct protocol names.
					if (!list.Contains(port.ProtocolName))
						list.Add(port.ProtocolName, 0);
				}
				return list;
			}
		}

		public bool IsPciExpressPortType(int porthandle)
		{
			if (IsGen1PortType(porthandle) || IsGen1x16PortType(porthandle) || IsGen2PortType(porthandle) || IsGen2x16PortType(porthandle))
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// Answer if the Port Model at sourcehandle is the given Module type
		/// </summary>
		/// <param name="SourceHandle">Source Source for the port to be tested</param>
		/// <returns>true if the port is Gen1</returns>
		public bool IsGen1PortType(int SourceHandle)
		{
			CagPortModel portModel = GetPortModel(SourceHandle);
			// Matching is on the ModuleType text, which must exactly equal the constant name.
			if (portModel!= null &&
				portModel.ModuleType.ToString().Equals(gen1PortType))
			{
				return true;
			}
			return false;
		}


		/// <summary>
		/// Answer if the Port Model at sourcehandle is the given Module type
		/// </summary>
		/// <param name="SourceHandle">Source Source for the port to be tested</param>
		/// <returns>true if the port is gen1 x16</returns>
		public bool IsGen1x16PortType(int SourceHandle)
		{
			CagPortModel portModel = GetPortModel(SourceHandle);
			if (portModel!= null &&
				portModel.ModuleType.ToString().Equals(gen1x16PortType))
			{
				return true;
			}
			return false;
		}


		/// <summary>
		/// Answer if the Port Model at sourcehandle is the given Module type
		/// </summary>
		/// <param name="SourceHandle">Source Source for the port to be tested</param>
		/// <returns>true if the port is Gen2</returns>
		public bool IsGen2PortType(int SourceHandle)
		{
			CagPortModel portModel = GetPortModel(SourceHandle);
			if (portModel!= null &&
				portModel.ModuleType.ToString().Equals(gen2PortType))
			{
				return true;
			}
			return false;
		}



		/// <summary>
		/// Answer if the Port Model at sourcehandle is the given Module type
		/// </summary>
		/// <param name="SourceHandle">Source Source for the port to be tested</param>
		/// <returns>true if the port is gen2 x16</returns>
		public bool IsGen2x16PortType(int SourceHandle)
		{
			CagPortModel portModel = GetPortModel(SourceHandle);
			if (portModel!= null &&
				portModel.ModuleType.ToString().Equals(gen2x16PortType))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Answer if the Port Model at sourcehandle is the given Module type
		/// </summary>
		/// <param name="SourceHandle">Source Source for the port to be tested</param>
		/// <returns>true if the port is x16</returns>
		public bool IsX16PortType(int SourceHandle)
		{
			if (IsGen1x16PortType(SourceHandle) || IsGen2x16PortType(SourceHandle))
			{
				return true;
			}
			return false;
		}
	}
}
