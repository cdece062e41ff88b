/*
 * Exercises the packet column model of a viewer: columns holding decode fields per transaction
 * level, moves and edits with their change messages, and per-column channel selections. It also
 * covers XML and layout-file round trips that map saved ports onto the present ones, and the
 * sub-packet column list. Headers flattens a model into one string, showing each column's own
 * header or, when it has none, its level-0 fields in parentheses. Xml runs a persist callback into
 * a string and parses it back to an element for the reading constructors. Each test clears stored
 * layouts first and deletes its file afterwards.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication;
using Agilent.BRARENIA.SPT.SerialProtocolSuite.ProtocolClasses;
using AgtAnalyzerLib;
using Xunit;

namespace Communication.Tests
{
	// J29 the column layout of a viewer, J30 its sub-packet columns.
	public class ColumnTests : IDisposable
	{
		private readonly string m_File = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "columns.vly");

		public ColumnTests()
		{
			ViewerHost.ClearLayouts();
		}

		public void Dispose()
		{
			File.Delete(m_File);
		}

		private static CagViewerModel Viewer(params int[] portNumbers)
		{
			return ViewerHost.Start(portNumbers).ViewerCollectionModel.GetViewerModel("Packet-1");
		}

		// Each column's header, or its level-0 fields while it has none of its own.
		private static string Headers(CagPacketColumnModel columns)
		{
			string headers = "";
			foreach (CagColumn column in columns.ColumnList)
				headers += (headers == "" ? "" : " | ") + (column.DisplayStringRaw == "" ? "(" + column.GetFieldString(0) + ")" : column.DisplayString);
			return headers;
		}

		private static XmlElement Xml(Action<XmlTextWriter> write)
		{
			StringWriter text = new StringWriter();
			XmlTextWriter writer = new XmlTextWriter(text);
			write(writer);
			// The writer is flushed before the StringWriter is read, so all written elements are
			// in the text.
			writer.Flush();
			XmlDocument document = new XmlDocument();
			document.LoadXml(text.ToString());
			return document.DocumentElement;
		}

		[Fact]
		public void ColumnsHoldFieldsPerLevelWithTheProtocolsDisplayTypes()
		{
			CagViewerModel viewer = Viewer(1, 2);
			CagPacketColumnModel columns = viewer.PacketColumnModel;
			CagPortSelectionList all = viewer.ChannelSelectionModel.PortSelectionList;
			Recorder recorder = new Recorder(columns);

			// Index 0 inserts at the front, so Tag ends up before Type. Length, joined without a
			// level, lands at level 1 of column 1, while Address, given level 0, joins Tag at
			// level 0.
			columns.AddColumn(0, "Type", ViewerHost.Pcie, all);
			columns.AddColumn(0, "Tag", ViewerHost.Pcie, 0, all);
			columns.JoinColumn(1, "Length", ViewerHost.Pcie);
			columns.JoinColumn(0, "Address", ViewerHost.Pcie, 0);
			Assert.Equal("(Tag,Address) | (Type)", Headers(columns));
			// Tag takes DEC from the protocol, while Address keeps DEFAULT.
			Assert.Equal(DisplayTypes.DEC, ((CagDecodeField)columns.GetColumn(0).GetFields(0)[0]).DisplayType);
			Assert.Equal(DisplayTypes.DEFAULT, ((CagDecodeField)columns.GetColumn(0).GetFields(0)[1]).DisplayType);
			Assert.Equal("Tag,Address", columns.GetColumn(0).GetFieldString(0));
			Assert.Equal("Length", columns.GetColumn(1).GetFieldString(1));
			// Type at level 0 and Length at level 1 differ, so FieldsDiffAcrossLevels is true and
			// Levels lists 0 and 1.
			Assert.True(columns.GetColumn(1).FieldMap.FieldsDiffAcrossLevels);
			// Asked for without the create flag, a missing level stays missing.
			Assert.Null(columns.GetColumn(1).FieldMap.GetList(3, false));
			Assert.Equal(new object[] { 0, 1 }, columns.GetColumn(1).FieldMap.Levels.ToArray());
			// None of the adds or joins above raised a message.
			Assert.Empty(recorder.Messages);

			// Moves and edits; those that replace or drop a column are told.
			columns.RepositionColumn(0, 1);
			columns.AddColumn(-1, new CagColumn(ViewerHost.Pcie, 0, "Type", DisplayTypes.DEFAULT, all));
			Assert.False(columns.AreColumnNamesUnique());
			columns.SetColumn(2, new CagColumn(ViewerHost.Pcie, 0, "Data", DisplayTypes.DEFAULT, all));
			columns.AddColumn(1, new CagColumn(ViewerHost.Pcie, 0, "Header", DisplayTypes.DEFAULT, all));
			columns.RemoveColumn(1);
			// In column Tag at level 0, Tag,Address becomes Address,Tag, and removing index 0
			// drops Address.
			columns.GetColumn(1).RepositionField(0, 0, 1);
			columns.GetColumn(1).RemoveField(0, 0);
			Assert.Equal("(Type) | (Tag) | (Data)", Headers(columns));
			columns.GetColumn(1).DisplayStringRaw = "Tag";
			columns.GetColumn(2).DisplayStringRaw = "Data";
			// Unique once two columns have headers of their own; Type still has none.
			Assert.True(columns.AreColumnNamesUnique());
			Assert.Equal(4, recorder.Of<SagPacketColumnsChanged>().Count);
			// The clone made with true gives the same headers.
			Assert.Equal(Headers(columns), Headers((CagPacketColumnModel)columns.PolymorphicClone(true)));

			// A column of some channels names them in its header.
			CagColumn column = columns.GetColumn(1);
			int[] ports = ViewerHost.Ports;
			// A port with both channels chosen is named by its port string and a lone channel by
			// its name, so the header reads 101/1, Down2. ActiveChannel takes index 0 for Up and 1
			// for Down.
			column.SetChannelSelection(ViewerHost.Pcie, false, new ArrayList { new TreeNode("Up1"), new TreeNode("Down1"), new TreeNode("Down2") });
			Assert.Equal("101/1, Down2: Tag", column.DisplayString);
			Assert.Equal("Up1, Down1, Down2", column.ChannelSelectionString);
			Assert.Equal(new[] { true, false, true }, new[] { column.ActiveChannel(ports[1], 1), column.ActiveChannel(ports[1], 0), column.ActiveChannel(ports[0], 0) });
			// CreateAllChannels selects every port, which drops the channel prefix from the
			// header.
			column.CreateAllChannels(ViewerHost.Pcie);
			Assert.Equal("All Ports", column.ChannelSelectionString);
			Assert.Equal("Tag", column.DisplayString);

			// A column's XML gives it back, level by level; without a header of its own it takes its first fields.
			CagColumn type = columns.GetColumn(0);
			// The width is set so that the round trip checks it too.
			type.ColumnWidth = 80;
			// Type has no header of its own, so the read column's DisplayString is its level-0
			// fields, Type.
			CagColumn back = new CagColumn(ViewerHost.Pcie, Xml(type.PersistWithXML));
			Assert.Equal(0, back.FieldMap.CompareTo(type.FieldMap));
			Assert.Equal(new object[] { "Type", "Length", 80, "Type" }, new object[] { back.GetFieldString(0), back.GetFieldString(1), back.ColumnWidth, back.DisplayString });
		}

		[Fact]
		public void SavedColumnsFollowTheirPortsAndADistributionWidensForNewPorts()
		{
			CagViewerModel viewer = Viewer(1, 2);
			CagPacketColumnModel columns = viewer.PacketColumnModel;
			// Two columns are split over the ports, one per port, sharing distribution ID 1 with
			// indexes 0 and 1 of 2.
			for (int i = 0; i < 2; i++)
			{
				CagColumn column = columns.AddColumn(0, "Tag", ViewerHost.Pcie, viewer.ChannelSelectionModel.PortSelectionList);
				column.DisplayStringRaw = "Tag";
				column.SetDistributedChannelSelection(ViewerHost.Pcie, ViewerHost.Ports[i], true, true);
				column.DistributionType = CagColumn.DistributionTypes.DistributionByPort;
				column.DistributionID = 1;
				column.DistributionIndex = i;
				column.NumPortsInDistribution = 2;
			}
			columns.AddColumn(0, "Type", ViewerHost.Pcie, viewer.ChannelSelectionModel.PortSelectionList);
			Assert.Equal("101/1: Tag | 101/2: Tag | (Type)", Headers(columns));
			// Only the second of the five flags is set here, where the colour tests set the
			// fourth.
			viewer.SavePropertiesToFile(m_File, false, true, false, false, false);

			// The saved ports map in order onto the present ones; the third port gets a column of its own.
			viewer = Viewer(4, 5, 6);
			columns = viewer.PacketColumnModel;
			viewer.LoadPropertiesFromFile(m_File, false, true, false, false, false);
			// After loading, the plain column shows Type without parentheses, and the third port
			// adds one more column to the distribution.
			Assert.Equal("101/4: Tag | 101/5: Tag | 101/6: Tag | Type", Headers(columns));
			// Saved again, now with three distributed columns, for the load further down.
			viewer.SavePropertiesToFile(m_File, false, true, false, false, false);

			// A column whose ports are all gone goes when the ports change.
			AnalyzerStandIn.RaisePortRemoved(ViewerHost.Ports[2]);
			Assert.Equal("101/4: Tag | 101/5: Tag | Type", Headers(columns));

			// Widened and saved, it widens again from its last port.
			viewer = Viewer(6, 7, 8, 9);
			viewer.LoadPropertiesFromFile(m_File, false, true, false, false, false);
			// Ports 101/4 to 101/6 map onto 101/6 to 101/8, and the fourth present port adds a
			// column for 101/9.
			Assert.Equal("101/6: Tag | 101/7: Tag | 101/8: Tag | 101/9: Tag | Type", Headers(viewer.PacketColumnModel));

			// A column over two saved ports, loaded where only the second is left, keeps that port.
			viewer = Viewer(1, 2, 3);
			CagColumn pair = viewer.PacketColumnModel.AddColumn(0, "Tag", ViewerHost.Pcie, viewer.ChannelSelectionModel.PortSelectionList);
			pair.SetDistributedChannelSelection(ViewerHost.Pcie, ViewerHost.Ports[0], true, true);
			// Both channels of the second port are turned on in this column's own list, so the
			// column covers 101/1 and 101/2 with no distribution set.
			pair.PortSelectionList.SetPortSelectionState(ViewerHost.Ports[1], true, true);
			viewer.SavePropertiesToFile(m_File, false, true, false, false, false);
			viewer = Viewer(2);
			viewer.LoadPropertiesFromFile(m_File, false, true, false, false, false);
			// Loaded where only 101/2 is present, the column keeps that port under the first
			// present handle, and its header carries no port prefix.
			Assert.Equal("Tag", Headers(viewer.PacketColumnModel));
			Assert.True(viewer.PacketColumnModel.GetColumn(0).ActiveChannel(ViewerHost.Ports[0], 1));
		}

		[Fact]
		public void SessionColumnsTakeTheProtocolsDisplayTypeForDefault()
		{
			// Viewer(1) only sets up the host whose port collection the reading constructor uses.
			Viewer(1);
			// The column is written with DEFAULT; read back inside a model's XML, its Tag field
			// gets DEC.
			XmlElement node = Xml(w => new CagColumn(ViewerHost.Pcie, 0, "Tag", DisplayTypes.DEFAULT).PersistWithXML(w));
			XmlDocument document = new XmlDocument();
			document.LoadXml("<PacketColumnModel><ColumnArrayList>" + node.OuterXml + "</ColumnArrayList></PacketColumnModel>");

			CagPacketColumnModel columns = new CagPacketColumnModel("PacketColumnModel", ViewerHost.Pcie, CagApplicationMgr.GetInstance().ApplicationModel.PortCollectionModel, document.DocumentElement);
			Assert.Equal(DisplayTypes.DEC, ((CagDecodeField)columns.GetColumn(0).GetFields(0)[0]).DisplayType);
		}

		[Fact]
		public void SubPacketColumnsKeepTheirOrderAndXml()
		{
			CagSubPacketColumnModel sub = Viewer(1).SubPacketColumnModel;
			// Type and Data give Type Data. Tag at 1 gives Type Tag Data, and moving 0 to 2 gives
			// Tag Data Type. Length is appended, and removing index 1 drops Data.
			sub.AddColumn("Type");
			sub.AddColumn("Data");
			sub.AddColumn("Tag", 1);
			sub.RepositionColumn(0, 2);
			sub.AddColumn("Length");
			sub.RemoveColumn(1);
			Func<CagSubPacketColumnModel, string> names = model =>
			{
				StringBuilder text = new StringBuilder();
				foreach (CagSubColumn column in model.ColumnList)
					text.Append(column.FieldName).Append(' ');
				return text.ToString().Trim();
			};
			Assert.Equal("Tag Type Length", names(sub));

			XmlElement saved = Xml(sub.BroadcastPersistWithXML);
			Assert.Equal("Tag Type Length", names(new CagSubPacketColumnModel("SubPacketColumnModel", ViewerHost.Pcie, saved)));
			// The reading constructor takes the model's element or its first child alike.
			Assert.Equal("Tag Type Length", names(new CagSubPacketColumnModel("SubPacketColumnModel", ViewerHost.Pcie, (XmlElement)saved.FirstChild)));

			// A copy has columns of its own; taking one over is told.
			CagSubPacketColumnModel copy = (CagSubPacketColumnModel)sub.CloneModelTree();
			copy.RemoveColumn(0);
			Assert.Equal(3, sub.ColumnList.Count);
			Recorder recorder = new Recorder(copy);
			// ShallowAssignment copies the columns of sub into copy and sends one change message.
			copy.ShallowAssignment(copy, sub);
			Assert.Equal("Tag Type Length", names(copy));
			Assert.Single(recorder.Of<SagSubPacketColumnsChanged>());
		}
	}
}
