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
		int session = AnalyzerStandIn.AddSession();
		int up = AnalyzerStandIn.AddPort(session, EAgtModuleType.AGT_MODULE_ONEPORT_PCIEXPRESS_X8, 101, 1, "Upstream", "Downstream");
		int gen2 = AnalyzerStandIn.AddPort(session, EAgtModuleType.AGT_MODULE_ONEPORT_PCIEXPRESS_GEN2, 101, 2, "Root", "Endpoint");
		AnalyzerStandIn.AddRecord(up, 0, 1000, new byte[] { 0x40, 0x00, 0x00, 0x01 }, -1);
		AnalyzerStandIn.AddRecord(up, 0, 1800, new byte[] { 0x4A, 0x00, 0x00, 0x01 }, -1);
		AnalyzerStandIn.AddRecord(gen2, 0, 1500, new byte[] { 0x00, 0x00, 0x00, 0x01 }, -1);
		int file = AnalyzerStandIn.OpenCaptureFile(Path.Combine(folder, "capture_101_1.pa"), EAgtModuleType.AGT_MODULE_ONEPORT_PCIEXPRESS_X8, "Upstream", "Downstream");
		AnalyzerStandIn.AddRecord(file, 0, 500, new byte[] { 0x00, 0x00, 0x00, 0x01 }, -1);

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
		CreateCOMObjects.DestroyConnections(true);
	}
}
