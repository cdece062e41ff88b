using System;
using System.Collections;
using System.Drawing;
using Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication;
using Agilent.BRARENIA.SPT.SerialProtocolSuite.ProtocolClasses;
using AgtAnalyzerLib;
using Xunit;

namespace Communication.Tests
{
	// J23 listing navigation, J24 cell text and colours, J25 export, J26 transactions, and the page cache under them.
	public class DataSourceTests
	{
		private const EAgtModuleType X8 = EAgtModuleType.AGT_MODULE_ONEPORT_PCIEXPRESS_X8;
		private int a, b, top;
		private CagViewerModel viewer;

		/// <summary>
		/// Rows of two ports, a and b in turn at 100, 200, ... ns: row i is MWr on a, MRd on b, tag i, channel B (Down)
		/// when i is a multiple of 3. Transactions: b0 holds the Cpl b0' at 210; a1 holds a0' at 310 and a1' at 320,
		/// and a0' holds a0'' at 312 and a1'' at 314. The listing of the viewer of the ports at that level.
		/// </summary>
		private ViewerDataSource Source(int level, int rows)
		{
			CagApplicationModel app = TestHost.Start(out int session, s =>
			{
				a = AnalyzerStandIn.AddPort(s, X8, 101, 1, "Up", "Down");
				b = AnalyzerStandIn.AddPort(s, X8, 101, 2, "Up", "Down");
				for (int i = 0; i < rows; i++)
					AnalyzerStandIn.AddRecord(i % 2 == 0 ? a : b, 0, 100 * (i + 1), new byte[] { (byte)(i % 3 == 0 ? 1 : 0), (byte)(i % 2 == 0 ? 0x40 : 0x00), (byte)i, 0, 0, 0, 0, 0, 0 }, -1);
				if (rows < 4)
					return;
				AnalyzerStandIn.AddRecord(b, 1, 210, new byte[] { 1, 0x0A, 0, 0, 0, 0, 0, 0, 0 }, 0);
				AnalyzerStandIn.AddRecord(a, 1, 310, new byte[] { 0, 0x0A, 0, 0, 0, 0, 0, 0, 0 }, 1);
				AnalyzerStandIn.AddRecord(a, 1, 320, new byte[] { 0, 0x4A, 0, 0, 0, 0, 0, 0, 0 }, 1);
				AnalyzerStandIn.AddRecord(a, 2, 312, new byte[] { 0, 0x00, 0, 0, 0, 0, 0, 0, 0 }, 0);
				AnalyzerStandIn.AddRecord(a, 2, 314, new byte[] { 0, 0x00, 0, 0, 0, 0, 0, 0, 0 }, 0);
			});
			app.PortCollectionModel.AcquireSessionPorts();
			viewer = app.ViewerCollectionModel.GetViewerModelByProtocolName("PCI Express");
			viewer.ViewerTransactionLevel = top = level;
			return new ViewerDataSource(viewer.Wrapper, viewer);
		}

		// The key of a row named as above: a1 a row, a0' its child, a0'' a grandchild.
		private SourceID Id(string name)
		{
			int level = top - name.Length + name.TrimEnd('\'').Length;
			int parent = level == top ? -1 : level == top - 1 ? (name[0] == 'a' ? 1 : 0) : 0;
			return new SourceID(int.Parse(name.Substring(1).TrimEnd('\'')), parent, name[0] == 'a' ? a : b, level);
		}

		private string Name(SourceID id)
		{
			return (id.SourceHandle == a ? "a" : "b") + id.PacketNumber + new string('\'', top - id.TransactionLevel);
		}

		// The first n rows of the page (the rest is blank padding).
		private string Page(ViewerDataSource ds, int n)
		{
			string page = "";
			for (int i = 0; i < n && !((TreeRow)ds[i]).IsEmpty(); i++)
				page += (i == 0 ? "" : " ") + Name(((TreeRow)ds[i]).SourceID);
			return page;
		}

		// What the tree control does when the user opens a row.
		private IList Expand(ViewerDataSource ds, string name, int rowIndex)
		{
			ds.ExpandedRows.Add(Id(name));
			ds.SetExpandedStatus(Id(name), true);
			return ds.GetChildren(Id(name), Id(name).TransactionLevel, rowIndex);
		}

