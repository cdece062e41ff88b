/*
 * Checks the static connection helper against AnalyzerStandIn: connecting to the session in
 * SESSIONHANDLE, handing out each managed object, and keeping those objects cached until the
 * session handle or host changes. It also covers closing the session or only releasing it. Each
 * test resets AnalyzerStandIn and sets SESSIONHANDLE before any getter, since the getters and
 * ConnectSession work from that shared static state. The last test checks that the package check
 * on a port answers 0.
 */
using System;
using System.Runtime.InteropServices;
using AgtAnalyzerLib;
using Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication;
using Xunit;

namespace Communication.Tests
{
	// J1: the session connection; J37: the software package check.
	public class ConnectionTests
	{
		[Fact]
		public void ConnectsToTheSessionAndHandsOutItsObjects()
		{
			AnalyzerStandIn.Reset();
			int session = AnalyzerStandIn.AddSession();
			int port = AnalyzerStandIn.AddPort(session, EAgtModuleType.AGT_MODULE_ONEPORT_PCIEXPRESS_X8, 1, 1, "Up", "Down");
			CreateCOMObjects.InitializeCOM();
			CreateCOMObjects.HOST = null;
			CreateCOMObjects.SESSIONHANDLE = session;

			Assert.Equal(session, CreateCOMObjects.ConnectSession().GetHandle());
			Assert.NotNull(CreateCOMObjects.GetHostManager());
			Assert.NotNull(CreateCOMObjects.GetModuleManager());
			int count = 0;
			Array handles = null;
			((AGTRESOURCEMANAGERLib.IAgtSessionManager)CreateCOMObjects.GetSessionManager()).ListSessionPorts(session, ref count, ref handles);
			Assert.Equal(new[] { port }, (int[])handles);
			// Each getter must return an object for the connected session.
			foreach (Func<object> get in new Func<object>[] {
				CreateCOMObjects.GetPortSelector, CreateCOMObjects.GetMarker, CreateCOMObjects.GetRecordSet,
				CreateCOMObjects.GetRecordSetList, CreateCOMObjects.GetAnalyzerSource, CreateCOMObjects.GetAnalyzerControl,
				CreateCOMObjects.GetSequence, CreateCOMObjects.GetSequenceList, CreateCOMObjects.GetAnalyzerModule,
				CreateCOMObjects.GetTestController, CreateCOMObjects.GetAllStatistics, CreateCOMObjects.GetPaFcStatistics,
				CreateCOMObjects.GetPaPciStatistics, CreateCOMObjects.GetStatisticsList, CreateCOMObjects.GetSptCommon,
				CreateCOMObjects.GetControl })
			{
				Assert.NotNull(get());
			}

			// Message texts are looked up by code through the object that GetMsgs returns.
			AnalyzerStandIn.SetMessageText(-5, "bad handle");
			Assert.Equal("bad handle", CreateCOMObjects.GetMsgs().GetMessageText(-5));

			// Releasing without closing keeps the session; closing it makes its handle unknown.
			CreateCOMObjects.DestroyConnections(false);
			Assert.Equal(session, CreateCOMObjects.ConnectSession().GetHandle());
			CreateCOMObjects.GetSessionManager();
			CreateCOMObjects.DestroyConnections(true);
			Assert.Throws<COMException>(() => CreateCOMObjects.ConnectSession());
			// Closing still closes the session after a handle change dropped the session manager.
			CreateCOMObjects.SESSIONHANDLE = AnalyzerStandIn.AddSession();
			CreateCOMObjects.DestroyConnections(true);
			Assert.Throws<COMException>(() => CreateCOMObjects.ConnectSession());
		}

		[Fact]
		public void CachedObjectsStayUntilTheSessionOrHostChanges()
		{
			AnalyzerStandIn.Reset();
			int first = AnalyzerStandIn.AddSession();
			int second = AnalyzerStandIn.AddSession();
			CreateCOMObjects.SESSIONHANDLE = first;
			AgtMarker marker = CreateCOMObjects.GetMarker();
			// Repeated calls return the same instance while the session stays the same.
			Assert.Same(marker, CreateCOMObjects.GetMarker());
			Assert.Same(CreateCOMObjects.GetSessionManager(), CreateCOMObjects.GetSessionManager());

			// Setting the same handle again keeps the cache; a different handle replaces the
			// objects, and ConnectSession follows the new handle.
			CreateCOMObjects.SESSIONHANDLE = first;
			Assert.Same(marker, CreateCOMObjects.GetMarker());
			CreateCOMObjects.SESSIONHANDLE = second;
			Assert.NotSame(marker, CreateCOMObjects.GetMarker());
			Assert.Equal(second, CreateCOMObjects.ConnectSession().GetHandle());

			marker = CreateCOMObjects.GetMarker();
			// A change of host also replaces cached objects; HOST is set back to null after the
			// check.
			CreateCOMObjects.HOST = "localhost";
			Assert.NotSame(marker, CreateCOMObjects.GetMarker());
			CreateCOMObjects.HOST = null;
		}

		[Fact]
		public void SoftwarePackageCheckIsRefused()
		{
			AnalyzerStandIn.Reset();
			int session = AnalyzerStandIn.AddSession();
			int port = AnalyzerStandIn.AddPort(session, EAgtModuleType.AGT_MODULE_ONEPORT_PCIEXPRESS_GEN2, 1, 1, "Up");
			CreateCOMObjects.SESSIONHANDLE = session;
			// The wrapper is built over the object GetSptCommon returns, cast to the PCIE control
			// interface.
			ControlCOMWrapper wrapper = new ControlCOMWrapper((AgtPCIE.IAgtPCIEControl)CreateCOMObjects.GetSptCommon());
			Assert.Equal(0, wrapper.SWPackageCheck(port, "Decode"));
		}
	}
}
