// Stand-in for the analyzer's COM library: resource manager, session, messages, SPT control, PCIe control, statistics, and Crownwood's CommandBase.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using AgtAnalyzerLib;

namespace AGTRESOURCEMANAGERLib
{
	public interface IAgtSessionManager
	{
		object GetSessionInterface(int sessionHandle);
		void CloseSession(int sessionHandle);
		void ListSessionPorts(int sessionHandle, ref int count, ref Array portHandles);
	}

	public interface AgtSessionManager : IAgtSessionManager { }

	public interface AgtHostManager { }

	public interface AgtModuleManager { }

	[ComVisible(true), ProgId("Agt.AgtSessionManager")]
	public class AgtSessionManagerClass : AgtSessionManager
	{
		/// <summary>An AgtSession.AgtTestSession for the session.</summary>
		public object GetSessionInterface(int sessionHandle)
		{
			AnalyzerStandIn.Session(sessionHandle);
			return new AgtSession.AgtTestSessionClass(sessionHandle);
		}

		public void CloseSession(int sessionHandle)
		{
			AnalyzerStandIn.Session(sessionHandle);
			AnalyzerStandIn.State.Sessions.Remove(sessionHandle);
		}

		public void ListSessionPorts(int sessionHandle, ref int count, ref Array portHandles)
		{
			List<int> ports = AnalyzerStandIn.Session(sessionHandle).Ports;
			count = ports.Count;
			portHandles = AnalyzerStandIn.ToArray(ports);
		}
	}

	[ComVisible(true), ProgId("Agt.AgtHostManager")]
	public class AgtHostManagerClass : AgtHostManager { }

	[ComVisible(true), ProgId("Agt.AgtModuleManager")]
	public class AgtModuleManagerClass : AgtModuleManager { }
}

namespace AgtSession
{
	public interface AgtTestSession
	{
		int GetHandle();
		object GetInterfaceByName(string name);
		string GetLastErrorMessage(int errorCode);
		string GetApplicationParameters();
		void SetApplicationParameters(string applicationParameters);
		event AgtStringEventHandler ApplicationParametersChanged;
	}

	public interface IAgtPortSelector
	{
		void GetPortDetails(int portHandle, out int moduleNumber, out int portNumber);
	}

	public interface AgtPortSelector : IAgtPortSelector
	{
		event AgtHandleEventHandler PortAdded;
		event AgtHandleEventHandler PortRemoved;
	}

	public class AgtTestSessionClass : AgtTestSession
	{
		private static readonly Dictionary<string, Func<object>> s_Interfaces = new Dictionary<string, Func<object>>
		{
			{ "AgtPortSelector", () => new AgtPortSelectorClass() },
			{ "AgtSptCommon", () => new AgtSptControl.AgtSptCommonClass() },
			{ "AgtMarker", () => new AgtMarkerClass() },
			{ "AgtRecordSet", () => new AgtRecordSetClass() },
			{ "AgtRecordSetList", () => new AgtRecordSetListClass() },
			{ "AgtAnalyzerSource2", () => new AgtAnalyzerSourceClass() },
			{ "AgtAnalyzerControl2", () => new AgtAnalyzerControlClass() },
			{ "AgtSequence", () => new AgtSequenceClass() },
			{ "AgtSequenceList", () => new AgtSequenceListClass() },
			{ "AgtAnalyzerModule2", () => new AgtAnalyzerModuleClass() },
			{ "AgtTestController", () => new AgtTestControllerClass() },
			{ "AgtAllStatistics", () => new STALib.AgtAllStatisticsClass() },
			{ "AgtPaFcStatistics", () => new STALib.AgtPaFcStatisticsClass() },
			{ "AgtPaPciStatistics", () => new STALib.AgtPaPciStatisticsClass() },
			{ "AgtStatisticsList", () => new STALib.AgtStatisticsListClass() }
		};

		private readonly int m_Handle;

		public AgtTestSessionClass(int sessionHandle) { m_Handle = sessionHandle; }

		public int GetHandle() { return AnalyzerStandIn.Session(m_Handle).Handle; }

