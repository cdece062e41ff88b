/*
 * Checks the per-protocol packet colours and per-channel colours of the Packet-1 viewer, and their
 * round trips through XML and through a viewer layout file. The constructor clears stored layouts,
 * and Dispose deletes colours.vly. Viewer starts a new host on the given port numbers before
 * returning that viewer. This lets a layout saved by one viewer be loaded into a fresh viewer on
 * other ports.
 */
using System;
using System.Drawing;
using System.IO;
using System.Xml;
using Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication;
using Xunit;

namespace Communication.Tests
{
	// J31 packet colour rules, J32 channel colours (background and foreground).
	public class ColourTests : IDisposable
	{
		/// <summary>
		/// This file sits beside the test assembly; both tests save to it and load from it.
		/// </summary>
		private readonly string m_File = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "colours.vly");

		public ColourTests()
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

		[Fact]
		public void PacketColoursByTypeFollowTheBackgroundMode()
		{
			CagViewerModel viewer = Viewer(1);
			CagPacketColorCollectionModel collection = viewer.PacketColorCollectionModel;
			// A new model colours backgrounds by field and foregrounds by contrast.
			CagPacketColorModel colors = collection.GetPacketColorModel(ViewerHost.Pcie);
			Assert.Equal(new object[] { CagPacketColorModel.BackgroundColorTypes.ColorByField, CagPacketColorModel.ForegroundColorTypes.ColorByContrast },
				new object[] { colors.BackgroundColorType, colors.ForegroundColorType });
			// 0x140 gives the same type name as 0x40, and 0x4A falls in the Completion group.
			Assert.Equal(new[] { "MWr", "Completion", "MWr" }, new[] { colors.GetPacketTypeName(0x40), colors.GetPacketTypeGroupName(0x4A), colors.GetPacketTypeName(0x140) });
			Recorder recorder = new Recorder(colors);

			// By field the background colours are set and read, else the foreground ones.
			colors.SetColor(0x40, Color.Red);
			// The mode switches to by channel before the next SetColor, so Blue goes to the
			// foreground table while Red stays in the background one.
			colors.BackgroundColorType = CagPacketColorModel.BackgroundColorTypes.ColorByChannel;
			colors.SetColor(0x40, Color.Blue);
			colors.ForegroundColorType = CagPacketColorModel.ForegroundColorTypes.ColorByField;
			colors.BackgroundColorType = CagPacketColorModel.BackgroundColorTypes.ColorByField;
			Assert.Equal(Color.Red.ToArgb(), colors.GetColor(0x40).ToArgb());
			Color[] green = new Color[256];
			green[0x40] = Color.Green;
			// The setter keeps the array instance as given, as Assert.Same shows; with the mode by
			// field, it becomes the background table.
			colors.PacketColors = green;
			Assert.Same(green, colors.PacketColors);
			colors.BackgroundColorType = CagPacketColorModel.BackgroundColorTypes.ColorByChannel;
			Assert.Equal(Color.Blue.ToArgb(), colors.GetColor(0x40).ToArgb());
			// Seven calls change colours or modes but raise only five messages, so not every one
			// sends a message.
			Assert.Equal(5, recorder.Of<SagPacketColorsChanged>().Count);
			// Defaults reset the table in use, the foreground one, to black; the background table
			// keeps Green, as the read-back below shows.
			colors.DefaultColors(ViewerHost.Pcie);
			Assert.Equal(Color.Black, colors.GetColor(0x40));

			// Saved as ARGB lists with the modes, under the protocol's name.
			XmlDocument document = new XmlDocument();
			StringWriter text = new StringWriter();
			collection.BroadcastPersistWithXML(new XmlTextWriter(text));
			document.LoadXml(text.ToString());
			// The protocol's element is PCI_Express, and its save string starts with the ARGB 0 of
			// the empty Color in slot 0 of the Green array.
			Assert.StartsWith("0,", document.SelectSingleNode("PacketColorCollectionModel/PCI_Express/PacketColorSaveString").InnerText);
			CagPacketColorModel back = new CagPacketColorCollectionModel("PacketColorCollectionModel", ViewerHost.Pcie, document.DocumentElement).GetPacketColorModel(ViewerHost.Pcie);
			Assert.Equal(CagPacketColorModel.ForegroundColorTypes.ColorByField, back.ForegroundColorType);
			Assert.Equal(colors.PacketColorSaveStringFG, back.PacketColorSaveStringFG);
			// The read model keeps the by-field foreground mode; switching its background to by
			// field shows the saved Green.
			back.BackgroundColorType = CagPacketColorModel.BackgroundColorTypes.ColorByField;
			Assert.Equal(Color.Green.ToArgb(), back.GetColor(0x40).ToArgb());

			// A layout file gives them to a viewer that has not shown a row yet.
			viewer.SavePropertiesToFile(m_File, false, false, true, false, false);
			viewer = Viewer(2);
			viewer.LoadPropertiesFromFile(m_File, false, false, true, false, false);
			Assert.Equal(CagPacketColorModel.ForegroundColorTypes.ColorByField, viewer.PacketColorCollectionModel.GetPacketColorModel(ViewerHost.Pcie).ForegroundColorType);
		}

