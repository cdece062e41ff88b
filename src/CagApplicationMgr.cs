using System;
using System.IO;
using System.Xml;
using Agilent.BRARENIA.SPT.Tools;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
	/// <summary>
	/// Holds the application model of the session (CreateCOMObjects.SESSIONHANDLE): builds its tree,
	/// activates it, and saves and opens the session's application parameters.
	/// </summary>
	public sealed class CagApplicationMgr
	{
		private CagApplicationModel m_ApplicationModel = null;
		static private CagApplicationMgr instance = null;

		private CagApplicationMgr()
		{
		}

		public static CagApplicationMgr GetInstance()
		{
			if (instance == null)
			{
				instance = new CagApplicationMgr();
			}
			return instance;
		}

		/// <summary>
		/// The model built by the last Start; null before.
		/// </summary>
		public CagApplicationModel ApplicationModel
		{
			get { return m_ApplicationModel; }
		}

		/// <summary>
		/// Builds a new application model tree for the session and activates it.
		/// </summary>
		public CagApplicationModel Start()
		{
			CagApplicationModel appModel = new CagApplicationModel("ApplicationModel");
			CagPortCollectionModel portCollectionModel = new CagPortCollectionModel("PortCollectionModel");
			appModel.Add(portCollectionModel);
			appModel.Add(new CagMarkerCollectionModel("MarkerCollectionModel"));
			appModel.Add(new CagMeasurementCollectionModel("MeasurementCollectionModel", portCollectionModel));
			appModel.Add(new CagViewerCollectionModel("ViewerCollectionModel"));
			appModel.Add(new CagCustomColorModel("CustomColorModel"));
			appModel.Add(new CagHardwareSetupModel("HardwareSetupModel"));
			m_ApplicationModel = appModel;
			Activate(appModel);
			return appModel;
		}

		/// <summary>
		/// Runs the activation stages over a model tree, each stage over every model before the next.
		/// </summary>
		public void Activate(CagModelBase model)
		{
			RunStage(model, 0);
			RunStage(model, 1);
			RunStage(model, 2);
		}

		// 0: CreateIndependentModelData, 1: CreateDependentModelData, 2: LinkModelObservers.
		private void RunStage(CagModelBase model, int stage)
		{
			if (stage == 0)
				model.CreateIndependentModelData();
			else if (stage == 1)
				model.CreateDependentModelData();
			else
				model.LinkModelObservers();
			foreach (CagModelBase child in model.ChildrenModels.ToArray())
			{
				RunStage(child, stage);
			}
		}

		/// <summary>
		/// Stores &lt;ApplicationParameters&gt; with the whole application model tree as the
		/// session's application parameters and returns that text.
		/// </summary>
		public string SaveApplicationParameters()
		{
			StringWriter text = new StringWriter();
			XmlTextWriter writer = new XmlTextWriter(text);
			writer.WriteStartElement("ApplicationParameters");
			m_ApplicationModel.BroadcastPersistWithXML(writer);
			writer.WriteEndElement();
			writer.Flush();
			string applicationParameters = text.ToString();
			CreateCOMObjects.ConnectSession().SetApplicationParameters(applicationParameters);
			m_ApplicationModel.ApplicationXMLString = applicationParameters;
			return applicationParameters;
		}

		/// <summary>
		/// Takes the session's stored application parameters into the application model.
		/// </summary>
		public void OpenApplicationParameters()
		{
			string applicationParameters = CreateCOMObjects.ConnectSession().GetApplicationParameters();
			m_ApplicationModel.ApplicationXMLString = applicationParameters;
			m_ApplicationModel.ReadFromXML(applicationParameters);
		}
	}
}
