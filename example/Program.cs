// Example host: installs the plug-ins, plays two analyzer ports and a capture file through the stand-in, starts the application model and prints what comes back.
using System;
using System.IO;
using Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication;
using AgtAnalyzerLib;

class Program
{
	static void Main()
	{
		// What an installer writes: the registry root of the program and its protocol folder, with the plug-ins in it.
		string folder = Path.Combine(Path.GetTempPath(), "example-analyzer");
		Directory.CreateDirectory(Path.Combine(folder, "Protocols"));
		foreach (string dll in new[] { "PciExpressHardware.dll", "PciExpressProtocol.dll" })
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dll), Path.Combine(folder, "Protocols", dll), true);
		CagHKLMRegistryMgr.GetInstance().RootRegistryKey = @"SOFTWARE\Example";
		CagHKLMRegistryMgr.GetInstance().WriteToRegistry(@"\Applications\ProtocolAnalyzer", "ProtocolDirectory", folder);

		// The hardware: a session with two ports that recorded a few packets, and a capture file of the first port.
		// A record is its channel byte, then the packet (the layout is in stubs/Plugins/Protocol).
		int session = AnalyzerStandIn.AddSession();
		int up = AnalyzerStandIn.AddPort(session, EAgtModuleType.AGT_MODULE_ONEPORT_PCIEXPRESS_X8, 101, 1, "Upstream", "Downstream");
		int gen2 = AnalyzerStandIn.AddPort(session, EAgtModuleType.AGT_MODULE_ONEPORT_PCIEXPRESS_GEN2, 101, 2, "Root", "Endpoint");
		AnalyzerStandIn.AddRecord(up, 0, 1000, new byte[] { 0, 0x00, 1, 0, 0, 0, 0, 0x10, 0 }, -1);
		AnalyzerStandIn.AddRecord(up, 0, 1800, new byte[] { 1, 0x4A, 1, 0, 4, 0, 0, 0, 0, 0xDE, 0xAD, 0xBE, 0xEF }, -1);
		AnalyzerStandIn.AddRecord(gen2, 0, 1500, new byte[] { 0, 0x40, 2, 0, 4, 0, 0, 0x20, 0, 1, 2, 3, 4 }, -1);
		int file = AnalyzerStandIn.OpenCaptureFile(Path.Combine(folder, "capture_101_1.pa"), EAgtModuleType.AGT_MODULE_ONEPORT_PCIEXPRESS_X8, "Upstream", "Downstream");
		AnalyzerStandIn.AddRecord(file, 0, 500, new byte[] { 1, 0x0A, 3, 0, 0, 0, 0, 0x30, 0 }, -1);

		// The host's start: connect to the session, start the application model, take the session's ports.
		CreateCOMObjects.InitializeCOM();
		CreateCOMObjects.SESSIONHANDLE = session;
		CagApplicationModel app = CagApplicationMgr.GetInstance().Start();
		CagPortCollectionModel ports = app.PortCollectionModel;
		ports.AcquireSessionPorts();

		Console.WriteLine("Session " + app.SessionHandle + ", " + ports.SessionPortCount + " ports:");
		foreach (CagPortModel port in ports.ChildrenModels)
			Console.WriteLine("  " + port.SourceString + " handle " + port.SourceHandle + " " + port.ModuleType + " (" + port.ProtocolName + ", " + port.PortSpeedString + ") channels " +
				port.GetChannelName(0) + "/" + port.GetChannelName(1) + ", " + port.NumPackets + " packets from " + port.FirstSourceTime + " to " + port.EndSourceTime + " ns" +
				(port.SlaveFilePort != null ? ", slave file " + Path.GetFileName(port.SlaveFilePort.FileName) : ""));
		Console.WriteLine("Run state " + app.ApplicationRunState + (app.ApplicationRunState == CagApplicationModel.RUNSTATE.RUNSTATE_IDLE ? " (idle)" : ""));
		Console.WriteLine("Run ports " + string.Join(", ", (int[])ports.RunPortHandles));
		// A listing on the ports: the viewer's first page of rows with the text of its columns.
		CagViewerModel viewer = app.ViewerCollectionModel.GetViewerModelByProtocolName("PCI Express");
		string[] fields = { "Record No", "Channel", "Timestamp", "Rel. Timestamp", "Size (Bytes)", "Type" };
		viewer.PacketColumnModel.ColumnList.Clear();
		foreach (string field in fields)
			viewer.PacketColumnModel.AddColumn(0, field, "PCI Express", viewer.ChannelSelectionModel.PortSelectionList);
		ViewerDataSource listing = new ViewerDataSource(viewer.Wrapper, viewer);
		SourceID home = null;
		listing.GetHomeValue(ref home, 10);
		Console.WriteLine("Listing of viewer " + viewer.ViewerName + ": " + string.Join(" | ", fields));
		for (int row = 0; row < listing.Count && !((TreeRow)listing[row]).IsEmpty(); row++)
		{
			string[] cells = new string[fields.Length];
			System.Drawing.Color back = System.Drawing.Color.Empty, fore = System.Drawing.Color.Empty;
			string error = "";
			for (int c = 0; c < cells.Length; c++)
				cells[c] = listing.GetData(0, (TreeRow)listing[row], c, ref back, ref fore, ref error).Trim();
			Console.WriteLine("  " + string.Join(" | ", cells));
		}
		CreateCOMObjects.DestroyConnections(true);
	}
}
