using System;
using System.Collections;
using Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication;
using Agilent.BRARENIA.SPT.SerialProtocolSuite.ProtocolClasses;
using AgtAnalyzerLib;
using Xunit;

namespace Communication.Tests
{
	// J17 a viewer's filter, search and record count, J18 transaction-field masks, and the record source under them (ProtocolWrapper).
	public class ViewerFilterTests
	{
		private const EAgtModuleType X8 = EAgtModuleType.AGT_MODULE_ONEPORT_PCIEXPRESS_X8;
		private int a, b;

		// An analyzer record: channel, then the packet (type, tag, no data, address 0).
		private static byte[] Packet(byte channel, byte type, byte tag)
		{
			return new byte[] { channel, type, tag, 0, 0, 0, 0, 0, 0 };
		}

		/// <summary>
		/// Two ports of rows a0 MWr@100, b0 MRd@200 (channel B), a1 MRd@300, b1 MWr@300, a2 CplD@500, b2 Cpl@600;
		/// a1 has the children 0@310 and 1@320, a2 the child 2@510. The viewer of the ports at the given level.
		/// </summary>
		private CagViewerModel Viewer(int level)
		{
			CagApplicationModel app = TestHost.Start(out int session, s =>
			{
				a = AnalyzerStandIn.AddPort(s, X8, 101, 1, "Up", "Down");
				b = AnalyzerStandIn.AddPort(s, X8, 101, 2, "Up", "Down");
				AnalyzerStandIn.AddRecord(a, 0, 100, Packet(0, 0x40, 1), -1);
				AnalyzerStandIn.AddRecord(b, 0, 200, Packet(1, 0x00, 2), -1);
				AnalyzerStandIn.AddRecord(a, 0, 300, Packet(0, 0x00, 3), -1);
				AnalyzerStandIn.AddRecord(b, 0, 300, Packet(0, 0x40, 4), -1);
				AnalyzerStandIn.AddRecord(a, 0, 500, Packet(0, 0x4A, 5), -1);
				AnalyzerStandIn.AddRecord(b, 0, 600, Packet(0, 0x0A, 6), -1);
				AnalyzerStandIn.AddRecord(a, 1, 310, Packet(0, 0x40, 7), 1);
				AnalyzerStandIn.AddRecord(a, 1, 320, Packet(0, 0x40, 8), 1);
				AnalyzerStandIn.AddRecord(a, 1, 510, Packet(0, 0x40, 9), 2);
			});
			app.PortCollectionModel.AcquireSessionPorts();
			CagViewerModel viewer = app.ViewerCollectionModel.GetViewerModelByProtocolName("PCI Express");
			viewer.ViewerTransactionLevel = level;
			return viewer;
		}

		// "src:record" of each packet.
		private static string Rows(ArrayList list)
		{
			string rows = "";
			foreach (DecodedPacket dp in list)
				rows += (rows == "" ? "" : " ") + dp.SourceHandle + ":" + dp.PacketNr;
			return rows;
		}

		private static string R(params object[] rows)
		{
			string text = "";
			for (int i = 0; i < rows.Length; i += 2)
				text += (i == 0 ? "" : " ") + rows[i] + ":" + rows[i + 1];
			return text;
		}

