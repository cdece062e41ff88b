using System;
using System.Collections;
using System.IO;
using Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication;
using Agilent.BRARENIA.SPT.Tools;
using AgtAnalyzerLib;
using Xunit;

namespace Communication.Tests
{
	/// <summary>
	/// The host's part for the tests: the plug-in folder an installer writes, and a started session.
	/// </summary>
	internal static class TestHost
	{
		/// <summary>
		/// Set on the first InstallPlugins call and never cleared, so later calls in the same
		/// process return at once.
		/// </summary>
		private static string s_Folder;

		/// <summary>Copies the plug-in DLLs into a protocol folder of their own beside the tests, named in HKLM (once a process).</summary>
		public static void InstallPlugins()
		{
			if (s_Folder != null)
				return;
			// The registry value names this folder, while the DLLs go one level below it, in its
			// Protocols subfolder.
			s_Folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "installed");
			string protocols = Path.Combine(s_Folder, "Protocols");
			Directory.CreateDirectory(protocols);
			foreach (string dll in new[] { "PciExpressHardware.dll", "PciExpressProtocol.dll" })
				File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dll), Path.Combine(protocols, dll), true);
			CagHKLMRegistryMgr.GetInstance().WriteToRegistry(@"\Applications\ProtocolAnalyzer", "ProtocolDirectory", s_Folder);
			// Comes after the registry write, so anything the plug-in manager reads when it is
			// created already sees the new ProtocolDirectory.
			CagPluginMgr.GetInstance();
		}

		/// <summary>
		/// Runs the call under Xvfb, answering each dialog it shows: a file dialog gets fileName and Open, any other
		/// window is closed. Returns the dialogs' titles.
		/// </summary>
		public static string[] AnsweringDialogs(Action call, string fileName = null)
		{
			ArrayList titles = new ArrayList();
			// A Windows Forms timer raises Tick on this thread's message loop, so the answers run
			// only while call pumps messages, for example while a modal dialog it shows is open.
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 50;
			timer.Tick += delegate
			{
				// OpenForms is copied first because closing a form removes it from that collection
				// during the loop. Every tick adds the title of every form still open, one entry
				// per form per tick.
				foreach (System.Windows.Forms.Form form in new ArrayList(System.Windows.Forms.Application.OpenForms))
				{
					titles.Add(form.Text);
					System.Windows.Forms.Button open = null;
					// Only the form's direct child controls are searched, so a button or combo box
					// nested in a panel is not found.
					foreach (System.Windows.Forms.Control control in form.Controls)
					{
						if (control is System.Windows.Forms.Button && control.Text == "Open")
							open = (System.Windows.Forms.Button)control;
						else if (control.GetType() == typeof(System.Windows.Forms.ComboBox) && control.Text == "")
							control.Text = fileName;
					}
					// With no fileName or no top-level Open button, the form is closed instead, so
					// a dialog the test does not expect does not keep the call waiting.
					if (open != null && fileName != null)
						open.PerformClick();
					else
						form.Close();
				}
			};
			timer.Start();
			// Disposing in finally stops the timer even when call throws, so it does not go on
			// answering forms in later tests.
			try { call(); }
			finally { timer.Dispose(); }
			return (string[])titles.ToArray(typeof(string));
		}

		/// <summary>A fresh analyzer with one session, the plug-ins, and the application model started on it.</summary>
		public static CagApplicationModel Start(out int session, Action<int> setUp = null)
		{
			InstallPlugins();
			// Reset must come before AddSession, because the other order would reset away the
			// session just added.
			AnalyzerStandIn.Reset();
			session = AnalyzerStandIn.AddSession();
			// setUp runs after the session exists but before Start, so analyzer state it sets is
			// in place when the model is built. The first test sets run state 3 here and reads 3
			// back from the new model.
			if (setUp != null)
				setUp(session);
			// The handle is set before Start so that the model is started on this session.
			CreateCOMObjects.SESSIONHANDLE = session;
			return CagApplicationMgr.GetInstance().Start();
		}
	}

	/// <summary>Watches a model and keeps what it is told.</summary>
	internal class Recorder : CagModelBase, IagObserver
	{
		/// <summary>
		/// Messages from all observed subjects go into this one list in the order they arrive.
		/// </summary>
		public readonly ArrayList Messages = new ArrayList();

		/// <summary>
		/// Any number of models may be observed; with none, the list stays empty.
		/// </summary>
		public Recorder(params CagModelBase[] subjects)
		{
			foreach (CagModelBase subject in subjects)
				StartObserving(subject);
		}

		public void UpdateMVC(object sender, object message) { Messages.Add(message); }

		/// <summary>
		/// Filters Messages with is, so a subclass of T also counts. Order is kept, so index 0 is
		/// the first such message.
		/// </summary>
		public ArrayList Of<T>()
		{
			ArrayList list = new ArrayList();
			foreach (object message in Messages)
				if (message is T)
					list.Add(message);
			return list;
		}
	}

	// J2 start, J3 (timestamp origin) application parameters, J4 filter sequences, J14 lane reversal.
	public class ApplicationTests
	{
		/// <summary>
		/// Logs each build stage as it is called, with the stage and model name, so the test can
		/// read the order of all calls across the tree.
		/// </summary>
		private class StageProbe : CagModelBase
		{
			private readonly ArrayList m_Log;
			public StageProbe(string name, ArrayList log) : base(name) { m_Log = log; }
			public override void CreateIndependentModelData() { m_Log.Add("independent " + ModelName); }
			public override void CreateDependentModelData() { m_Log.Add("dependent " + ModelName); }
			public override void LinkModelObservers() { m_Log.Add("link " + ModelName); }
		}

		[Fact]
		public void StartBuildsTheTreeAndTakesTheRunStateAndSession()
		{
			int session;
			// The lambda ignores the session handle and sets run state 3 before the model starts.
			CagApplicationModel app = TestHost.Start(out session, s => AnalyzerStandIn.SetRunState(3));

			Assert.Same(app, CagApplicationMgr.GetInstance().ApplicationModel);
			Assert.Equal("ApplicationModel", app.ModelName);
			Assert.Equal("PortCollectionModel", app.PortCollectionModel.ModelName);
			Assert.Same(app.MarkerCollectionModel, app.Access("MarkerCollectionModel", true));
			Assert.Same(app.ViewerCollectionModel, app.Access("ViewerCollectionModel", true));
			Assert.NotNull(app.MeasurementCollectionModel);
			Assert.NotNull(app.CustomColorModel);
			Assert.NotNull(app.HardwareSetupModel);
			Assert.Equal(3, app.ApplicationRunState);
			Assert.Equal(session, app.SessionHandle);

			// One recorder on the root and one on a child model show whether GlobalUpdate reaches
			// below the model it is called on.
			Recorder appRecorder = new Recorder(app), deepRecorder = new Recorder(app.HardwareSetupModel);
			AnalyzerStandIn.SetRunState(CagApplicationModel.RUNSTATE.RUNSTATE_IDLE);
			Assert.Equal(CagApplicationModel.RUNSTATE.RUNSTATE_IDLE, app.ApplicationRunState);
			// The change is made on the analyzer side and reaches observers as a
			// SagApplicationRunStateChanged, which the test expects to carry 0 for idle.
			Assert.Equal(0, ((SagApplicationRunStateChanged)appRecorder.Of<SagApplicationRunStateChanged>()[0]).ApplicationRunState);

			app.GlobalUpdate();
			// Single checks that each model is told exactly once, not once per level of the tree.
			Assert.Single(appRecorder.Of<SagGlobalUpdate>());
			Assert.Single(deepRecorder.Of<SagGlobalUpdate>());
		}

		[Fact]
		public void EachStageRunsOverTheWholeTreeBeforeTheNext()
		{
			ArrayList log = new ArrayList();
			StageProbe root = new StageProbe("root", log), child = new StageProbe("child", log);
			root.Add(child);
			child.Add(new StageProbe("grandchild", log));

			// No session or TestHost.Start is needed, because Activate runs the three stages on
			// any model tree.
			CagApplicationMgr.GetInstance().Activate(root);

			// Each stage completes over root, child and grandchild before the next begins, and
			// within a stage a parent comes before its children.
			Assert.Equal(new object[] {
				"independent root", "independent child", "independent grandchild",
				"dependent root", "dependent child", "dependent grandchild",
				"link root", "link child", "link grandchild" }, log.ToArray());
		}

		[Fact]
		public void AnalyzerNoticesReachTheApplicationModelsObservers()
		{
			int session;
			CagApplicationModel app = TestHost.Start(out session);
			Recorder recorder = new Recorder(app);
			EAgtMultiframeFlag[] flags = new EAgtMultiframeFlag[4];

			// These calls act as the analyzer side rather than through this client's session, so
			// the application model is the one notified.
			AnalyzerStandIn.SetApplicationParameters(session, "<ApplicationParameters/>");
			AnalyzerStandIn.RaiseFileSaveComplete("run.pa", (EAgtAnalyzerSaveCode)1);
			AnalyzerStandIn.SetMultiframeFlagMapping(flags);
			// The sequence is added and removed at once; only the removal is asserted, and exactly
			// one SagSequenceRemoved is expected.
			AnalyzerStandIn.RemoveSequence(AnalyzerStandIn.AddSequence("s", "x"));

			Assert.Equal("<ApplicationParameters/>", app.ApplicationParameters);
			Assert.Equal("<ApplicationParameters/>", ((SagApplicationXMLStringChanged)recorder.Of<SagApplicationXMLStringChanged>()[0]).ApplicationXMLString);
			SagFileSaveComplete saved = (SagFileSaveComplete)recorder.Of<SagFileSaveComplete>()[0];
			Assert.Equal("run.pa", saved.FilePath);
			Assert.Equal((EAgtAnalyzerSaveCode)1, saved.Status);
			// Same, not Equal: the message carries the very array passed to the analyzer.
			Assert.Same(flags, ((SagMultiframeFlagMappingChanged)recorder.Of<SagMultiframeFlagMappingChanged>()[0]).FlagMapping);
			Assert.Single(recorder.Of<SagSequenceRemoved>());
		}

		[Fact]
		public void TimestampOriginIsToldSavedAndOpened()
		{
			int session;
			CagApplicationModel app = TestHost.Start(out session);
			Recorder recorder = new Recorder(app);

			app.TimestampOrigin = 123456789012;
			Assert.Equal(123456789012, ((SagTimestampOriginChanged)recorder.Of<SagTimestampOriginChanged>()[0]).TimestampOrigin);
			string saved = CagApplicationMgr.GetInstance().SaveApplicationParameters();
			// The timestamp origin is written first inside ApplicationModel, and the viewer
			// collection's own element appears in the same text.
			Assert.StartsWith("<ApplicationParameters><ApplicationModel><TimestampOrigin>123456789012</TimestampOrigin>", saved);
			Assert.Contains("<ViewerCollectionModel", saved);
			// Saving both hands the text to the session, read back here through a new connection,
			// and keeps it in the model.
			Assert.Equal(saved, CreateCOMObjects.ConnectSession().GetApplicationParameters());
			Assert.Equal(saved, app.ApplicationParameters);

			// A new start of the same session reads it back.
			CagApplicationModel reopened = CagApplicationMgr.GetInstance().Start();
			Assert.Equal(0, reopened.TimestampOrigin);
			CagApplicationMgr.GetInstance().OpenApplicationParameters();
			Assert.Equal(123456789012, reopened.TimestampOrigin);
			Assert.Equal(saved, reopened.ApplicationParameters);
		}

		[Fact]
		public void SequencesAndTheAnythingSequencePerModuleType()
		{
			int session;
			CagApplicationModel app = TestHost.Start(out session);
			const string x8 = "AGT_MODULE_ONEPORT_PCIEXPRESS_X8";

			int handle = app.AddSequence(-1, "Mine", "TLP");
			Assert.Equal("TLP", app.GetSequence(handle));
			Assert.Equal("Mine", ((IAgtSequenceList)CreateCOMObjects.GetSequenceList()).GetName(handle));

			// Only an "Anything" text is kept: made once under the plug-in's filter name, then rewritten in place.
			app.SetAnythingSequenceHandle(x8, "TLP only");
			Assert.Equal(0, app.GetAnythingSequenceHandle(x8));
			app.SetAnythingSequenceHandle(x8, "Anything 1");
			int anything = app.GetAnythingSequenceHandle(x8);
			// The sequence takes the hardware plug-in's FilterSequenceName, "PCI Express Filter",
			// not the text passed in.
			Assert.Equal("PCI Express Filter", ((IAgtSequenceList)CreateCOMObjects.GetSequenceList()).GetName(anything));
			app.SetAnythingSequenceHandle(x8, "Anything 2");
			// A second Anything text keeps the handle and replaces the text, so x8 still has a
			// single such sequence.
			Assert.Equal(anything, app.GetAnythingSequenceHandle(x8));
			Assert.Equal("Anything 2", app.GetSequence(anything));
			// Handles are kept per module type, so GEN2 still has none after x8 got one.
			Assert.Equal(0, app.GetAnythingSequenceHandle("AGT_MODULE_ONEPORT_PCIEXPRESS_GEN2"));

			// The test checks only that x8 reads 0 again after the reset.
			app.ResetAnythingSequenceHandle();
			Assert.Equal(0, app.GetAnythingSequenceHandle(x8));
		}

		[Fact]
		public void LaneReversalNoticesReachObservers()
		{
			int session;
			CagApplicationModel app = TestHost.Start(out session);
			Recorder recorder = new Recorder(app.HardwareSetupModel);
			Hashtable laneA = new Hashtable { { 0, true } }, laneB = new Hashtable { { 3, false } };

			// The two-table overload gives a SagLaneReversal, and the one-table overload gives a
			// SagLaneReversalx16.
			app.HardwareSetupModel.UpdateLaneInfo(7, laneA, laneB);
			app.HardwareSetupModel.UpdateLaneInfo(8, laneA);
			// This change comes after both calls: laneA now holds entries 0 and 1, yet pair.LaneA
			// must still have one. That shows the message keeps its own copy of the table rather
			// than the caller's Hashtable.
			laneA[1] = true;

			SagLaneReversal pair = (SagLaneReversal)recorder.Of<SagLaneReversal>()[0];
			Assert.Equal(7, pair.PortHandle);
			Assert.Single(pair.LaneA);
			Assert.Equal(false, pair.LaneB[3]);
			SagLaneReversalx16 x16 = (SagLaneReversalx16)recorder.Of<SagLaneReversalx16>()[0];
			Assert.Equal(8, x16.PortHandle);
			// Lane 0 was true before and after the change, so this check holds whether or not the
			// x16 message copied its table.
			Assert.Equal(true, x16.Lane[0]);
		}
	}
}
