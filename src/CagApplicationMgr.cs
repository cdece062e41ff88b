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
			RunStage(model, delegate(CagModelBase m) { m.CreateIndependentModelData(); });
			RunStage(model, delegate(CagModelBase m) { m.CreateDependentModelData(); });
			RunStage(model, delegate(CagModelBase m) { m.LinkModelObservers(); });
		}

		private void RunStage(CagModelBase model, Action<CagModelBase> stage)
		{
			stage(model);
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
