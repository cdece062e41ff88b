using System;
using System.Collections;
using System.IO;
using System.IO.IsolatedStorage;
using System.Security.Policy;
using System.Xml;
using System.Drawing;
using Agilent.BRARENIA.SPT.SerialProtocolSuite.ProtocolClasses;
using Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication;
using AgtAnalyzerLib;
using Xunit;

namespace Communication.Tests
{
	/// <summary>
	/// Viewers on PCI Express ports, and the layout files a viewer reads when it is made: the user file
	/// in isolated storage and the factory file.
	/// </summary>
	internal static class ViewerHost
	{
		/// <summary>
		/// The protocol name serves as the viewer protocol key, the packet colour key and the user
		/// layout file name (Pcie + ".vly").
		/// </summary>
		public const string Pcie = "PCI Express";
		/// <summary>
		/// Handles of the ports made by the latest Start, in the order of the port numbers given.
		/// The field is static, so each session overwrites it.
		/// </summary>
		public static int[] Ports;

		/// <summary>A session of the given port numbers of module 101 (channels "Up1"/"Down1", ...), its ports acquired.</summary>
		public static CagApplicationModel Start(params int[] portNumbers)
		{
			int session;
			// The callback runs during session setup, so the ports exist before
			// AcquireSessionPorts below adopts them.
			CagApplicationModel app = TestHost.Start(out session, s =>
			{
				Ports = new int[portNumbers.Length];
				for (int i = 0; i < Ports.Length; i++)
					Ports[i] = AnalyzerStandIn.AddPort(s, EAgtModuleType.AGT_MODULE_ONEPORT_PCIEXPRESS_X8, 101, portNumbers[i], "Up" + portNumbers[i], "Down" + portNumbers[i]);
			});
			app.PortCollectionModel.AcquireSessionPorts();
			return app;
		}

		/// <summary>The store the library keeps its layout files in (the one of the library's assembly).</summary>
		public static IsolatedStorageFile UserStore()
		{
			// The store is chosen by the library's assembly rather than the test assembly, so the
			// test reaches the same file the viewer code writes. The evidence Url is built from
			// that assembly's CodeBase.
			return IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, new Url(typeof(CagViewerModel).Assembly.CodeBase));
		}

		/// <summary>No user layout file and no factory folder, so viewers start from the built-in values.</summary>
		public static void ClearLayouts()
		{
			IsolatedStorageFile store = UserStore();
			// DeleteFile is guarded because no user layout may have been saved yet.
			if (store.GetFileNames(Pcie + ".vly").Length > 0)
				store.DeleteFile(Pcie + ".vly");
			// FactoryFolder also writes the local machine registry value on each call, so clearing
			// layouts sets that value as a side effect.
			if (Directory.Exists(FactoryFolder()))
				Directory.Delete(FactoryFolder(), true);
		}

