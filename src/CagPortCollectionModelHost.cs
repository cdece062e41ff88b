using AgtAnalyzerLib;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
	/// <summary>
	/// The analyzer side of the port collection: port selector and data-ready events.
	/// </summary>
	public partial class CagPortCollectionModel
	{
		protected override void MakeHostNofityAttachments()
		{
			AgtSession.AgtPortSelector portSelector = CreateCOMObjects.GetPortSelector();
			portSelector.PortAdded += new AgtHandleEventHandler(PortSelector_PortAdded);
			portSelector.PortRemoved += new AgtHandleEventHandler(PortSelector_PortRemoved);
			CreateCOMObjects.GetAnalyzerSource().DataReady += new AgtHandleEventHandler(AnalyzerSource_DataReady);
		}

		/// <summary>
		/// A source has new data: its model, or the slave file's own model, re-reads its times and
		/// stats before observers are updated.
		/// </summary>
		public void AnalyzerSource_DataReady(int SourceHandle)
		{
			CagPortModel portModel = GetPortModel(SourceHandle);
			if (portModel != null && portModel.SourceHandle != SourceHandle)
			{
				portModel = portModel.SlaveFilePort;
			}
			if (portModel != null)
			{
				portModel.ObtainSourceTimes();
			}
			UpdateSynchronousObservers(SourceHandle);
		}

		/// <summary>
		/// A port joined the session; observers hear of it at once unless updates are being cached.
		/// </summary>
		public void PortSelector_PortAdded(int SourceHandle)
		{
			AddPort(SourceHandle);
			if (!m_CachePortUpdates)
			{
				ExecutePortUpdates(false);
			}
		}

		/// <summary>
		/// A port left the session; observers hear of it at once unless updates are being cached.
		/// </summary>
		public void PortSelector_PortRemoved(int SourceHandle)
		{
			RemovePort(SourceHandle);
			if (!m_CachePortUpdates)
			{
				ExecutePortUpdates(false);
			}
		}
	}
}
