using System;
using System.Collections.Generic;
using AgtSession;
using AgtSptControl;
using AGTRESOURCEMANAGERLib;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using AGTMSGSLib;
using AgtAnalyzerLib;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
    /// <summary>
    /// This Class returns the required COM objects depending upon 
    /// the current System
    /// </summary>
    public class CreateCOMObjects
    {
        #region COM_INTIALIZATION
        /// <summary>
        /// The RPC authentication and impersonation level constants below are passed straight to
        /// CoInitializeSecurity; only PKT_PRIVACY and IDENTIFY are used.
        /// </summary>
        private const int RPC_C_AUTHN_LEVEL_DEFAULT = 0;
        private const int RPC_C_AUTHN_LEVEL_NONE = 1;
        private const int RPC_C_AUTHN_LEVEL_CONNECT = 2;
        private const int RPC_C_AUTHN_LEVEL_CALL = 3;
        private const int RPC_C_AUTHN_LEVEL_PKT = 4;
        private const int RPC_C_AUTHN_LEVEL_PKT_INTEGRITY = 5;
        private const int RPC_C_AUTHN_LEVEL_PKT_PRIVACY = 6;
        private const int RPC_C_IMP_LEVEL_DEFAULT = 0;
        private const int RPC_C_IMP_LEVEL_ANONYMOUS = 1;
        private const int RPC_C_IMP_LEVEL_IDENTIFY = 2;
        private const int RPC_C_IMP_LEVEL_IMPERSONATE = 3;
        private const int RPC_C_IMP_LEVEL_DELEGATE = 4;
        [DllImport("Ole32.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        static extern uint CoInitialize(int pReserved);

        [DllImport("ole32", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        static extern uint CoInitializeSecurity
        (
        int pVoid,
        int cAuthSvc,
        int asAuthSvc,
        int pReserved1,
        int dwAuthnLevel,
        int dwImpLevel,
        int pAuthList,
        int dwCapabilities,
        int pReserved3);
        #endregion
        #region VariableInitialization

        /// <summary>
        /// Null is passed as the server name to Type.GetTypeFromProgID, which then activates the
        /// server on the local machine.
        /// </summary>
        private static string host;  //default is localhost

        /// <summary>
        /// Cached COM wrappers, created lazily by the Get methods and shared by all callers until
        /// DestroyConnections or a session handle change clears them. Msgs is never cleared here.
        /// </summary>
        private static AgtSessionManager       SessionManager       = null;
        private static AgtHostManager          HostManager          = null;
        private static AgtTestSession          TestSession          = null;
        private static AgtPortSelector         PortSelector         = null;
        private static AgtMarker               Marker               = null;
        private static AgtRecordSet            RecordSet            = null;
        private static AgtRecordSetList        RecordSetList        = null;
        private static AgtAnalyzerSource       AnalyzerSource       = null;
        private static AgtAnalyzerControl      AnalyzerControl      = null;
        private static AgtSequence             Sequence             = null;
        private static AgtSequenceList         SequenceList         = null;   
        private static AgtAnalyzerModule       AnalyzerModule       = null;             
        private static AgtTestController       TestController       = null;
        private static STALib.AgtAllStatistics           AllStatistics        = null;
        private static STALib.AgtPaFcStatistics           PaFcStatistics        = null;
        private static STALib.AgtPaPciStatistics           PaPciStatistics        = null;
        private static STALib.AgtStatisticsList           StatisticsList        = null;
        private static AgtSptCommon            SptCommon            = null;
        private static AgtModuleManager        ModuleManager        = null;
        private static AgtMsgs                  Msgs                 = null;

        public static string HOST
        {
            get
            {
                return host;
            }
            set
            {
                // Assigning the same host again keeps the current connections. A new host first
                // releases every cached object built against the old one, without closing the
                // session, so the next Get call reconnects to the new host.
                if (host != value)
                {
                    DestroyConnections(false);
                    host = value;
                }
            }
        }

        private static int sessionHandle;
        public static int SESSIONHANDLE 
        {
            get
            {
                return sessionHandle;
            }
            set
            {
                // On a handle change the cached references are only dropped, not passed to
                // Marshal.ReleaseComObject. The next Get call fetches fresh interfaces for the new
                // session. Msgs is kept because it does not depend on the session.
                if (sessionHandle != value)
                {
                    sessionHandle = value;
                    PortSelector = null;
                    SessionManager = null;
                    HostManager = null;
                    TestSession = null;
                    ModuleManager = null;
                    TestController = null;
                    Marker = null;
                    RecordSet = null;
                    RecordSetList = null;
                    AnalyzerSource = null;
                    AnalyzerControl = null;
                    Sequence = null;
                    SequenceList = null;
                    AnalyzerModule = null;
                    SptCommon = null;
                    AllStatistics = null;
                    StatisticsList = null;
                    PaFcStatistics = null;
                    PaPciStatistics = null;
                }
            }
        }


        #endregion

        /// <summary>
        /// Error handler for failed connections in the RM Objects
        /// </summary>
        /// <param name="message">title of the message box</param>
        /// <param name="exc">exception object caught in try block</param>
        public static void HandleSessionError(string message, COMException exc)
        {
            // The caption text doubles as the prefix of the message body, so the fallback box
            // below still shows it if building the detail text fails.
            string ErrorMessage = message;
            try
            {
                // Both lookups call the server. ConnectSession may also create the session
                // interface here if nothing is cached yet.
                AgtMsgs sMsgs = GetMsgs();
                ErrorMessage += ":" + "\n" + sMsgs.GetMessageText(exc.ErrorCode);
                ErrorMessage += (ConnectSession()).GetLastErrorMessage(exc.ErrorCode);
                MessageBox.Show(Form.ActiveForm, ErrorMessage, message);
            }
            catch (Exception)
            {
                MessageBox.Show(Form.ActiveForm, ErrorMessage + "\nFatal Error: Connection to session lost. Please check resourcemanager and network connection are up and running, and restart GUI.", "Fatal error: " + message);
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
        }
        
        /// <summary>
        /// Initializes the Communiaction between User Process and DLL Server
        /// </summary>
        public static void InitializeCOM()
        {
            // The HRESULTs of both calls are ignored. CoInitializeSecurity takes effect only if it
            // runs before the process marshals any interface, so call this before the first Get
            // method.
            CoInitialize(0);
            // cAuthSvc -1 lets COM choose the authentication services. Packet privacy authenticates
            // and encrypts each call, and IDENTIFY impersonation lets the remote server identify
            // the client but not act as it.
            CoInitializeSecurity(0, -1, 0, 0, RPC_C_AUTHN_LEVEL_PKT_PRIVACY, RPC_C_IMP_LEVEL_IDENTIFY, 0, 0, 0);
        }

        /// <summary>
        /// Release all COM objects before exiting GUI. Does NOT explicitly close session.
        /// </summary>
        /// <param name="closeSession">close session if true, otherwise only release COM objects</param>
        public static void DestroyConnections(bool closeSession)
        {
            // Each cached wrapper is released only when present, then nulled so the Get methods
            // recreate it on the next call.
            if (PortSelector != null)
                Release(PortSelector);

            if (HostManager != null)
                Release(HostManager);

            if (TestSession != null)
                Release(TestSession);

            if (ModuleManager != null)
                Release(ModuleManager);

            // These four are cleared before the rest because they come from the session or the
            // ProgID factories rather than from GetInterfaceByName.
            PortSelector = null;
            HostManager = null;
            TestSession = null;
            ModuleManager = null;

            if (TestController != null)
                Release(TestController);

            if (Marker != null)
                Release(Marker);

            if (RecordSet != null)
                Release(RecordSet);

            if (RecordSetList != null)
                Release(RecordSetList);

            if (AnalyzerSource != null)
                Release(AnalyzerSource);

            if (AnalyzerControl != null)
                Release(AnalyzerControl);

            if (Sequence != null)
                Release(Sequence);

            if (SequenceList != null)
                Release(SequenceList);

            if (AnalyzerModule != null)
                Release(AnalyzerModule);

            if (SptCommon != null)
                Release(SptCommon);

            if (AllStatistics != null)
                Release(AllStatistics);

            if (StatisticsList != null)
                Release(StatisticsList);

            if (PaFcStatistics != null)
                Release(PaFcStatistics);

            if (PaPciStatistics != null)
                Release(PaPciStatistics);
            
            TestController       = null;
            Marker = null;
            RecordSet = null;
            RecordSetList = null;
            AnalyzerSource = null;
            AnalyzerControl = null;
            Sequence = null;
            SequenceList = null;
            AnalyzerModule = null;
            SptCommon = null;
            AllStatistics = null;
            StatisticsList = null;
            PaFcStatistics = null;
            PaPciStatistics = null;

            // The session manager is handled last because closing the session needs it; closing
            // fetches it again when nothing is cached. In both branches its cached reference ends
            // up null.
            if (closeSession)
                GetSessionManager().CloseSession(CreateCOMObjects.SESSIONHANDLE);
            else
                if (SessionManager != null)
                    Release(SessionManager);

            SessionManager = null;
        }

        #region Utilities

        /// <summary>
        /// The ProgID's type on the host given; where COM activation is not there (Mono), the
        /// managed class that carries that ProgId.
        /// </summary>
        internal static Type TypeFromProgID(string progID, string host)
        {
            try
            {
                return Type.GetTypeFromProgID(progID, host, true);
            }
            catch (NotImplementedException)
            {
                foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (assembly.IsDynamic)
                        continue;
                    foreach (Type type in assembly.GetExportedTypes())
                        foreach (ProgIdAttribute attribute in type.GetCustomAttributes(typeof(ProgIdAttribute), false))
                            if (attribute.Value == progID)
                                return type;
                }
                throw new COMException("Class not registered: " + progID);
            }
        }

        internal static object WrapperOfType(object o, Type t)
        {
            return Marshal.IsComObject(o) ? Marshal.CreateWrapperOfType(o, t) : o;
        }

        /// <summary>
        /// Releases a COM object; a managed stand-in has nothing to release.
        /// </summary>
        internal static void Release(object o)
        {
            if (Marshal.IsComObject(o))
                Marshal.ReleaseComObject(o);
        }

        /// <summary>
        /// Gets the COM Object corresponding to the Session Manager
        /// </summary>
        /// <returns></returns>
        public static AgtSessionManager GetSessionManager()
        {
            // On failure the exception reaches the caller with its cause. Nothing is cached, so
            // the next call tries again.
            if (SessionManager == null)
            {
                Type sessionManagerType;
                try
                {
                    // The third argument makes an unknown ProgID throw instead of returning null.
                    // HOST selects the machine that hosts the server.
                    sessionManagerType = TypeFromProgID("Agt.AgtSessionManager", HOST);
                    object agtSessionManager = Activator.CreateInstance(sessionManagerType);
                    // The wrapper is typed to the ProgID's type so the cast to the interop
                    // interface succeeds for a remote object.
                    SessionManager = (AgtSessionManager)WrapperOfType(agtSessionManager, sessionManagerType);
                }
                catch (COMException)
                {
                    throw;
                }
                catch (UnauthorizedAccessException)
                {
                    throw;
                }
            }
            return SessionManager;
        }

        /// <summary>
        /// Gets the COM Object corresponding to the Host Manager
        /// </summary>
        /// <returns></returns>
        public static AgtHostManager GetHostManager()
        {
            // Same lazy pattern as GetSessionManager, but only COMException is caught here.
            if (HostManager == null)
            {
                Type hostManagerType;
                try
                {
                    hostManagerType = TypeFromProgID("Agt.AgtHostManager", HOST);
                    object agtHostManager = Activator.CreateInstance(hostManagerType);
                    HostManager = (AgtHostManager)WrapperOfType(agtHostManager, hostManagerType);
                }
                catch (COMException )
                {
                }
            }
            return HostManager;
        }

        /// <summary>
        /// Gets the COM Object corresponding to the Test Manager
        /// </summary>
        /// <returns></returns>
        public static AgtTestSession ConnectSession()
        {
            // The session interface is looked up by the current SESSIONHANDLE and cached until the
            // handle or host changes.
            if (TestSession == null)
            {
                AgtSessionManager sessionManager = GetSessionManager();
                TestSession = (AgtTestSession)sessionManager.GetSessionInterface(SESSIONHANDLE);
            }
            return TestSession;
        }

        /// <summary>
        /// Gets the COM Object corresponding to the Port Selector
        /// </summary>
        /// <returns></returns>
        public static AgtPortSelector GetPortSelector()
        {
            if (PortSelector == null)
            {
                AgtTestSession testSession = ConnectSession();
                // Session sub-objects are obtained by interface name from the test session, not by
                // ProgID.
                PortSelector = (AgtPortSelector)testSession.GetInterfaceByName("AgtPortSelector");
            }
            return PortSelector;
        }

        /// <summary>
        /// Get the SPT Common COM Object
        /// </summary>
        /// <returns></returns>
        public static AgtSptCommon GetControl()
        {
            // Not cached. Every call asks the session again, and the result is not tracked or
            // released by DestroyConnections. GetSptCommon returns the cached equivalent.
            return (AgtSptCommon)ConnectSession().GetInterfaceByName("AgtSptCommon");
        }

        /// <summary>
        /// Gets the Marker COM Object
        /// </summary>
        /// <returns></returns>
        public static AgtMarker GetMarker()
        {
            if (Marker == null)
            {
                Marker = (AgtMarker)ConnectSession().GetInterfaceByName("AgtMarker");
            }
            return Marker;
        }

        /// <summary>
        /// Gets the RecordSet COM Object
        /// </summary>
        /// <returns></returns>
        public static AgtRecordSet GetRecordSet()
        {
            if (RecordSet == null)
            {
                RecordSet = (AgtRecordSet)ConnectSession().GetInterfaceByName("AgtRecordSet");
            }
            return RecordSet;
        }

        /// <summary>
        /// Gets the RecordSetList COM Object
        /// </summary>
        /// <returns></returns>
        public static AgtRecordSetList GetRecordSetList()
        {
            if (RecordSetList == null)
            {
                RecordSetList = (AgtRecordSetList)ConnectSession().GetInterfaceByName("AgtRecordSetList");
            }
            return RecordSetList;
        }

       /// <summary>
       /// Gets the Analyzer Source COM object
       /// </summary>
       /// <returns></returns>
        public static AgtAnalyzerSource GetAnalyzerSource()
        {
            if (AnalyzerSource == null)
            {
                // The interface name carries a "2" suffix while the cast uses the
                // AgtAnalyzerSource type; the two must stay consistent.
                AnalyzerSource = (AgtAnalyzerSource)ConnectSession().GetInterfaceByName("AgtAnalyzerSource2");
            }
            return AnalyzerSource;
        }

        /// <summary>
        /// Gets the Analyzer Control COM Object
        /// </summary>
        /// <returns></returns>
        public static AgtAnalyzerControl GetAnalyzerControl()
        {
            if (AnalyzerControl == null)
            {
                // Requested under the "2" suffixed name, like the analyzer source and module.
                AnalyzerControl = (AgtAnalyzerControl)ConnectSession().GetInterfaceByName("AgtAnalyzerControl2");
            }
            return AnalyzerControl;
        }

        /// <summary>
        /// Gets the Sequence COM Object
        /// </summary>
        /// <returns></returns>
        public static AgtSequence GetSequence()
        {
            if (Sequence == null)
            {
                Sequence = (AgtSequence)ConnectSession().GetInterfaceByName("AgtSequence");
            }
            return Sequence;
        }

        /// <summary>
        /// Gets the Sequence List COM Object
        /// </summary>
        /// <returns></returns>
        public static AgtSequenceList GetSequenceList()
        {
            if (SequenceList == null)
            {
                SequenceList = (AgtSequenceList)ConnectSession().GetInterfaceByName("AgtSequenceList");
            }
            return SequenceList;
        }

        /// <summary>
        /// Gets the Analyser Module COM Object
        /// </summary>
        /// <returns></returns>
        public static AgtAnalyzerModule GetAnalyzerModule()
        {
            if (AnalyzerModule == null)
            {
                // Requested under the "2" suffixed name.
                AnalyzerModule = (AgtAnalyzerModule)ConnectSession().GetInterfaceByName("AgtAnalyzerModule2");
            }
            return AnalyzerModule;
        }

        /// <summary>
        /// Gets the Test Manager COM Object
        /// </summary>
        /// <returns></returns>
        public static AgtTestController GetTestController()
        {
            if (TestController == null)
            {
                TestController = (AgtTestController)ConnectSession().GetInterfaceByName("AgtTestController");
            }
            return TestController;
        }

        /// <summary>
        /// Gets the COM Object for the All statistics Manager
        /// </summary>
        /// <returns></returns>
        public static STALib.AgtAllStatistics GetAllStatistics()
        {
            if (AllStatistics == null)
            {
                AllStatistics = (STALib.AgtAllStatistics)ConnectSession().GetInterfaceByName("AgtAllStatistics");
            }
            return AllStatistics;
        }

        /// <summary>
        /// Gets the COM Object for the FC statistics Manager
        /// </summary>
        /// <returns></returns>
        public static STALib.AgtPaFcStatistics GetPaFcStatistics()
        {
            if (PaFcStatistics == null)
            {
                PaFcStatistics = (STALib.AgtPaFcStatistics)ConnectSession().GetInterfaceByName("AgtPaFcStatistics");
            }
            return PaFcStatistics;
        }

        /// <summary>
        /// Gets the COM Object for the Pci statistics Manager
        /// </summary>
        /// <returns></returns>
        public static STALib.AgtPaPciStatistics GetPaPciStatistics()
        {
            if (PaPciStatistics == null)
            {
                PaPciStatistics = (STALib.AgtPaPciStatistics)ConnectSession().GetInterfaceByName("AgtPaPciStatistics");
            }
            return PaPciStatistics;
        }


        /// <summary>
        /// Gets the COM Object for the statistics Manager
        /// </summary>
        /// <returns></returns>
        public static STALib.AgtStatisticsList GetStatisticsList()
        {
            if (StatisticsList == null)
            {
                StatisticsList = (STALib.AgtStatisticsList)ConnectSession().GetInterfaceByName("AgtStatisticsList");
            }
            return StatisticsList;
        }

        /// <summary>
        /// Gets the IAgtSptCommon COM Object
        /// </summary>
        /// <returns></returns>
        public static AgtSptCommon GetSptCommon()
        {
            if (SptCommon == null)
            {
                SptCommon = (AgtSptCommon)ConnectSession().GetInterfaceByName("AgtSptCommon");
            }
            return SptCommon;
        }

        /// <summary>
        /// Gets the Module Manager COM Object
        /// </summary>
        /// <returns></returns>
        public static AgtModuleManager GetModuleManager()
        {
            // Created directly from its ProgID on HOST rather than through the session. A COM
            // failure leaves it null for a retry.
            if (ModuleManager == null)
            {
                try
                {
                    Type moduleManagerType = TypeFromProgID("Agt.AgtModuleManager", HOST);
                    object agtModuleManager = Activator.CreateInstance(moduleManagerType);
                    ModuleManager = (AgtModuleManager)WrapperOfType(agtModuleManager, moduleManagerType);
                }
                catch (COMException)
                {
                }
            }
            return ModuleManager;
        }

        /// <summary>
        /// Gets the Message object required for error handling
        /// </summary>
        /// <returns></returns>
        public static AgtMsgs GetMsgs()
        {
            // Created in-process with new rather than on HOST, so message text is still available
            // when the remote connection is down.
            if (Msgs == null)
            {
                Msgs = new AgtMsgsClass();
            }
            return Msgs;
        }
        #endregion
    }
}