		[Fact]
		public void FilterSearchAndRecordCount()
		{
			CagViewerModel viewer = Viewer(0);
			CagApplicationModel app = CagApplicationMgr.GetInstance().ApplicationModel;
			ProtocolWrapper wrapper = viewer.Wrapper;
			int writes = app.AddSequence(-1, "Writes", "Type=MWr");
			int anything = app.AddSequence(-1, "All", "Anything");
			int reads = app.AddSequence(-1, "Reads", "Type=0x00");
			ArrayList list = new ArrayList();

			Assert.Equal(6, viewer.CountRecords(anything));
			Assert.Equal(2, viewer.CountRecords(reads));

			// The filter's text comes from its sequence; checked, it leaves the rows it matches.
			viewer.CurrentFilterHandle = writes;
			Assert.Equal("Type=MWr", viewer.CurrentFilterString);
			viewer.CheckFilter(writes);
			Assert.Equal(writes, viewer.CurrentFilterHandle);
			wrapper.GetForwardRecords(0, -1, -1, ref list, true, 0, 100, false, 0, 0);
			Assert.Equal(R(a, 0, b, 1), Rows(list));
			Assert.Equal(2, wrapper.GetRootNumRecords());
			Assert.Equal(2, viewer.CountRecords(anything));

			// A search runs from its start (included) forward or backward and gives the first match.
			viewer.SearchRecords(new int[] { a, b }, 250, -1, -1, 0, anything, ref list);
			Assert.Equal(R(b, 1), Rows(list));
			Assert.Equal(300, ((DecodedPacket)list[0]).Timestamp);
			viewer.FilterCancelled = true;
			viewer.SearchRecords(new int[] { a, b }, 300, b, 1, 1, reads, ref list);
			Assert.Equal(R(a, 1), Rows(list));
			viewer.SearchRecords(new int[] { b }, 300, b, 1, 1, reads, ref list);
			Assert.Equal(R(b, 0), Rows(list));
			viewer.SearchRecords(new int[] { a }, 400, -1, -1, 0, reads, ref list);
			Assert.Empty(list);

			// A cancelled filter lists every row until the next check; checks are ignored while filter events are off.
			Assert.Equal(6, wrapper.GetRootNumRecords());
			viewer.HandleFilterEvents = false;
			viewer.CheckFilter(reads);
			Assert.True(viewer.FilterCancelled);
			Assert.Equal(writes, viewer.CurrentFilterHandle);
			viewer.HandleFilterEvents = true;
			viewer.CheckFilter(reads);
			Assert.False(viewer.FilterCancelled);
			Assert.Equal("Type=0x00", viewer.CurrentFilterString);
			Assert.Equal(new SourceID(0, -1, b, 0), wrapper.StartSourceID);

			// Clearing drops the analyzer's filters and the viewer's; the text stays. Cancelling reaches every source.
			AnalyzerStandIn.SetFilter(a);
			viewer.ClearFilter();
			int filter = -1;
			((IAgtAnalyzerSource2)CreateCOMObjects.GetAnalyzerSource()).GetFilter(a, ref filter);
			Assert.Equal(0, filter);
			Assert.Equal(0, viewer.CurrentFilterHandle);
			Assert.Equal("Type=0x00", viewer.CurrentFilterString);
			Assert.Equal(6, wrapper.GetRootNumRecords());
			viewer.CancelAnalysis();
			Assert.Equal(new[] { a, b }, AnalyzerStandIn.CancelledSources);
		}

		[Fact]
		public void TransactionFieldMasksPerLevel()
		{
			CagViewerModel viewer = Viewer(1);
			CagPacketColumnModel columns = viewer.PacketColumnModel;
			columns.ColumnList.Clear();
			columns.AddColumn(1, "Tag", "PCI Express", viewer.ChannelSelectionModel.PortSelectionList);
			columns.JoinColumn(1, "Type", "PCI Express");
			columns.AddColumn(0, "Data", "PCI Express", viewer.ChannelSelectionModel.PortSelectionList);

			viewer.UpdateTransactionFields(false);

			// The hardware plug-in gives field i bit i of the lower word (Type 0, Length 1, Tag 2, Address 3, Data 4); level 0 gets none.
			Assert.Equal(5, viewer.GetTransFieldsLower(1));
			Assert.Equal(0, viewer.GetTransFieldsUpper(1));
			Assert.Equal(0, viewer.GetTransFieldsLower(0));
			int upper = -1, lower = -1;
			HelperFunctions.GetCombinedTransField(a, 0, columns, CagPluginMgr.GetInstance().GetPlugin(viewer.Wrapper.ModuleType.ToString()), ref upper, ref lower);
			Assert.Equal(16, lower);
			Assert.Equal(0, upper);
		}

