/*
 * Builds channel selection models over an AnalyzerStandIn session of two PCI Express ports. It
 * checks how a list of channel names becomes per-port A/B states, and which source and channel
 * arrays are sent to the analyzer. Port 101/1 is replaced in those arrays by the capture file it
 * replays. Start registers ports and records inside the TestHost callback, then acquires the
 * session ports, so every model built afterwards sees both ports. Select wraps names as tree
 * nodes, and States flattens the state list into text, so each assertion checks states and their
 * order together.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication;
using AgtAnalyzerLib;
using Xunit;

namespace Communication.Tests
{
	// J11 channel selection.
	public class ChannelSelectionTests
	{
		/// <summary>
		/// The protocol name given to every model constructor and to every SetChannelSelection call
		/// in this class.
		/// </summary>
		private const string Protocol = "PCI Express";

		/// <summary>
		/// Ports 101/1 (channels Up, Down) and 101/2 (Left, Right); 101/1 replays the slave file trace_101_1
		/// (records at 1000 and 2000 ns), 101/2 has records at 500 and 3000 ns.
		/// </summary>
		private static CagApplicationModel Start(out int session, out int p1, out int p2, out int slave)
		{
			// These locals are captured by the lambda because out parameters cannot be used inside
			// one; they are copied to the out parameters once TestHost.Start returns.
			int a = 0, b = 0, file = 0;
			CagApplicationModel app = TestHost.Start(out session, s =>
			{
				a = AnalyzerStandIn.AddPort(s, EAgtModuleType.AGT_MODULE_ONEPORT_PCIEXPRESS_X8, 101, 1, "Up", "Down");
				b = AnalyzerStandIn.AddPort(s, EAgtModuleType.AGT_MODULE_ONEPORT_PCIEXPRESS_GEN2, 101, 2, "Left", "Right");
				// The capture file has the same module type and channel names as port 101/1, and
				// the tests show the analyzer is given this file handle wherever 101/1 is active.
				file = AnalyzerStandIn.OpenCaptureFile("trace_101_1.pad", EAgtModuleType.AGT_MODULE_ONEPORT_PCIEXPRESS_X8, "Up", "Down");
				// These records go to the file handle, not to port a, so the times for 101/1 are
				// 1000 and 2000 ns, against 500 and 3000 ns for b.
				AnalyzerStandIn.AddRecord(file, 0, 1000, null, -1);
				AnalyzerStandIn.AddRecord(file, 0, 2000, null, -1);
				AnalyzerStandIn.AddRecord(b, 0, 500, null, -1);
				AnalyzerStandIn.AddRecord(b, 0, 3000, null, -1);
			});
			// Acquiring after the callback makes the port collection hold both ports before any
			// selection model is built from it.
			app.PortCollectionModel.AcquireSessionPorts();
			p1 = a;
			p2 = b;
			slave = file;
			return app;
		}

		private static void Select(CagChannelSelectionModel selection, params string[] channels)
		{
			// Each name becomes a TreeNode with that text; false here means not all ports, as
			// AllPortsFlag False in the XML test shows, and no names at all selects nothing.
			selection.SetChannelSelection(Protocol, false, new ArrayList(channels.Select(c => new TreeNode(c)).ToArray()));
		}

		private static string States(CagChannelSelectionModel selection)
		{
			// Writes each state as handle:letters, for example 7:AB for both channels or 7: for
			// none, in list order.
			return string.Join(" ", selection.PortSelectionList.PortArrayList.Cast<CagPortSelectionState>()
				.Select(s => s.SourceHandle + ":" + (s.Channel_A_Active ? "A" : "") + (s.Channel_B_Active ? "B" : "")));
		}

		[Fact]
		public void SelectionIsBuiltFromThePortsAndSentToTheAnalyzer()
		{
			int session, p1, p2, slave;
			CagPortCollectionModel ports = Start(out session, out p1, out p2, out slave).PortCollectionModel;

			// A new model starts with both channels of every port. Toward the analyzer, the slave
			// file replaces p1 and each source reports '2', the code the later assertions show for
			// both channels.
			CagChannelSelectionModel selection = new CagChannelSelectionModel("ChannelSelectionModel", Protocol, ports);
			Assert.Equal(new[] { p1, p2 }, selection.GetActiveSourceArray());
			Assert.Equal(new[] { slave, p2 }, AnalyzerStandIn.ActiveSources);
			Assert.Equal(new int[] { '2', '2' }, AnalyzerStandIn.ActiveChannels);
			Assert.Equal(p1, selection.FirstActiveSourceHandle);
			Assert.False(selection.IndividualChannelsSelected());

			// The recorder is attached after construction, so it counts only the messages from the
			// changes below.
			Recorder recorder = new Recorder(selection);
			// Down is channel B of p1 and Left is channel A of p2, so the codes sent are '1' for B
			// only and '0' for A only.
			Select(selection, "Down", "Left");
			Assert.Equal(p1 + ":B " + p2 + ":A", States(selection));
			Assert.True(selection.IndividualChannelsSelected());
			Assert.Equal(new int[] { '1', '0' }, AnalyzerStandIn.ActiveChannels);
			Assert.Single(recorder.Of<SagChannelSelectionChanged>());

			// Removing p1 drops its state entirely, so GetPortSelectionState returns null, and p2
			// becomes the first active source.
			selection.RemoveSource(p1);
			Assert.Equal(new[] { p2 }, AnalyzerStandIn.ActiveSources);
			Assert.Equal(p2, selection.FirstActiveSourceHandle);
			Assert.Null(selection.GetPortSelectionState(p1));
			// Adding p1 back appends it after p2 with both channels on; the second add of the same
			// handle leaves one entry, and the slave file again stands for p1, now second.
			selection.AddNewSource(p1);
			selection.AddNewSource(p1);
			Assert.Equal(p2 + ":A " + p1 + ":AB", States(selection));
			Assert.Equal(new[] { p2, slave }, AnalyzerStandIn.ActiveSources);
			Assert.Equal(new int[] { '0', '2' }, AnalyzerStandIn.ActiveChannels);
			// The selection, the removal and the two adds raise three change messages between
			// them.
			Assert.Equal(3, recorder.Of<SagChannelSelectionChanged>().Count);

			// Switched off, changes stay in memory.
			selection.MakeHostCOMCalls = false;
			// With MakeHostCOMCalls off, the new selection is not sent, so the analyzer still
			// holds the codes from before.
			Select(selection, "Right");
			Assert.Equal(new int[] { '0', '2' }, AnalyzerStandIn.ActiveChannels);
		}

		[Fact]
		public void ActiveArraysMapAPortToItsSlaveFile()
		{
			int session, p1, p2, slave;
			CagPortCollectionModel ports = Start(out session, out p1, out p2, out slave).PortCollectionModel;
			CagChannelSelectionModel selection = new CagChannelSelectionModel("ChannelSelectionModel", Protocol, ports);
			// With every port selected, the times span all sources: 500 and 3000 ns from b bound
			// the slave's 1000 and 2000 ns.
			Assert.Equal(500, selection.MinActiveDataSourceTime());
			Assert.Equal(3000, selection.MaxActiveDataSourceTime());

			Select(selection, "Up");
			Assert.Equal(new[] { p1 }, selection.GetActiveSourceArray());
			// The data source array swaps p1 for its slave file. Given a list, it maps only that
			// list's active handles and also accepts the slave handle itself.
			Assert.Equal(new[] { slave }, selection.GetActiveDataSourceArray());
			Assert.Equal(new[] { slave }, selection.GetActiveDataSourceArray(new[] { p1, p2 }));
			Assert.Equal(new[] { slave }, selection.GetActiveDataSourceArray(new[] { slave }));
			// The channel array filters the same way and gives '0' for A only; with no active
			// handle in the list it returns null, not an empty array.
			Assert.Equal(new int[] { '0' }, selection.GetActiveChannelsArray(new[] { p1, p2 }));
			Assert.Null(selection.GetActiveChannelsArray(new[] { p2 }));
			Assert.True(selection.IsActiveSource(p1) && selection.IsActiveSource(slave));
			Assert.False(selection.IsActiveSource(p2));
			// Only the slave file's records remain, so the span is 1000 to 2000 ns.
			Assert.Equal(1000, selection.MinActiveDataSourceTime());
			Assert.Equal(2000, selection.MaxActiveDataSourceTime());

			// Nothing selected: nothing is sent, so the analyzer keeps the last channels.
			Select(selection);
			// With nothing selected, the source array is empty but the channel array is null, the
			// minimum time is long.MinValue, and the list fails validation.
			Assert.Empty(selection.GetActiveSourceArray());
			Assert.Null(selection.GetActiveChannelsArray());
			Assert.Equal(long.MinValue, selection.MinActiveDataSourceTime());
			Assert.False(selection.PortSelectionList.ValidateSources());
			Assert.Equal(new[] { slave }, AnalyzerStandIn.ActiveSources);
		}

		[Fact]
		public void SelectionIsSavedAndReadBackAsXml()
		{
			int session, p1, p2, slave;
			CagPortCollectionModel ports = Start(out session, out p1, out p2, out slave).PortCollectionModel;
			CagChannelSelectionModel selection = new CagChannelSelectionModel("ChannelSelectionModel", Protocol, ports);
			// Only Right, channel B of 101/2, is selected, so the saved list holds just that port,
			// named by its 101/2 string, with A false and B true.
			Select(selection, "Right");

			StringWriter text = new StringWriter();
			selection.BroadcastPersistWithXML(new XmlTextWriter(text));
			Assert.Equal("<ChannelSelectionModel><CagPortSelectionList><AllPortsFlag>False</AllPortsFlag><CagPortSelection>"
				+ "<SourceString>101/2</SourceString><Chan_A_Active>False</Chan_A_Active><Chan_B_Active>True</Chan_B_Active>"
				+ "</CagPortSelection></CagPortSelectionList></ChannelSelectionModel>", text.ToString());

			// Selecting all ports in between resets the analyzer to '2','2', so the codes checked
			// after reading come from the read model.
			selection.SetChannelSelection(Protocol, true, null);
			Assert.Equal(new int[] { '2', '2' }, AnalyzerStandIn.ActiveChannels);
			XmlDocument document = new XmlDocument();
			document.LoadXml(text.ToString());
			// Reading rebuilds a state for every present port: 101/1 has no saved entry and comes
			// back with no channels, 101/2 with B only, and only p2 is sent, with '1'.
			CagChannelSelectionModel read = new CagChannelSelectionModel("ChannelSelectionModel", Protocol, ports, document.DocumentElement);
			Assert.Equal(p1 + ": " + p2 + ":B", States(read));
			Assert.False(read.PortSelectionList.AllPortsFlag);
			Assert.Equal(new[] { p2 }, AnalyzerStandIn.ActiveSources);
			Assert.Equal(new int[] { '1' }, AnalyzerStandIn.ActiveChannels);

			// Without a saved list every port is selected.
			document.LoadXml("<ChannelSelectionModel/>");
			read = new CagChannelSelectionModel("ChannelSelectionModel", Protocol, ports, document.DocumentElement);
			Assert.Equal(p1 + ":AB " + p2 + ":AB", States(read));
		}

		[Fact]
		public void PortChangesRebuildOrExtendTheSelection()
		{
			int session, p1, p2, slave;
			CagApplicationModel app = Start(out session, out p1, out p2, out slave);
			CagChannelSelectionModel selection = new CagChannelSelectionModel("ChannelSelectionModel", Protocol, app.PortCollectionModel);

			// All ports selected: the selection follows the ports.
			AnalyzerStandIn.RaisePortRemoved(p2);
			Assert.Equal(p1 + ":AB", States(selection));

			// A selection of channels keeps its choice; a new port comes unselected, a lost one goes at the next global update.
			Select(selection, "Up");
			// p3 joins the session after the model exists, so the model learns of it only through
			// the RaisePortAdded event.
			int p3 = AnalyzerStandIn.AddPort(session, EAgtModuleType.AGT_MODULE_ONEPORT_PCIEXPRESS_GEN2, 101, 3, "East", "West");
			AnalyzerStandIn.RaisePortAdded(p3);
			Assert.Equal(p1 + ":A " + p3 + ":", States(selection));
			AnalyzerStandIn.RaisePortRemoved(p1);
			Assert.Equal(p1 + ":A " + p3 + ":", States(selection));
			// Until then the lost port has no model, so it gives no times.
			Assert.Equal(long.MinValue, selection.MinActiveDataSourceTime());
			Assert.Equal(long.MinValue, selection.MaxActiveDataSourceTime());
			// GlobalUpdate drops the leftover state of p1, leaving p3 with no channels.
			app.GlobalUpdate();
			Assert.Equal(p3 + ":", States(selection));
		}
	}
}
