using System;
using System.Collections;
using System.Xml;
using AgtAnalyzerLib;
using Agilent.BRARENIA.SPT.Tools;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication {

    #region structs

    public struct SagChannelSelectionChanged { } // struct SagChannelSelectionChanged

    #endregion


    /// <summary>
    /// Keeps which ports and channels are selected for one protocol and pushes the active sources
    /// and channels to the analyzer after each change.
    /// </summary>
    public class CagChannelSelectionModel : CagPersistableModelBase, IagObserver {
        #region constructors

        private CagChannelSelectionModel() {
        } // constructor

        public CagChannelSelectionModel(string strInternalModelName, string protocolName, CagPortCollectionModel pcm)
            : base(strInternalModelName) {
            m_PortCollectionModel = pcm;
            m_ProtocolName = protocolName;
            Initialize();
        } // constructor

        public CagChannelSelectionModel(string strInternalModelName, string protocolName, CagPortCollectionModel pcm,
                                        XmlNode channelSelectionNode)
            : base(strInternalModelName) {
            m_PortCollectionModel = pcm;
            m_ProtocolName = protocolName;
            Initialize(channelSelectionNode);
        } // constructor

        public CagChannelSelectionModel(CagChannelSelectionModel rhs) : base(rhs) {
            Copy(rhs);
        } // CagChannelSelectionModel

        #endregion

        #region public mechanisms (Deep Copy, Shallow Copy, Polymorphic Clone)

        public void Copy(CagChannelSelectionModel rhs) {
            m_ProtocolName = rhs.m_ProtocolName;
            m_PortCollectionModel = rhs.m_PortCollectionModel;
            // The selection list is cloned, while the port collection is shared by reference.
            m_PortSelectionList = rhs.m_PortSelectionList.Clone(true);
        } // Copy

        
        public void ShallowAssignment(CagChannelSelectionModel lhs, CagChannelSelectionModel rhs) {
            if (lhs != rhs) {
                lhs.Copy(rhs);
                base.ShallowAssignment(lhs, rhs);
            } // if
        } // ShallowAssignment

        /// <summary>
        /// Method defined in CagPersistableModelBase to support programmatically polymorphic shallow copies.
        /// </summary>
        /// <param name="lhs">The left hand side model.</param>
        /// <param name="rhs">The right hand side model.</param>
        public override void ShallowAssignment(CagModelBase lhs, CagModelBase rhs) {
            CagChannelSelectionModel lhsCast = (CagChannelSelectionModel)lhs;
            CagChannelSelectionModel rhsCast = (CagChannelSelectionModel)rhs;

            if (lhsCast != rhsCast) {
                lhsCast.Copy(rhsCast);
                base.ShallowAssignment(lhsCast, rhsCast);
            } // if
        } // ShallowAssignment

        
        public override CagModelBase PolymorphicClone(bool bCopyModelData) {
            if (bCopyModelData) {
                return new CagChannelSelectionModel(this);
            } // if

            return new CagChannelSelectionModel(m_strInternalModelName, m_ProtocolName, m_PortCollectionModel);
        } // PolymorphicClone

        #endregion
        #region initialization
        
        protected void Initialize() {
            AddNewSources();
            // Observing the port collection lets port changes and global updates rebuild or prune
            // the selection.
            StartObserving(m_PortCollectionModel);
        } // Initialize

        protected void Initialize(XmlNode channelSelectionNode) {
            XmlNode portselectionNode = channelSelectionNode.SelectSingleNode("CagPortSelectionList");
            if (portselectionNode != null) {
                // Loading a saved selection pushes it to the hardware at once and notifies
                // observers before observation starts.
                m_PortSelectionList = new CagPortSelectionList(m_ProtocolName, portselectionNode);
                UpdateHost();
                UpdateObservers(this, new SagChannelSelectionChanged());
            } else {
                // If we failed to read it in from XML, base on set of current ports.
                AddNewSources();
            } // if
            StartObserving(m_PortCollectionModel);
        } // Initialize

        #endregion

        #region CagModelBase overrides

        public override void CreateDependentModelData() {
        }

        public override void LinkModelObservers() {
            StartObserving(m_PortCollectionModel);
        } // LinkModelObservers

        /// <summary>
        /// Must match LinkModelObservers so the port collection drops this observer.
        /// </summary>
        public override void StopObservingAnyone() {
            StopObserving(m_PortCollectionModel);
        } // StopObservingAnyone

        #endregion
        #region handling multi-source accessors
        
        public CagPortSelectionState GetPortSelectionState(int SourceHandle) {
            return m_PortSelectionList.GetPortSelectionState(SourceHandle);
        } // GetPortSelectionState

        #endregion
        #region general purpose accessors
        public CagPortSelectionList PortSelectionList {
            get { return m_PortSelectionList; }
        }

        public string ProtocolName {
            get { return m_ProtocolName; }
        } // ProtocolName

        public int FirstActiveSourceHandle {
            get { return m_PortSelectionList.FirstActiveSourceHandle; }
        } // FirstActiveSourceHandle

        #endregion

        public void SetChannelSelection(string protocolName, bool allPortsFlag, ArrayList selectedChannels) {
            m_PortSelectionList.SetChannelSelection(protocolName, allPortsFlag, selectedChannels);
            UpdateHost();
            UpdateObservers(this, new SagChannelSelectionChanged());
        } // SetChannelSelection

        /***********************************************************
        * 
        * ValidateModel: looks to make sure that all channel selections match
        *                a source that exists in the port model; those that
        *                do not are removed
        * 
        **********************************************************/

        public void ValidateModel() {
            ArrayList removeList = new ArrayList();
            // Stale entries are gathered first, because removing them while enumerating
            // PortArrayList would break the enumerator.
            foreach(CagPortSelectionState srcState in m_PortSelectionList.PortArrayList) {
                if(m_PortCollectionModel.GetPortModel(srcState.SourceHandle) == null) {
                    removeList.Add(srcState);
                }
            }

            foreach(CagPortSelectionState srcState in removeList) {
                // Removal here neither updates the host nor notifies observers.
                m_PortSelectionList.PortArrayList.Remove(srcState);
            } // for
        } // ValidateModel

        /***********************************************************
        * 
        * AddNewSource: this tells this class to add a new data source  
        *               for selection.  it must create and populate the
        *               m_PortArrayList
        * 
        **********************************************************/

        public void AddNewSource(int SourceHandle) {
            if(GetPortSelectionState(SourceHandle) == null) {
                // A new source starts with both selection flags true and is added only if its
                // handle is not already present, so duplicates are never created.
                m_PortSelectionList.PortArrayList.Add(new CagPortSelectionState(SourceHandle, true, true));
                UpdateHost();
                UpdateObservers(this, new SagChannelSelectionChanged());
            } // if
        } // AddNewSource

        /***********************************************************
        * 
        * AddNewSources: this tells this class to create new data sources  
        *                at the time of starting the capture.  it must 
        *                create and populate the m_PortArrayList
        * 
        **********************************************************/

        public void AddNewSources() {
            // When no list exists yet, or all ports are selected, every channel is rebuilt;
            // otherwise the existing list is updated in place so individual selections survive.
            if(m_PortSelectionList == null) {
                m_PortSelectionList = new CagPortSelectionList();
                m_PortSelectionList.CreateAllChannels(m_ProtocolName);
            } else if(m_PortSelectionList.AllPortsFlag) {
                m_PortSelectionList.CreateAllChannels(m_ProtocolName);
            } else {
                m_PortSelectionList.UpdateAllChannels(m_ProtocolName, false);
            } // if

            UpdateHost();
            UpdateObservers(this, new SagChannelSelectionChanged());
        } // AddNewSources

        /***********************************************************
        * 
        * RemoveSource: this tells this class to remove a data source.  it
        *               must find and remove the entry from m_PortArrayList
        * 
        **********************************************************/

        public void RemoveSource(int SourceHandle) {
            CagPortSelectionState PortSelectionState = GetPortSelectionState(SourceHandle);
            if(PortSelectionState != null) {
                m_PortSelectionList.PortArrayList.Remove(PortSelectionState);
                UpdateHost();
                UpdateObservers(this, new SagChannelSelectionChanged());
            }//if
        } // RemoveSource

        /***********************************************************
        * 
        * UpdateHost:  this function updates the 'Host' with the
        *              active data sources and channels
        *
         *              Inputs: none
         *              Outputs: none
        * 
        **********************************************************/
        public void UpdateHost() {
            // Setting MakeHostCOMCalls to false stops all analyzer writes, and the selection then
            // changes only in memory.
            if (m_MakeHostCOMCalls) {
		        Array		activeDataSourceArray = GetActiveDataSourceArray();
		        Array		activeChannelsArray = GetActiveChannelsArray();

		        // Nothing is sent when no source is active, so the analyzer keeps its previous
		        // channel set.
		        if((activeDataSourceArray != null) && (activeDataSourceArray.Length > 0)) {
			        ((IAgtAnalyzerSource2) CreateCOMObjects.GetAnalyzerSource()).SetActiveChannels(activeDataSourceArray.Length, ref activeDataSourceArray, activeChannelsArray.Length, ref activeChannelsArray);
		        } // if
            }
        } // UpdateHost

        /***********************************************************
        * 
        * IndividualChannelsSelected: returns a boolean if we have
        *                             individual channels selected versus
        *                             a whole port 
        * 
        **********************************************************/

        public bool IndividualChannelsSelected() {
            return m_PortSelectionList.IndividualChannelsSelected();
        } // IndividualChannelsSelected

        /***********************************************************
        * 
        * IsActiveSource: this returns a boolean indicating if the 
        *                 source is one of the active data sources
        * 
        **********************************************************/

        public bool IsActiveSource(int srcHandle) {
            bool isActive = false;
            CagPortModel portModel = m_PortCollectionModel.GetPortModel(srcHandle);
            if(portModel != null) {
                Array activeDataSourceArray = GetActiveDataSourceArray();
                // The source handle is mapped to its data source handle before the search, since
                // the active array holds data source handles.
                if(Array.IndexOf(activeDataSourceArray, portModel.DataSourceHandle) >= 0) {
                    isActive = true;
                } // if
            } // if

            return isActive;
        } // IsActiveSource

        /***********************************************************
        * 
        * GetActiveChannelsArray: returns an array of all the channels 
        *                         ids that are selected across all ports, used for
        *                         entire port selection only.
        * 
        **********************************************************/

        public int[] GetActiveChannelsArray() {
            return m_PortSelectionList.GetActiveChannelsArray();
        } // GetActiveChannelsArray

        /***********************************************************
        * 
        * GetActiveChannelsArray: return an array of active channel  
        *                         ids for the srcArray passed in.  this
        *                         is only used for the individual channel
        *                         selection support right now.
        * 
        **********************************************************/

        public int[] GetActiveChannelsArray(Array srcArray) {
            return m_PortSelectionList.GetActiveChannelsArray(srcArray);
        } // GetActiveChannelsArray

        /***********************************************************
        * 
        * GetActiveDataSourceArray: returns the real mapped dataSourceHandle
        *                           for each active source port.
        * 
        **********************************************************/

        public int[] GetActiveDataSourceArray() {
            // Handles are overwritten in place with data source handles; a handle with no port
            // model is left as it is.
            int[] srcHandleArray = m_PortSelectionList.GetActiveSourceArray();
            if(srcHandleArray != null) {
                for(int i = 0; i < srcHandleArray.Length; i++) {
                    CagPortModel portModel = m_PortCollectionModel.GetPortModel(srcHandleArray[i]);
                    if(portModel != null) {
                        srcHandleArray[i] = portModel.DataSourceHandle;
                    } // if
                } // for
            } // if

            return (srcHandleArray);
        } // GetActiveDataSourceArray

        /***********************************************************
        * 
        * GetActiveDataSourceArray: given the srcArray, returns the subset 
        *                           that are turned on as active datasources
        * 
        **********************************************************/

        public int[] GetActiveDataSourceArray(Array srcArray) {
            ArrayList newArray = new ArrayList();
            Array activeSourceArray = GetActiveDataSourceArray();
            if ((activeSourceArray != null) && (srcArray != null)) {
                foreach(int src in srcArray) {
                    CagPortModel portModel = m_PortCollectionModel.GetPortModel(src);
                    // Both handle kinds are checked because the active array holds mapped data
                    // source handles, with raw handles only where no port model exists. A handle
                    // in srcArray with no port model (a removed port) is skipped.
                    if(portModel != null && (Array.IndexOf(activeSourceArray, portModel.SourceHandle) >= 0 ||
                        Array.IndexOf(activeSourceArray, portModel.DataSourceHandle) >= 0)) {
                        newArray.Add(portModel.DataSourceHandle);
                    } // if
                } // foreach
            } // if

            return (int[]) newArray.ToArray(typeof(int));
        }

        /***********************************************************
        * 
        * GetActiveSourceArray: returns an array of all the source 
        *                       ids that are selected.  it filters across
        *                       both the all ports and individual channel
        *                       options.  it's up to the functionality
        *                       employing this function to decide what to
        *                       do with the channels.
        * 
        **********************************************************/

        public int[] GetActiveSourceArray() {
            return m_PortSelectionList.GetActiveSourceArray();
        } // GetActiveSourceArray

        /***********************************************************
        * 
        * MinActiveDataSourceTime: returns the earliest first source time
        *                          across all the active sources.
        * 
        **********************************************************/

        public long MinActiveDataSourceTime() {
            // long.MinValue means that no source is active, and it is what callers get for an
            // empty selection.
            long TimeMin = long.MinValue;

            int[] activeDataSourceArray = GetActiveDataSourceArray();
            if(activeDataSourceArray != null) {
                for(int i = 0; i < activeDataSourceArray.Length; i++) {
                    CagPortModel srcModel = m_PortCollectionModel.GetPortModel(activeDataSourceArray[i]);
                    // The first source sets the starting value; each later one replaces it only if
                    // it is earlier or equal. A removed port has no model and gives no time.
                    if(srcModel == null) {
                        continue;
                    } else if(TimeMin == long.MinValue) {
                        TimeMin = srcModel.FirstSourceTime;
                    } else if(srcModel.FirstSourceTime <= TimeMin) {
                        TimeMin = srcModel.FirstSourceTime;
                    } // if
                } // for
            } // if

            return TimeMin;
        } // MinActiveDataSourceTime

        /***********************************************************
        * 
        * MaxActiveDataSourceTime: returns the latest end source time
        *                          across all the active sources.
        * 
        **********************************************************/

        public long MaxActiveDataSourceTime() {
            long TimeMax = long.MinValue;

            int[] activeDataSourceArray = GetActiveDataSourceArray();
            if(activeDataSourceArray != null) {
                for(int i = 0; i < activeDataSourceArray.Length; i++) {
                    CagPortModel srcModel = m_PortCollectionModel.GetPortModel(activeDataSourceArray[i]);
                    // The first source sets the starting value, and each later one replaces it
                    // only if it ends later or equal; long.MinValue is returned when no source is
                    // active. A removed port has no model and gives no time.
                    if(srcModel == null) {
                        continue;
                    } else if(TimeMax == long.MinValue) {
                        TimeMax = srcModel.EndSourceTime;
                    } else if(srcModel.EndSourceTime >= TimeMax) {
                        TimeMax = srcModel.EndSourceTime;
                    } // if
                } // for
            } // if

            return TimeMax;

        } // MaxActiveDataSourceTime

        /***********************************************************
        * 
        * GetActiveSourceArrayList: returns an array of all the source 
        *                           ids that are selected.  it filters across
        *                           both the all ports and individual channel
        *                           options.  it's up to the functionality
        *                           employing this function to decide what to
        *                           do with the channels.
        * 
        **********************************************************/

        public ArrayList GetActiveSourceArrayList() {
            return m_PortSelectionList.GetActiveSourceArrayList();
        } // GetActiveSourceArrayList

        #region IagObserver implementation

        public void UpdateMVC(object sender, object message) {
            // A global update drops selections whose port no longer exists, while finished port
            // changes add selections for new ports.
            if(message is SagGlobalUpdate) {
                ValidateModel();
            } else if(message is SagPortChangesCompleted) {
                AddNewSources();
            }
        } // UpdateMVC

        #endregion
		#region native XML reading, writing
		public override void PersistWithXML(XmlTextWriter writer) {
			// Nothing is written when no list exists, and no empty element is emitted for it.
			if(m_PortSelectionList != null) {
				m_PortSelectionList.PersistWithXML(writer);
			}
		} // PersistWithXML

        public override void DisplayInformation() { base.DisplayInformation(); } // DisplayInformation

		#endregion

        public bool MakeHostCOMCalls {
            get { return m_MakeHostCOMCalls; }
            set { m_MakeHostCOMCalls = value; }
        }

        #region private data members

        private string m_ProtocolName;
        private CagPortCollectionModel m_PortCollectionModel = null;
        public CagPortSelectionList m_PortSelectionList = null;
        private bool m_MakeHostCOMCalls = true;
        #endregion
    } // class CagChannelSelectionModel

} // namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