		[Fact]
		public void ChannelColoursAreSavedPerChannelAndRemappedToThePresentPorts()
		{
			CagViewerModel viewer = Viewer(1, 2);
			CagChannelColorModel background = viewer.ChannelColorModel;
			// A new background model reports the default colour that the shared port colour
			// manager gives for that channel name.
			Color first = CagPortColorMgr.GetInstance().GetDefaultColor("101/1A");
			Assert.Equal(first, background.GetChannelColor("101/1A"));
			background.SetChannelColor("101/2B", Color.Red);
			viewer.ChannelColorModelFG.SetChannelColor("101/2B", Color.Blue);
			string saved = background.ChannelColorSaveString;
			// The save string alternates channel name and ARGB: four channels on two ports give
			// eight items, with 101/1A first and 101/2B last.
			Assert.StartsWith("101/1A," + first.ToArgb() + ",101/1B,", saved);
			Assert.EndsWith(",101/2B," + Color.Red.ToArgb(), saved);
			Assert.Equal(8, saved.Split(',').Length);

			Recorder recorder = new Recorder(viewer.ChannelColorModelFG);
			// Setting the save string replaces the whole foreground map: 101/1A becomes White
			// (ARGB -1), 101/2B loses Blue, and one message is sent.
			viewer.ChannelColorModelFG.ChannelColorSaveString = "101/1A,-1";
			Assert.Equal(Color.White.ToArgb(), viewer.ChannelColorModelFG.GetChannelColor("101/1A").ToArgb());
			Assert.NotEqual(Color.Blue.ToArgb(), viewer.ChannelColorModelFG.GetChannelColor("101/2B").ToArgb());
			Assert.Single(recorder.Of<SagChannelColorsChanged>());
			viewer.ChannelColorModelFG.SetChannelColor("101/2B", Color.Blue);

			// A layout saved on ports 101/1 and 101/2 colours the first and second of ports 101/4 and 101/5.
			viewer.SavePropertiesToFile(m_File, false, false, true, false, false);
			viewer = Viewer(4, 5);
			viewer.LoadPropertiesFromFile(m_File, false, false, true, false, false);
			Assert.Equal(Color.Red.ToArgb(), viewer.ChannelColorModel.GetChannelColor("101/5B").ToArgb());
			Assert.Equal(Color.Blue.ToArgb(), viewer.ChannelColorModelFG.GetChannelColor("101/5B").ToArgb());
			// 101/4A takes the White saved for 101/1A.
			Assert.Equal(Color.White.ToArgb(), viewer.ChannelColorModelFG.GetChannelColor("101/4A").ToArgb());
		}
	}
}
