/*
 * Holds application-wide state: the analyzer run state, the test-session handle and label, a
 * timestamp origin, and a table of "Anything" filter sequence handles kept per module type.
 * CreateIndependentModelData fills the run state and session handle from COM objects. The
 * child-model properties look up each child of this model by its type. Only the timestamp origin
 * is written to XML and read back. The Sag* structs are message payloads; the TimestampOrigin
 * setter sends SagTimestampOriginChanged through UpdateObservers.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using Agilent.BRARENIA.SPT.Tools;
using AgtAnalyzerLib;
using AgtSession;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication {
	/// <summary>
	/// Sent to observers each time the TimestampOrigin setter runs, carrying the value just
	/// assigned.
	/// </summary>
	public struct SagTimestampOriginChanged {
        public long					TimestampOrigin;

		public SagTimestampOriginChanged(long TimestampOrigin_p) { TimestampOrigin = TimestampOrigin_p; }
	} // struct SagTimestampOriginChanged

	/// <summary>
	/// Pairs a saved file's path with the analyzer's save status code.
	/// </summary>
	public struct SagFileSaveComplete {
		public string				FilePath;
		public EAgtAnalyzerSaveCode	Status;

		public SagFileSaveComplete(string FilePath_p, EAgtAnalyzerSaveCode Status_p) { FilePath = FilePath_p; Status = Status_p; }
	} // struct SagFileSaveComplete

	public struct SagApplicationXMLStringChanged {
		public string ApplicationXMLString;

		public SagApplicationXMLStringChanged(string ApplicationXMLString_p) { ApplicationXMLString = ApplicationXMLString_p; }
	} // struct SagApplicationXMLStringChanged

	public struct SagApplicationRunStateChanged {
        public int ApplicationRunState;

		public SagApplicationRunStateChanged(int ApplicationRunState_p) { ApplicationRunState = ApplicationRunState_p; }
	} // struct SagApplicationRunStateChanged

	public struct SagMultiframeFlagMappingChanged {
		public	EAgtMultiframeFlag[]	FlagMapping;

		public SagMultiframeFlagMappingChanged(EAgtMultiframeFlag[] FlagMapping_p) {
			FlagMapping = new EAgtMultiframeFlag[4];
			FlagMapping = FlagMapping_p;
		}
	} // struct SagMultiframeFlagMappingChanged

	public struct SagSequenceRemoved {
		public int Handle;

		public SagSequenceRemoved(int Handle_p) { Handle = Handle_p; }
	} // struct SagSequenceRemoved

	public partial class CagApplicationModel : CagPersistableModelBase, IagObserver {
		#region additional member variables

		/// <summary>
		/// Maps a module-type string to a boxed int sequence handle. SetAnythingSequenceHandle adds
		/// entries, GetAnythingSequenceHandle reads them, and ResetAnythingSequenceHandle empties
		/// the table.
		/// </summary>
		Hashtable m_AnythingSequenceHandle;

        #endregion

        #region protected, private constructors

		/// <summary>
		/// Leaves the handle table unassigned; the public constructors are the ones that create it.
		/// </summary>
		private CagApplicationModel() {} // CagApplicationModel

		#endregion

		#region public constructors

		public CagApplicationModel(string strInternalModelName) : base(strInternalModelName) {
			m_AnythingSequenceHandle = new Hashtable();
		} // CagApplicationModel

		public CagApplicationModel(CagApplicationModel rhs) : base(rhs) { Copy(rhs); } // CagApplicationModel

		#endregion

		#region public mechanisms (Deep Copy, Shallow Copy, Polymorphic Clone)

		/// <summary>
		/// Copies only the table reference, so both models share one table and a reset through
		/// either clears it for both. The other fields of a new copy keep their initializer values.
		/// </summary>
		public void Copy(CagApplicationModel rhs) {
			m_AnythingSequenceHandle = rhs.m_AnythingSequenceHandle;
		} // Copy

		/// <summary>
		/// The identity check turns self-assignment into a no-op. The handle table is shared before
		/// the base class copies its own state.
		/// </summary>
		public void ShallowAssignment(CagApplicationModel lhs, CagApplicationModel rhs) {
			if(lhs != rhs) {
				lhs.Copy(rhs);
				base.ShallowAssignment(lhs, rhs);
			} // if
		} // ShallowAssignment

		/// <summary>
		/// The casts throw InvalidCastException if either argument is not a CagApplicationModel.
		/// </summary>
		public override void ShallowAssignment(CagModelBase lhs, CagModelBase rhs) {
			CagApplicationModel	lhsCast = (CagApplicationModel) lhs;
			CagApplicationModel	rhsCast = (CagApplicationModel) rhs;

			if(lhsCast != rhsCast) {
				lhsCast.Copy(rhsCast);
				base.ShallowAssignment(lhsCast, rhsCast);
			} // if
		} // ShallowAssignment

		/// <summary>
		/// Passing true copies through the copy constructor. Passing false gives a model with the
		/// same internal name and an empty handle table.
		/// </summary>
		public override CagModelBase PolymorphicClone(bool bCopyModelData) {
			if(bCopyModelData) { return new CagApplicationModel(this); } // if

			return new CagApplicationModel(m_strInternalModelName);
		} // PolymorphicClone

		#endregion

        #region manage parent Form

        Form                    m_parentForm = null;

		public void SetParentForm(Form parentForm) { m_parentForm = parentForm; }

        #endregion

        #region CagModelBase overrides

		public override void LinkModelObservers() { MakeHostNofityAttachments(); }

		/// <summary>
		/// If the analyzer control throws a COMException the run state falls back to idle; a failure
		/// from the session connection is not caught here.
		/// </summary>
		public override void CreateIndependentModelData() {
		    try {
                m_ApplicationRunState = ((IAgtAnalyzerControl2) CreateCOMObjects.GetAnalyzerControl()).GetAnalyzerGroupRunValue();
	        } catch(COMException) {
		        m_ApplicationRunState = RUNSTATE.RUNSTATE_IDLE;
	        }

			// Runs after the run state is set, so a failure here leaves the run state already
			// assigned and the session handle at 0.
			AgtTestSession session = CreateCOMObjects.ConnectSession();
			m_SessionHandle = session.GetHandle();
		} // CreateIndependentModelData

		#endregion

        #region update all observers that are listening to a global update

        /// <summary>
        /// CagChannelSelectionModel reacts to this message by dropping selections whose port no
        /// longer exists.
        /// </summary>
        public void GlobalUpdate() { BroadcastUpdateObservers(this, new SagGlobalUpdate()); }

        #endregion

        #region model accessors

		/// <summary>
		/// Each of these accessors fetches the child model registered under that runtime type and
		/// casts it.
		/// </summary>
		public CagMarkerCollectionModel MarkerCollectionModel {
			get { return (CagMarkerCollectionModel) AccessChild(typeof(CagMarkerCollectionModel), true); }
		} // MarkerCollectionModel

		public CagViewerCollectionModel ViewerCollectionModel {
			get { return (CagViewerCollectionModel) AccessChild(typeof(CagViewerCollectionModel), true); }
		} // ViewerCollectionModel

		public CagMeasurementCollectionModel MeasurementCollectionModel {
			get { return (CagMeasurementCollectionModel) AccessChild(typeof(CagMeasurementCollectionModel), true); }
		} // MeasurementCollectionModel

		public CagPortCollectionModel PortCollectionModel {
			get { return (CagPortCollectionModel) AccessChild(typeof(CagPortCollectionModel), true); }
		} // PortCollectionModel

		public CagCustomColorModel CustomColorModel {
			get { return (CagCustomColorModel) AccessChild(typeof(CagCustomColorModel), true); }
		} // CustomColorModel
        
        public CagHardwareSetupModel HardwareSetupModel {
			get { return (CagHardwareSetupModel) AccessChild(typeof(CagHardwareSetupModel), true); }
		} // HardwareSetupModel

		#endregion

        #region IagObserver implementation

        /// <summary>
        /// Messages received as an observer are ignored.
        /// </summary>
        public void UpdateMVC(object sender, object message) { }

        #endregion

        #region public accessors

		public int ApplicationRunState { get { return m_ApplicationRunState; } }

		public string SessionLabel {
			get { return m_SessionLabel; }
			set { m_SessionLabel = value; }
		} // SessionLabel

		/// <summary>
		/// Returns m_ApplicationXMLString, which this class only ever sets to "".
		/// CagChannelColorModel.GetLegacyNode treats an empty value as "no legacy data".
		/// </summary>
		public string ApplicationParameters { get { return m_ApplicationXMLString; } }

		public int SessionHandle { get { return m_SessionHandle; } }

		#endregion

		#region native XML reading, writing

		/// <summary>
		/// Writes the origin as decimal text under the same element name that ReadFromXML looks
		/// for.
		/// </summary>
		public override void PersistWithXML(XmlTextWriter writer) {
			writer.WriteElementString("TimestampOrigin", TimestampOrigin.ToString());
		} // PersistWithXML

        /// <summary>
        /// An empty string returns at once. Malformed XML makes LoadXml throw, and non-numeric text
        /// makes Int64.Parse throw. A missing node leaves the origin unchanged. The field is set
        /// directly, so unlike the property setter no SagTimestampOriginChanged is sent.
        /// </summary>
        public override void ReadFromXML(string ApplicationParameters) {
            if(ApplicationParameters.Length == 0) { return; } // if

			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.LoadXml(ApplicationParameters);

            XmlNode Node = xmlDoc.SelectSingleNode(ApplicationParametersPath + "/TimestampOrigin");
            if(Node != null) { m_TimestampOrigin = Int64.Parse(Node.InnerText); } // if
        } // ReadFromXML

		#endregion

		#region CagPersistableModelBase overrides

		public override void DisplayInformation() { base.DisplayInformation(); } // DisplayInformation

        #endregion

		#region sequence support

        public int AddSequence(int Handle, string SequenceName, string SequenceStr) {
			// Creates a new sequence-list entry under SequenceName, then stores SequenceStr as its
			// text. The handle returned is the one just created.
			int	CreatedHandle = ((IAgtSequenceList) CreateCOMObjects.GetSequenceList()).Add(SequenceName);
			((IAgtSequence) CreateCOMObjects.GetSequence()).SetSequence(CreatedHandle, SequenceStr);

			return CreatedHandle;
		} // AddSequence

		public string GetSequence(int Handle) { return ((IAgtSequence) CreateCOMObjects.GetSequence()).GetSequence(Handle); } // GetSequence

		public int GetAnythingSequenceHandle(string ModuleType) {
			// Returns 0 when the module type has no recorded handle.
			int AnythingSequenceHandle = 0;
		    if(m_AnythingSequenceHandle.ContainsKey(ModuleType)) {
				AnythingSequenceHandle = (int) m_AnythingSequenceHandle[ModuleType];
			 } // if

			return AnythingSequenceHandle;
		} // GetAnythingSequenceHandle

		public void ResetAnythingSequenceHandle() { m_AnythingSequenceHandle.Clear(); } // ResetAnythingSequenceHandle

		/// <summary>
		/// Ignores any sequence that does not contain the text "Anything". The first qualifying
		/// call for a module type creates a sequence named by the plugin manager's filter name and
		/// records its handle. Later calls overwrite that sequence's text in place. For example,
		/// two calls for "X" give one Add and then one SetSequence on the stored handle.
		/// </summary>
		public void SetAnythingSequenceHandle(string ModuleType, string AnythingSequence) {
			string	AnythingSequenceIdentifier = "Anything";

			if(AnythingSequence.IndexOf(AnythingSequenceIdentifier) >= 0) {
				if(!m_AnythingSequenceHandle.ContainsKey(ModuleType)) {
					string	FilterSequenceName = CagPluginMgr.GetInstance().GetFilterSequenceName(ModuleType);
					m_AnythingSequenceHandle[ModuleType] = AddSequence(-1, FilterSequenceName, AnythingSequence);
				} else {
					int AnythingSequenceHandle = (int) m_AnythingSequenceHandle[ModuleType];
					((IAgtSequence) CreateCOMObjects.GetSequence()).SetSequence(AnythingSequenceHandle, AnythingSequence);
				} // if
			} // if
		} // SetAnythingSequenceHandle

        #endregion

        #region general purpose private and protected members

        long                    m_TimestampOrigin = 0;
		string					m_SessionLabel = "";
        int                     m_ApplicationRunState = RUNSTATE.RUNSTATE_IDLE;
		string					m_ApplicationXMLString = "";
		int						m_SessionHandle = 0;
		EAgtMultiframeFlag[]	m_MultiframeFlagMapping = new EAgtMultiframeFlag[4];
		Array					m_RunPorts = new int[]{};

		/// <summary>
		/// Observers are notified on every assignment, even when the value is unchanged.
		/// </summary>
		public long TimestampOrigin {
			get { return m_TimestampOrigin; }
			set {
				m_TimestampOrigin = value;
				UpdateObservers(this, new SagTimestampOriginChanged(value));
			}
		} // TimestampOrigin

        #endregion
	} // class CagApplicationModel

} // Namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
