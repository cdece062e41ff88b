using AgtAnalyzerLib;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication {
	/// <summary>
	/// The analyzer side of the application model: run state values and the analyzer events that
	/// keep the run state, application parameters and multiframe flags current.
	/// </summary>
	public partial class CagApplicationModel {
		#region run state values

		/// <summary>
		/// Analyzer group run values (GetAnalyzerGroupRunValue); 0, the value taken when the analyzer
		/// cannot be asked, is idle.
		/// </summary>
		public class RUNSTATE {
			public const int RUNSTATE_IDLE = 0;
		} // class RUNSTATE

		#endregion

		#region analyzer notifications

		protected override void MakeHostNofityAttachments() {
			CreateCOMObjects.GetAnalyzerControl().RunStateChanged += new AgtRunStateEventHandler(Analyzer_RunStateChanged);
			CreateCOMObjects.ConnectSession().ApplicationParametersChanged += new AgtStringEventHandler(Session_ApplicationParametersChanged);
			CreateCOMObjects.GetSequenceList().SequenceRemoved += new AgtHandleEventHandler(SequenceList_SequenceRemoved);
			CreateCOMObjects.GetAnalyzerSource().FileSaveComplete += new AgtFileSaveEventHandler(Source_FileSaveComplete);
			CreateCOMObjects.GetSptCommon().MultiframeFlagMappingChanged += new AgtMultiframeFlagEventHandler(Control_MultiframeFlagMappingChanged);
		} // MakeHostNofityAttachments

		void Analyzer_RunStateChanged(int runState) {
			m_ApplicationRunState = runState;
			UpdateObservers(this, new SagApplicationRunStateChanged(runState));
		} // Analyzer_RunStateChanged

		void Session_ApplicationParametersChanged(string applicationParameters) { ApplicationXMLString = applicationParameters; }

		void SequenceList_SequenceRemoved(int handle) { UpdateObservers(this, new SagSequenceRemoved(handle)); }

		void Source_FileSaveComplete(string filePath, EAgtAnalyzerSaveCode status) { UpdateObservers(this, new SagFileSaveComplete(filePath, status)); }

		void Control_MultiframeFlagMappingChanged(EAgtMultiframeFlag[] flagMapping) {
			m_MultiframeFlagMapping = flagMapping;
			UpdateObservers(this, new SagMultiframeFlagMappingChanged(flagMapping));
		} // Control_MultiframeFlagMappingChanged

		/// <summary>
		/// The session's application parameters as last read or stored; observers are told of each change.
		/// </summary>
		internal string ApplicationXMLString {
			set {
				m_ApplicationXMLString = value;
				UpdateObservers(this, new SagApplicationXMLStringChanged(value));
			}
		} // ApplicationXMLString

		#endregion
	} // class CagApplicationModel
} // Namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