		[Fact]
		public void FetchesComeInRowOrderFromTheirAnchor()
		{
			ProtocolWrapper wrapper = Viewer(0).Wrapper;
			ArrayList list = new ArrayList { "stale" };

			wrapper.GetForwardRecords(300, a, 1, ref list, true, 0, 10, false, 0, 0);
			Assert.Equal(R(a, 1, b, 1, a, 2, b, 2), Rows(list));
			wrapper.GetForwardRecords(300, a, 1, ref list, false, 0, 2, false, 0, 0);
			Assert.Equal(R(b, 1, a, 2), Rows(list));
			wrapper.GetBackwardRecords(300, a, 1, ref list, true, 0, 2, false, 0, 0);
			Assert.Equal(R(b, 0, a, 1), Rows(list));
			wrapper.GetBackwardRecords(300, a, 1, ref list, false, 0, 10, false, 0, 0);
			Assert.Equal(R(a, 0, b, 0), Rows(list));

			// A source or record of -1 anchors on the time alone: every row at that time is the anchor.
			wrapper.GetForwardRecords(300, -1, 1, ref list, false, 0, 10, false, 0, 0);
			Assert.Equal(R(a, 2, b, 2), Rows(list));
			wrapper.GetBackwardRecords(300, a, -1, ref list, true, 0, 10, false, 0, 0);
			Assert.Equal(R(a, 0, b, 0, a, 1, b, 1), Rows(list));
			wrapper.GetRecords(300, b, 1, ref list, 0, 2, false, 0, 0);
			Assert.Equal(R(b, 0, a, 1, b, 1, a, 2), Rows(list));
			wrapper.GetForwardRecord(250, -1, -1, ref list, 0, false, 0, 0);
			Assert.Equal(R(a, 1), Rows(list));
			wrapper.GetBackwardRecord(250, -1, -1, ref list, 0, false, 0, 0);
			Assert.Equal(R(b, 0), Rows(list));
			wrapper.GetForwardRecord(601, -1, -1, ref list, 0, false, 0, 0);
			Assert.Empty(list);

			// The decoded row: the record's first byte is its channel.
			wrapper.GetOneRecord(b, 0, ref list, 0, false, 0, 0);
			DecodedPacket dp = (DecodedPacket)list[0];
			Assert.Equal(new object[] { b, 0, 200L, 1, (byte)0x00, "Down" }, new object[] { dp.SourceHandle, dp.PacketNr, dp.Timestamp, dp.Port, dp.PacketType, wrapper.GetChannelName(b, dp.Port) });
			Assert.True(wrapper.GetOneRecord(b, 3, ref list, 0, false, 0, 0));
			Assert.Empty(list);
			Assert.False(wrapper.GetOneRecord(-7, 0, ref list, 0, false, 0, 0));

			// The ends, and scroll values as the number of rows before a time.
			Assert.Equal(new SourceID(0, -1, a, 0), wrapper.StartSourceID);
			Assert.Equal(new SourceID(2, -1, b, 0), wrapper.EndSourceID);
			Assert.Equal(a, wrapper.StartSourceHandle);
			Assert.Equal(100, wrapper.StartTime);
			Assert.Equal(600, wrapper.EndTime);
			Assert.Equal(new[] { 0, 2, 6 }, new[] { wrapper.ConvertTimeToScrollValue(0), wrapper.ConvertTimeToScrollValue(300), wrapper.ConvertTimeToScrollValue(900) });
			Assert.Equal(new[] { 100L, 300L, 600L }, new[] { wrapper.ConvertScrollValueToTime(-1), wrapper.ConvertScrollValueToTime(3), wrapper.ConvertScrollValueToTime(99) });
		}

		[Fact]
		public void ChildrenAreTheNextAnalyzerLevelDown()
		{
			ProtocolWrapper wrapper = Viewer(1).Wrapper;
			ArrayList list = new ArrayList();

			// The viewer's rows (level 1) are the analyzer's level 0; their children (level 0) its level 1.
			wrapper.GetForwardRecords(0, -1, -1, ref list, true, 1, 2, false, 0, 0);
			Assert.Equal(R(a, 0, b, 0), Rows(list));
			wrapper.GetChildForwardRecords(a, 1, ref list, 0, 1, false, 0, 0);
			Assert.Equal(R(a, 0), Rows(list));
			Assert.Equal(2, wrapper.GetNumChildren());
			wrapper.GetChildBackwardRecords(a, 1, ref list, 0, 1, false, 0, 0);
			Assert.Equal(R(a, 1), Rows(list));
			Assert.Equal(320, ((DecodedPacket)list[0]).Timestamp);
			wrapper.GetChildForwardRecords(b, 0, ref list, 0, 10, false, 0, 0);
			Assert.Empty(list);
			Assert.Equal(0, wrapper.GetNumChildren());

			// A child's enclosing records, up to the level asked for.
			ArrayList trans = null;
			Assert.True(wrapper.GetTransInfo(a, 2, 1, true, ref trans));
			Assert.Equal(new object[] { a, 2, 510L, 0, a, 2, 500L, 1 }, new object[] {
				((TransInfo)trans[0]).SourceHandle, ((TransInfo)trans[0]).RecordNumber, ((TransInfo)trans[0]).TimeStamp, ((TransInfo)trans[0]).Level,
				((TransInfo)trans[1]).SourceHandle, ((TransInfo)trans[1]).RecordNumber, ((TransInfo)trans[1]).TimeStamp, ((TransInfo)trans[1]).Level });
			Assert.False(wrapper.GetTransInfo(b, 0, 1, true, ref trans));
			Assert.True(wrapper.GetTransInfo(b, 0, 1, false, ref trans));
			Assert.Empty(trans);
		}
	}
}
