/*
 * Exercises CagPortCollectionModel against the analyzer reached through CreateCOMObjects, with
 * AnalyzerStandIn filling each session with ports, capture files and records before TestHost.Start
 * hands back the application model. Each test acquires the session ports first, because every
 * later lookup, run-port change and data notice works on the port models built by that call. A
 * Recorder attached to the collection counts the notices it sends, so the assertions check both
 * the model state and which messages a step produced. The analyzer's port group and the registry
 * are shared with other tests, so values written there are put back before a test ends.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication;
using AgtAnalyzerLib;
using Xunit;

namespace Communication.Tests
{
	// J5 session ports, J6 one port, J7 run ports, J8 new-data notice, J12 port remapping.
	public class PortTests
	{
		/// <summary>
		/// Short aliases for the module types; their ToString() names also select the hardware
		/// plug-ins and name the registry keys under \Hardware used below.
		/// </summary>
		private const EAgtModuleType X8 = EAgtModuleType.AGT_MODULE_ONEPORT_PCIEXPRESS_X8;
		private const EAgtModuleType Gen2 = EAgtModuleType.AGT_MODULE_ONEPORT_PCIEXPRESS_GEN2;
		private const EAgtModuleType Gen2X16 = EAgtModuleType.AGT_MODULE_ONEPORT_PCIEXPRESS_GEN2_X16;

		/// <summary>
		/// Clones before sorting because Array.Sort works in place and would reorder the array held
		/// by the recorded message.
		/// </summary>
		private static int[] Sorted(Array handles)
		{
			int[] sorted = (int[])((int[])handles).Clone();
			Array.Sort(sorted);
			return sorted;
		}

		/// <summary>
		/// Reads the analyzer's current port group; a null handle array from ListPortGroup is
		/// returned as an empty array so it can be compared directly.
		/// </summary>
		private static int[] PortGroup()
		{
			int count = 0;
			Array handles = null;
			((IAgtAnalyzerControl2)CreateCOMObjects.GetAnalyzerControl()).ListPortGroup(ref count, ref handles);
			return handles == null ? new int[0] : (int[])handles;
		}

		[Fact]
		public void SessionPortsWithASlaveFileAndPortSelectionChanges()
		{
			// These handles are assigned inside the setup callback, so they hold the analyzer's
			// values only once Start has returned.
			int a = 0, b = 0, c = 0, slave = 0, other = 0;
			CagApplicationModel app = TestHost.Start(out int session, s =>
			{
				a = AnalyzerStandIn.AddPort(s, X8, 101, 1, "Up", "Down");
				b = AnalyzerStandIn.AddPort(s, Gen2, 101, 2, "Up", "Down");
				c = AnalyzerStandIn.AddPort(s, X8, 102, 1, "Up", "Down");
				// Port c exists on the analyzer but is no longer in the session, so
				// AcquireSessionPorts skips it until the selection change brings it back.
				AnalyzerStandIn.RemovePort(s, c);
				// The file name ends in 101_1 and so is matched to port a at 101/1; the second
				// file names 105/1, which has no session port.
				slave = AnalyzerStandIn.OpenCaptureFile("/tmp/runs/trace_101_1.pa", X8, "Up", "Down");
				other = AnalyzerStandIn.OpenCaptureFile("/tmp/runs/trace_105_1.pa", X8, "Up", "Down");
				// This single record goes into the slave file, not the port, which is why portA
				// reports one packet.
				AnalyzerStandIn.AddRecord(slave, 0, 10, new byte[4], -1);
			});
			CagPortCollectionModel pcm = app.PortCollectionModel;
			Recorder recorder = new Recorder(pcm);

			pcm.AcquireSessionPorts();

			Assert.Equal(2, pcm.SessionPortCount);
			Assert.Equal(new[] { "101/1", "101/2" }, new[] { ((CagPortModel)pcm.ChildrenModels[0]).SourceString, ((CagPortModel)pcm.ChildrenModels[1]).SourceString });
			CagPortModel portA = pcm.GetPortModel(a);
			Assert.Same(portA, pcm.GetPortModel("101/1"));
			// A slave file's handle resolves to the port it hangs on, while the file matching no
			// port has no port model at all.
			Assert.Same(portA, pcm.GetPortModel(slave));
			Assert.Same(portA, pcm.GetPortModelBySlaveHandle(slave));
			Assert.Same(portA, pcm.GetPortModel(portA));
			Assert.Null(pcm.GetPortModel(other));
			Assert.Equal(slave, portA.DataSourceHandle);
			Assert.Equal(1, portA.NumPackets);
			Assert.Equal(new object[] { a, b }, pcm.GetProtocolSourceHandles("PCI Express").ToArray());
			// The data source list puts the slave file's handle in place of port a, whereas the
			// plain source list keeps a.
			Assert.Equal(new object[] { slave, b }, pcm.GetProtocolDataSourceHandles("PCI Express").ToArray());
			Assert.Equal(2, pcm.NumPortModelsByProtocol("PCI Express"));
			Assert.Equal(2, pcm.GetPortModelsByProtocol("PCI Express").Count);
			Assert.True(pcm.DoesProtocolExist("PCI Express"));
			Assert.Equal(new object[] { "PCI Express" }, new ArrayList(pcm.ProtocolNameList.Keys).ToArray());
			Assert.True(pcm.IsGen1PortType(a) && pcm.IsGen2PortType(b) && pcm.IsPciExpressPortType(b) && !pcm.IsX16PortType(a));
			Assert.True(pcm.IsFileDataPresent());
			// The match holds even though the extension differs from the open .pa file.
			Assert.True(pcm.DoesFileNameMatchOpenData("/tmp/runs/trace_101_1.csv"));
			Assert.True(pcm.HasData());
			Assert.Equal(new[] { a, b }, PortGroup());
			Assert.False(((SagPortChangesCompleted)recorder.Of<SagPortChangesCompleted>()[0]).FileOriginatedChanges);

			// The selection result keeps a, drops b (which the analyzer took out of the port group) and brings c.
			Array group = new int[] { a };
			((IAgtAnalyzerControl2)CreateCOMObjects.GetAnalyzerControl()).SetPortGroup(1, ref group);
			// X8 and Gen2 are the plug-in types of ports c and b; their LogicalPhysical values
			// show which stored settings were loaded.
			IAnalyzerHardware x8 = CagPluginMgr.GetInstance().GetPlugin(X8.ToString()), gen2 = CagPluginMgr.GetInstance().GetPlugin(Gen2.ToString());
			string[] stored = { @"\Hardware\AGT_MODULE_ONEPORT_PCIEXPRESS_X8\102_1", @"\Hardware\AGT_MODULE_ONEPORT_PCIEXPRESS_GEN2\101_2" };
			foreach (string key in stored)
				CagHKCURegistryMgr.GetInstance().WriteIntToRegistry(key, "LogicalPhysical", 1);
			// Both plug-ins start from 0, so any 1 seen later must have come from the registry
			// values just written.
			x8.LogicalPhysical = gen2.LogicalPhysical = 0;
			// The analyzer group is {a} at this point; after the change both the model and the
			// analyzer group hold a and c, and a second completion notice is sent.
			pcm.HandlePortSelectionChanges(2, new int[] { a, c });
			Assert.Equal(new object[] { a, c }, pcm.GetProtocolSourceHandles("PCI Express").ToArray());
			Assert.Equal(2, pcm.SessionPortCount);
			Assert.Equal(new[] { a, c }, PortGroup());
			Assert.Equal(2, recorder.Of<SagPortChangesCompleted>().Count);

			// The port selector's events; a port's stored settings are loaded only while idle.
			AnalyzerStandIn.SetRunState(1);
			AnalyzerStandIn.RaisePortAdded(b);
			AnalyzerStandIn.RaisePortRemoved(c);
			Assert.Equal(new object[] { a, b }, pcm.GetProtocolSourceHandles("PCI Express").ToArray());
			Assert.Equal(new[] { a, b }, PortGroup());
			Assert.Equal(1, x8.LogicalPhysical);
			Assert.Equal(0, gen2.LogicalPhysical);
			x8.LogicalPhysical = 0;
			// Deletes the stored values so later tests start without them.
			foreach (string key in stored)
				CagHKCURegistryMgr.GetInstance().DeleteFromRegistry(key, "LogicalPhysical");

			// Closing the files takes the slave file off its port.
			pcm.CloseAllFilePorts();
			Assert.Null(portA.SlaveFilePort);
			Assert.False(pcm.IsFileDataPresent());
			Assert.Equal(new[] { other }, AnalyzerStandIn_OpenFiles());
			Assert.Equal(5, recorder.Of<SagPortChangesCompleted>().Count);
		}

		/// <summary>
		/// Lists the open capture files in the same way PortGroup lists ports, returning an empty
		/// array for a null result.
		/// </summary>
		private static int[] AnalyzerStandIn_OpenFiles()
		{
			int count = 0;
			Array handles = null;
			((IAgtAnalyzerSource2)CreateCOMObjects.GetAnalyzerSource()).ListOpenCaptureFiles(ref count, ref handles);
			return handles == null ? new int[0] : (int[])handles;
		}

		[Fact]
		public void FilesAreSlavesOfTheirPortOnlyWithSessionPorts()
		{
			int first = 0, second = 0;
			CagApplicationModel app = TestHost.Start(out int session, s =>
			{
				first = AnalyzerStandIn.OpenCaptureFile("/tmp/runs/a_101_1.pa", X8, "Up", "Down");
				second = AnalyzerStandIn.OpenCaptureFile("/tmp/runs/b.pa", X8, "Up", "Down");
			});
			CagPortCollectionModel pcm = app.PortCollectionModel;
			Recorder recorder = new Recorder(pcm);

			// Without session ports each file is a port of its own; a name without a port number reads as 101/1.
			pcm.AcquireSessionPorts();
			Assert.Equal(2, pcm.NumChildrenModels);
			CagPortModel file = pcm.GetPortModel(first);
			// IsPort 0 marks a file-backed port model, where a hardware port reads 1.
			Assert.Equal(0, file.IsPort);
			Assert.Equal("101/1", file.SourceString);
			Assert.Equal("101/1", pcm.GetPortModel(second).SourceString);

			// With SlaveFilePorts off, closing removes the file ports themselves along with their
			// capture files.
			pcm.SlaveFilePorts = false;
			pcm.CloseAllFilePorts();
			Assert.Equal(0, pcm.NumChildrenModels);
			Assert.Empty(AnalyzerStandIn_OpenFiles());
			Assert.Equal(2, recorder.Of<SagPortChangesCompleted>().Count);
		}

		[Fact]
		public void ClosingSlaveFilesZeroesThePortsPackets()
		{
			int a = 0;
			CagApplicationModel app = TestHost.Start(out int session, s =>
			{
				a = AnalyzerStandIn.AddPort(s, X8, 101, 1, "Up", "Down");
				AnalyzerStandIn.AddRecord(a, 0, 10, new byte[4], -1);
				AnalyzerStandIn.OpenCaptureFile("/tmp/runs/trace_101_1.pa", X8, "Up", "Down");
			});
			CagPortCollectionModel pcm = app.PortCollectionModel;
			pcm.AcquireSessionPorts();
			// Sets the slave mode after acquisition so that CloseAllFilePorts runs with it on.
			pcm.SlaveFilePorts = true;
			Recorder recorder = new Recorder(pcm);

			pcm.CloseAllFilePorts();

			// Closing clears the flag and reports port a with zero packets, even though the port
			// had one record of its own before.
			Assert.False(pcm.SlaveFilePorts);
			Assert.Equal(0, pcm.GetPortModel(a).NumPackets);
			SagAnalyzerAcqDataChanged changed = (SagAnalyzerAcqDataChanged)recorder.Of<SagAnalyzerAcqDataChanged>()[0];
			Assert.Equal(new[] { a }, (int[])changed.SourceHandles);
			Assert.Equal(new[] { 0 }, (int[])changed.NumPacketsArr);
		}

		[Fact]
		public void OnePortReadsAndWritesTheAnalyzer()
		{
			int a = 0, x = 0, y = 0, sequence = 0;
			CagApplicationModel app = TestHost.Start(out int session, s =>
			{
				a = AnalyzerStandIn.AddPort(s, X8, 101, 1, "Up", "Down");
				AnalyzerStandIn.AddRecord(a, 0, 1000, new byte[] { 1, 2 }, -1);
				// (5L << 32) + 7 is 21474836487, a timestamp above 32 bits, so the times must come
				// through as 64-bit values.
				AnalyzerStandIn.AddRecord(a, 0, (5L << 32) + 7, new byte[] { 3 }, -1);
				AnalyzerStandIn.AddRecord(a, 0, (5L << 32) + 700, new byte[] { 4, 5, 6 }, -1);
				AnalyzerStandIn.SetTrigger(a, 1);
				sequence = AnalyzerStandIn.AddSequence("Trigger on TLP", "TLP");
				AnalyzerStandIn.SetTriggerSequence(a, sequence);
				x = AnalyzerStandIn.AddPort(s, Gen2X16, 103, 1, "Up", "Down");
				y = AnalyzerStandIn.AddPort(s, Gen2X16, 103, 2, "Up", "Down");
			});
			CagPortCollectionModel pcm = app.PortCollectionModel;
			pcm.AcquireSessionPorts();
			CagPortModel port = pcm.GetPortModel(a);
			IAgtAnalyzerModule2 module = (IAgtAnalyzerModule2)CreateCOMObjects.GetAnalyzerModule();
			IAgtAnalyzerSource2 source = (IAgtAnalyzerSource2)CreateCOMObjects.GetAnalyzerSource();

			Assert.Equal(1, port.IsPort);
			Assert.Equal(X8, port.ModuleType);
			Assert.Equal("PCI Express", port.ProtocolName);
			Assert.Equal(1000, port.FirstSourceTime);
			Assert.Equal((5L << 32) + 700, port.EndSourceTime);
			Assert.Equal((5L << 32) + 7, port.TriggerSourceTime);
			// Three records give start record 0 and end record 2; octets add up as 2 + 1 + 3 = 6;
			// the trigger was set on record 1.
			Assert.Equal(new[] { 0, 2, 3, 6, 1 }, new[] { port.StartRecord, port.EndRecord, port.NumPackets, port.NumOctets, port.TriggerPacket });
			Assert.Equal("x8 2.5 GT/s", port.PortSpeedString);
			Assert.True(port.IsPortHWStatisticsCapable);
			Assert.Equal("Trigger on TLP", port.TriggerSequenceName);
			Assert.Equal("TLP", port.TriggerSequence);
			// Channel index 1 gives the letter B after the port source string.
			Assert.Equal("101/1B", port.GetDefaultChannelString(1));

			Assert.Equal("Down", port.GetChannelName(1));
			port.SetChannelName(1, "Downstream");
			// Index 2 is out of range for a two-channel port, so this name is not stored.
			port.SetChannelName(2, "None");
			string name = "";
			module.GetChannelName(a, 1, ref name);
			Assert.Equal("Downstream", name);
			Assert.False(port.ChannelIndexValid(2));

			port.OSFilterEnable = 1;
			int enable = 0;
			source.GetOSFilter(a, ref enable);
			Assert.Equal(1, enable);

			// The analyzer holds a filter on a; ClearFilter resets it, read back as 0 through the
			// source interface.
			AnalyzerStandIn.SetFilter(a);
			port.ClearFilter();
			int filter = -1;
			source.GetFilter(a, ref filter);
			Assert.Equal(0, filter);
			port.CancelAnalysis();
			Assert.Equal(new[] { a }, AnalyzerStandIn.CancelledSources);

			// Record 1 is the trigger record and record 2 the last; record 3 is past the end and
			// returns long.MinValue.
			Assert.Equal((5L << 32) + 7, port.GetTimestamp(a, 1));
			Assert.Equal((5L << 32) + 700, port.GetTimestamp(a, 2));
			Assert.Equal(long.MinValue, port.GetTimestamp(a, 3));

			// Two Gen2 x16 ports complement each other; the x8 port has none.
			int complement = 0;
			// Complements are asked of the module interface for the first Gen2 x16 port and
			// answered with the second; the model checks the same from the other side.
			module.GetComplementPort(x, ref complement);
			Assert.Equal(y, complement);
			Assert.True(pcm.GetPortModel(y).DoesComplimentPortExist());
			Assert.False(port.DoesComplimentPortExist());
		}

		[Fact]
		public void RunPortsAreAcquiredMadeRemovedAndCleared()
		{
			int a = 0, b = 0;
			CagApplicationModel app = TestHost.Start(out int session, s =>
			{
				a = AnalyzerStandIn.AddPort(s, X8, 101, 1, "Up", "Down");
				b = AnalyzerStandIn.AddPort(s, X8, 101, 2, "Up", "Down");
			});
			CagPortCollectionModel pcm = app.PortCollectionModel;
			pcm.AcquireSessionPorts();
			Recorder recorder = new Recorder(pcm);

			// Only b is in the analyzer group, so AcquireRunPorts marks b alone as a run port.
			Array group = new int[] { b };
			((IAgtAnalyzerControl2)CreateCOMObjects.GetAnalyzerControl()).SetPortGroup(1, ref group);
			pcm.AcquireRunPorts();
			Assert.Equal(1, pcm.RunPortCount);
			Assert.False(pcm.GetPortModel(a).IsRunPort);
			Assert.True(pcm.GetPortModel(b).IsRunPort);

			// MakeRunPort appends, so a follows b in the model and in the analyzer group.
			pcm.MakeRunPort(a);
			Assert.Equal(new[] { b, a }, (int[])pcm.RunPortHandles);
			Assert.Equal(new[] { b, a }, PortGroup());
			Assert.Equal(2, pcm.RunPortCount);

			// The first removal sends one notice with the remaining port; removing b again changes
			// nothing and sends no further notice.
			pcm.RemoveRunPort(b);
			SagNumRunPortsChanged changed = (SagNumRunPortsChanged)recorder.Of<SagNumRunPortsChanged>()[0];
			Assert.Equal(1, changed.NumPorts);
			Assert.Equal(new[] { a }, (int[])changed.PortHandles);
			pcm.RemoveRunPort(b);
			Assert.Single(recorder.Of<SagNumRunPortsChanged>());

			// Clearing the last run port empties the analyzer group as well.
			pcm.ClearRunPort(a);
			Assert.Empty((int[])pcm.RunPortHandles);
			Assert.Empty(PortGroup());
			Assert.Equal(0, pcm.RunPortCount);
		}

		[Fact]
		public void NewDataIsToldOnceEveryRunPortReported()
		{
			int a = 0, b = 0, c = 0;
			CagApplicationModel app = TestHost.Start(out int session, s =>
			{
				a = AnalyzerStandIn.AddPort(s, X8, 101, 1, "Up", "Down");
				b = AnalyzerStandIn.AddPort(s, X8, 101, 2, "Up", "Down");
				c = AnalyzerStandIn.AddPort(s, X8, 101, 3, "Up", "Down");
				// Port c is left out of the session so that it can join between rounds.
				AnalyzerStandIn.RemovePort(s, c);
				AnalyzerStandIn.AddRecord(a, 0, 10, new byte[1], -1);
				AnalyzerStandIn.AddRecord(a, 0, 20, new byte[1], -1);
			});
			CagPortCollectionModel pcm = app.PortCollectionModel;
			pcm.AcquireSessionPorts();
			Recorder recorder = new Recorder(pcm);

			// Reports from a alone, even repeated, send nothing until every run port has reported
			// once.
			AnalyzerStandIn.RaiseDataReady(a);
			AnalyzerStandIn.RaiseDataReady(a);
			Assert.Empty(recorder.Messages);
			AnalyzerStandIn.RaiseDataReady(b);
			SagAnalyzerNewAcqDataReady ready = (SagAnalyzerNewAcqDataReady)recorder.Of<SagAnalyzerNewAcqDataReady>()[0];
			// The notice carries counts as the analyzer has them: a has 2 records and b none,
			// giving 0 and 2 when sorted.
			Assert.Equal(new[] { a, b }, Sorted(ready.SourceHandles));
			Assert.Equal(new[] { 0, 2 }, Sorted(ready.NumPacketsArr));
			Assert.Single(recorder.Of<SagAnalyzerAcqDataChanged>());

			// Each round tells the counts the analyzer has now.
			AnalyzerStandIn.AddRecord(a, 0, 30, new byte[1], -1);
			AnalyzerStandIn.AddRecord(b, 0, 30, new byte[1], -1);
			recorder.Messages.Clear();
			AnalyzerStandIn.RaiseDataReady(a);
			AnalyzerStandIn.RaiseDataReady(b);
			Assert.Equal(new[] { 1, 3 }, Sorted(((SagAnalyzerNewAcqDataReady)recorder.Of<SagAnalyzerNewAcqDataReady>()[0]).NumPacketsArr));

			// The next round waits for the same ports; a port added meanwhile joins it.
			recorder.Messages.Clear();
			AnalyzerStandIn.RaiseDataReady(b);
			AnalyzerStandIn.RaisePortAdded(c);
			recorder.Messages.Clear();
			AnalyzerStandIn.RaiseDataReady(a);
			AnalyzerStandIn.RaiseDataReady(b);
			Assert.Empty(recorder.Messages);
			AnalyzerStandIn.RaiseDataReady(c);
			Assert.Equal(new[] { a, b, c }, Sorted(((SagAnalyzerAcqDataChanged)recorder.Of<SagAnalyzerAcqDataChanged>()[0]).SourceHandles));

			// A round without packets brings only the data-changed notice.
			recorder.Messages.Clear();
			// With a and b cleared and the pending handles reset, c alone makes up the round; its
			// zero packets yield a data-changed notice without a new-data notice.
			pcm.ClearRunPort(a);
			pcm.ClearRunPort(b);
			pcm.ResetPendingHandles();
			AnalyzerStandIn.RaiseDataReady(c);
			Assert.Empty(recorder.Of<SagAnalyzerNewAcqDataReady>());
			Assert.Equal(new[] { c }, (int[])((SagAnalyzerAcqDataChanged)recorder.Of<SagAnalyzerAcqDataChanged>()[0]).SourceHandles);
		}

		[Fact]
		public void SavedPortsAreRemappedToThePresentPortsInOrder()
		{
			CagApplicationModel app = TestHost.Start(out int session, s =>
			{
				AnalyzerStandIn.AddPort(s, X8, 101, 1, "Up", "Down");
				AnalyzerStandIn.AddPort(s, X8, 101, 2, "Up", "Down");
			});
			app.PortCollectionModel.AcquireSessionPorts();
			StringWriter text = new StringWriter();
			XmlTextWriter writer = new XmlTextWriter(text);
			// Persists the saved port layout of the first session, two ports at 101/1 and 101/2,
			// as XML in memory.
			new CagPortRemappingCollectionModel("PortRemappingCollectionModel", app.PortCollectionModel).BroadcastPersistWithXML(writer);
			writer.Flush();

			// A second session with three ports at slot 102 and other channel names stands for the
			// present hardware.
			app = TestHost.Start(out session, s =>
			{
				AnalyzerStandIn.AddPort(s, X8, 102, 1, "A", "B");
				AnalyzerStandIn.AddPort(s, X8, 102, 2, "A", "B");
				AnalyzerStandIn.AddPort(s, X8, 102, 3, "A", "B");
			});
			app.PortCollectionModel.AcquireSessionPorts();
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(text.ToString());
			// The saved model is rebuilt from the root element that was written above.
			CagPortRemappingCollectionModel saved = new CagPortRemappingCollectionModel("PortRemappingCollectionModel", doc.SelectSingleNode("PortRemappingCollectionModel"));

			Assert.Equal("Down", saved.GetPortModel("101/2").ChannelNames[1]);
			Assert.Equal(2, saved.NumPortModelsByProtocol("PCI Express"));
			// Present ports map to saved ports in order: 102/1 to 101/1 and 102/2 to 101/2, with
			// channel letters kept; 102/3 has no third saved port and maps to null.
			Assert.Equal("101/1", saved.CorrespondingPort("102/1"));
			Assert.Equal("101/2B", saved.CorrespondingChannel("102/2B"));
			Assert.Null(saved.CorrespondingPort("102/3"));
			// The "2" methods map the other way, from a saved port or channel to the present one.
			Assert.Equal("102/2", saved.CorrespondingPort2("101/2"));
			Assert.Equal("102/1A", saved.CorrespondingChannel2("101/1A"));
			Assert.Equal("CagPortRemappingModel", saved.GetPortModel("101/2").PolymorphicClone(true).ModelName);
		}
	}
}