		[Fact]
		public void HomeEndPagesLinesThumbAndScrollTo()
		{
			ViewerDataSource ds = Source(1, 20);
			SourceID id = null;
			int v = -1;

			Assert.True(ds.GetHomeValue(ref id, 4));
			Assert.Equal(new object[] { "a0", "a0 b0 a1 b1" }, new object[] { Name(id), Page(ds, 4) });
			Assert.Equal("a0 b0 a1", string.Join(" ", Array.ConvertAll(ds.GetVisibleRows(3), r => Name(r.SourceID))));
			Assert.Equal(new[] { 1, 1, 1 }, Array.ConvertAll(ds.GetVisibleRows(3), r => r.Level));
			// The scroll value is the number of rows before the top row.
			Assert.True(ds.GetPageDownValue(4, ref v, 4));
			Assert.Equal(new object[] { 4, "a2 b2 a3 b3" }, new object[] { v, Page(ds, 4) });
			Assert.True(ds.GetNextValue(ref v, 4));
			Assert.Equal(new object[] { 5, "b2 a3 b3 a4" }, new object[] { v, Page(ds, 4) });
			Assert.True(ds.GetPreviousValue(ref v, 4));
			Assert.True(ds.GetPreviousValue(ref v, 4));
			Assert.Equal(new object[] { 3, "b1 a2 b2 a3" }, new object[] { v, Page(ds, 4) });
			// End puts the last row nNumVisibleRows rows below the top.
			Assert.True(ds.GetEndValue(3, ref v, ref id, 4));
			Assert.Equal(new object[] { "b9", 16, "a8 b8 a9 b9" }, new object[] { Name(id), v, Page(ds, 4) });
			Assert.True(ds.GetPageUpValue(4, ref v, 4));
			Assert.Equal(new object[] { 12, "a6 b6 a7 b7" }, new object[] { v, Page(ds, 4) });

			// The thumb lands on the row at its value, from any top row.
			Assert.True(ds.GetThumbPositionValue(12, 3, ref v, 4, 4));
			Assert.Equal(new object[] { 3, "b1 a2 b2 a3" }, new object[] { v, Page(ds, 4) });
			Assert.True(ds.GetThumbPositionValue(3, 10, ref v, 4, 4));
			Assert.Equal(new object[] { 10, "a5 b5 a6 b6" }, new object[] { v, Page(ds, 4) });

			// Scrolling to a time or a record focuses it, displacement rows below the top.
			Assert.True(ds.ScrollToTime(1250, ref v, 4, 1, ref id));
			Assert.Equal(new object[] { "a6", "a6", 12, "b5 a6 b6 a7" }, new object[] { Name(id), Name(ds.GetFocusedSourceID()), v, Page(ds, 4) });
			Assert.True(ds.ScrollToLocation(b, 2, ref v, 4, 2, ref id));
			Assert.Equal(new object[] { "b2", "b2", 5, "b1 a2 b2 a3" }, new object[] { Name(id), Name(ds.GetFocusedSourceID()), v, Page(ds, 4) });
			Assert.True(ds.ScrollToTime(5000, ref v, 4, 0, ref id));
			Assert.Equal("b9", Name(id));
			// Repositioning puts the record displacement rows below the top, and the scroll value follows the top row.
			SourceID moved = null;
			Assert.True(ds.RespositionPacket(Id("a3"), ref v, 1, ref moved, 4));
			Assert.Equal(new object[] { 5, "b2 a3 b3 a4" }, new object[] { v, Page(ds, 4) });
		}

