using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using AgtSession;
using AgtSptControl;
using AGTRESOURCEMANAGERLib;
using AGTMSGSLib;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication.PCIEGen1Ex 
{
	/// <summary>
	/// Set up calls to the COM infrastruture - in order to enable remote connections, the system
	/// is not using the ProgID as arguments in the Activator.CreateInstance(), but construction
	/// its own class. 
	/// </summary>
	public class CreateCOMObjects {

		/// <summary>
		/// Holds the session manager
		/// </summary>
		private static AgtSessionManager SessionManager = null;

		/// <summary>
		/// Holds the host manager
		/// </summary>
		private static AgtHostManager HostManager = null;

		/// <summary>
		/// Holds the test session manager
		/// </summary>
		private static AgtTestSession TestSession = null;

		/// <summary>
		/// Holds the port selector
		/// </summary>
		private static AgtPortSelector PortSelector = null;

		/// <summary>
		/// Holds the SPT common interface
		/// </summary>
		private static AgtSptCommon SptCommon = null;

		/// <summary>
		/// Holds the module manager
		/// </summary>
		private static AgtModuleManager ModuleManager = null;

		/// <summary>
		/// Holds the message system
		/// </summary>
		private static AgtMsgs Msgs = null;

		/// <summary>
		/// holds the host/server name
		/// </summary>
		private static string host;

		/// <summary>
		/// holds the current session handle "number"
		/// </summary>
		private static int sessionhandle;
		/// <summary>
		/// These are the standard COM authentication and impersonation levels, fixed by ole32. Only
		/// PKT_PRIVACY and IDENTIFY are used below.
		/// </summary>
		const int RPC_C_AUTHN_LEVEL_DEFAULT = 0;
		const int RPC_C_AUTHN_LEVEL_NONE = 1;
		const int RPC_C_AUTHN_LEVEL_CONNECT = 2;
		const int RPC_C_AUTHN_LEVEL_CALL = 3;
		const int RPC_C_AUTHN_LEVEL_PKT = 4;
		const int RPC_C_AUTHN_LEVEL_PKT_INTEGRITY = 5;
		const int RPC_C_AUTHN_LEVEL_PKT_PRIVACY = 6;
		const int RPC_C_IMP_LEVEL_DEFAULT = 0;
		const int RPC_C_IMP_LEVEL_ANONYMOUS = 1;
		const int RPC_C_IMP_LEVEL_IDENTIFY = 2;
		const int RPC_C_IMP_LEVEL_IMPERSONATE = 3;
		const int RPC_C_IMP_LEVEL_DELEGATE = 4;

		/// <summary>
		/// Implements the COM initialisation functions
		/// </summary>
		/// <param name="pReserved">0 - reserved</param>
		/// <returns>result from CoInitialize</returns>
		[DllImport("Ole32.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
		static extern uint CoInitialize(int pReserved);

		[DllImport("ole32", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
		static extern uint CoInitializeSecurity(int pVoid, int cAuthSvc, int asAuthSvc, int pReserved1, int dwAuthnLevel, int dwImpLevel, int pAuthList, int dwCapabilities, int pReserved3);


		/// <summary>
		/// handles the session exceptions - involves gui message boxes and error reporting.
		/// It makes the GUI show a nice messagebox if it can; if it cannot connect to
		/// the session objects, it reports a fatal error and terminates the process.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="exc">The exception</param>
		public static void HandleSessionError(String message, COMException exc) 
		{
			string messageText = message;

			try 
			{
				// The message text is looked up first, so the box still shows it when the session
				// lookup in the next step fails.
				AGTMSGSLib.AgtMsgs msgs = CreateCOMObjects.GetMsgs();
				messageText = messageText + ":\n" + msgs.GetMessageText(exc.ErrorCode);

				AgtTestSession testSession = CreateCOMObjects.ConnectSession();
				messageText = messageText + testSession.GetLastErrorMessage(exc.ErrorCode);

				MessageBox.Show(Form.ActiveForm, messageText, message);	
			}
			catch (System.Exception) 
			{
				// This is reached when either lookup throws, and the box shows whatever text was
				// gathered before the failure. Killing the process skips finally blocks and any
				// pending cleanup.
				MessageBox.Show(Form.ActiveForm, messageText + 
					"\nFatal Error: Connection to session lost. Please check resourcemanager and network connection are up and running, and restart GUI.", 
					"Fatal error: "	+ message);
				//GUI causes massive wobbles if it does not die here
				System.Diagnostics.Process.GetCurrentProcess().Kill();


			}
		}

		/// <summary>
		/// Initialise the COM interface.
		/// </summary>
		public static void InitializeCOM()
		{
			CoInitialize(0);

			// CoInitializeSecurity takes effect once per process. It must run after CoInitialize
			// and before any interface is marshalled, so it has to precede every getter below. The
			// -1 lets COM choose the authentication services. Packet privacy encrypts each call,
			// and identify lets servers see the caller without impersonating it.
			CoInitializeSecurity(0, -1, 0, 0, RPC_C_AUTHN_LEVEL_PKT_PRIVACY, RPC_C_IMP_LEVEL_IDENTIFY, 0, 0, 0);

		}

		/// <summary>
		/// Cleans the connections nicely...
		/// </summary>
		public static void DestroyConnections() 
		{
			// ReleaseComObject invalidates the wrapper for every .NET holder of it, so no caller
			// may keep using these interfaces after this. Msgs is not released or cleared here.
			if (PortSelector != null) Communication.CreateCOMObjects.Release(PortSelector);
			if (SessionManager != null) Communication.CreateCOMObjects.Release(SessionManager);

			if (HostManager != null) Communication.CreateCOMObjects.Release(HostManager);
	    
			if (TestSession != null) Communication.CreateCOMObjects.Release(TestSession);
			if (ModuleManager != null) Communication.CreateCOMObjects.Release(ModuleManager);
			if (SptCommon != null) Communication.CreateCOMObjects.Release(SptCommon);

			PortSelector = null;
			SessionManager = null;
			HostManager = null;
			TestSession = null;
			ModuleManager = null;
			SptCommon = null;

		}

		/// <summary>
		/// Gets or sets the HOST.
		/// </summary>
		/// <value>The HOST/server.</value>
		public static string HOST
		{
			get 
			{
				return CreateCOMObjects.host;
			}
			set 
			{
				// Setting the same host keeps the live connections. A different host releases
				// them, so the next getter connects to the new server.
				if (CreateCOMObjects.host != value) 
				{
					DestroyConnections();
					CreateCOMObjects.host = value;
				}
			}
		}
 
		/// <summary>
		/// Gets or Sets the Session Handle.
		/// </summary>
		/// <value>Session Handle</value>
		public static int SESSIONHANDLE 
		{
			get 
			{
				return CreateCOMObjects.sessionhandle;
			}
			set 
			{
				CreateCOMObjects.sessionhandle = value;
				// The cached interfaces are dropped without release, so each getter reopens them
				// against the new handle. Msgs keeps its cached value.
				PortSelector = null;
				SessionManager = null;
				HostManager = null;
				TestSession = null;
				ModuleManager = null;
				SptCommon = null;
			}
		}
		
		
		/// <summary>
		/// Gets the session manager.
		/// </summary>
		/// <returns>The session manager</returns>
		public static AgtSessionManager GetSessionManager() 
		{
			if (SessionManager == null) 
			{
				try 
				{
					// A null HOST resolves the ProgID on the local machine. A COMException reaches
					// the caller and leaves the field null, so the next call tries again.
					Type type = Communication.CreateCOMObjects.TypeFromProgID("Agt.AgtSessionManager", CreateCOMObjects.HOST);
				
					object p = Activator.CreateInstance(type);
				
					SessionManager = (AgtSessionManager)Communication.CreateCOMObjects.WrapperOfType(p, type);
				}
				catch (System.Runtime.InteropServices.COMException) 
				{
					throw;
				}
			}   
			return SessionManager;
		}

		/// <summary>
		/// Gets the host manager.
		/// </summary>
		/// <returns>The host manager.</returns>
		public static AgtHostManager GetHostManager() 
		{
			if (HostManager == null) 
			{
				try 
				{
					Type type = Communication.CreateCOMObjects.TypeFromProgID("Agt.AgtHostManager", CreateCOMObjects.HOST);
					object p = Activator.CreateInstance(type);
					HostManager = (AgtHostManager)Communication.CreateCOMObjects.WrapperOfType(p, type);
				}
				catch (System.Runtime.InteropServices.COMException) 
				{
				}
			}
			return HostManager;
		}

		/// <summary>
		/// Connects the session.
		/// </summary>
		/// <returns>The test session</returns>
		public static AgtTestSession ConnectSession() 
		{
			if (TestSession == null) 
			{
				AgtSessionManager sessionManager = CreateCOMObjects.GetSessionManager();
				// A failure here, including one of the session manager, is not caught and reaches
				// the caller.
				TestSession = (AgtTestSession)sessionManager.GetSessionInterface(CreateCOMObjects.SESSIONHANDLE);
			}
			return TestSession;
		}


		/// <summary>
		/// Gets the port selector.
		/// </summary>
		/// <returns></returns>
		public static AgtPortSelector GetPortSelector() 
		{
			if (PortSelector == null) 
			{
				AgtTestSession testSession = CreateCOMObjects.ConnectSession();
				PortSelector = (AgtPortSelector)testSession.GetInterfaceByName("AgtPortSelector");			
			}
			return PortSelector;
		}
		
		/// <summary>
		/// Gets the control.
		/// </summary>
		/// <returns></returns>
		public static AgtSptCommon GetControl() 
		{
			
			// Unlike GetSptCommon, this queries the session on every call and caches nothing.
			AgtTestSession testSession = CreateCOMObjects.ConnectSession();
			return (AgtSptCommon)testSession.GetInterfaceByName("AgtSptCommon");
		}

		/// <summary>
		/// Gets the spt common.
		/// </summary>
		/// <returns></returns>
		public static AgtSptCommon GetSptCommon() 
		{
			if (CreateCOMObjects.SptCommon == null) 
			{
				CreateCOMObjects.SptCommon = (AgtSptCommon)ConnectSession().GetInterfaceByName("AgtSptCommon");
			}
			return CreateCOMObjects.SptCommon;
		}
 
		/// <summary>
		/// Gets the module manager.
		/// </summary>
		/// <returns></returns>
		public static AgtModuleManager GetModuleManager() 
		{
			if (ModuleManager == null) 
			{
				try 
				{
					Type type = Communication.CreateCOMObjects.TypeFromProgID("Agt.AgtModuleManager", CreateCOMObjects.HOST);
					object p = Activator.CreateInstance(type);
					ModuleManager = (AgtModuleManager)Communication.CreateCOMObjects.WrapperOfType(p, type);
				}
				catch (System.Runtime.InteropServices.COMException) 
				{
				}
			}
			return ModuleManager;
		}

		/// <summary>
		/// Gets the msgs.
		/// </summary>
		/// <returns></returns>
		public static AgtMsgs GetMsgs() 
		{
			if (Msgs == null) 
			{
				// This is created in process rather than on HOST, and it is kept across
				// DestroyConnections and host changes.
				Msgs = new AgtMsgsClass();
			}
			
			return Msgs;
		}
	}
}