		/// <summary>Names a ViewerConfigurationDirectory in HKLM as an installer does; gives the protocol's folder in it.</summary>
		public static string FactoryFolder()
		{
			// The factory root sits beside the test binaries. The protocol's folder name uses an
			// underscore where the protocol name has a space.
			string root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "viewers");
			CagHKLMRegistryMgr.GetInstance().WriteToRegistry(@"\Applications\ProtocolAnalyzer", "ViewerConfigurationDirectory", root);
			return Path.Combine(root, "PCI_Express");
		}
	}

	// J15 the viewer collection, J3 the viewers in the session's application parameters, J16 layout files.
	public class ViewerTests : IDisposable
	{
		/// <summary>
		/// A scratch layout file beside the test binaries, deleted in Dispose.
		/// </summary>
		private readonly string m_File = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "layout.vly");

		public ViewerTests()
		{
			// xUnit creates a new class instance for each test, so every test starts with no user
			// or factory layout.
			ViewerHost.ClearLayouts();
		}

		public void Dispose()
		{
			ViewerHost.ClearLayouts();
			File.Delete(m_File);
		}

		/// <summary>Changes a setting of each layout section of the viewer.</summary>
		private static void Change(CagViewerModel viewer, CagGlobalViewerPreferencesModel.TextSizes size)
		{
			// Each line changes a different layout section, so Changed can tell which sections a
			// later load brought back.
			viewer.GlobalViewerPreferencesModel.TextSize = size;
			viewer.ViewerDecodeModel.ScsiDecodeMode = 2;
			viewer.PacketColorCollectionModel.GetPacketColorModel(ViewerHost.Pcie).SetColor(0x40, Color.Red);
			viewer.ChannelColorModel.SetChannelColor("101/1A", Color.Red);
			viewer.ChannelColorModelFG.SetChannelColor("101/1A", Color.Blue);
			viewer.PacketColumnModel.AddColumn(0, "Tag", ViewerHost.Pcie, -1, viewer.ChannelSelectionModel.PortSelectionList);
			viewer.SubPacketColumnModel.AddColumn("Data");
			viewer.PayloadViewSettingsModel.SetColsPerRow(0, 8);
		}

		/// <summary>The settings Change sets: text size, decode mode, packet, channel and foreground colour, last column, payload.</summary>
		private static string Changed(CagViewerModel viewer)
		{
			CagPacketColumnModel columns = viewer.PacketColumnModel;
			// Word order is text size, SCSI mode, the packet colour of type 0x40, the channel
			// background and foreground colours, the last column with the sub-column count, and
			// columns per row at level 0. Colours read back from a file show as ARGB hex, such as
			// ffff0000 for red and ff0000ff for blue.
			return string.Join(" ", new string[] {
				viewer.GlobalViewerPreferencesModel.TextSize.ToString(),
				viewer.ViewerDecodeModel.ScsiDecodeModeString,
				viewer.PacketColorCollectionModel.GetPacketColorModel(ViewerHost.Pcie).GetColor(0x40).Name,
				viewer.ChannelColorModel.GetChannelColor("101/1A").Name,
				viewer.ChannelColorModelFG.GetChannelColor("101/1A").Name,
				columns.ColumnList.Count == 0 ? "-" : columns.GetColumn(columns.ColumnList.Count - 1).DisplayString + "/" + viewer.SubPacketColumnModel.ColumnList.Count,
				viewer.PayloadViewSettingsModel.GetColsPerRow(0).ToString() });
		}

		[Fact]
		public void CollectionKeepsOneDefaultViewerPerProtocolAndTellsEachChange()
		{
			// The recorder is attached before any change, so its list holds every later notice in
			// order. The default viewer made at startup does not appear in it.
			CagApplicationModel app = ViewerHost.Start(1);
			CagViewerCollectionModel viewers = app.ViewerCollectionModel;
			Recorder recorder = new Recorder(viewers);

			CagViewerModel first = viewers.GetViewerModelByProtocolName(ViewerHost.Pcie);
			// Acquiring the ports made one default viewer for the protocol, named by its mode and
			// a counter.
			Assert.Equal("Packet-1", first.ViewerName);
			Assert.Equal("Packet", first.ViewerModeName);
			Assert.True(first.IsDefaultViewer);

			// A level-1 viewer gets the mode name Transaction and the first free number, giving
			// Transaction-1.
			viewers.AddViewer(ViewerHost.Pcie, 1, "Transaction");
			CagViewerModel second = viewers.GetViewerModel("Transaction-1");
			Assert.Equal(1, second.ViewerTransactionLevel);
			// DuplicateViewer keeps the transaction level and takes the next number,
			// Transaction-2.
			viewers.DuplicateViewer(second);
			CagViewerModel copy = viewers.GetViewerModel("Transaction-2");
			Assert.Equal(1, copy.ViewerTransactionLevel);
			// PolymorphicClone(true) copies the name and level without adding the copy to the
			// collection: no notice is sent and the count below leaves it out.
			CagViewerModel full = (CagViewerModel)second.PolymorphicClone(true);
			Assert.Equal(new object[] { "Transaction-1", 1 }, new object[] { full.ViewerName, full.ViewerTransactionLevel });
			viewers.RenameViewer("Transaction-1", "Mine");
			Assert.Same(second, viewers.GetViewerModel("Mine"));
			// After the rename, the name Transaction-1 is free again, so the new level-1 viewer
			// reuses it.
			viewers.AddViewer(ViewerHost.Pcie, 1, "Transaction");
			Assert.NotNull(viewers.GetViewerModel("Transaction-1"));

			first.IsClosed = true;
			// Making a closed viewer active reopens it and sends SagActiveViewerChanged.
			viewers.ActiveViewer = first;
			Assert.False(first.IsClosed);
			// CloseViewer only marks the viewer closed; removing it is a separate step, which
			// sends BeingRemoved and then Removed.
			viewers.CloseViewer("Mine");
			Assert.True(second.IsClosed);
			viewers.StartAnalysis("busy");
			viewers.StopAnalysis("done");
			viewers.LoadFile("run.pa");
			viewers.RemoveViewer("Mine");
			Assert.Null(viewers.GetViewerModel("Mine"));
			// The three left are Packet-1, Transaction-2 and the second Transaction-1.
			Assert.Equal(3, viewers.NumChildrenModels);

			// The expected list shows which calls send notices: add, duplicate, rename, activate,
			// close, analysis start and end, file load, and removal.
			Assert.Equal(new object[] {
				new SagViewerAdded("Transaction-1"), new SagViewerAdded("Transaction-2"), new SagViewerNameChanged("Transaction-1", "Mine"),
				new SagViewerAdded("Transaction-1"), new SagActiveViewerChanged("Packet-1"), new SagViewerClosed("Mine"),
				new SagViewerAnalysisStarted("busy"), new SagViewerAnalysisComplete("done"), new SagViewerFileLoadNeeded("run.pa"),
				new SagViewerBeingRemoved("Mine"), new SagViewerRemoved("Mine") }, recorder.Messages.ToArray());

			// A port change keeps the viewers of present protocols; without ports every viewer goes.
			app.PortCollectionModel.ExecutePortUpdates(false);
			// With the port still present, the port update keeps all three viewers.
			Assert.Equal(3, viewers.NumChildrenModels);
			AnalyzerStandIn.RaisePortRemoved(ViewerHost.Ports[0]);
			// Removing the only port removes every viewer and clears the active one.
			Assert.Equal(0, viewers.NumChildrenModels);
			Assert.Null(viewers.ActiveViewer);
			recorder.Messages.Clear();
			app.PortCollectionModel.AcquireSessionPorts();
			// Acquiring the ports again recreates the default viewer, and its SagViewerAdded is
			// the first notice.
			Assert.Equal("Packet-1", ((SagViewerAdded)recorder.Messages[0]).ViewerName);
			viewers.RemoveAllViewers();
			// RemoveAllViewers ends with one SagAllViewersRemoved notice.
			Assert.IsType<SagAllViewersRemoved>(recorder.Messages[recorder.Messages.Count - 1]);
			Assert.Equal(0, viewers.NumChildrenModels);
		}

		[Fact]
		public void ViewersAreSavedInTheSessionAndRebuiltWithTheirSettings()
		{
			CagApplicationModel app = ViewerHost.Start(1);
			CagViewerCollectionModel viewers = app.ViewerCollectionModel;
			CagViewerModel viewer = viewers.GetViewerModel("Packet-1");
			viewers.AddViewer(ViewerHost.Pcie, 1, "Transaction");
			viewers.RenameViewer("Packet-1", "Mine");
			Change(viewer, CagGlobalViewerPreferencesModel.TextSizes.Larger);
			string saved = CagApplicationMgr.GetInstance().SaveApplicationParameters();
			// The saved text lists the viewers in collection order, so the renamed first viewer
			// comes first.
			Assert.Contains("<ViewerCollectionModel><NumViewers>2</NumViewers><ViewerModel><ViewerName>Mine</ViewerName>", saved);

			// Reopened: the ports come first with a default viewer, then the session's viewers replace it.
			app = CagApplicationMgr.GetInstance().Start();
			CagApplicationMgr.GetInstance().OpenApplicationParameters();
			app.PortCollectionModel.AcquireSessionPorts();
			viewers = app.ViewerCollectionModel;
			Recorder recorder = new Recorder(viewers);
			// ExecutePortUpdates(true) replaces the default viewer with the saved ones and sends a
			// single SagViewerCreationCompleted.
			app.PortCollectionModel.ExecutePortUpdates(true);
			Assert.Single(recorder.Of<SagViewerCreationCompleted>());
			Assert.Equal(2, viewers.NumChildrenModels);
			// Packet-1 is gone: the default viewer was replaced, and the saved packet viewer is
			// now called Mine.
			Assert.Null(viewers.GetViewerModel("Packet-1"));
			Assert.Equal(1, viewers.GetViewerModel("Transaction-1").ViewerTransactionLevel);
			viewer = viewers.GetViewerModel("Mine");
			Assert.Equal("Packet", viewer.ViewerModeName);
			// Every setting made by Change came back through the session text.
			Assert.Equal("Larger SCC2 ffff0000 ffff0000 ff0000ff Tag/1 8", Changed(viewer));
			// The metrics fields are rebuilt for the restored viewer, six of them at level 0.
			Assert.Equal(6, viewer.MetricsFieldModel.GetMetricsFieldList(0).Count);

			// A session without viewers gets the default ones.
			viewers.CreateViewersFromXml("<ApplicationParameters><ApplicationModel><ViewerCollectionModel/></ApplicationModel></ApplicationParameters>");
			// An empty ViewerCollectionModel element falls back to creating the default viewer.
			Assert.Equal("Packet-1", ((CagViewerModel)viewers.ChildrenModels[0]).ViewerName);
		}

		[Fact]
		public void LayoutFilesLoadTheChosenSections()
		{
			CagApplicationModel app = ViewerHost.Start(1);
			CagViewerModel viewer = app.ViewerCollectionModel.GetViewerModel("Packet-1");
			string before = Changed(viewer);
			Change(viewer, CagGlobalViewerPreferencesModel.TextSizes.Larger);
			// The five flags choose the layout sections; with all of them true, every section is
			// written.
			viewer.SavePropertiesToFile(m_File, true, true, true, true, true);

			app.ViewerCollectionModel.AddViewer(ViewerHost.Pcie, 0, "Packet");
			CagViewerModel other = app.ViewerCollectionModel.GetViewerModel("Packet-2");
			Assert.Equal(before, Changed(other));
			// With the flags true, false, false, true, false, only the text size and the decode
			// mode are loaded. The colours, columns and payload keep their built-in values.
			other.LoadPropertiesFromFile(m_File, true, false, false, true, false);
			// string.Join over words 2 to 5 of the built-in string keeps its packet, channel and
			// foreground colours and its column part. The payload stays at its built-in 4.
			Assert.Equal("Larger SCC2 " + string.Join(" ", before.Split(' '), 2, 4) + " 4", Changed(other));
			// The overload with only a file name loads every section.
			other.LoadPropertiesFromFile(m_File);
			Assert.Equal("Larger SCC2 ffff0000 ffff0000 ff0000ff Tag/1 8", Changed(other));
		}

		[Fact]
		public void LayoutFileWithoutPortRemappingLoads()
		{
			CagApplicationModel app = ViewerHost.Start(1);
			CagViewerModel viewer = app.ViewerCollectionModel.GetViewerModel("Packet-1");
			Change(viewer, CagGlobalViewerPreferencesModel.TextSizes.Larger);
			viewer.SavePropertiesToFile(m_File, true, true, true, true, true);
			XmlDocument file = new XmlDocument();
			file.Load(m_File);
			// The remapping element is removed to show that the file still loads without it.
			file.DocumentElement.RemoveChild(file.DocumentElement.SelectSingleNode("PortRemappingCollectionModel"));
			file.Save(m_File);

			app.ViewerCollectionModel.AddViewer(ViewerHost.Pcie, 0, "Packet");
			CagViewerModel other = app.ViewerCollectionModel.GetViewerModel("Packet-2");
			// The current channel colours are kept so the result can show they survive the load.
			string[] before = Changed(other).Split(' ');
			other.LoadPropertiesFromFile(m_File);
			// Without a remapping no saved channel corresponds to a present one: channel colours stay.
			Assert.Equal("Larger SCC2 ffff0000 " + before[3] + " " + before[4] + " Tag/1 8", Changed(other));
		}

		[Fact]
		public void ReadOnlyAndFactoryLayoutFilesAreRefused()
		{
			CagViewerModel viewer = ViewerHost.Start(1).ViewerCollectionModel.GetViewerModel("Packet-1");
			// This first save writes the built-in layout. Its text is the reference that the
			// refused saves below must leave unchanged.
			viewer.SavePropertiesToFile(m_File, true, true, true, true, true);
			string saved = File.ReadAllText(m_File);
			Change(viewer, CagGlobalViewerPreferencesModel.TextSizes.Larger);

			File.SetAttributes(m_File, FileAttributes.ReadOnly);
			// A read-only file is not overwritten. The only dialog AnsweringDialogs collects
			// during the call is Save As.
			Assert.Equal(new[] { "Save As" }, TestHost.AnsweringDialogs(() => viewer.SavePropertiesToFile(m_File, true, true, true, true, true)));
			Assert.Equal(saved, File.ReadAllText(m_File));

			File.SetAttributes(m_File, FileAttributes.Normal);
			// A FactoryDefault element inside ApplicationProperties makes a writable file refused
			// in the same way.
			saved = saved.Replace("</ApplicationProperties>", "<FactoryDefault /></ApplicationProperties>");
			File.WriteAllText(m_File, saved);
			Assert.Equal(new[] { "Save As" }, TestHost.AnsweringDialogs(() => viewer.SavePropertiesToFile(m_File, true, true, true, true, true)));
			Assert.Equal(saved, File.ReadAllText(m_File));
		}

		[Fact]
		public void NewViewersTakeTheUserLayoutElseTheFactoryOne()
		{
			CagApplicationModel app = ViewerHost.Start(1);
			CagViewerModel viewer = app.ViewerCollectionModel.GetViewerModel("Packet-1");
			string[] builtIn = Changed(viewer).Split(' ');
			Change(viewer, CagGlobalViewerPreferencesModel.TextSizes.Larger);
			// FactoryFolder also records the factory root in the registry, and the new viewer
			// below does find the file placed in it.
			Directory.CreateDirectory(ViewerHost.FactoryFolder());
			// With no user layout present, the next viewer starts from Factory_Default.vly in the
			// protocol folder.
			viewer.SavePropertiesToFile(Path.Combine(ViewerHost.FactoryFolder(), "Factory_Default.vly"), true, true, true, true, true);
			app.ViewerCollectionModel.AddViewer(ViewerHost.Pcie, 0, "Packet");
			Assert.Equal("Larger SCC2 ffff0000 ffff0000 ff0000ff Tag/1 8", Changed(app.ViewerCollectionModel.GetViewerModel("Packet-2")));

			// The user's file (saved without a name) wins over the factory file, with what it holds.
			viewer.GlobalViewerPreferencesModel.TextSize = CagGlobalViewerPreferencesModel.TextSizes.Smaller;
			// A null name saves to the user file in isolated storage. Only the first section flag
			// is set, so that file holds the text size without the other changes.
			viewer.SavePropertiesToFile(null, true, false, false, false, false);
			app.ViewerCollectionModel.AddViewer(ViewerHost.Pcie, 0, "Packet");
			builtIn[0] = "Smaller";
			// The user file wins over the factory one: Packet-3 has Smaller with built-in values,
			// not the factory's Larger set.
			Assert.Equal(string.Join(" ", builtIn), Changed(app.ViewerCollectionModel.GetViewerModel("Packet-3")));
		}
	}

	// J19 general preferences, J20 SCSI decode mode, J21 payload view settings, J22 metrics fields and value formatting.
	public class ViewerSettingsTests
	{
		private static CagViewerModel Viewer()
		{
			// This class has no constructor cleanup, so each test clears layouts itself before
			// starting a session.
			ViewerHost.ClearLayouts();
			return ViewerHost.Start(1).ViewerCollectionModel.GetViewerModel("Packet-1");
		}

		private static string Types(Recorder recorder)
		{
			string names = "";
			foreach (object message in recorder.Messages)
				names += message.GetType().Name.Substring(3) + " ";
			return names.Trim();
		}

		[Fact]
		public void GeneralPreferencesTellRealChangesAndComeFromTheSession()
		{
			CagViewerModel viewer = Viewer();
			CagGlobalViewerPreferencesModel prefs = viewer.GlobalViewerPreferencesModel;
			Recorder recorder = new Recorder(prefs);
			Assert.Equal(eSummaryColumnDisplayModes.StackedVerticallyOnePerField, prefs.SummaryColumnDisplayMode);

			prefs.SummaryColumnDisplayMode = eSummaryColumnDisplayModes.SingleLineCommaSeparated;
			prefs.SummaryColumnDisplayMode = eSummaryColumnDisplayModes.SingleLineCommaSeparated;
			prefs.TimeFormatMode = eTimeFormatModes.engineering;
			prefs.PrependSummaryColumnsWithFieldName = true;
			prefs.LineWrap = true;
			prefs.TextSizeIndex = 4;
			Assert.Equal(CagGlobalViewerPreferencesModel.TextSizes.Largest, prefs.TextSize);
			prefs.TextSizeIndex = 7;
			Assert.Equal(2, prefs.TextSizeIndex);
			// Seven assignments give six notices. Only the field-name prefix has its own notice;
			// the other changes show up as SummaryColumnDisplayModeChanged.
			Assert.Equal("SummaryColumnDisplayModeChanged SummaryColumnDisplayModeChanged PrependSummaryColumnsWithFieldNameChanged "
				+ "SummaryColumnDisplayModeChanged SummaryColumnDisplayModeChanged SummaryColumnDisplayModeChanged", Types(recorder));

			// Another viewer takes them over at once with one notice.
			CagViewerModel other = (CagViewerModel)viewer.CloneModelTree();
			CagGlobalViewerPreferencesModel copy = other.GlobalViewerPreferencesModel;
			Assert.Equal(eTimeFormatModes.engineering, copy.TimeFormatMode);
			copy.LineWrap = false;
			recorder = new Recorder(copy);
			// ShallowAssignment takes over every preference from prefs at once and sends one
			// GeneralPreferencesChanged instead of a notice per field.
			copy.ShallowAssignment(copy, prefs);
			Assert.True(copy.LineWrap);
			Assert.Equal("GeneralPreferencesChanged", Types(recorder));

			// From the session text at the model's place; without PrependSummaryColumnsWithFieldName nothing is read.
			string saved = CagApplicationMgr.GetInstance().SaveApplicationParameters();
			// ReadFromXML finds the model's place inside the full session text, and the edited
			// values override the current ones. The lowercase "false" is accepted.
			prefs.ReadFromXML(saved.Replace("<TextSize>Medium", "<TextSize>Smallest").Replace("<EnableLineWrap>True", "<EnableLineWrap>false"));
			Assert.Equal(CagGlobalViewerPreferencesModel.TextSizes.Smallest, prefs.TextSize);
			Assert.False(prefs.LineWrap);
			// Renaming that element stops the whole read: TextSize stays Smallest although the
			// text holds Medium.
			prefs.ReadFromXML(saved.Replace("PrependSummaryColumnsWithFieldName", "Other"));
			Assert.Equal(CagGlobalViewerPreferencesModel.TextSizes.Smallest, prefs.TextSize);
		}

		[Fact]
		public void ScsiDecodeModeAndWhereTheSessionKeepsIt()
		{
			CagViewerDecodeModel decode = Viewer().ViewerDecodeModel;
			Recorder recorder = new Recorder(decode);
			// A new viewer's SCSI decode mode is SBC2.
			Assert.Equal("SBC2", decode.ScsiDecodeModeString);

			decode.ScsiDecodeMode = 3;
			// Setting the same mode twice gives one ScsiModeChanged, so an unchanged value sends
			// no notice.
			decode.ScsiDecodeMode = 3;
			Assert.Equal("MMC3", decode.ScsiDecodeModeString);
			Assert.Equal("ScsiModeChanged", Types(recorder));

			// Its own place in the session text first, else the older place under the general preferences.
			decode.ReadFromXML("<ApplicationParameters><ApplicationModel><ViewerCollectionModel><ViewerModel><ViewerDecodeModel><ScsiDecodeMode>1</ScsiDecodeMode>"
				+ "</ViewerDecodeModel></ViewerModel></ViewerCollectionModel><GlobalViewerPreferencesModel><ScsiDecodeMode>2</ScsiDecodeMode></GlobalViewerPreferencesModel></ApplicationModel></ApplicationParameters>");
			// Mode 1 from the decode model's own element wins over the 2 under the general
			// preferences.
			Assert.Equal("SSC2", decode.ScsiDecodeModeString);
			decode.ReadFromXML("<ApplicationParameters><ApplicationModel><GlobalViewerPreferencesModel><ScsiDecodeMode>2</ScsiDecodeMode></GlobalViewerPreferencesModel></ApplicationModel></ApplicationParameters>");
			// Mode 2 reads as SCC2 when only the older place exists.
			Assert.Equal("SCC2", decode.ScsiDecodeModeString);
			// With neither place present, ReadFromXML returns false.
			Assert.False(decode.ReadFromXML("<ApplicationParameters/>", decode.ApplicationParametersPath));
		}

		[Fact]
		public void PayloadSettingsArePerLevel()
		{
			CagViewerModel viewer = Viewer();
			CagPayloadViewSettingsModel payload = viewer.PayloadViewSettingsModel;
			// Only level 1 is set here; the second assertion shows that level 0 keeps its
			// defaults.
			payload.SetBytesPerCol(1, BytesPerCol.Byte_2);
			payload.SetColsPerRow(1, 8);
			payload.SetIsBigEndian(1, true);
			payload.SetDataFormat(1, DisplayTypes.DEFAULT);
			payload.SetOffset(1, 16);

			Assert.Equal(new object[] { BytesPerCol.Byte_2, 8, true, DisplayTypes.DEFAULT, 16u },
				new object[] { payload.GetBytesPerCol(1), payload.GetColsPerRow(1), payload.GetIsBigEndian(1), payload.GetDataFormat(1), payload.GetOffset(1) });
			Assert.Equal(new object[] { BytesPerCol.Byte_4, 4, false, DisplayTypes.DEC, 0u },
				new object[] { payload.GetBytesPerCol(0), payload.GetColsPerRow(0), payload.GetIsBigEndian(0), payload.GetDataFormat(0), payload.GetOffset(0) });

			// A copy keeps its own settings; XML gives each level back, and a setting stops at its first missing attribute.
			CagPayloadViewSettingsModel copy = ((CagViewerModel)viewer.CloneModelTree()).PayloadViewSettingsModel;
			// Changing the copy leaves the original at 8, so the clone does not share the
			// per-level settings.
			copy.SetColsPerRow(1, 2);
			Assert.Equal(8, payload.GetColsPerRow(1));
			Assert.Equal(8, ((CagPayloadViewSettingsModel)payload.PolymorphicClone(true)).GetColsPerRow(1));
			XmlDocument document = new XmlDocument();
			// The level-2 setting has no ColsPerRow, so reading stops there: Byte_8 is taken, but
			// the IsBigEndian after the gap is not.
			document.LoadXml("<PayloadViewSettingsModel><SettingsMap><Setting Level=\"1\" BytesPerCol=\"Nibble\" ColsPerRow=\"16\" IsBigEndian=\"True\" DataFormat=\"DEC\" Offset=\"4\"/>"
				+ "<Setting Level=\"2\" BytesPerCol=\"Byte_8\" IsBigEndian=\"True\"/></SettingsMap></PayloadViewSettingsModel>");
			Assert.True(payload.FromXml(document.DocumentElement));
			Assert.Equal(BytesPerCol.Nibble, payload.GetBytesPerCol(1));
			Assert.Equal(4u, payload.GetOffset(1));
			Assert.Equal(BytesPerCol.Byte_8, payload.GetBytesPerCol(2));
			Assert.False(payload.GetIsBigEndian(2));
			// FromXml given the Setting element instead of the model element returns false.
			Assert.False(payload.FromXml(document.DocumentElement.FirstChild.FirstChild));
		}

		[Fact]
		public void MetricsFieldsComeFromTheHardwarePluginAndFormatTheirValues()
		{
			CagMetricsFieldModel metrics = Viewer().MetricsFieldModel;
			// Level 1 has six fields from the hardware plug-in. Level 2 has no list at all, so the
			// result is null rather than empty.
			ArrayList fields = metrics.GetMetricsFieldList(1);
			Assert.Equal(6, fields.Count);
			Assert.Null(metrics.GetMetricsFieldList(2));
			MetricsField tag = (MetricsField)fields[2];
			Assert.Equal("Tag", tag.FieldName);
			// The lower masks are combined bit by bit: Type 1, Length 2 and Tag 4 give 7.
			Assert.Equal(7, FieldMetaInfo.GetCombinedTransFieldLower(new ArrayList(fields.GetRange(0, 3))));
			FieldMetaInfo clone = tag.Clone();
			Assert.Equal(new object[] { 1, "Tag", 4 }, new object[] { clone.TransLevel, clone.DisplayString, clone.FieldMask_Lower });
			ArrayList copied = ((CagMetricsFieldModel)metrics.PolymorphicClone(true)).GetMetricsFieldList(1);
			// The model clone holds new field objects rather than the same references.
			Assert.Equal(new object[] { 6, false }, new object[] { copied.Count, copied[2] == tag });

			IAnalyzerProtocol protocol = CagProtocolMgr.GetInstance().GetProtocol(ViewerHost.Pcie);
			// The packet is type 0x40 with tag 9, and its decoded form is then read through the
			// Tag field.
			protocol.ProcessPacket(new byte[] { 0x40, 9, 0, 0, 0, 0, 0, 0 }, null, 0, 100, 0, 0, 1, "", false, null);
			Color color = Color.Empty;
			bool skip = true;
			FieldDataType type = FieldDataType.Byte;
			object value = tag.GetValue(protocol.GetDecodedPacket(), ref color, ref skip, ref type);
			Assert.False(skip);
			Assert.Equal("9", HelperFunctions.FormatDataType(value, type, eTimeFormatModes.ns));

			// Percentage keeps two decimals and adds a percent sign. ByteSpeed divides 1536 by
			// 1024 to give 1.50 KBytes/sec, and TimeStamp groups digits with commas.
			Assert.Equal(new[] { "7", "-2", "70000", "5000000000", "12.35 %", "1.50 KBytes/sec", "1,234,567" }, new[] {
				HelperFunctions.FormatDataType((byte)7, FieldDataType.Byte, eTimeFormatModes.ns),
				HelperFunctions.FormatDataType((short)-2, FieldDataType.Int16, eTimeFormatModes.ns),
				HelperFunctions.FormatDataType(70000, FieldDataType.Int32, eTimeFormatModes.ns),
				HelperFunctions.FormatDataType(5000000000L, FieldDataType.Int64, eTimeFormatModes.ns),
				HelperFunctions.FormatDataType(12.345, FieldDataType.Percentage, eTimeFormatModes.ns),
				HelperFunctions.FormatDataType(1536.0, FieldDataType.ByteSpeed, eTimeFormatModes.ns),
				HelperFunctions.FormatDataType(1234567L, FieldDataType.TimeStamp, eTimeFormatModes.ns) });
			// FormatBytes steps by 1024: 1023 stays in Bytes, 1024 is 1.00 KBytes and 1048576 is
			// 1.00 MBytes. 2^41 bytes stays in GBytes as 2048.00.
			Assert.Equal(new[] { "1023.00 Bytes", "1.00 KBytes", "1.00 MBytes", "2048.00 GBytes" },
				new[] { HelperFunctions.FormatBytes(1023), HelperFunctions.FormatBytes(1024), HelperFunctions.FormatBytes(1048576), HelperFunctions.FormatBytes(2199023255552.0) });
		}
	}
}