		[Fact]
		public void FocusExpandCollapseAndSavedState()
		{
			ViewerDataSource ds = Source(1, 20);
			SourceID id = null;
			int v = -1;
			ds.GetHomeValue(ref id, 8);

			// Opening a row fetches its children; they show under it.
			Assert.Equal(new[] { "b0'" }, Array.ConvertAll(new ArrayList(Expand(ds, "b0", 1)).ToArray(), r => Name(((TreeRow)r).SourceID)));
			Assert.Equal(2, Expand(ds, "a1", 3).Count);
			Assert.Equal("a0 b0 b0' a1 a0' a1' b1 a2", Page(ds, 8));
			Assert.Equal(new object[] { 2, "a1", true, false }, new object[] { ds.GetChildRowCount(Id("a1")), Name(ds.GetParentPacket(Id("a1'"))), ds.LastChildPacket(Id("a1'")), ds.LastChildPacket(Id("a0'")) });

			// The focus moves over the rows shown; at position 0 (up) or nNumVisibleRows (down) the page moves a row.
			ds.SetFocusedNode(Id("b0'"));
			Assert.True(ds.MoveFocusedNodeDown(ref v, 5, 8, 2, false));
			Assert.True(ds.MoveFocusedNodeDown(ref v, 5, 8, 3, false));
			Assert.Equal("a0'", Name(ds.GetFocusedSourceID()));
			Assert.True(ds.MoveFocusedNodeUp(ref v, 5, 8, 4, false));
			Assert.Equal("a1", Name(ds.GetFocusedSourceID()));
			ds.SetFocusedNode(Id("b1"));
			Assert.True(ds.MoveFocusedNodeDown(ref v, 5, 8, 5, false));
			Assert.Equal(new object[] { "a2", 1, "b0 b0' a1 a0' a1' b1 a2 b2" }, new object[] { Name(ds.GetFocusedSourceID()), v, Page(ds, 8) });
			Assert.True(ds.MoveFocusedNodeUp(ref v, 5, 8, 0, false));
			Assert.Equal(new object[] { "b1", 0, "a0 b0 b0' a1" }, new object[] { Name(ds.GetFocusedSourceID()), v, Page(ds, 4) });

			// Closing a row hides its children from the page and from focus moves.
			ds.ExpandedRows.Remove(Id("a1"));
			Assert.True(ds.SetExpandedStatus(Id("a1"), false));
			ds.ResetPacketTreeCache(8);
			Assert.Equal("a0 b0 b0' a1 b1 a2 b2 a3", Page(ds, 8));
			ds.SetFocusedNode(Id("a1"));
			Assert.True(ds.MoveFocusedNodeDown(ref v, 5, 8, 3, false));
			Assert.Equal("b1", Name(ds.GetFocusedSourceID()));

			// A saved state comes back after moves elsewhere, expansions included.
			Assert.True(ds.SaveState());
			ds.GetEndValue(3, ref v, ref id, 8);
			Assert.Equal("a8 b8 a9 b9", Page(ds, 8));
			ds.RestoreState();
			Assert.Equal("a0 b0 b0' a1 b1 a2", Page(ds, 6));

			// At the plug-in's default level (packets) a row opens onto itself one level deeper, and no further.
			ds = Source(0, 20);
			ds.GetHomeValue(ref id, 4);
			TreeRow opened = (TreeRow)Expand(ds, "b0", 1)[0];
			Assert.Equal(new object[] { "b0", 1, true }, new object[] { Name(opened.SourceID), opened.Level, opened.Expanded });
			Assert.Null(ds.GetChildren(Id("b0"), 2, 1));
		}

		// Three levels (the stand-in plug-in names two, but the listing takes the viewer's level as it is).
		[Fact]
		public void PreviousAndNextAcrossExpandedChildren()
		{
			ViewerDataSource ds = Source(2, 20);
			SourceID id = null;
			int v = -1;
			ds.GetHomeValue(ref id, 4);
			Assert.Equal(new[] { 1, 1 }, Array.ConvertAll(new ArrayList(Expand(ds, "a1", 2)).ToArray(), r => ((TreeRow)r).Level));
			Expand(ds, "a0'", 3);
			Assert.Equal("a0 b0 a1 a0' a0'' a1'' a1' b1", Page(ds, 8));

			// A line at a time the top row runs through children and grandchildren, and back the same way.
			string down = "", up = "";
			ds.GetNextValue(ref v, 4);
			for (int i = 0; i < 6; i++, ds.GetNextValue(ref v, 4))
				down += Page(ds, 1) + " ";
			for (int i = 0; i < 6; i++, ds.GetPreviousValue(ref v, 4))
				up += Page(ds, 1) + " ";
			Assert.Equal("b0 a1 a0' a0'' a1'' a1' ", down);
			Assert.Equal("b1 a1' a1'' a0'' a0' a1 ", up);
			ds.GetPageDownValue(4, ref v, 4);
			Assert.Equal("a1'' a1' b1 a2", Page(ds, 4));
			ds.GetPageUpValue(3, ref v, 4);
			Assert.Equal("a1 a0' a0'' a1''", Page(ds, 4));
		}