		public object GetInterfaceByName(string name)
		{
			Func<object> create;
			AnalyzerStandIn.Session(m_Handle);
			if (name == null || !s_Interfaces.TryGetValue(name, out create))
				throw AnalyzerStandIn.Error("Unknown interface name " + name);
			return create();
		}

		/// <summary>The text of the last error the analyzer raised, when it had this code; else empty.</summary>
		public string GetLastErrorMessage(int errorCode) { return errorCode == AnalyzerStandIn.State.LastErrorCode ? AnalyzerStandIn.State.LastErrorText : ""; }

		public string GetApplicationParameters() { return AnalyzerStandIn.Session(m_Handle).ApplicationParameters; }

		/// <summary>Stores the parameters; the notice goes to other clients only, so this client is not called back.</summary>
		public void SetApplicationParameters(string applicationParameters) { AnalyzerStandIn.Session(m_Handle).ApplicationParameters = applicationParameters; }

		public event AgtStringEventHandler ApplicationParametersChanged
		{
			add { AnalyzerStandIn.Session(m_Handle).ApplicationParametersChanged += value; }
			remove { AnalyzerStandIn.Session(m_Handle).ApplicationParametersChanged -= value; }
		}
	}

	public class AgtPortSelectorClass : AgtPortSelector
	{
		public event AgtHandleEventHandler PortAdded
		{
			add { AnalyzerStandIn.State.PortAdded += value; }
			remove { AnalyzerStandIn.State.PortAdded -= value; }
		}

		public event AgtHandleEventHandler PortRemoved
		{
			add { AnalyzerStandIn.State.PortRemoved += value; }
			remove { AnalyzerStandIn.State.PortRemoved -= value; }
		}

		/// <summary>Hardware ports only; a capture file throws.</summary>
		public void GetPortDetails(int portHandle, out int moduleNumber, out int portNumber)
		{
			AgtSource source = AnalyzerStandIn.Source(portHandle);
			if (source.IsPort != 1)
				throw AnalyzerStandIn.Error("Source " + portHandle + " is not a port");
			moduleNumber = source.Module;
			portNumber = source.Port;
		}
	}
}

namespace AGTMSGSLib
{
	public interface AgtMsgs
	{
		string GetMessageText(int errorCode);
	}

	public class AgtMsgsClass : AgtMsgs
	{
		/// <summary>The text given by AnalyzerStandIn.SetMessageText, else empty.</summary>
		public string GetMessageText(int errorCode)
		{
			string text;
			return AnalyzerStandIn.State.MessageTexts.TryGetValue(errorCode, out text) ? text : "";
		}
	}
}

namespace AgtSptControl
{
	public interface AgtSptCommon
	{
		event AgtMultiframeFlagEventHandler MultiframeFlagMappingChanged;
	}

	/// <summary>The session's SPT control; it is also the PCI Express control (AgtPCIE.IAgtPCIEControl).</summary>
	public class AgtSptCommonClass : AgtSptCommon, AgtPCIE.IAgtPCIEControl
	{
		public event AgtMultiframeFlagEventHandler MultiframeFlagMappingChanged
		{
			add { AnalyzerStandIn.State.MultiframeFlagMappingChanged += value; }
			remove { AnalyzerStandIn.State.MultiframeFlagMappingChanged -= value; }
		}

		/// <summary>No software package is licensed here: always 0 (refused).</summary>
		public int SWPackageCheck(int portHandle, string package)
		{
			AnalyzerStandIn.Source(portHandle);
			return 0;
		}
	}
}

namespace AgtPCIE
{
	public interface IAgtPCIEControl
	{
		int SWPackageCheck(int portHandle, string package);
	}
}

namespace STALib
{
	public interface AgtAllStatistics { }
	public interface AgtPaFcStatistics { }
	public interface AgtPaPciStatistics { }
	public interface AgtStatisticsList { }
	public class AgtAllStatisticsClass : AgtAllStatistics { }
	public class AgtPaFcStatisticsClass : AgtPaFcStatistics { }
	public class AgtPaPciStatisticsClass : AgtPaPciStatistics { }
	public class AgtStatisticsListClass : AgtStatisticsList { }
}

namespace Crownwood.DotNetMagic.Controls.Command
{
	public class CommandBase { }
}