		[Fact]
		public void EndOfDataStopsEachMove()
		{
			ViewerDataSource ds = Source(1, 20);
			SourceID id = null;
			int v = -1;

			// At the first row: no previous line; a short page up snaps to the first row.
			ds.GetHomeValue(ref id, 4);
			Assert.False(ds.GetPreviousValue(ref v, 4));
			Assert.Equal(-1, v);
			ds.GetNextValue(ref v, 4);
			Assert.True(ds.GetPageUpValue(4, ref v, 4));
			Assert.Equal(new object[] { 0, "a0 b0 a1 b1" }, new object[] { v, Page(ds, 4) });

			// At the end: a page that cannot move tells int.MinValue; lines stop at the last row, and so does the focus.
			ds.GetEndValue(3, ref v, ref id, 4);
			Assert.False(ds.GetPageDownValue(4, ref v, 4));
			Assert.Equal(int.MinValue, v);
			while (ds.GetNextValue(ref v, 4)) { }
			Assert.Equal("b9", Page(ds, 4));
			ds.SetFocusedNode(Id("b9"));
			Assert.False(ds.MoveFocusedNodeDown(ref v, 4, 4, 0, false));

			// No rows: neither end can be reached.
			ds = Source(1, 0);
			Assert.False(ds.GetHomeValue(ref id, 4));
			Assert.False(ds.GetEndValue(3, ref v, ref id, 4));
			Assert.Equal(int.MinValue, v);
		}

		[Fact]
		public void PagePurgeAndPageEviction()
		{
			// A page holds capacity - 1 top-level rows: an add at the tail drops the head, an add at the head drops
			// the tail, each purge is told, a dropped row takes its children along, and children do not count.
			DataCacheCollection pages = new DataCacheCollection(3, 3, new ArrayList());
			DataCache page = pages.AddNewDataCache();
			ArrayList purged = new ArrayList();
			page.OnPurgedFromCache += (key, link) => purged.Add(((SourceID)key).PacketNumber);
			for (int nr = 0; nr < 4; nr++)
				page[new SourceID(nr, -1, 1, 0), true] = "row";
			page[new SourceID(9, -1, 1, 0), false] = "row";
			page[new SourceID(0, 9, 1, 0), true, new SourceID(9, -1, 1, 0)] = "child";
			Assert.Equal(new object[] { 0, 1, 3 }, purged.ToArray());
			Assert.Equal(new object[] { 9, 2, 3 }, new object[] { page.Head.PacketNumber, page.Tail.PacketNumber, page.Count });
			page[new SourceID(4, -1, 1, 0), true] = "row";
			Assert.False(page.Contains(new SourceID(0, 9, 1, 0)));
			// A removed child leaves its parent's child list; a cleared page's reference point goes with its rows.
			page[new SourceID(0, 2, 1, 0), true, new SourceID(2, -1, 1, 0)] = "child";
			page[new SourceID(1, 2, 1, 0), true, new SourceID(2, -1, 1, 0)] = "child";
			page.SetExpandedStatus(new SourceID(2, -1, 1, 0), true);
			page.Remove(new SourceID(0, 2, 1, 0));
			Assert.Equal(new SourceID(1, 2, 1, 0), page.GetNextRecord(new SourceID(2, -1, 1, 0)));
			page.SetReferencePoint(new SourceID(4, -1, 1, 0));
			page.Clear();
			page[new SourceID(5, -1, 1, 0), true] = "row";
			page[new SourceID(6, -1, 1, 0), true] = "row";
			Assert.True(page.MoveReferencePoint(1, true));
			Assert.Equal(6, page.ReferencePoint.PacketNumber);

			// The pages: a new one drops the one used least recently.
			pages = new DataCacheCollection(3, 10, new ArrayList());
			for (int nr = 0; nr < 4; nr++)
				pages.AddNewDataCache()[new SourceID(nr, -1, 1, 0), true] = "row";
			Assert.False(pages.Contains(new SourceID(1, -1, 1, 0)));
			Assert.True(pages.Contains(new SourceID(2, -1, 1, 0)));
			pages.AddNewDataCache();
			Assert.False(pages.Contains(new SourceID(3, -1, 1, 0)));
			Assert.True(pages.Contains(new SourceID(2, -1, 1, 0)));
			// A page made for a key no page holds takes a free number and keeps the pages within capacity; after
			// clearing all, the active page is one the pages hold.
			Assert.False(pages.SetActiveCache(new SourceID(9, -1, 1, 0)));
			pages.ActiveCache[new SourceID(9, -1, 1, 0), true] = "row";
			pages.SetActiveCache(new SourceID(8, -1, 1, 0));
			Assert.Equal(new[] { 9 }, Array.FindAll(new[] { 2, 9 }, nr => pages.Contains(new SourceID(nr, -1, 1, 0))));
			pages.ClearAll();
			pages.ActiveCache[new SourceID(7, -1, 1, 0), true] = "row";
			Assert.True(pages.Contains(new SourceID(7, -1, 1, 0)));

			// Paging past a page's worth of rows fetches on and purges behind; home fetches the start again.
			ViewerDataSource ds = Source(1, 600);
			SourceID id = null;
			int v = -1, moves = 0;
			ds.GetHomeValue(ref id, 50);
			while (ds.GetPageDownValue(50, ref v, 50))
				moves++;
			Assert.Equal(new object[] { 11, "a275 b275" }, new object[] { moves, Page(ds, 2) });
			Assert.True(ds.GetHomeValue(ref id, 50));
			Assert.Equal("a0 b0", Page(ds, 2));
		}

		[Fact]
		public void CellTextAndColours()
		{
			ViewerDataSource ds = Source(1, 20);
			SourceID id = null;
			ds.GetHomeValue(ref id, 8);
			Expand(ds, "b0", 1);
			CagPacketColumnModel columns = viewer.PacketColumnModel;
			columns.ColumnList.Clear();
			foreach (string field in new[] { "Line No", "Channel", "Record No", "Count", "Size (Bytes)", "Timestamp", "Rel. Timestamp", "Type" })
				columns.AddColumn(1, field, "PCI Express", viewer.ChannelSelectionModel.PortSelectionList);
			columns.JoinColumn(1, "Tag", "PCI Express");
			columns.AddColumn(0, "Type", "PCI Express", viewer.ChannelSelectionModel.PortSelectionList);
			CagGlobalViewerPreferencesModel prefs = viewer.GlobalViewerPreferencesModel;
			prefs.SummaryColumnDisplayMode = eSummaryColumnDisplayModes.StackedVerticallyOnePerField;
			prefs.PrependSummaryColumnsWithFieldName = false;
			prefs.TimeFormatMode = eTimeFormatModes.ns;
			CagApplicationMgr.GetInstance().ApplicationModel.TimestampOrigin = 0;
			CagPacketColorModel colours = viewer.PacketColorCollectionModel.GetPacketColorModel("PCI Express");
			colours.BackgroundColorType = CagPacketColorModel.BackgroundColorTypes.ColorByField;
			colours.ForegroundColorType = CagPacketColorModel.ForegroundColorTypes.ColorByContrast;
			colours.SetColor(0x40, Color.Navy);
			colours.SetColor(0x00, Color.Yellow);
			Color back = Color.Red, fore = Color.Red;
			string error = "";
			// Cells of a row, "|" between; a line break is shown as "/" (a lone field ends with one).
			Func<int, string> cells = row =>
			{
				TreeRow r = (TreeRow)ds[row];
				string text = "";
				for (int c = 0; c < columns.ColumnList.Count; c++)
					text += (c == 0 ? "" : "|") + ds.GetData(r.Level, r, c, ref back, ref fore, ref error).Replace(Environment.NewLine, "/");
				return text;
			};

			// Rows a0 b0 b0' a1: built-in fields, then the decoded ones; a child has the columns of its level.
			Assert.Equal("0/|Down/|0/|1/|8/|100/|0/|MWr/0|", cells(0));
			Assert.Equal(new[] { Color.Navy, Color.White }, new[] { back, fore });
			Assert.Equal("0/|Up/|0/|1/|8/|200/|100/|MRd/1|", cells(1));
			Assert.Equal(new[] { Color.Yellow, Color.Black }, new[] { back, fore });
			Assert.Equal("||||||||Cpl/", cells(2));
			back = fore = Color.Red;
			Assert.Equal("", ds.GetData(1, (TreeRow)ds[0], 8, ref back, ref fore, ref error));
			Assert.Equal(new[] { Color.Red, Color.Red }, new[] { back, fore });

			// One line, with or without field names; times from the origin, in the chosen format.
			prefs.SummaryColumnDisplayMode = eSummaryColumnDisplayModes.SingleLineCommaSeparated;
			Assert.Equal("1/|Up/|1/|1/|8/|300/|100/|MWr, 2|", cells(3));
			prefs.PrependSummaryColumnsWithFieldName = true;
			prefs.TimeFormatMode = eTimeFormatModes.h_m_s_ms_us_ns;
			CagApplicationMgr.GetInstance().ApplicationModel.TimestampOrigin = 250;
			Assert.Equal("1/|Up/|1/|1/|8/|0:00:00.000.000.050/|0:00:00.000.000.100/|Type=MWr, Tag=2|", cells(3));
			Assert.Contains("|-0:00:00.000.000.150/|", cells(0));

			// Each format of a time (1 h 2 min 3 s 4 ms 5 us 6 ns after an origin of 1000 ns).
			string[] formats = Array.ConvertAll((eTimeFormatModes[])Enum.GetValues(typeof(eTimeFormatModes)), mode => HelperFunctions.GetFormattedTimeStr(3723004006006, mode, 1000));
			Assert.Equal(new[] { "3,723,004,005,006", "1:02:03.004.005.006", "1:02:03.004.005", "1:02:03.004", "62:03.004.005.006", "3,723.004005006 s" }, formats);
			Assert.Equal("-1:02:03.004", HelperFunctions.GetFormattedTimeStr(1000, eTimeFormatModes.h_m_s_ms, 3723004006000));
		}

		[Fact]
		public void ExportsTheFocusedPacket()
		{
			ViewerDataSource ds = Source(1, 20);
			SourceID id = null;
			ds.GetHomeValue(ref id, 4);
			Assert.Equal("", ds.ExportToString());

			ds.SetFocusedNode(Id("a1"));
			Assert.Equal(string.Join(Environment.NewLine, "PCI Express Protocol Data v1.0", "SET:Protocol=PCI Express\n", "BIN:300,0,1,0,0,64,4002000000000000", ""), ds.ExportToString());
		}

		[Fact]
		public void TransactionOfARecord()
		{
			ViewerDataSource ds = Source(1, 20);
			ArrayList info = null;

			// The record a0' (viewer level 0) and the transaction a1 that holds it.
			Assert.True(ds.GetTransInfo(a, 0, 1, true, ref info));
			Assert.Equal(new object[] { a, 0, 310L, 0, a, 1, 300L, 1 }, new object[] {
				((TransInfo)info[0]).SourceHandle, ((TransInfo)info[0]).RecordNumber, ((TransInfo)info[0]).TimeStamp, ((TransInfo)info[0]).Level,
				((TransInfo)info[1]).SourceHandle, ((TransInfo)info[1]).RecordNumber, ((TransInfo)info[1]).TimeStamp, ((TransInfo)info[1]).Level });
			DecodedPacket transaction = ds.GetTopLevelRecord(1, a);
			Assert.Equal(new object[] { a, 1, 300L, (byte)0x40 }, new object[] { transaction.SourceHandle, transaction.PacketNr, transaction.Timestamp, transaction.PacketType });

			// No such record: incomplete data fails only when asked to.
			Assert.False(ds.GetTransInfo(b, 5, 1, true, ref info));
			Assert.True(ds.GetTransInfo(b, 5, 1, false, ref info));
			Assert.Empty(info);
			Assert.Null(ds.GetTopLevelRecord(5, b));
		}
	}
}
